namespace torneTec.Veos.Common.Components.DataLogger.Internal.MetaData
{
    using System;
    using System.Xml.Serialization;

    using torneTec.Veos.Common.Components.DataLogger.MetaData;

    /// <summary>
    /// Stores the SystemDesk meta data of a Vpu.
    /// </summary>
    public class SystemDeskMetaDataVpu : ISystemDeskMetaDataVpu
    {
        #region ISystemDeskMetaDataVpu Members

        /// <summary>
        /// Gets or sets the name of the author.
        /// </summary>
        /// <value>The name of the author.</value>
        [XmlElement("da")]
        public string AuthorName { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [XmlElement("db")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the name of the virtual processing unit.
        /// </summary>
        /// <value>The name of the Vpu.</value>
        [XmlElement("dc")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Vpu unique identifier.
        /// </summary>
        /// <value>The Vpu unique identifier.</value>
        [XmlElement("dd")]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the ECU configuration unique identifier.
        /// </summary>
        /// <value>The ECU configuration unique identifier.</value>
        [XmlElement("de")]
        public Guid EcuConfigurationId { get; set; }

        /// <summary>
        /// Gets or sets the name of the target system memory.
        /// </summary>
        /// <value>The name of the target system memory.</value>
        [XmlElement("df")]
        public string Tsm { get; set; }

        /// <summary>
        /// Gets or sets the offset.
        /// </summary>
        /// <value>The offset.</value>
        [XmlElement("dg")]
        public double Offset { get; set; }

        /// <summary>
        /// Gets or sets the drift.
        /// </summary>
        /// <value>The drift.</value>
        [XmlElement("dh")]
        public double Drift { get; set; }
        #endregion
    }
}
