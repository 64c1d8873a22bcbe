namespace torneTec.Veos.Common.Components.DataLogger.Internal.MetaData
{
    using System;
    using System.Xml.Serialization;

    using torneTec.Veos.Common.Components.DataLogger.MetaData;

    /// <summary>
    /// Stores the SystemDesk meta data of a simulation system.
    /// </summary>
    public class SystemDeskMetaDataSimulationSystem : ISystemDeskMetaDataSimulationSystem
    {
        #region ISystemDeskMetaDataSimulationSystem Members

        /// <summary>
        /// Gets or sets the system virtual processing units.
        /// </summary>
        /// <value>The Vpus.</value>
        [XmlIgnore]
        public ISystemDeskMetaDataVpu[] Vpus { get; set; }

        /// <summary>
        /// Gets or sets the name of the author.
        /// </summary>
        /// <value>The name of the author.</value>
        [XmlElement("ca")]
        public string AuthorName { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [XmlElement("cb")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the name of the simulation system.
        /// </summary>
        /// <value>The name of the system.</value>
        [XmlElement("cc")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the system virtual processing units.
        /// </summary>
        /// <value>The Vpus.</value>
        [XmlElement("cd")]
        public SystemDeskMetaDataVpu[] VpusClass
        {
            get
            {
                // The serializer sees Vpus only through this cast; an array of another element
                // type gives null and element cd is left out.
                return Vpus as SystemDeskMetaDataVpu[];
            }

            set
            {
                // Setting the concrete array fills the interface property, so XML reading and code
                // use the same array.
                Vpus = value;
            }
        }

        /// <summary>
        /// Gets or sets the system unique identifier.
        /// </summary>
        /// <value>The system unique identifier.</value>
        [XmlElement("ce")]
        public Guid ARSystemId { get; set; }

        /// <summary>
        /// Generates Vpus.
        /// </summary>
        /// <param name="count">The count.</param>
        /// <returns></returns>
        public ISystemDeskMetaDataVpu[] GenerateVpus(int count)
        {
            // Created with the concrete element type so VpusClass can cast it for serialization.
            ISystemDeskMetaDataVpu[] newArray = new SystemDeskMetaDataVpu[count];
            for (int counter = 0; counter < count; counter++)
            {
                // Slots are prefilled so callers can set fields directly; zero yields an empty
                // array.
                newArray[counter] = new SystemDeskMetaDataVpu();
            }

            return newArray;
        }
        #endregion
    }
}
