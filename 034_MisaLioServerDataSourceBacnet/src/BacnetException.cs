using System;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.DataSource.Bacnet
{
    public class BacnetException : Exception
    {
        public BacnetException(string message) : base(message) { }
    }

    /// <summary>
    /// A packet is too short or holds what cannot be read or written.
    /// </summary>
    public class BacnetPacketException : BacnetException
    {
        public BacnetPacketException(string message) : base(message) { }
    }

    /// <summary>
    /// A path or value cannot be converted.
    /// </summary>
    public class BacnetConversionException : BacnetException
    {
        public BacnetConversionException(string message) : base(message) { }

        public static string DataBytesToString(byte[] dataBytes, int offset, int length)
        {
            return TraceUtil.ByteArrayToString(dataBytes, offset, length);
        }
    }
}
