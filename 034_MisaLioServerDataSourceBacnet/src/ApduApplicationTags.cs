/*
 * Lists the application tag numbers 0 to 12 in order, with Unknown at 0xFF outside that range.
 */
using System;

namespace MisaLio.Server.DataSource.Bacnet
{
    /// <summary>
    /// BACnet defined ASN.1 application tags
    /// </summary>
    public enum ApduApplicationTags : byte
    {
        Null = 0, Boolean, UnsignedInteger, SignedInteger, Real, Double, OctetString, CharacterString, BitString, Enumerated, Date, Time, BACnetObjectIdentifier, Unknown=0xFF
    }
}
