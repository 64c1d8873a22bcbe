/*
 * Checks how ring buffers count against the data logger's memory budget, how memory released
 * through the factory's clean-up callback lets a growing buffer expand, and how log variables are
 * found across an experiment store and its result stores.
 */
using System;
using torneTec.Veos.Common.Components.DataLogger.Exceptions;
using torneTec.Veos.Common.Components.DataLogger.Internal;
using torneTec.Veos.Common.Libraries.VeosTypes;
using Xunit;

namespace torneTec.Veos.Common.Components.DataLogger.Tests
{
    public class BudgetAndLookupTests
    {
        private readonly IDataLogger dataLogger = Host.StartDataLogger();

        [Fact]
        public void RegisteredBuffersCountAgainstTheBudgetInMegabytes()
        {
            Assert.Equal(100, dataLogger.DataLoggerBufferSize);
            // 200000 Float64 items take 1,600,000 bytes. With the small buffer's 800 bytes, that
            // is more than a 1 MB budget but fits in 2 MB. The 100000-item buffer at the end would
            // add 800,000 bytes and overrun 2 MB.
            ISimulatorDataRingBuffer large = dataLogger.CreateSimulatorDataRingBuffer(Host.Variable(BaseType.Float64), 200000);
            ISimulatorDataRingBuffer small = dataLogger.CreateSimulatorDataRingBuffer(Host.Variable(BaseType.Float64));

            Assert.Equal(200000, large.ArraySize);
            // Without a size argument, the buffer takes the default of 100 items.
            Assert.Equal(100, small.ArraySize);
            Assert.True(large.RingBufferMode);
            Assert.Throws<DataLoggerException>(() => dataLogger.DataLoggerBufferSize = 1);

            dataLogger.DataLoggerBufferSize = 2;
            Assert.Equal(2, dataLogger.DataLoggerBufferSize);
            Assert.Throws<OutOfMemoryException>(() => dataLogger.CreateSimulatorDataRingBuffer(Host.Variable(BaseType.Float64), 100000));
        }

        [Fact]
        public void MemoryFreedByTheCleanUpGoesToTheGrowingBuffer()
        {
            dataLogger.DataLoggerBufferSize = 1;
            ISimulatorDataRingBuffer freed = dataLogger.CreateSimulatorDataRingBuffer(Host.Variable(BaseType.Float64), 100000);
            ISimulatorDataRingBuffer growing = dataLogger.CreateSimulatorDataRingBuffer(Host.Variable(BaseType.Float64));
            // Out of ring-buffer mode, the buffer is expected to grow past its first 100 items.
            growing.RingBufferMode = false;
            // The handler unregisters the 800,000-byte buffer and returns the bytes it held. It is
            // attached to the shared factory instance.
            SimulatorDataRingBufferFactory.Instance.OnCleanUp += () =>
            {
                SimulatorDataRingBufferFactory.Instance.UnregisterSimulatorDataRingBuffer(freed);
                return freed.ByteCount;
            };

            // 25600 items fit the budget; the next one asks to double the array.
            for (int i = 0; i <= 25600; i++)
            {
                growing.Put(BitConverter.GetBytes((double)i), 0, 8, BaseType.Float64);
            }

            // Doubling from 100 items reaches 25600 items (204,800 bytes). The next step to 51200
            // items needs 409,600 bytes, which fits the 1 MB budget only once the clean-up has
            // freed 800,000 bytes.
            Assert.Equal(51200, growing.ArraySize);
        }

        [Fact]
        public void LogVariablesAreFoundInExperimentAndResultRasters()
        {
            IExperimentStore store = dataLogger.CreateExperimentStore(Guid.NewGuid());
            ILogVariable live = store.MeasurementRasters.AddNew("live").LogVariables.AddNew(Host.Variable(BaseType.UInt8));
            IResultStore result = store.ResultStores.AddNew(Guid.NewGuid());
            ILogVariable logged = result.VpuDataStores.AddNew(Guid.NewGuid()).MeasurementRasters.AddNew("logged").LogVariables.AddNew(Host.Variable(BaseType.UInt8));
            Guid unknown = Guid.NewGuid();

            Assert.Same(live, dataLogger.LogVariables[live.Id]);
            Assert.Same(logged, dataLogger.LogVariables[logged.Id]);
            Assert.True(dataLogger.LogVariables.ContainsKey(logged.Id));
            Assert.False(dataLogger.LogVariables.ContainsKey(unknown));
            // An unknown id gives null rather than an exception.
            Assert.Null(dataLogger.LogVariables[unknown]);
            Assert.Equal(2, dataLogger.LogVariables.Count);
        }
    }
}
