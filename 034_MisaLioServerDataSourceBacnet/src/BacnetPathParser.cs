/*
 * Splits a text address into typed values: "BACnet", whitespace, an object-type name, a colon, an
 * instance number, one separator character, a property name and an optional bracketed index. Names
 * are looked up through ObjectIdentifierItem and PropertyIdentifierItem, and any mismatch or
 * unknown name throws BacnetConversionException.
 */
using System;
using System.Text.RegularExpressions;

namespace MisaLio.Server.DataSource.Bacnet
{
    public class BacnetPathParser
    {
        /// <summary>
        /// Example: "BACnet AnalogInput:7.PresentValue[2]" gives the groups "AnalogInput", "7",
        /// "PresentValue" and "2"; without the brackets, index is -1. The instance is limited to
        /// seven digits, so it always fits UInt32.
        /// </summary>
        public static void ParsePath(string path, out ApduObjectTypes objectType, out UInt32 objectInstance, out ApduProperties property, out int index)
        {
            var regex = new Regex(@"^BACnet[\s]{1}([a-zA-Z]{1,20}):([0-9]{1,7}).([a-zA-Z]{1,30})([\[]([0-9]{1,12})])?$");
            // The first match either returns or throws.
            for (var m = regex.Match(path); m != null; m = m.NextMatch())
            {
                if (!m.Success)
                    break;

                if (m.Groups.Count == 6)
                {
                    // Object Type
                    objectType = ObjectIdentifierItem.ParseApduObjectType(m.Groups[1].Value);
                    if (objectType == ApduObjectTypes.Unknown)
                        throw new BacnetConversionException(String.Format("Bacnet Path '{0}' has invalid object type '{1}'", path, m.Groups[1].Value));

                    // Object Instance
                    if (!UInt32.TryParse(m.Groups[2].Value, out objectInstance))
                        throw new BacnetConversionException(String.Format("Bacnet Path '{0}' has invalid object instance '{1}'", path, m.Groups[2].Value));

                    property = PropertyIdentifierItem.ParseApduProperty(m.Groups[3].Value);
                    if (property == ApduProperties.Unknown)
                        throw new BacnetConversionException(String.Format("Bacnet Path '{0}' has invalid property '{1}'", path, m.Groups[3].Value));

                    if (m.Groups[5].Value.Length > 0)
                    {
                        // Up to twelve digits are allowed, so a value beyond the int range fails
                        // TryParse and throws.
                        if (!int.TryParse(m.Groups[5].Value, out index))
                            throw new BacnetConversionException(String.Format("Bacnet Path '{0}' has invalid index '{1}'", path, m.Groups[5].Value));
                    }
                    else
                    {
                        index = -1;
                    }
                    return;
                }

                throw new BacnetConversionException(String.Format("Bacnet Path '{0}' does not have the proper format (e.g. BACnet Analog-Input:0.Present-Value[index])", path));
            }
            throw new BacnetConversionException(String.Format("Bacnet Path '{0}' does not have the proper format (e.g. BACnet Analog-Input:0.Present-Value[index])", path));
        }
    }
}
