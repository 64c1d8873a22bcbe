namespace torneTec.Veos.Common.Components.DataLogger.Internal.MetaData
{
    using System.Xml.Serialization;

    using torneTec.Veos.Common.Components.DataLogger.MetaData;

    /// <summary>
    /// Stores the SystemDesk meta data of a configuration.
    /// </summary>
    public class SystemDeskMetaDataConfiguration : ISystemDeskMetaDataConfiguration
    {
        #region ISystemDeskMetaDataConfiguration Members

        /// <summary>
        /// Gets or sets the name of the author.
        /// </summary>
        /// <value>The name of the author.</value>
        [XmlElement("ba")]
        public string AuthorName { get; set; }

        /// <summary>
        /// Gets or sets the description of the configuration.
        /// </summary>
        /// <value>The description.</value>
        [XmlElement("bb")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the name of the configuration.
        /// </summary>
        /// <value>The name of the configuration.</value>
        [XmlElement("bc")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the simulation start time.
        /// </summary>
        /// <value>The start time.</value>
        [XmlElement("bd")]
        public double StartTime { get; set; }

        /// <summary>
        /// Gets or sets the simulation stop time. 
        /// </summary>
        /// <value>The stop time.</value>
        [XmlElement("bf")]
        public double StopTime { get; set; }
        #endregion
    }
}
