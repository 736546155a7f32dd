/*
 * Names the built-in and custom functions that an expression can call.
 */
namespace MisaLio.Expression
{
    public enum Functions
    {
        Custom, Cos, Sin,
        Int32Parse, Int32ToString,
		DoubleParse, DoubleToString,
        Int32If, DoubleIf,
        Int32Round, Int32Floor, Int32Ceiling, 
        ByteParse, SByteParse,
        Int16Parse, UInt16Parse,
        UInt32Parse,
        FloatParse,
        /// <summary>
        /// Aliases reuse existing values, so Int32FromString equals Int32Parse (3). Enum.ToString
        /// on such a value may return either name.
        /// </summary>
        CustomFunction = Custom,
        Int32FromString = Int32Parse, DoubleFromString = DoubleParse,
        FloatFromString = FloatParse, SByteFromString = SByteParse,
        ByteFromString = ByteParse, Int16FromString = Int16Parse,
        UInt16FromString = UInt16Parse, UInt32FromString = UInt32Parse
    }

}
