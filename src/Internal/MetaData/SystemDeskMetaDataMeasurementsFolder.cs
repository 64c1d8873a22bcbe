namespace torneTec.Veos.Common.Components.DataLogger.Internal.MetaData
{
    using System.Xml.Serialization;

    using torneTec.Veos.Common.Components.DataLogger.MetaData;
    using torneTec.Veos.Common.Components.DataLogger.Properties;

    /// <summary>
    /// Stores the SystemDesk meta data of a folder containing measurements.
    /// </summary>
    public class SystemDeskMetaDataMeasurementsFolder : ISystemDeskMetaDataMeasurementsFolder
    {
        #region ISystemDeskMetaDataMeasurementsFolder Members

        /// <summary>
        /// Gets or sets the array containing the log variables.
        /// </summary>
        /// <value>The log variables.</value>
        [XmlIgnore]
        public ISystemDeskMetaDataMeasurement[] Measurements { get; set; }

        /// <summary>
        /// Gets or sets the name of the author.
        /// </summary>
        /// <value>The name of the author.</value>
        [XmlElement("ea")]
        public string AuthorName { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [XmlElement("eb")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the name of the measurements folder.
        /// </summary>
        /// <value>The name of the folder.</value>
        [XmlElement("ec")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the array containing the log variables.
        /// </summary>
        /// <value>The log variables.</value>
        [XmlElement("ed")]
        public SystemDeskMetaDataMeasurement[] MeasurementsClass
        {
            // The serializer reads the interface array through this typed view; the cast yields
            // null if the array was created with another element type, so such entries are not
            // written.
            get
            {
                return Measurements as SystemDeskMetaDataMeasurement[];
            }
            set
            {
                // An array of the concrete type is stored as the interface array, so both views
                // share the same instance.
                Measurements = value;
            }
        }

        /// <summary>
        /// Generates measurements.
        /// </summary>
        /// <param name="count">The count.</param>
        /// <returns></returns>
        public ISystemDeskMetaDataMeasurement[] GenerateMeasurements(int count)
        {
            // The array is created with the concrete element type so the cast in MeasurementsClass
            // succeeds; a count of zero gives an empty array, a negative count throws.
            ISystemDeskMetaDataMeasurement[] newArray = new SystemDeskMetaDataMeasurement[count];
            for (int counter = 0; counter < count; counter++)
            {
                // Every slot is filled, so callers can set fields without null checks.
                newArray[counter] = new SystemDeskMetaDataMeasurement();
            }

            return newArray;
        }
        #endregion
    }
}
