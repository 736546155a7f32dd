/*
 * Turns a textual item path such as Name[12] into a register type and a 16-bit address, and throws
 * ModbusConversionException for anything it cannot map. ParsePath pulls out the name and the
 * bracketed text with a regular expression. It resolves the name through ParseRegisterType against
 * the enum values cached in _registerTypes, then parses the bracketed text as UInt16.
 */
using System;
using System.Text.RegularExpressions;

namespace MisaLio.Server.DataSource.Modbus
{
 /// <summary>
 /// Parses Modbus item paths into a register type and an address
 /// </summary>
 public class ModbusPathParser
 {
  /// <summary>
  /// Enum values are read once per type load, so name lookups do not re-query the enum on every
  /// call.
  /// </summary>
  private static Array _registerTypes=Enum.GetValues(typeof(ModbusRegisterTypes));

  #region Parsing Path Methods
  public static void ParsePath(string path, out ModbusRegisterTypes registerType, out UInt16 address)
  {
   System.Diagnostics.Debug.Assert(path!=null, "Error! path is null in Parse()");
   if (path==null)
    throw new ModbusConversionException("Path passed to Parse() was null");
   // The match is not anchored, so text before or after the first Name[...] is ignored; for "Name
   // [12]", group 1 is "Name" and group 2 is "12".
   Regex regExp=new Regex("(\\w+?)\\s*?\\[(.+?)\\]");
   Match match=regExp.Match(path);

   Match m=match;
   if (m!=null)
   {
    if (m.Success)
    {
     if (m.Groups.Count==3)
      registerType=ParseRegisterType(m.Groups[1].Value);
     else
      throw new ModbusConversionException(string.Format("{0} not a valid path", path));
     if (registerType==ModbusRegisterTypes.Unknown)
      throw new ModbusConversionException(string.Format("[{1}] not a recognized path object", path, m.Groups[1].Value));

     // The address must fit UInt16 (0 to 65535); "70000" or "-1" fails and throws.
     if (UInt16.TryParse(m.Groups[2].Value, out address))
      return;
     else
      throw new ModbusConversionException(string.Format("{1} is not a properly formatted address in path: {0}", path, m.Groups[2].Value));
    }
   }
   throw new ModbusConversionException(string.Format("Unable to parse path: {0}", path));

  }
  #endregion

  /// <summary>
  /// Casts the byte to the enum and returns Unknown when the value is not a defined member.
  /// </summary>
  public static ModbusRegisterTypes ByteToRegisterType(Byte value)
  {
   try
   {
    ModbusRegisterTypes result=(ModbusRegisterTypes)value;
    if (Enum.IsDefined(typeof(ModbusRegisterTypes), result))
     return result;
   }
   catch (Exception)
   {
   }
   return ModbusRegisterTypes.Unknown;
  }

  public static ModbusRegisterTypes ParseRegisterType(string value)
  {
   foreach (ModbusRegisterTypes regType in _registerTypes)
   {
    // The comparison is case-sensitive, so the name must match the enum member's spelling exactly.
    if (regType.ToString().Equals(value))
    {
     return regType;
    }
   }
   return ModbusRegisterTypes.Unknown;
  }


 }
}
