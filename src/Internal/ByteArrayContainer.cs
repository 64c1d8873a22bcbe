namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    using System;

    /// <summary>
    /// Holds the sample, raster id and time axis as raw byte arrays so the container can be
    /// serialized without the typed objects.
    /// </summary>
    [Serializable]
    internal class ByteArrayContainer
    {
        /// <summary>
        /// Gets or sets the the actual measurement data items contained in the log variable sample.
        /// </summary>
        public byte[] LogVariableData { get; set; }

        /// <summary>
        /// Gets or sets the id of the measurement raster of the of the log variable sample.
        /// </summary>
        public byte[] RasterIdData { get; set; }

        /// <summary>
        /// Gets or sets buffer containing all time axis events since begin of the experiment.
        /// This is the x-axis for all measurement values.
        /// </summary>
        public byte[] TimeAxisBufferData { get; set; }
    }
}
