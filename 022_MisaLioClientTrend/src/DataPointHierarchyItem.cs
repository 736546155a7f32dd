using MisaLio.Common.Dto.History;
using System;

namespace MisaLio.Client.Trend 
{
    public class DataPointHierarchyItem
    {
        private String m_Title;
        private Guid m_Id;
        private Boolean m_IsDataPoint;
        private DataPointHierarchyItemCollection m_Items;

        /// <summary>
        /// The title of the data point or area
        /// </summary>
        public String Title {
            get { return m_Title; }
            set { m_Title = value; }
        }
        
        /// <summary>
        /// The database ID
        /// </summary>
        public Guid Id {
            get { return m_Id; }
            set { m_Id = value; }
        }
        
        /// <summary>
        /// Whether the item is a data point or not
        /// </summary>
        public Boolean IsDataPoint {
            get { return m_IsDataPoint; }
            set { m_IsDataPoint = value; }
        }

        /// <summary>
        /// A collection of sub-areas or data points
        /// </summary>
        public DataPointHierarchyItemCollection Items {
            get { return m_Items; }
            set { m_Items = value; }
        }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public DataPointHierarchyItem()
        {
            this.Id = Guid.Empty;
            this.Title = String.Empty;
            this.IsDataPoint = true;
            this.Items = new DataPointHierarchyItemCollection();
        }
        
        /// <summary>
        /// Use this constructor when passing in a data point definition
        /// </summary>
        /// <param name="dataPointDefinition">Definition of a data point</param>
        public DataPointHierarchyItem(DataPointDefinitionItem dataPointDefinition)
        {
            this.Id = dataPointDefinition.Id;
            this.Title = dataPointDefinition.Description;
            this.IsDataPoint = true;
            this.Items = new DataPointHierarchyItemCollection();
        }

        /// <summary>
        /// Use this constructor when passing in an area definition
        /// </summary>
        /// <param name="areaDefinitionItem">Definition of an area</param>
        public DataPointHierarchyItem(AreaDefinitionItem areaDefinitionItem)
        {
            this.Id = areaDefinitionItem.Id;
            this.Title = areaDefinitionItem.Name;
            this.IsDataPoint = false;
            this.Items = new DataPointHierarchyItemCollection();

            // Recurse through and add all the data points
            foreach (DataPointDefinitionItem dataPointDefinition in areaDefinitionItem.DataPoints)
                this.Items.Add(new DataPointHierarchyItem(dataPointDefinition));

            foreach (AreaDefinitionItem childAreaDefinition in areaDefinitionItem.Areas)
                this.Items.Add(new DataPointHierarchyItem(childAreaDefinition));
        }
    }
}
