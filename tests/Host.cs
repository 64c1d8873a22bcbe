using System;
using torneTec.Veos.Common.Components;
using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;
using torneTec.Veos.Common.Libraries.VeosTypes;
using Xunit;

// The ring buffer factory and the raster ids are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace torneTec.Veos.Common.Components.DataLogger.Tests
{
    /// <summary>
    /// Plays the simulator host: starts a DataLoggerComponent and hands out its port.
    /// </summary>
    internal static class Host
    {
        public static IDataLogger StartDataLogger()
        {
            DataLoggerComponent component = new DataLoggerComponent();
            component.Start();
            return component.GetPort<IDataLogger>();
        }

        public static ExtendedVariableDescriptor Variable(BaseType baseType, IScaling scaling = null)
        {
            return new ExtendedVariableDescriptor(new VariableDescriptor()) { BaseType = baseType, Scaling = scaling, DisplayName = baseType.ToString() };
        }

        /// <summary>
        /// Logs one sample: the time into the raster's time axis, the value into each variable.
        /// </summary>
        public static void Log(IMeasurementRaster raster, double time, params (ILogVariable Variable, byte[] Value)[] values)
        {
            raster.AddValueToTimeAxis(BitConverter.GetBytes(time), 0, 8, BaseType.FLOAT64);
            foreach ((ILogVariable variable, byte[] value) in values)
            {
                variable.AddValueToValueStore(value, 0, value.Length, variable.ValueStore.Variable.BaseType);
            }
        }
    }
}
