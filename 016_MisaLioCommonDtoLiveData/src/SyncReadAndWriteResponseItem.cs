/*
 * Carries the results of synchronous reads and writes in a binary form where each optional field
 * follows a boolean presence flag. A read result holds a typed value and an error text; a write
 * result holds only an error text. Deserialize must read flags and fields in the same order that
 * Serialize writes them.
 */
using System.IO;
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData
{
    /// <summary>
    /// For read operations only
    /// </summary>
    [DataContract]
    public class SyncReadResponseItem : SerializableItem<SyncReadResponseItem>
    {
        [DataMember]
        public TypedValue Value;

        [DataMember]
        public string ErrorDescription;

        public override void Deserialize(BinaryReader reader)
        {
            // Fields whose flag is false are not assigned and keep their prior values.
            bool hasValue = reader.ReadBoolean();
            if(hasValue)
                Value = TypedValue.Deserialize(reader);

            bool hasErrorDescription = reader.ReadBoolean();
            if(hasErrorDescription)
                ErrorDescription = reader.ReadString();
        }

        public override void Serialize(BinaryWriter writer)
        {
            // A null value writes only a false flag; otherwise Value.Serialize writes the value's
            // own bytes.
            bool hasValue = Value != null;
            writer.Write(hasValue);
            if(hasValue)
                Value.Serialize(writer);

            // An empty error text is written as absent, so it reads back as null.
            bool hasErrorDescription = !string.IsNullOrEmpty(ErrorDescription);
            writer.Write(hasErrorDescription);
            if(hasErrorDescription)
                writer.Write(ErrorDescription);            
        }
    }

    /// <summary>
    /// For write operations only
    /// </summary>
    [DataContract]
    public class SyncWriteResponseItem : SerializableItem<SyncWriteResponseItem>
    {
        [DataMember]
        public string ErrorDescription;

        public override void Deserialize(BinaryReader reader)
        {
            bool hasErrorDescription = reader.ReadBoolean();
            if (hasErrorDescription)
                ErrorDescription = reader.ReadString();
        }

        public override void Serialize(BinaryWriter writer)
        {
            bool hasErrorDescription = !string.IsNullOrEmpty(ErrorDescription);
            writer.Write(hasErrorDescription);
            if (hasErrorDescription)
                writer.Write(ErrorDescription);
        }
    }
}
