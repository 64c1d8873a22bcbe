/*
 * Checks how removing log variables cascades up to rasters and VPUs, and how cleanup shrinks value
 * stores. It also checks how old results are deleted by RemoveOldestResultStore and by
 * PrepareSimulation. Each test gets a new data logger with one experiment store. A handler on
 * OnResultStoreDeleted records deleted result Ids in the order the event reports them. Raster
 * builds a raster and logs zero-filled samples; Result adds a result with a backdated creation
 * time and an optional persistent flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Veos.Common.Libraries.VeosTypes;
using Xunit;

namespace torneTec.Veos.Common.Components.DataLogger.Tests
{
    public class RemovalAndCleanUpTests
    {
        private readonly IDataLogger dataLogger = Host.StartDataLogger();
        private readonly IExperimentStore store;
        private readonly List<Guid> deleted = new List<Guid>();

        public RemovalAndCleanUpTests()
        {
            store = dataLogger.CreateExperimentStore(Guid.NewGuid());
            dataLogger.OnResultStoreDeleted += id => deleted.Add(id);
        }

        /// <summary>
        /// Adds a raster with a Float64 time axis and one variable per given type, then logs
        /// samples at times 0, 0.1, 0.2 and so on. Each value is eight zero bytes, as wide as the
        /// widest types used here (Int64, Float64).
        /// </summary>
        private static IMeasurementRaster Raster(IMeasurementRasters rasters, string name, int samples, params BaseType[] types)
        {
            IMeasurementRaster raster = rasters.AddNew(name);
            raster.Initialize(Host.Variable(BaseType.Float64));
            foreach (BaseType type in types)
            {
                raster.LogVariables.AddNew(Host.Variable(type));
            }

            for (int i = 0; i < samples; i++)
            {
                Host.Log(raster, i * 0.1, raster.LogVariables.Select(logVariable => (logVariable, new byte[8])).ToArray());
            }

            return raster;
        }

        /// <summary>
        /// Backdates CreatedAt by whole hours, so the order of age is fixed by the argument and not
        /// by the order of creation. Results go into the test's store unless another store is
        /// given.
        /// </summary>
        private IResultStore Result(Guid simulationId, int hoursAgo, bool persistent = false, IExperimentStore experimentStore = null)
        {
            IResultStore result = (experimentStore ?? store).ResultStores.AddNew(simulationId);
            result.CreatedAt = DateTime.Now.AddHours(-hoursAgo);
            result.Persistent = persistent;
            return result;
        }

        [Fact]
        public void RemovingTheLastVariableOfARasterRemovesTheRaster()
        {
            IMeasurementRaster live = Raster(store.MeasurementRasters, "live", 2, BaseType.Int8, BaseType.UInt8);
            IResultStore result = store.ResultStores.AddNew(Guid.NewGuid());
            IMeasurementRaster logged = Raster(result.VpuDataStores.AddNew(Guid.NewGuid()).MeasurementRasters, "logged", 2, BaseType.Int16);
            Guid first = live.LogVariables[0].Id;
            Guid second = live.LogVariables[1].Id;

            // Removing one of two variables keeps the raster; removing the second removes the
            // raster from the store.
            dataLogger.RemoveLogVariable(first);
            Assert.False(dataLogger.LogVariables.ContainsKey(first));
            Assert.True(store.MeasurementRasters.ContainsKey("live"));

            dataLogger.RemoveLogVariable(second);
            Assert.False(store.MeasurementRasters.ContainsKey("live"));

            // Through the data logger, removing the only variable of a result raster empties that
            // VPU's rasters. VpuDataStores[0] is still read after that, whereas
            // result.RemoveLogVariable in the next test removes the VPU.
            dataLogger.RemoveLogVariable(logged.LogVariables[0].Id);
            Assert.Empty(result.VpuDataStores[0].MeasurementRasters);
            // All three variables created in this test are gone from the data logger.
            Assert.Equal(0, dataLogger.LogVariables.Count);

            IMeasurementRaster named = Raster(store.MeasurementRasters, "named", 1, BaseType.Int8);
            // Removing a raster by name also releases its time axis store, which becomes null.
            store.MeasurementRasters.RemoveMeasurementRasterByName("named");
            Assert.False(store.MeasurementRasters.ContainsKey("named"));
            Assert.Null(named.TimeAxisValueStore);
        }

        [Fact]
        public void RemovingTheLastVariableOfAResultVpuRemovesTheVpu()
        {
            IResultStore result = store.ResultStores.AddNew(Guid.NewGuid());
            IVpuDataStore vpu = result.VpuDataStores.AddNew(Guid.NewGuid());
            IMeasurementRaster raster = Raster(vpu.MeasurementRasters, "3", 1, BaseType.UInt16, BaseType.Int64);
            ILogVariable first = raster.LogVariables[0];
            ILogVariable second = raster.LogVariables[1];

            // The raster is named "3", and the call passes 3 along with the VPU Id.
            result.RemoveLogVariable(vpu.Id, 3, first);
            Assert.Same(second, Assert.Single(raster.LogVariables));

            result.RemoveLogVariable(vpu.Id, 3, second);
            Assert.Empty(result.VpuDataStores);
            Assert.Null(raster.TimeAxisValueStore);
        }

        [Fact]
        public void CleanupRemovesMarkedVariablesAndShrinksTheOthers()
        {
            IMeasurementRaster live = Raster(store.MeasurementRasters, "live", 5, BaseType.Float32, BaseType.UInt32);
            IResultStore result = store.ResultStores.AddNew(Guid.NewGuid());
            IMeasurementRaster logged = Raster(result.VpuDataStores.AddNew(Guid.NewGuid()).MeasurementRasters, "logged", 3, BaseType.Float64);
            IMeasurementRaster idle = Raster(store.MeasurementRasters, "idle", 0, BaseType.Int32);
            ILogVariable marked = live.LogVariables[0];
            ILogVariable kept = live.LogVariables[1];

            dataLogger.MarkLogVariableForRemoval(marked.Id);
            // The value store starts with room for 100 items although only five were logged;
            // cleanup shrinks it to the logged count: 5 for the live raster and 3 for the result
            // raster.
            Assert.Equal(100, kept.ValueStore.ArraySize);
            dataLogger.CleanupAndShrinkLogvariables();

            Assert.False(dataLogger.LogVariables.ContainsKey(marked.Id));
            Assert.Equal(5, kept.ValueStore.ArraySize);
            Assert.Equal(5, live.TimeAxisValueStore.ArraySize);
            Assert.Equal(3, logged.LogVariables[0].ValueStore.ArraySize);
            Assert.Equal(3, logged.TimeAxisValueStore.ArraySize);

            // A raster with zero samples can still be logged into after cleanup, and the value 7
            // reads back at index 0.
            Host.Log(idle, 0.5, (idle.LogVariables[0], BitConverter.GetBytes(7)));
            Assert.Equal(7, idle.LogVariables[0].ValueStore.GetInt32(0));
        }

        [Fact]
        public void RemoveOldestResultStoreSparesPersistentAndActiveResults()
        {
            Guid simulationId = Guid.NewGuid();
            // All three belong to the same simulation. The 1-hour-old one was added last, so it is
            // the active result.
            IResultStore persistent = Result(simulationId, 3, true);
            IResultStore oldest = Result(simulationId, 2);
            IResultStore active = Result(simulationId, 1);

            // Only the 2-hour-old result is neither persistent nor active, so it is the one
            // removed and reported through the event.
            Assert.True(dataLogger.RemoveOldestResultStore());
            Assert.Equal(new[] { oldest.Id }, deleted);
            Assert.False(store.ResultStores.ContainsKey(oldest.Id));

            // Nothing removable is left, so the call returns false, raises no event and leaves the
            // other two in their order.
            Assert.False(dataLogger.RemoveOldestResultStore());
            Assert.Equal(new[] { persistent.Id, active.Id }, new[] { store.ResultStores[0].Id, store.ResultStores[1].Id });
            Assert.Single(deleted);
        }

        [Fact]
        public void PrepareSimulationDeletesOldResultsOfThatSimulationOnly()
        {
            Guid simulationId = Guid.NewGuid();
            IResultStore persistent = Result(simulationId, 9, true);
            IResultStore other = Result(Guid.NewGuid(), 8);
            IResultStore oldest = Result(simulationId, 7);
            IExperimentStore secondStore = dataLogger.CreateExperimentStore(Guid.NewGuid());
            IResultStore older = Result(simulationId, 6, false, secondStore);
            IResultStore newest = Result(simulationId, 5);
            // The test store holds persistent (9h), other simulation (8h), oldest (7h) and newest
            // (5h); the second store holds older (6h).
            dataLogger.MaximumNumberOfOldResults = 2;

            // With automatic clean-up off, PrepareSimulation deletes nothing in either store.
            dataLogger.AutomaticCleanUp = false;
            dataLogger.PrepareSimulation(simulationId);
            Assert.Equal(4, store.ResultStores.Count);
            Assert.Single(secondStore.ResultStores);

            dataLogger.AutomaticCleanUp = true;
            // Of this simulation's three non-persistent results across both stores, the two oldest
            // are deleted, oldest first. The persistent result, the other simulation's result and
            // the newest one stay.
            dataLogger.PrepareSimulation(simulationId);
            Assert.Equal(new[] { oldest.Id, older.Id }, deleted);
            Assert.Equal(new[] { persistent, other, newest }, store.ResultStores);
            Assert.Empty(secondStore.ResultStores);
        }
    }
}
