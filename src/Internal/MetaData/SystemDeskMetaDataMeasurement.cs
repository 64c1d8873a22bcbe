namespace torneTec.Veos.Common.Components.DataLogger.Internal.MetaData
{
    using System;
    using System.Xml.Serialization;

    using torneTec.Veos.Common.Components.DataLogger.MetaData;

    using torneTec.Veos.Common.Libraries.VeosTypes;

    /// <summary>
    /// Stores the SystemDesk meta data of a log variable.
    /// </summary>
    public class SystemDeskMetaDataMeasurement : ISystemDeskMetaDataMeasurement
    {
        #region ISystemDeskMetaDataMeasurement Members

        /// <summary>
        /// Gets or sets the description of the log variable.
        /// </summary>
        /// <value>The description.</value>
        [XmlIgnore]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the name of the log variable.
        /// </summary>
        /// <value>The name.</value>
        [XmlIgnore]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name of the author.
        /// </summary>
        /// <value>The name of the author.</value>
        [XmlElement("fa")]
        public string AuthorName { get; set; }

        /// <summary>
        /// Gets or sets the type of the measurement based on the <see cref="MeasurementType"/> enumeration.
        /// </summary>
        /// <value>The type of the measurement.</value>
        [XmlElement("fb")]
        public byte MeasurementType { get; set; }

        /// <summary>
        /// Gets or sets a unique identifier of the log variable.
        /// </summary>
        /// <value>The log variable unique identifier.</value>
        [XmlElement("fd")]
        public Guid LogVariableId { get; set; }

        /// <summary>
        /// Gets or sets the name of the target ECU symbol.
        /// </summary>
        /// <value>The name of the target ECU symbol.</value>
        [XmlElement("fe")]
        public string TargetSymbolName { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the Vpu.
        /// </summary>
        /// <value>The Vpu unique identifier.</value>
        [XmlElement("ff")]
        public Guid VpuId { get; set; }

        /// <summary>
        /// Gets or sets the index of the Vpu.
        /// </summary>
        /// <value>The Vpu index.</value>
        [XmlElement("fg")]
        public int VpuIndex { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of the interRunVariable's dataTypeDef.
        /// </summary>
        /// <value>The dataTypeDef of the interRunVariable unique identifier.</value>
        [XmlElement("fh")]
        public Guid DataTypeDataElemInterRunVar { get; set; }
        #endregion
    }
}
