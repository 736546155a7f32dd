/*
 * Synchronous read and write responses, each written with presence flags: a boolean comes before
 * every optional field, and the field follows only when the flag is true. Deserialize reads each
 * flag and then its field, in the same order that Serialize wrote them.
 */
using System.IO;
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData
{
   #region Synchronous Read and Write

   [DataContract]
   public class SyncReadResponseItem : SerializableItem<SyncReadResponseItem>
   {
      [DataMember]
      public TypedValue Value;

      [DataMember]
      public string ErrorDescription;

      #region Serialization

      public override void Deserialize(BinaryReader reader)
      {
         bool exists = reader.ReadBoolean();

         // A false flag leaves the field untouched, so a reused instance keeps its earlier value.
         if (exists)
         {
            Value = TypedValue.Deserialize(reader);
         }

         exists = reader.ReadBoolean();

         if (exists)
         {
            ErrorDescription = reader.ReadString();
         }
      }

      public override void Serialize(BinaryWriter writer)
      {
         bool exists = Value != null;
         writer.Write(exists);

         if (exists)
         {
            Value.Serialize(writer);
         }

         // An empty description is treated as absent, so "" is read back as null.
         exists = !string.IsNullOrEmpty(ErrorDescription);
         writer.Write(exists);

         if (exists)
         {
            writer.Write(ErrorDescription);
         }

      }

      #endregion
   }

   [DataContract]
   public class SyncWriteResponseItem : SerializableItem<SyncWriteResponseItem>
   {
      [DataMember]
      public string ErrorDescription;

      #region Serialization

      public override void Deserialize(BinaryReader reader)
      {
         bool exists = reader.ReadBoolean();

         if (exists)
         {
            ErrorDescription = reader.ReadString();
         }
      }

      public override void Serialize(BinaryWriter writer)
      {
         // Same rule as the read response: null and empty both write false and read back as null.
         bool exists = !string.IsNullOrEmpty(ErrorDescription);
         writer.Write(exists);

         if (exists)
         {
            writer.Write(ErrorDescription);
         }
      }

      #endregion
   }

   #endregion
}
