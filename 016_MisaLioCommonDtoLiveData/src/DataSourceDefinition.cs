using System.IO;
using System.Runtime.Serialization;

namespace MisaLio.Common.Dto.LiveData
{
    /// <summary>
    /// This is an entity used to communicate template definitions, i.e. real-time data items potentially 
    /// produced/retrieved/accessed by the publishing component
    /// </summary>
    public class DataSourceDefinition : SerializableItem<DataSourceDefinition>
    {
        [DataMember]
        public TemplateDefinitionList TemplateDefinitions = new TemplateDefinitionList();

        [DataMember]
        public string Name;

        public override void Deserialize(BinaryReader reader)
        {
            // deserialize the id
            Name = reader.ReadString();

            // deserialize the definitions
            TemplateDefinitions.Deserialize(reader);
        }

        public override void Serialize(BinaryWriter writer)
        {
            // serialize the id
            writer.Write(Name);

            // serialize the items' definitions
            TemplateDefinitions.Serialize(writer);
        }

        public override string ToString() { return Name; }
    };
}
