/*
 * Logs samples into a raster the way a running simulation would. It checks that buffer sizes
 * follow SignalHistory and SampleTime, that ring buffers keep only the newest samples, and that
 * values come back typed and scaled. It also checks that mismatched types and uninitialized stores
 * are refused. The constructor sets a 1.0 s history and a 0.1 s sample time, then creates a store
 * holding one raster with a Float64 time axis.
 */
using System;
using torneTec.Veos.Common.Components.DataLogger.Exceptions;
using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;
using torneTec.Veos.Common.Libraries.VeosTypes;
using Xunit;

namespace torneTec.Veos.Common.Components.DataLogger.Tests
{
    public class LiveLoggingTests
    {
        private readonly IDataLogger dataLogger = Host.StartDataLogger();
        private readonly IMeasurementRaster raster;

        public LiveLoggingTests()
        {
            // Both are set before the raster and its buffers are created.
            dataLogger.SignalHistory = 1.0;
            dataLogger.SampleTime = 0.1;
            raster = dataLogger.CreateExperimentStore(Guid.NewGuid()).MeasurementRasters.AddNew("10ms");
            raster.Initialize(Host.Variable(BaseType.FLOAT64));
        }

        [Fact]
        public void BuffersKeepTheLastSamplesOfTheSignalHistory()
        {
            ILogVariable speed = raster.LogVariables.AddNew(Host.Variable(BaseType.Int16));

            for (int i = 0; i < 30; i++)
            {
                Host.Log(raster, i * 0.1, (speed, BitConverter.GetBytes((short)i)));
            }

            // 1.0 s of history at 0.1 s per sample spans 10 intervals, so 11 items.
            Assert.Equal(11, dataLogger.NumberOfItemsPerBuffer);
            Assert.Equal(11, raster.TimeAxisValueStore.NumberOfItems);
            Assert.Equal(11, speed.ValueStore.NumberOfItems);
            Assert.True(speed.ValueStore.Overflow);
            // Of the 30 samples 0 to 29, only the last 11 remain. Item 0 is sample 19 at 1.9 s,
            // and item 10 is sample 29.
            Assert.Equal(19, speed.ValueStore.GetInt16(0));
            Assert.Equal(29, speed.ValueStore.GetInt16(10));
            Assert.Equal(1.9, raster.TimeAxisValueStore.GetFloat64(0), 9);
        }

        [Fact]
        public void FasterSamplesGrowTheBuffersUntilTheyCoverTheSignalHistory()
        {
            ILogVariable speed = raster.LogVariables.AddNew(Host.Variable(BaseType.UInt32));

            for (int i = 0; i < 60; i++)
            {
                Host.Log(raster, i * 0.05, (speed, BitConverter.GetBytes((uint)i)));
            }

            ISimulatorDataRingBuffer timeAxis = raster.TimeAxisValueStore;
            // At 0.05 s per sample, 11 items would span only 0.5 s. The 22 items kept run from
            // sample 38 at 1.9 s to sample 59 at 2.95 s, a span of 1.05 s, which covers the
            // history.
            Assert.Equal(22, timeAxis.NumberOfItems);
            Assert.Equal(22, speed.ValueStore.NumberOfItems);
            Assert.True(timeAxis.GetFloat64(21) - timeAxis.GetFloat64(0) >= dataLogger.SignalHistory);
            Assert.Equal(59u, speed.ValueStore.GetUInt32(21));
            Assert.Equal(59 * 0.05, timeAxis.GetFloat64(21), 9);
        }

        [Fact]
        public void ValuesComeBackTypedAndAsPhysicalValues()
        {
            ILogVariable flag = raster.LogVariables.AddNew(Host.Variable(BaseType.BOOL8));
            ILogVariable level = raster.LogVariables.AddNew(Host.Variable(BaseType.SINT8, new LinearScaling(0.5, -10)));
            ILogVariable count = raster.LogVariables.AddNew(Host.Variable(BaseType.UINT64));

            // Each byte array has its base type's size: one byte for BOOL8 and SINT8, eight for
            // UINT64.
            Host.Log(raster, 0.0, (flag, new byte[] { 1 }), (level, new byte[] { 200 }), (count, BitConverter.GetBytes(ulong.MaxValue)));

            Assert.True(flag.ValueStore.GetBoolean(0));
            // Byte 200 read as a signed byte is 200 − 256 = −56, and the scaling then gives 0.5 ×
            // −56 − 10 = −38.
            Assert.Equal((sbyte)-56, level.ValueStore.GetInt8(0));
            Assert.Equal(-38.0, level.ValueStore.GetPhysicalValue(0));
            // Without a scaling, the physical value is the raw value, so true gives 1.0.
            Assert.Equal(1.0, flag.ValueStore.GetPhysicalValue(0));
            // Read through GetUInt64 rather than as a double, the full 64-bit value comes back
            // exactly.
            Assert.Equal(ulong.MaxValue, count.ValueStore.GetUInt64(0));
        }

        [Fact]
        public void WrongTypesAndUninitializedStoresAreRefused()
        {
            ILogVariable speed = raster.LogVariables.AddNew(Host.Variable(BaseType.Float32));

            // Refused because the stated base type differs from the variable's Float32. The next
            // line is refused because two bytes are fewer than a Float32's four, and the one after
            // because GetFloat64 reads the wrong type.
            Assert.Throws<DataLoggerException>(() => speed.AddValueToValueStore(BitConverter.GetBytes(1.0), 0, 8, BaseType.Float64));
            Assert.Throws<DataLoggerException>(() => speed.AddValueToValueStore(new byte[2], 0, 2, BaseType.Float32));
            Assert.Throws<DataLoggerException>(() => speed.ValueStore.GetFloat64(0));

            // This raster never receives a time axis through Initialize. Its time axis and the
            // store of a variable added without a descriptor both refuse values.
            IMeasurementRaster empty = dataLogger.ActiveExperimentStore.MeasurementRasters.AddNew("empty");
            Assert.Throws<ValueStoreNotInitializedException>(() => empty.AddValueToTimeAxis(BitConverter.GetBytes(0.0), 0, 8, BaseType.Float64));
            Assert.Throws<ValueStoreNotInitializedException>(() => empty.LogVariables.AddNew().AddValueToValueStore(new byte[1], 0, 1, BaseType.UInt8));
        }
    }
}
