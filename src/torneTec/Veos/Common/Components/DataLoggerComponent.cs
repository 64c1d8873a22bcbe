namespace torneTec.Veos.Common.Components
{
    using torneTec.Veos.Common.Components.DataLogger.Internal;
    using torneTec.Veos.Common.Libraries.VeosCore.ComponentFoundation;

    /// <summary>
    /// Implementation of the DataLogger component.
    /// </summary>
    [MultiPortProvider(typeof(IDataLogger))]
    public class DataLoggerComponent : ComponentBase
    {
        private DataLoggerPart dataLoggerPart;

        /// <summary>
        /// Connects required parts.
        /// </summary>
        protected override void ConnectRequiredInternal()
        {
        }

        /// <summary>
        /// Creates the parts.
        /// </summary>
        protected override void CreateParts()
        {
            // The part is created here and kept in a field so the component owns it for its
            // lifetime; ConnectRequiredInternal has nothing to wire because the part needs no
            // other component.
            dataLoggerPart = this.CreateIncludedComponentPart<DataLoggerPart>();
        }

    }
}
