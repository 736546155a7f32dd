namespace MisaLio.Server.DataSource.Bacnet
{
    /// <summary>
    /// An item of an APDU: its tag octet followed by its data.
    /// </summary>
    public abstract class TaggedItem
    {
        protected Tag _tag;

        protected TaggedItem(Tag tag)
        {
            this._tag = tag;
        }

        /// <summary>
        /// Reads the data that follows the tag octet; returns the number of bytes read.
        /// </summary>
        public abstract int ReadData(byte[] dataBytes, int offset, int totalLength);

        public abstract int WriteTagAndData(byte[] dataBytes, int offset, int totalLength);

        public abstract int GetLength();
    }
}
