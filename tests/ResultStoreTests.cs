/*
 * Checks how results in an experiment store are created, activated and filled. Each test gets a
 * new data logger and store. The tests show that each new result becomes the active one and that
 * activating an unknown Id throws. Assigning a live variable creates the VPU and raster it needs
 * but refuses the same variable twice. Logging into a result raster links it back to its VPU and
 * store.
 */
using System;
using torneTec.Veos.Common.Components.DataLogger.Exceptions;
using torneTec.Veos.Common.Libraries.VeosTypes;
using Xunit;

namespace torneTec.Veos.Common.Components.DataLogger.Tests
{
    public class ResultStoreTests
    {
        private readonly IDataLogger dataLogger = Host.StartDataLogger();
        private readonly IExperimentStore store;

        public ResultStoreTests()
        {
            store = dataLogger.CreateExperimentStore(Guid.NewGuid());
        }

        [Fact]
        public void NewResultsBecomeTheActiveResult()
        {
            Guid simulationId = Guid.NewGuid();
            // This overload takes only the simulation Id, so the result gets its own Id and starts
            // as not persistent.
            IResultStore first = store.ResultStores.AddNew(simulationId);
            Assert.Same(first, store.ActiveResultStore);
            Assert.Equal(simulationId, first.SimulationId);
            Assert.False(first.Persistent);

            Guid resultId = Guid.NewGuid();
            // This overload takes the result Id as its first argument.
            IResultStore second = store.ResultStores.AddNew(resultId, simulationId);
            Assert.Equal(resultId, second.Id);
            Assert.Same(second, store.ActiveResultStore);

            // Activation can switch back to an older result.
            store.ActivateResultStore(first.Id);
            Assert.Same(first, store.ActiveResultStore);
        }

        [Fact]
        public void ActivatingAnUnknownResultThrows()
        {
            Guid unknown = Guid.NewGuid();

            DataLoggerException exception = Assert.Throws<DataLoggerException>(() => store.ActivateResultStore(unknown));

            // The message names the reason and the requested Id.
            Assert.Contains("not been allocated", exception.Message);
            Assert.Contains(unknown.ToString(), exception.Message);
        }

        [Fact]
        public void AssigningCreatesVpuAndRasterAndRefusesTheSameVariableTwice()
        {
            IResultStore result = store.ResultStores.AddNew(Guid.NewGuid());
            ILogVariable logVariable = store.MeasurementRasters.AddNew("live").LogVariables.AddNew(Host.Variable(BaseType.Float64));
            Guid vpuId = Guid.NewGuid();

            // The result had no VPU or raster yet, so assigning creates both: the VPU with this Id
            // and raster "7".
            result.AssignLogVariable(vpuId, "7", logVariable);

            IMeasurementRaster raster = result.VpuDataStores.GetVpuDataStoreByGuid(vpuId).MeasurementRasters.GetMeasurementRasterByName("7");
            Assert.Same(logVariable, Assert.Single(raster.LogVariables));
            // A second assignment of the same variable throws and adds no second VPU.
            Assert.Equal("The log variable already exists.", Assert.Throws<DataLoggerException>(() => result.AssignLogVariable(vpuId, "7", logVariable)).Message);
            Assert.Single(result.VpuDataStores);
        }

        [Fact]
        public void LoggingIntoAResultRasterWorksAsInAnExperimentStore()
        {
            IResultStore result = store.ResultStores.AddNew(Guid.NewGuid());
            // On an empty result, AddNewOrGetExisting creates both the VPU and the raster.
            IVpuDataStore vpu = result.VpuDataStores.AddNewOrGetExisting(Guid.NewGuid());
            IMeasurementRaster raster = vpu.MeasurementRasters.AddNewOrGetExisting("1");
            raster.Initialize(Host.Variable(BaseType.Float64));
            ILogVariable logVariable = raster.LogVariables.AddNew(Host.Variable(BaseType.Int32));

            for (int i = 0; i < 3; i++)
            {
                Host.Log(raster, i * 0.5, (logVariable, BitConverter.GetBytes(i * 10)));
            }

            Assert.Same(vpu, raster.VpuDataStore);
            Assert.Same(store, raster.ExperimentStore);
            Assert.Same(raster, logVariable.MeasurementRaster);
            // Index 2 was logged at time 2 × 0.5 = 1.0 with value 2 × 10 = 20.
            Assert.Equal(1.0, raster.TimeAxisValueStore.GetFloat64(2));
            Assert.Equal(20, logVariable.ValueStore.GetInt32(2));
        }
    }
}
