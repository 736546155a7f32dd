/*
 * Holds one data point value as a TypeCode tag plus a set of public storage fields: SByte, Int16
 * and Int32 share Int32Value, Byte, UInt16 and UInt32 share UInt32Value, Single and Double share
 * DoubleValue, and only the field chosen by TypeCode is meaningful. Every operation switches on
 * TypeCode to pick that field, so constructors and parsers always set the tag and the matching
 * field together. The converters, equality, hashing and the binary writer and reader all follow
 * the same grouping, so a new tag must be added to each switch. Conversions between tags follow
 * the Strict, StorageAware or Optimistic modes of TypedValueConversion, and ItemStatusCode
 * supplies quality codes to go with the values.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;

namespace MisaLio.Common
{
	/// <summary>
	/// Typed value implementation.
	/// </summary>
	[DataContract]
	public class TypedValue
	{
		/// TypeCode
		[DataMember]
		public TypeCode TypeCode;
		/// <summary>
		/// Value.
		/// </summary>
		[DataMember]
		public int Int32Value;
		/// <summary>
		/// Value.
		/// </summary>
		[DataMember]
		public long Int64Value;
		/// <summary>
		/// Value.
		/// </summary>
		[DataMember]
		public uint UInt32Value;
		/// <summary>
		/// Value.
		/// </summary>
		[DataMember]
		public ulong UInt64Value;
		/// <summary>
		/// Value.
		/// </summary>
		[DataMember]
		public string StringValue;
		/// <summary>
		/// Value.
		/// </summary>
		[DataMember]
		public bool BoolValue;
		/// <summary>
		/// Value.
		/// </summary>
		[DataMember]
		public double DoubleValue;

		/// <summary>
		/// Construct default value.
		/// </summary>
		public TypedValue() {
		}

		/// <summary>
		/// Construct default value.
		/// </summary>
		/// <param name="typeCode">Type code.</param>
		public TypedValue(TypeCode typeCode) {
			// Only the tag is set here; the storage fields keep their defaults (0, false, null)
			// until a caller fills the matching one, as Deserialize, FromString and FromBool do
			// right after this call. The parameterless constructor leaves TypeCode at
			// TypeCode.Empty, which every switch in this class rejects with an exception.
			this.TypeCode = typeCode;
		}

		/// <summary>
		/// GetHashCode.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode() {
			// Hashes only the storage field chosen by the tag, the same field Equals compares
			// between two TypedValue instances, so equal values hash alike. The tag itself is not
			// mixed in, so Int16 5 and Int32 5 share a hash even though they compare unequal.
			switch (TypeCode) {
				case TypeCode.Boolean:
					return BoolValue.GetHashCode();
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.Int32:
					return Int32Value.GetHashCode();
				case TypeCode.Byte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
					return UInt32Value.GetHashCode();
				case TypeCode.Int64:
					return Int64Value.GetHashCode();
				case TypeCode.UInt64:
					return UInt64Value.GetHashCode();
				case TypeCode.String:
					return StringValue.GetHashCode();
				case TypeCode.Single:
				case TypeCode.Double:
					return DoubleValue.GetHashCode();
				default:
					throw new ArgumentException("Type not supported " + TypeCode);
			}
		}

		/// <summary>
		/// Compare for equality.
		/// </summary>
		/// <param name="obj">Object for comparison.</param>
		/// <returns>True if equal.</returns>
		public override bool Equals(object obj) {
			if (obj == null) return false;

			// There are two paths: a foreign boxed CLR value is judged by its exact runtime type,
			// while another TypedValue must carry the same TypeCode.
			TypedValue tv = obj as TypedValue;
			if (tv == null) {
				// Try to make "common sense" comparison of numbers
				Type objectType = obj.GetType();

				// A boxed value matches only if its runtime type is exactly the CLR type for this
				// tag, or a decimal; any other numeric type gives false, so Int32 5 is not equal
				// to a boxed long 5. A decimal is first converted with an explicit cast to the
				// tag's type, and one outside that type's range raises OverflowException. Tags not
				// listed here throw InvalidCastException rather than returning false.
				switch (TypeCode) {
					case TypeCode.Boolean:
						return (objectType == typeof(Boolean) && BoolValue == (bool)obj);

					case TypeCode.Int32:
						return ((objectType == typeof(int) && Int32Value == (int)obj) ||
						        (objectType == typeof(decimal) && Int32Value == (int)(decimal)obj));

					case TypeCode.Int16:
						return ((objectType == typeof(short) && Int32Value == (short)obj) ||
						        (objectType == typeof(decimal) && Int32Value == (short)(decimal)obj));

					case TypeCode.SByte:
						return ((objectType == typeof(sbyte) && Int32Value == (sbyte)obj) ||
						        (objectType == typeof(decimal) && Int32Value == (sbyte)(decimal)obj));

					case TypeCode.UInt32:
						return ((objectType == typeof(uint) && UInt32Value == (uint)obj) ||
						        (objectType == typeof(decimal) && UInt32Value == (uint)(decimal)obj));

					case TypeCode.UInt16:
						return ((objectType == typeof(ushort) && UInt32Value == (ushort)obj) ||
						        (objectType == typeof(decimal) && UInt32Value == (ushort)(decimal)obj));

					case TypeCode.Byte:
						return ((objectType == typeof(byte) && UInt32Value == (byte)obj) ||
						        (objectType == typeof(decimal) && UInt32Value == (byte)(decimal)obj));

					case TypeCode.Int64:
						return objectType == typeof(Int64) && Int64Value == (Int64)obj || (objectType == typeof(decimal) && Int64Value == (Int64)(decimal)obj);

					case TypeCode.UInt64:
						return objectType == typeof(UInt64) && UInt64Value == (UInt64)obj || (objectType == typeof(decimal) && UInt64Value == (UInt64)(decimal)obj);

					case TypeCode.String:
						// The comparison is ordinal, so case and culture both matter: "abc" does
						// not equal "ABC".
						return objectType == typeof(String) && StringValue.Equals((String)obj, StringComparison.Ordinal);

					case TypeCode.Double:
						return ((objectType == typeof(double) && DoubleValue == (Double)obj) || 
						        (objectType == typeof(decimal) && DoubleValue == (Double)(decimal)obj));

					// A Single is stored widened in DoubleValue, so the float, or the decimal cast
					// to float, is widened the same way before comparing. A value built from 0.1f
					// therefore equals a boxed 0.1f.
					case TypeCode.Single:
						return ((objectType == typeof(float) && DoubleValue == (float)obj) || 
						        (objectType == typeof(decimal) && DoubleValue == (float)(decimal)obj));

					default:
						throw new InvalidCastException(String.Format("Cannot compare object of type {0} to TypedValue of type {1}", objectType.ToString(), TypeCode.ToString()));
				}
			}
			else {
				// object is also TypedValue
				if (TypeCode != tv.TypeCode) {
					return false;
				}

				// Tags must match exactly before any field is read, so Int16 5 and Int32 5 are
				// unequal even though both store 5 in Int32Value. Within a tag only the shared
				// storage field is compared, and because doubles are compared with ==, NaN never
				// equals NaN.
				switch (TypeCode) {
					case TypeCode.Boolean:
						return BoolValue == tv.BoolValue;
					case TypeCode.SByte:
					case TypeCode.Int16:
					case TypeCode.Int32:
						return Int32Value == tv.Int32Value;
					case TypeCode.Byte:
					case TypeCode.UInt16:
					case TypeCode.UInt32:
						return UInt32Value == tv.UInt32Value;
					case TypeCode.Int64:
						return Int64Value == tv.Int64Value;
					case TypeCode.UInt64:
						return UInt64Value == tv.UInt64Value;
					case TypeCode.String:
						return StringValue.Equals(tv.StringValue, StringComparison.Ordinal);
					case TypeCode.Single:
					case TypeCode.Double:
						return DoubleValue == tv.DoubleValue;
					default:
						throw new ArgumentException("Type not supported " + TypeCode);
				}
			}
		}

		/// <summary>
		/// Not equals operator.
		/// </summary>
		/// <param name="x">Object <c>x</c>.</param>
		/// <param name="y">Object <c>y</c>.</param>
		/// <returns>False if <c>x</c> equals to <c>y</c>, True otherwise.</returns>
		public static bool operator !=(TypedValue x, TypedValue y) {
			// Defined through operator == so that both operators treat null the same way.
			return !(x == y);
		}

		/// <summary>
		/// Equals operator.
		/// </summary>
		/// <param name="x">Object <c>x</c>.</param>
		/// <param name="y">Object <c>y</c>.</param>
		/// <returns>True if <c>x</c> equals to <c>y</c>, False otherwise.</returns>
		public static bool operator ==(TypedValue x, TypedValue y) {
			// The casts to object force a reference comparison with null; without them this check
			// would call this operator again and recurse without end.
			if (((object)x) == null && ((object)y) == null) {
				// Setting up null == null to be true to simplify code...
				return true;
			}

			if (((object)x) == null || ((object)y) == null) {
				return false;
			}

			// Both sides are non-null here, so the decision passes to Equals, which returns false
			// when the tags differ.
			return x.Equals(y);
		}

		/// <summary>
		/// Construct value using object.
		/// </summary>
		/// <param name="value"></param>
		public TypedValue(object value) {
			// Picks the tag from the runtime type of the boxed value.
			InitializeFromObject(value);
		}

		/// <summary>
		/// Initialize properties using objects.
		/// </summary>
		/// <param name="value"></param>
		private void InitializeFromObject(object value) {
			// Each branch tests one exact boxed type and writes the matching storage field,
			// widening small integers into their 32-bit fields. A boxed short -3 gives TypeCode
			// Int16 with Int32Value -3, and a boxed byte 200 gives TypeCode Byte with UInt32Value
			// 200. A null argument fails every test and reaches the final branch, where
			// value.GetType() throws NullReferenceException.
			if (value is int) {
				TypeCode = TypeCode.Int32;
				Int32Value = (int)value;
			}
			else if (value is uint) {
				TypeCode = TypeCode.UInt32;
				UInt32Value = (uint)value;
			}
			else if (value is Int16) {
				TypeCode = TypeCode.Int16;
				Int32Value = (Int16)value;
			}
			else if (value is UInt16) {
				TypeCode = TypeCode.UInt16;
				UInt32Value = (ushort)value;
			}
			else if (value is Byte) {
				TypeCode = TypeCode.Byte;
				UInt32Value = (Byte)value;
			}
			else if (value is SByte) {
				TypeCode = TypeCode.SByte;
				Int32Value = (SByte)value;
			}
			else if (value is Int64) {
				TypeCode = TypeCode.Int64;
				Int64Value = (Int64)value;
			}
			else if (value is UInt64) {
				TypeCode = TypeCode.UInt64;
				UInt64Value = (UInt64)value;
			}
			else if (value is bool) {
				TypeCode = TypeCode.Boolean;
				BoolValue = (bool)value;
			}
			else if (value is String) {
				TypeCode = TypeCode.String;
				StringValue = (String)value;
			}
			else if (value is double) {
				TypeCode = TypeCode.Double;
				DoubleValue = (double)value;
			}

			else if (value is float) {
				TypeCode = TypeCode.Single;
				// The float widens exactly into DoubleValue, and ToObject narrows it back with a
				// cast to float.
				DoubleValue = (float)value;
			}
			else if (value is decimal) {
				// Decimal has no tag of its own and is stored under Double, so 1.5m becomes Double
				// 1.5 and ToObject later returns a double, not a decimal.
				TypeCode = TypeCode.Double;
				DoubleValue = (double)(decimal)value;
			}
			else {
				throw new ArgumentException("Type not supported " + value.GetType());
			}
		}

		/// <summary>
		/// Construct value from decimal.
		/// </summary>
		/// <param name="value">Value.</param>
		/// <param name="suggestedTypeCode">Suggested type code.</param>
		public TypedValue(decimal value, TypeCode suggestedTypeCode) {
			// The explicit decimal casts drop the fraction and throw OverflowException when the
			// integer part does not fit the target: 3.9m with Int32 stores 3, and 300m with Byte
			// throws. Boolean and String targets are rejected.
			switch (suggestedTypeCode) {
				case TypeCode.Int32: Int32Value = (int)value; break;
				case TypeCode.Int16: Int32Value = (Int16)value; break;
				case TypeCode.SByte: Int32Value = (SByte)value; break;
				case TypeCode.UInt32: UInt32Value = (uint)value; break;
				case TypeCode.UInt16: UInt32Value = (UInt16)value; break;
				case TypeCode.Byte: UInt32Value = (Byte)value; break;
				case TypeCode.Int64: Int64Value = (Int64)value; break;
				case TypeCode.UInt64: UInt64Value = (UInt64)value; break;
				case TypeCode.Double: DoubleValue = (Double)value; break;
				case TypeCode.Single: DoubleValue = (Single)value; break;
				default:
					throw new ArgumentException("Cannot convert from decimal to " + suggestedTypeCode + ", type not supported.");
			}

			TypeCode = suggestedTypeCode;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="value">Value.</param>
		/// <param name="suggestedTypeCode">Suggested type code.</param>
		/// <param name="conversionMode">Conversion mode.</param>
		public TypedValue(object value, TypeCode suggestedTypeCode, TypedValueConversion conversionMode) {
			// The value is first stored under its own runtime tag and then reconciled with the
			// suggested one. Matching tags need no conversion in any mode, so even Strict accepts
			// them.
			InitializeFromObject(value);

			if (TypeCode == suggestedTypeCode) return;

			// A mode value outside the three defined ones reaches the default branch and throws.
			switch (conversionMode) {
				case TypedValueConversion.Strict:
					throw new ArgumentException("Cannot convert (Strict) from " + TypeCode + " to " + suggestedTypeCode + ", conversion not supported.");
				// StorageAware only relabels the tag and never touches the stored field, so it
				// allows moves only inside one storage group: a boxed short 7 with suggested Int32
				// becomes Int32 7, because both live in Int32Value. Signed to unsigned, integer to
				// floating point, and any change involving Boolean, String, Int64 or UInt64 throw.
				case TypedValueConversion.StorageAware:
					// Storage aware conversion: A value can be placed if it is compatible with the shape of the storage class.
					if ((IsInt81632(suggestedTypeCode) && IsInt81632(TypeCode))
						|| (IsUInt81632(suggestedTypeCode) && IsUInt81632(TypeCode))) {
						TypeCode = suggestedTypeCode;
					}
					else if ((suggestedTypeCode == TypeCode.Single && TypeCode == TypeCode.Double)
						|| (suggestedTypeCode == TypeCode.Double && TypeCode == TypeCode.Single)) {
						TypeCode = suggestedTypeCode;
					}
					else {
						throw new ArgumentException("Cannot convert (StorageAware) from " + TypeCode + " to " + suggestedTypeCode + ", conversion not supported.");
					}
					break;
				case TypedValueConversion.Optimistic:
					// Optimistic converts between any two tags that IsNumeric accepts, Boolean
					// included. It reads the value through the To* method for the target and
					// writes the target's storage field. The source tag must still be in place
					// while To* runs, which is why TypeCode is reassigned only afterwards. A boxed
					// int 0 with suggested Boolean gives false, and a boxed double 2.9 with
					// suggested Int32 gives 2 through ToInt's truncating cast. String on either
					// side throws.
					if (IsNumeric(suggestedTypeCode) && IsNumeric(TypeCode)) {
						if (suggestedTypeCode == TypeCode.Boolean) {
							BoolValue = ToBool();
						}
						else if (IsInt81632(suggestedTypeCode)) {
							Int32Value = ToInt();
						}
						else if (IsUInt81632(suggestedTypeCode)) {
							UInt32Value = ToUInt();
						}
						else if (suggestedTypeCode == TypeCode.Int64) {
							Int64Value = ToInt64();
						}
						else if (suggestedTypeCode == TypeCode.UInt64) {
							UInt64Value = ToUInt64();
						}
						else if (suggestedTypeCode == TypeCode.Single || suggestedTypeCode == TypeCode.Double) {
							DoubleValue = ToDouble();
						}
						else {
							throw new ArgumentException("Cannot convert (Optimistic) from " + TypeCode + " to " + suggestedTypeCode + ", conversion not supported.");
						}

						TypeCode = suggestedTypeCode;
					}
					else {
						throw new ArgumentException("Cannot convert (Optimistic) from " + TypeCode + " to " + suggestedTypeCode + ", conversion not supported.");
					}
					break;

				default:
					throw new ArgumentException("Cannot convert from " + TypeCode + " to " + suggestedTypeCode + ", unknown conversion mode.");
			}
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="value"></param>
		public TypedValue(TypedValue value) {
			// A null source throws NullReferenceException when its tag is read. Only the storage
			// field for the tag is copied and the others stay at their defaults; for strings the
			// reference is shared.
			TypeCode = value.TypeCode;

			switch (TypeCode) {
				case TypeCode.Boolean:
					BoolValue = value.BoolValue;
					break;
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.Int32:
					Int32Value = value.Int32Value;
					break;
				case TypeCode.Byte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
					UInt32Value = value.UInt32Value;
					break;
				case TypeCode.Int64:
					Int64Value = value.Int64Value;
					break;
				case TypeCode.UInt64:
					UInt64Value = value.UInt64Value;
					break;
				case TypeCode.String:
					StringValue = value.StringValue;
					break;
				case TypeCode.Single:
				case TypeCode.Double:
					DoubleValue = value.DoubleValue;
					break;
				default:
					throw new ArgumentException("Type not supported " + TypeCode);
			}
		}

		/// <summary>
		/// Construct double value.
		/// </summary>
		/// <param name="value">Value.</param>
		public TypedValue(double value) {
			TypeCode = TypeCode.Double;
			DoubleValue = value;
		}

		/// <summary>
		/// Construct float value.
		/// </summary>
		/// <param name="value">Value.</param>
		public TypedValue(float value) {
			TypeCode = TypeCode.Single;
			// The float widens exactly into DoubleValue, and the Single tag tells ToObject to
			// narrow it back.
			DoubleValue = value;
		}

		/// <summary>
		/// Construct bool value.
		/// </summary>
		/// <param name="value">Boolean value.</param>
		public TypedValue(bool value) {
			TypeCode = TypeCode.Boolean;
			BoolValue = value;
		}
		/// <summary>
		/// Construct long value.
		/// </summary>
		/// <param name="value">Int64 value.</param>
		public TypedValue(Int64 value) {
			TypeCode = TypeCode.Int64;
			Int64Value = value;
		}
		/// <summary>
		/// Construct long value.
		/// </summary>
		/// <param name="value">UInt64 value.</param>
		public TypedValue(UInt64 value) {
			TypeCode = TypeCode.UInt64;
			UInt64Value = value;
		}

		/// <summary>
		/// Construct value.
		/// </summary>
		/// <param name="value">Int32 value.</param>
		public TypedValue(int value) {
			TypeCode = TypeCode.Int32;
			Int32Value = value;
		}
		/// <summary>
		/// Construct value.
		/// </summary>
		/// <param name="value">Int16 value.</param>
		public TypedValue(Int16 value) {
			TypeCode = TypeCode.Int16;
			// SByte, Int16 and Int32 share Int32Value, so only the tag records that this value
			// came from a short.
			Int32Value = value;
		}
		/// <summary>
		/// Construct value.
		/// </summary>
		/// <param name="value">SByte value.</param>
		public TypedValue(SByte value) {
			TypeCode = TypeCode.SByte;
			Int32Value = value;
		}

		/// <summary>
		/// Construct value.
		/// </summary>
		/// <param name="value">UInt32 value.</param>
		public TypedValue(uint value) {
			TypeCode = TypeCode.UInt32;
			UInt32Value = value;
		}
		/// <summary>
		/// Construct value.
		/// </summary>
		/// <param name="value">UInt16 value.</param>
		public TypedValue(UInt16 value) {
			TypeCode = TypeCode.UInt16;
			// UInt16 and Byte values widen into UInt32Value, and the tag keeps the original width
			// for ToObject.
			UInt32Value = value;
		}
		/// <summary>
		/// Construct value.
		/// </summary>
		/// <param name="value">Byte value.</param>
		public TypedValue(Byte value) {
			TypeCode = TypeCode.Byte;
			UInt32Value = value;
		}
		/// <summary>
		/// Construct value.
		/// </summary>
		/// <param name="value">String value.</param>
		public TypedValue(string value) {
			TypeCode = TypeCode.String;
			StringValue = value;
		}

		/// <summary>
		/// Deserialize.
		/// </summary>
		/// <param name="reader">Binary reader.</param>
		/// <returns>An instance of TypedValue.</returns>
		public static TypedValue Deserialize(BinaryReader reader) {
			// The first byte is read as the TypeCode, and the payload that follows must mirror
			// Serialize exactly. Small signed and unsigned integers always take four bytes, Single
			// is read as an eight-byte double, and strings use BinaryReader's length-prefixed
			// form. A byte that names no handled tag throws after only that byte has been read,
			// and a short stream raises EndOfStreamException from the reader.
			TypedValue d = new TypedValue((TypeCode)reader.ReadByte());

			switch (d.TypeCode) {
				case TypeCode.Boolean:
					d.BoolValue = reader.ReadBoolean();
					break;
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.Int32:
					d.Int32Value = reader.ReadInt32();
					break;
				case TypeCode.Byte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
					d.UInt32Value = reader.ReadUInt32();
					break;
				case TypeCode.Int64:
					d.Int64Value = reader.ReadInt64();
					break;
				case TypeCode.UInt64:
					d.UInt64Value = reader.ReadUInt64();
					break;
				case TypeCode.String:
					d.StringValue = reader.ReadString();
					break;
				case TypeCode.Single:
				case TypeCode.Double:
					d.DoubleValue = reader.ReadDouble();
					break;
				default:
					throw new ArgumentException("Type not supported " + d.TypeCode);
			}

			return d;
		}

		/// <summary>
		/// Deserialize.
		/// </summary>
		/// <param name="bytes">Serialized value as a byte array.</param>
		/// <returns>An instance of TypedValue.</returns>
		public static TypedValue Deserialize(byte[] bytes) {
			// Wraps the array in a stream and decodes one value from its start; any bytes after
			// that first value are ignored.
			using (MemoryStream ms = new MemoryStream(bytes)) {
				BinaryReader reader = new BinaryReader(ms);
				return Deserialize(reader);
			}
		}

		/// <summary>
		/// Serialize to a binary writer.
		/// </summary>
		/// <param name="writer">Binary writer.</param>
		public void Serialize(BinaryWriter writer) {
			// Writes the tag as one byte, then the storage field in BinaryWriter's little-endian
			// form. An Int16 value 5 takes five bytes, the tag byte followed by 05 00 00 00, and a
			// Double or Single takes nine. A string is written with a length prefix, and a null
			// StringValue makes BinaryWriter.Write throw ArgumentNullException.
			writer.Write((byte)TypeCode);

			switch (TypeCode) {
				case TypeCode.Boolean:
					writer.Write(BoolValue);
					break;
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.Int32:
					writer.Write(Int32Value);
					break;
				case TypeCode.Byte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
					writer.Write(UInt32Value);
					break;
				case TypeCode.Int64:
					writer.Write(Int64Value);
					break;
				case TypeCode.UInt64:
					writer.Write(UInt64Value);
					break;
				case TypeCode.String:
					writer.Write(StringValue);
					break;
				case TypeCode.Single:
				case TypeCode.Double:
					writer.Write(DoubleValue);
					break;
				default:
					throw new ArgumentException("Type not supported " + TypeCode);
			}
		}

		/// <summary>
		/// Serialize.
		/// </summary>
		/// <returns>Serialized value.</returns>
		public byte[] Serialize() {
			// Starts with a small buffer that grows as needed. The length is cut to the writer's
			// position and the writer is flushed before ToArray copies the stream, so the result
			// holds exactly the bytes Serialize wrote, ready for Deserialize(byte[]).
			using (MemoryStream ms = new MemoryStream(32)) {
				BinaryWriter writer = new BinaryWriter(ms);
				Serialize(writer);
				writer.BaseStream.SetLength(writer.BaseStream.Position);
				writer.Flush();

				return ms.ToArray();
			}
		}

		/// <summary>
		/// Resolve type code from the string.
		/// </summary>
		/// <param name="typeCodeName">Type string.</param>
		/// <returns>Type code.</returns>
		public static TypeCode ResolveTypeCode(string typeCodeName) {
			// Names are matched ordinally against TypeCode names, so case matters and "double" is
			// rejected. String is not in the list, so only Boolean and the numeric tags can be
			// resolved. An empty name and an unknown one are both reported with
			// ArgumentNullException naming the parameter "type".
			if (typeCodeName == null || typeCodeName.Length == 0) {
				throw new ArgumentNullException("type", "Type attribute cannot be empty");
			}
			if (typeCodeName.Equals("Double", StringComparison.Ordinal)) return TypeCode.Double;
			if (typeCodeName.Equals("Single", StringComparison.Ordinal)) return TypeCode.Single;
			if (typeCodeName.Equals("Boolean", StringComparison.Ordinal)) return TypeCode.Boolean;
			if (typeCodeName.Equals("Int64", StringComparison.Ordinal)) return TypeCode.Int64;
			if (typeCodeName.Equals("UInt64", StringComparison.Ordinal)) return TypeCode.UInt64;
			if (typeCodeName.Equals("Int32", StringComparison.Ordinal)) return TypeCode.Int32;
			if (typeCodeName.Equals("Int16", StringComparison.Ordinal)) return TypeCode.Int16;
			if (typeCodeName.Equals("SByte", StringComparison.Ordinal)) return TypeCode.SByte;
			if (typeCodeName.Equals("UInt32", StringComparison.Ordinal)) return TypeCode.UInt32;
			if (typeCodeName.Equals("UInt16", StringComparison.Ordinal)) return TypeCode.UInt16;
			if (typeCodeName.Equals("Byte", StringComparison.Ordinal)) return TypeCode.Byte;
			throw new ArgumentNullException("type", "Invalid 'type' attribute: " + typeCodeName);
		}

		/// <summary>
		/// Check is type is numeric.
		/// </summary>
		/// <param name="typeCode">Type code.</param>
		/// <returns>True if type is numeric, false otherwise.</returns>
		public static bool IsNumeric(TypeCode typeCode) {
			// Boolean counts as numeric here, which lets the Optimistic conversion move values
			// between bool and number tags; String, Char, Decimal and every other tag return
			// false.
			switch (typeCode) {
				case TypeCode.Boolean:
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
					return true;
					
				default:
					return false;
			}
		}

		/// <summary>
		/// Get a storage type equivalent for the type code.
		/// </summary>
		/// <param name="typeCode">Type code.</param>
		/// <returns>Storage type equivalent.</returns>
		public static TypeCode GetStorageType(TypeCode typeCode) {
			// Maps a tag to the tag of the field that holds it: Int16 maps to Int32, Byte to
			// UInt32 and Single to Double, while Boolean, String, Int64 and UInt64 map to
			// themselves. Any other tag, Decimal and Empty included, gives TypeCode.Object.
			if (IsInt81632(typeCode)) return TypeCode.Int32;

			if (IsUInt81632(typeCode)) return TypeCode.UInt32;

			if (typeCode == TypeCode.Double || typeCode == TypeCode.Single) return TypeCode.Double;

			if 	(typeCode == TypeCode.String || typeCode == TypeCode.Boolean || typeCode == TypeCode.Int64 || typeCode == TypeCode.UInt64) return typeCode;

			return TypeCode.Object;
		}

		/// <summary>
		/// Check if the type code represents <c>Int81632</c>.
		/// </summary>
		/// <param name="typeCode">Type code.</param>
		/// <returns>True if the type code represents <c>Int81632</c>, false otherwise.</returns>
		public static bool IsInt81632(TypeCode typeCode) {
			// These are the signed tags that share Int32Value; Int64 is left out because it has
			// its own field.
			switch (typeCode) {
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.Int32:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Check if the type code represents <c>UInt81632</c>.
		/// </summary>
		/// <param name="typeCode">Type code.</param>
		/// <returns>True if the type code represents <c>UInt81632</c>, false otherwise.</returns>
		public static bool IsUInt81632(TypeCode typeCode) {
			// These are the unsigned tags that share UInt32Value; UInt64 has its own field.
			switch (typeCode) {
				case TypeCode.Byte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Convert to int32.
		/// </summary>
		/// <returns>Int32 converted value.</returns>
		public int ToInt() {
			// Reads the field for the current tag and returns it through an explicit cast.
			// Floating values are truncated toward zero, so 2.9 gives 2 and -2.7 gives -2. Boolean
			// gives 1 or 0, and String throws InvalidCastException instead of parsing.
			switch (TypeCode) {
				case TypeCode.Boolean:
					return (BoolValue == false)? 0 : 1;
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.Int32:
					return Int32Value;
				case TypeCode.Byte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
					return (int)UInt32Value;
				case TypeCode.Int64:
					return (int) Int64Value;
				case TypeCode.UInt64:
					return (int)UInt64Value;
				case TypeCode.String:
					throw new InvalidCastException("Conversion not supported " + TypeCode);
				case TypeCode.Single:
				case TypeCode.Double:
					return (int)DoubleValue;
				default:
					throw new InvalidCastException("Type not supported " + TypeCode);
			}
		}

		/// <summary>
		/// Convert to int64.
		/// </summary>
		/// <returns>Int64 converted value.</returns>
		public Int64 ToInt64() {
			// The signed and unsigned 32-bit fields widen without loss. UInt64 and floating values
			// go through explicit casts, the floating ones truncating toward zero, so 1e3 gives
			// 1000 and 7.8 gives 7.
			switch (TypeCode) {
				case TypeCode.Boolean:
					return (BoolValue == false) ? 0 : 1;
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.Int32:
					return Int32Value;
				case TypeCode.Byte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
					return UInt32Value;
				case TypeCode.Int64:
					return Int64Value;
				case TypeCode.UInt64:
					return (Int64)UInt64Value;
				case TypeCode.String:
					throw new InvalidCastException("Conversion not supported " + TypeCode);
				case TypeCode.Single:
				case TypeCode.Double:
					return (Int64)DoubleValue;
				default:
					throw new InvalidCastException("Type not supported " + TypeCode);
			}
		}

		/// <summary>
		/// Convert to uint32.
		/// </summary>
		/// <returns>UInt32 converted value.</returns>
		public uint ToUInt() {
			// Follows ToInt for an unsigned 32-bit result: booleans give 1 or 0, the unsigned
			// small tags return UInt32Value directly, other fields go through explicit casts, and
			// String throws.
			switch (TypeCode) {
				case TypeCode.Boolean:
					return (BoolValue == false) ? (uint)0 : (uint)1;
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.Int32:
					return (uint)Int32Value;
				case TypeCode.Byte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
					return UInt32Value;
				case TypeCode.Int64:
					return (uint) Int64Value;
				case TypeCode.UInt64:
					return (uint)UInt64Value;
				case TypeCode.String:
					throw new InvalidCastException("Conversion not supported " + TypeCode);
				case TypeCode.Single:
				case TypeCode.Double:
					return (uint)DoubleValue;
				default:
					throw new InvalidCastException("Type not supported " + TypeCode);
			}
		}

		/// <summary>
		/// Convert to uint64.
		/// </summary>
		/// <returns>UInt64 converted value.</returns>
		public UInt64 ToUInt64() {
			// Boolean yields 0 or 1 (the ushort literals widen to ulong), UInt32Value widens
			// without loss, and the other integer and floating fields pass through explicit casts;
			// String throws.
			switch (TypeCode) {
				case TypeCode.Boolean:
					return (BoolValue == false) ? (ushort)0 : (ushort)1;
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.Int32:
					return (ulong)Int32Value;
				case TypeCode.Byte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
					return UInt32Value;
				case TypeCode.Int64:
					return (ulong) Int64Value;
				case TypeCode.UInt64:
					return UInt64Value;
				case TypeCode.String:
					throw new InvalidCastException("Conversion not supported " + TypeCode);
				case TypeCode.Single:
				case TypeCode.Double:
					return (ulong)DoubleValue;
				default:
					throw new InvalidCastException("Type not supported " + TypeCode);
			}
		}

		/// <summary>
		/// Convert to double.
		/// </summary>
		/// <returns>Double converted value.</returns>
		public double ToDouble() {
			// Every integer field widens implicitly to double. Int64 and UInt64 values above 2^53
			// may lose low digits in that step, so 9007199254740993 becomes 9007199254740992.
			// Single values come back as the widened double already stored.
			switch (TypeCode) {
				case TypeCode.Boolean:
					return (BoolValue == false) ? 0 : 1;
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.Int32:
					return Int32Value;
				case TypeCode.Byte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
					return UInt32Value;
				case TypeCode.Int64:
					return Int64Value;
				case TypeCode.UInt64:
					return UInt64Value;
				case TypeCode.String:
					throw new InvalidCastException("Conversion not supported " + TypeCode);
				case TypeCode.Single:
				case TypeCode.Double:
					return DoubleValue;
				default:
					throw new InvalidCastException("Type not supported " + TypeCode);
			}
		}

		/// <summary>
		/// Convert to bool.
		/// </summary>
		/// <returns>Bool converted value.</returns>
		public bool ToBool() {
			// Any non-zero stored number is true and zero is false. For floating values both 0.0
			// and -0.0 give false, and NaN gives true because NaN != 0 holds. String throws rather
			// than parsing text such as "True".
			switch (TypeCode) {
				case TypeCode.Boolean:
					return BoolValue;
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.Int32:
					return (Int32Value != 0);
				case TypeCode.Byte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
					return (UInt32Value != 0);
				case TypeCode.Int64:
					return (Int64Value != 0);
				case TypeCode.UInt64:
					return (UInt64Value != 0);
				case TypeCode.String:
					throw new InvalidCastException("Conversion not supported " + TypeCode);
				case TypeCode.Single:
				case TypeCode.Double:
					return (DoubleValue != 0);
				default:
					throw new InvalidCastException("Type not supported " + TypeCode);
			}
		}

		/// <summary>
		/// Convert to string.
		/// </summary>
		/// <returns>Converted value to string in "invariant" culture.</returns>
		public override string ToString() {
			// Only floating values are formatted with the invariant culture, so 1.5 always prints
			// as "1.5". Integer fields and booleans use their default ToString, and booleans give
			// "True" or "False".
			switch (TypeCode) {
				case TypeCode.Boolean:
					return BoolValue.ToString();
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.Int32:
					return Int32Value.ToString();
				case TypeCode.Byte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
					return UInt32Value.ToString();
				case TypeCode.Int64:
					return Int64Value.ToString();
				case TypeCode.UInt64:
					return UInt64Value.ToString();
				case TypeCode.String:
					return StringValue.ToString();
				case TypeCode.Single:
				case TypeCode.Double:
					return DoubleValue.ToString(CultureInfo.InvariantCulture);
				default:
					throw new ArgumentException("Type not supported: " + TypeCode);
			}
		}

		/// <summary>
		/// Parse string value to a value of a give type code.
		/// </summary>
		/// <param name="typeCode">Target type code.</param>
		/// <param name="value">String value.</param>
		/// <returns>An instance of a TypedValue.</returns>
		public static TypedValue FromString(TypeCode typeCode, string value) {
			// Builds an empty value with the target tag and parses into its storage field, with
			// one parse per storage group, so SByte, Int16 and Int32 all go through int.Parse.
			// Floating text is read with NumberStyles.Any and the invariant culture, so "1,234.5"
			// gives 1234.5 and "1e3" gives 1000, matching what ToString writes. bool.Parse ignores
			// case, so "true" and "True" both work.
			TypedValue cv = new TypedValue(typeCode);

			try {
				switch (typeCode) {
					case TypeCode.Boolean:
						cv.BoolValue = bool.Parse(value);
						break;
					case TypeCode.SByte:
					case TypeCode.Int16:
					case TypeCode.Int32:
						cv.Int32Value = int.Parse(value);
						break;
					case TypeCode.Byte:
					case TypeCode.UInt16:
					case TypeCode.UInt32:
						cv.UInt32Value = uint.Parse(value);
						break;
					case TypeCode.Int64:
						cv.Int64Value = Int64.Parse(value);
						break;
					case TypeCode.UInt64:
						cv.UInt64Value = UInt64.Parse(value);
						break;
					case TypeCode.String:
						cv.StringValue = value;
						break;
					case TypeCode.Single:
					case TypeCode.Double:
						cv.DoubleValue = double.Parse(value, NumberStyles.Any, CultureInfo.InvariantCulture);
						break;
					default:
						cv = null;
						break;
				}
			}
			catch (Exception) {
				// Every parse failure, a null string for a non-String tag included, is rethrown as
				// ArgumentException, so callers see one exception type whatever the parser raised.
				// A String tag stores the text as given, null included.
				throw new ArgumentException(String.Format("Cannot parse value {0} to {1}", value, typeCode));
			}

			// The unsupported-tag case sets cv to null inside the switch and is reported here,
			// outside the try, so its message names the type rather than a parse failure.
			if (cv == null) {
				throw new ArgumentException("Type not supported: " + typeCode);
			}

			return cv;
		}

		/// <summary>
		/// Convert boolean value to target type code.
		/// </summary>
		/// <param name="typeCode">Target type code.</param>
		/// <param name="value">Boolean value.</param>
		/// <returns>An instance of a TypedValue.</returns>
		public static TypedValue FromBool(TypeCode typeCode, bool value) {
			// Maps true to 1 and false to 0 in the target field, and a Boolean target stores the
			// flag as it is. Unlike FromString, an unsupported target such as String returns null
			// instead of throwing, so callers must check the result.
			TypedValue cv = new TypedValue(typeCode);

			switch (typeCode) {
				case TypeCode.Boolean:
					cv.BoolValue = value;
					break;
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.Int32:
					cv.Int32Value = value ? 1 : 0;
					break;
				case TypeCode.Byte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
					cv.UInt32Value = (uint)(value ? 1 : 0);
					break;
				case TypeCode.Int64:
					cv.Int64Value = (Int64)(value ? 1 : 0);
					break;
				case TypeCode.UInt64:
					cv.UInt64Value = (UInt64)(value ? 1 : 0);
					break;
				case TypeCode.Single:
				case TypeCode.Double:
					cv.DoubleValue = value ? 1 : 0;
					break;
				default:
					cv = null;
					break;
			}

			return cv;
		}

		/// <summary>
		/// Convert integer or decimal value into a boolean.
		/// </summary>
		/// <param name="value">Integer or decimal value.</param>
		/// <returns>An instance of a TypedValue converted to a boolean type.</returns>
		public static TypedValue BooleanFromIntegerOrDecimal(object value) {
			// Accepts only bool, decimal and the eight integer types, and any non-zero value, 0.5m
			// included, becomes true. Float and double are rejected with ArgumentException, and a
			// null argument makes value.GetType() throw NullReferenceException. The result always
			// carries the Boolean tag.
			TypedValue cv = new TypedValue(TypeCode.Boolean);

			if (value is decimal) {
				cv.BoolValue = (((decimal)value) != 0) ? true : false;
			}
			else if (value is bool) {
				cv.BoolValue = (bool) value;
			}
			else if (value is byte) {
				cv.BoolValue = (((byte)value) != 0) ? true : false;
			}
			else if (value is sbyte) {
				cv.BoolValue = (((sbyte)value) != 0) ? true : false;
			}
			else if (value is short) {
				cv.BoolValue = (((short)value) != 0) ? true : false;
			}
			else if (value is ushort) {
				cv.BoolValue = (((ushort)value) != 0) ? true : false;
			}
			else if (value is int) {
				cv.BoolValue = (((int)value) != 0) ? true : false;
			}
			else if (value is uint) {
				cv.BoolValue = (((uint)value) != 0) ? true : false;
			}
			else if (value is long) {
				cv.BoolValue = (((long)value) != 0) ? true : false;
			}
			else if (value is ulong) {
				cv.BoolValue = (((ulong)value) != 0) ? true : false;
			}
			else {
				throw new ArgumentException("BooleanFromIntegerOrDecimal: type not supported: " + value.GetType());
			}

			return cv;
		}

		/// <summary>
		/// Convert a typed value to a CLR object.
		/// </summary>
		/// <returns>An object corresponding to TypedValue.</returns>
		public object ToObject() {
			// Reverses InitializeFromObject by casting the shared storage field back to the CLR
			// type named by the tag. An Int16 value returns a boxed short and a Single returns a
			// boxed float, so Equals against the result matches by exact type. A value built from
			// a decimal comes back as a double.
			switch (TypeCode) {
				case TypeCode.Boolean:
					return BoolValue;
				case TypeCode.Int32:
					return Int32Value;
				case TypeCode.Int16:
					return (short)Int32Value;
				case TypeCode.SByte:
					return (sbyte)Int32Value;
				case TypeCode.UInt32:
					return UInt32Value;
				case TypeCode.UInt16:
					return (ushort)UInt32Value;
				case TypeCode.Byte:
					return (byte)UInt32Value;
				case TypeCode.Int64:
					return Int64Value;
				case TypeCode.UInt64:
					return UInt64Value;
				case TypeCode.String:
					return StringValue;
				case TypeCode.Double:
					return DoubleValue;
				case TypeCode.Single:
					return (float)DoubleValue;
				default:
					throw new ArgumentException("Type not supported " + TypeCode);
			}
		}
	}
#if !SILVERLIGHT
	// The Silverlight MisaLio.Common (010) takes TypedValue from this file and holds these two enums itself.
	/// <summary>
	/// ItemStatusCode specifies the status of the data value according to OPC DA 2.05a specification.
	/// </summary>
	public enum ItemStatusCode : byte {
		/// <summary>
		/// 0: DataSource Error: A device or other type of error has occurred in trying to determine the actual value and/or quality to place in the cache. The associated value should be ignored.
		/// </summary>
		DataSourceError = 0,

		/// <summary>
		/// 1:  Good quality, no special conditions
		/// </summary>
		Good = 1,

		/// <summary>
		/// 2: Good quality, but some additional informational state info is available.
		/// </summary>
		GoodWithError = 2,

		/// <summary>
		/// 3: A cache value has not yet been established for the associated item. Any associated value for this quality should be ignored.
		/// </summary>
		NotInitialized = 3,

		/// <summary>
		/// 4: The value has been reset and is waiting for the first update from the server before being initialized.
		/// </summary>
		DataSourceReset = 4,

		/// <summary>
		/// 5: A data type mismatch was detected. The client asked for a type that cannot be converted from the canonicalDataType of the item.
		/// </summary>
		TypeMismatch = 5,

		Warning = GoodWithError,
		Bad = DataSourceError,
		Ok = Good,
		BadPending = GoodWithError,
		GoodNoData = NotInitialized,
		NotFound = DataSourceError,
		LastKnownData = DataSourceReset,
		CommunicationErrorNoLastKnownValue = NotInitialized,
		Comm_Failure = DataSourceError,
		Stale = GoodWithError,
		Faulted = DataSourceError,
		Reset = DataSourceReset,
		Configuring = NotInitialized,
		ConnectionBad = DataSourceError,
		Pending = NotInitialized,
		Uncertain = GoodWithError,
		Error = DataSourceError
	}
	/// <summary>
	/// Typed value conversion mode.
	/// </summary>
	public enum TypedValueConversion {
		/// <summary>
		/// Strict.
		/// </summary>
		Strict = 0, 
		/// <summary>
		/// StorageAware.
		/// </summary>
		StorageAware = 1, 
		/// <summary>
		/// Optimistic.
		/// </summary>
		Optimistic = 2
	}
#endif
}
