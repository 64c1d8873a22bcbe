namespace torneTec.Veos.Common.Components.DataLogger.Internal.MetaData
{
    using System;
    using System.Xml.Serialization;

    using torneTec.Veos.Common.Components.DataLogger.MetaData;

    /// <summary>
    /// Stores the SystemDesk meta data of a result.
    /// </summary>
    public class SystemDeskMetaDataResult : ISystemDeskMetaDataResult
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemDeskMetaDataResult"/> class.
        /// </summary>
        public SystemDeskMetaDataResult()
        {
            // A new result starts as not persistent and bound to no simulation until the caller
            // sets these.
            this.IsPersistent = false;
            this.SimulationId = Guid.Empty;

            //SystemDesk stuff
            this.Name = string.Empty;
            // Id stays Guid.Empty until the caller assigns one, so an empty id marks an unassigned
            // result.
            this.Id = Guid.Empty;
            this.IsSystemDeskResult = true;
            // Configuration and SimulationSystem start null; the serializer then omits elements af
            // and ag until they are generated and assigned.
            this.SimulationSystem = null;
            this.Configuration = null;
            this.Description = string.Empty;
            // DateTime is nullable and ignored by the serializer, so an unset time is neither
            // written nor read back.
            this.DateTime = null;
            this.AuthorName = string.Empty;
        }
        #endregion

        #region ISystemDeskMetaDataResult Members

        /// <summary>
        /// Gets or sets the name of the author.
        /// </summary>
        /// <value>The name of the author.</value>
        [XmlIgnore]
        public string AuthorName { get; set; }

        /// <summary>
        /// Gets or sets the date time.
        /// </summary>
        /// <value>The date time.</value>
        [XmlIgnore]
        public DateTime? DateTime { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [XmlIgnore]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        /// <value>The configuration.</value>
        [XmlIgnore]
        public ISystemDeskMetaDataConfiguration Configuration { get; set; }

        /// <summary>
        /// Gets or sets the simulation system.
        /// </summary>
        /// <value>The simulation system.</value>
        [XmlIgnore]
        public ISystemDeskMetaDataSimulationSystem SimulationSystem { get; set; }

        /// <summary>
        /// Gets or sets the measurements folder.
        /// </summary>
        /// <value>The measurements folder.</value>
        [XmlIgnore]
        public ISystemDeskMetaDataMeasurementsFolder[] MeasurementsFolder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is system desk result.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is system desk result; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsSystemDeskResult { get; set; }

        /// <summary>
        /// Gets or sets the result unique identifier.
        /// </summary>
        /// <value>The result unique identifier.</value>
        [XmlElement("ad")]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the measurement file.
        /// </summary>
        /// <value>The name of the measurement file.</value>
        [XmlElement("ae")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        /// <value>The configuration.</value>
        [XmlElement("af")]
        public SystemDeskMetaDataConfiguration ConfigurationClass
        {
            get
            {
                // Exposes the interface property to the serializer as the concrete type; any other
                // implementation reads as null and is left out of the XML.
                return Configuration as SystemDeskMetaDataConfiguration;
            }

            set
            {
                // Deserialization goes through this setter, so the interface property is filled
                // when XML is read.
                Configuration = value;
            }
        }

        /// <summary>
        /// Gets or sets the simulation system.
        /// </summary>
        /// <value>The simulation system.</value>
        [XmlElement("ag")]
        public SystemDeskMetaDataSimulationSystem SimulationSystemClass
        {
            get
            {
                // Same pattern as ConfigurationClass: only SystemDeskMetaDataSimulationSystem
                // instances reach the XML.
                return SimulationSystem as SystemDeskMetaDataSimulationSystem;
            }

            set
            {
                SimulationSystem = value;
            }
        }

        /// <summary>
        /// Gets or sets the measurements folder.
        /// </summary>
        /// <value>The measurements folder.</value>
        [XmlElement("ah")]
        public SystemDeskMetaDataMeasurementsFolder[] MeasurementsFolderClass
        {
            get
            {
                // The array cast succeeds only when the array was created with the concrete
                // element type, as GenerateMeasurementsFolder does.
                return MeasurementsFolder as SystemDeskMetaDataMeasurementsFolder[];
            }

            set
            {
                MeasurementsFolder = value;
            }
        }

        /// <summary>
        /// Gets or sets the simulation id.
        /// </summary>
        /// <value>The simulation id.</value>
        [XmlElement("ai")]
        public Guid SimulationId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is persistent.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is persistent; otherwise, <c>false</c>.
        /// </value>
        [XmlElement("aj")]
        public bool IsPersistent { get; set; }

        /// <summary>
        /// Generates the configuration.
        /// </summary>
        /// <returns></returns>
        public ISystemDeskMetaDataConfiguration GenerateConfiguration()
        {
            return new SystemDeskMetaDataConfiguration();
        }

        /// <summary>
        /// Generates the simulation system.
        /// </summary>
        /// <returns></returns>
        public ISystemDeskMetaDataSimulationSystem GenerateSimulationSystem()
        {
            return new SystemDeskMetaDataSimulationSystem();
        }
        
        /// <summary>
        /// Generates the measurements folder.
        /// </summary>
        /// <param name="count">The count.</param>
        /// <returns></returns>
        public ISystemDeskMetaDataMeasurementsFolder[] GenerateMeasurementsFolder(int count)
        {
            // The concrete element type is what lets MeasurementsFolderClass cast this array back
            // for serialization; a negative count throws.
            ISystemDeskMetaDataMeasurementsFolder[] newArray = new SystemDeskMetaDataMeasurementsFolder[count];
            for (int counter = 0; counter < count; counter++)
            {
                // Each folder is created empty; its Measurements stay null until
                // GenerateMeasurements is called on it.
                newArray[counter] = new SystemDeskMetaDataMeasurementsFolder();
            }

            return newArray;
        }
        #endregion
    }
}
