namespace MisaLio.Server.DataSource.Bacnet
{
    /// <summary>
    /// An enumerated value (application tag 9), coded as an unsigned integer.
    /// </summary>
    public class EnumeratedItem : UnsignedIntegerItem
    {
        public EnumeratedItem(Tag tag)
            : base(tag)
        {
        }
    }
}
