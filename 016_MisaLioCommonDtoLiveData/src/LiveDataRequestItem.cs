/*
 * Carries one live-data request (an id, a data source name, a template name and optional
 * name/value template parameters) and writes it to or reads it from a binary stream. Serialize and
 * Deserialize must keep the same order: 16 Guid bytes, two length-prefixed strings, a 32-bit
 * parameter count, then key/value string pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData
{
    [DataContract]
    public class LiveDataRequestItem : SerializableItem<LiveDataRequestItem>
    {
        [DataMember]
        public Guid Id;

        [DataMember]
        public string DataSourceName;

        [DataMember]
        public string TemplateName;

        [DataMember]
        public List<KeyValuePair<string, string>> TemplateParameters;

        public override void Deserialize(BinaryReader reader)
        {
            // get the transaction id
            Id = new Guid(reader.ReadBytes(16));

            DataSourceName = reader.ReadString();

            TemplateName = reader.ReadString();

            // get the template parameters
            int templateParametersCount = reader.ReadInt32();
            // With a count of zero or less the list is not assigned, so it stays as it was before
            // (null on a new instance).
            if(templateParametersCount > 0)
            {
                TemplateParameters = new List<KeyValuePair<string, string>>();
                for(int i = 0; i < templateParametersCount; ++i)
                    TemplateParameters.Add(new KeyValuePair<string, string>(reader.ReadString(), reader.ReadString()));
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(Id.ToByteArray());
            writer.Write(DataSourceName);
            writer.Write(TemplateName);

            // put the template parameters
            if(TemplateParameters == null)
                writer.Write(0);
            else
            {
                // A null list and an empty one both write count 0, so both read back as null on a
                // new instance.
                writer.Write(TemplateParameters.Count);
                foreach(var p in TemplateParameters)
                {
                    writer.Write(p.Key);
                    writer.Write(p.Value);
                }
            }
        }
    };
}
