/*
 * Round-trips a logged result through an MDF file and checks what comes back. xUnit builds a new
 * instance for each test, so the constructor runs every time. It creates a source experiment store
 * with one result holding two VPUs and three rasters. It fills five log variables that use linear,
 * rational, lookup-table or no scaling with four samples each. It then describes every variable in
 * SystemDesk metadata and saves everything to result.mf4 in a fresh temporary folder. The tests
 * load that file in different ways, save empty results, and check which failures throw which
 * exception; Dispose removes the folder afterwards.
 */
using System;
using System.IO;
using System.Linq;
using torneTec.Veos.Common.Components.DataLogger.Exceptions;
using torneTec.Veos.Common.Components.DataLogger.MetaData;
using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;
using torneTec.Veos.Common.Libraries.VeosTypes;
using Xunit;

namespace torneTec.Veos.Common.Components.DataLogger.Tests
{
    public class MdfTests : IDisposable
    {
        /// <summary>
        /// Each instance gets its own temporary directory, which Dispose deletes recursively
        /// together with every file the tests wrote into it.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("datalogger-mdf-").FullName;
        private readonly IDataLogger dataLogger = Host.StartDataLogger();
        private readonly Guid sourceId = Guid.NewGuid();
        private readonly Guid targetId = Guid.NewGuid();
        private readonly Guid vpuA = Guid.NewGuid();
        private readonly Guid vpuB = Guid.NewGuid();
        /// <summary>
        /// The saved result, which the tests compare loaded data against.
        /// </summary>
        private readonly IResultStore result;
        /// <summary>
        /// The five saved variables in creation order; index i here matches measurement i in the
        /// saved metadata.
        /// </summary>
        private readonly ILogVariable[] signals;
        private readonly string file;

        public MdfTests()
        {
            IExperimentStore source = dataLogger.CreateExperimentStore(sourceId);
            result = source.ResultStores.AddNew(Guid.NewGuid());
            IMeasurementRasters rastersA = result.VpuDataStores.AddNew(vpuA).MeasurementRasters;
            IMeasurementRasters rastersB = result.VpuDataStores.AddNew(vpuB).MeasurementRasters;
            // Scaled and rational share raster "0" of VPU A, because Variable fetches an existing
            // raster by name instead of adding a second one.
            ILogVariable scaled = Variable(rastersA, "0", BaseType.Int16, new LinearScaling(0.5, 1));
            ILogVariable rational = Variable(rastersA, "0", BaseType.Float32, new RationalScaling(new RationalFunction(new Polynomial(new[] { 1.0, 2, 1 }), new Polynomial(new[] { 2.0, 1 }))));
            // Lookup points (0,0) and (10,100): the load test expects Compute(5) to give 50, the
            // value halfway along that line.
            ILogVariable table = Variable(rastersA, "1", BaseType.UInt8, new LookupTableScaling(new[] { new XYValue(0, 0), new XYValue(10, 100) }));
            // Flag and wide share raster "2" of VPU B and have no scaling, which the load test
            // checks as a null Scaling.
            ILogVariable flag = Variable(rastersB, "2", BaseType.Boolean, null);
            ILogVariable wide = Variable(rastersB, "2", BaseType.UInt64, null);
            signals = new[] { scaled, rational, table, flag, wide };
            // Four samples per raster. Raster "0" gets times 0, 0.1, 0.2 and 0.3, with int16 raw
            // values -2, -1, 0, 1 and floats 0, 1.5, 3, 4.5. Raster "1" gets bytes 0, 3, 6, 9.
            // Raster "2" gets alternating true and false, plus values counting down from
            // ulong.MaxValue, which reach the top of the unsigned 64-bit range.
            for (int i = 0; i < 4; i++)
            {
                Host.Log(rastersA[0], i * 0.1, (scaled, BitConverter.GetBytes((short)(i - 2))), (rational, BitConverter.GetBytes(i * 1.5f)));
                Host.Log(rastersA[1], i * 0.2, (table, new[] { (byte)(i * 3) }));
                Host.Log(rastersB[0], i * 0.3, (flag, BitConverter.GetBytes(i % 2 == 0)), (wide, BitConverter.GetBytes(ulong.MaxValue - (ulong)i)));
            }

            ISystemDeskMetaDataResult metaData = dataLogger.CreateSystemDeskMetaDataResult();
            // The metadata Id must equal the result Id passed to SaveMdfFile so the file pairs
            // these descriptions with that result.
            metaData.Id = result.Id;
            metaData.Configuration = metaData.GenerateConfiguration();
            metaData.SimulationSystem = metaData.GenerateSimulationSystem();
            metaData.SimulationSystem.Vpus = metaData.SimulationSystem.GenerateVpus(2);
            metaData.MeasurementsFolder = metaData.GenerateMeasurementsFolder(1);
            ISystemDeskMetaDataMeasurement[] measurements = metaData.MeasurementsFolder[0].GenerateMeasurements(signals.Length);
            metaData.MeasurementsFolder[0].Measurements = measurements;
            for (int i = 0; i < signals.Length; i++)
            {
                measurements[i].LogVariableId = signals[i].Id;
                // The first three signals were created in VPU A and the last two in VPU B, so each
                // measurement names the VPU that holds its variable.
                measurements[i].VpuId = i < 3 ? vpuA : vpuB;
                measurements[i].Name = "Signal " + i;
                measurements[i].Description = "Description " + i;
            }

            file = Path.Combine(folder, "result.mf4");
            // The file is written once per test instance, before any test method runs.
            dataLogger.SaveMdfFile(sourceId, result.Id, file, metaData);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static ILogVariable Variable(IMeasurementRasters rasters, string rasterName, BaseType baseType, IScaling scaling)
        {
            IMeasurementRaster raster = rasters.AddNewOrGetExisting(rasterName);
            // Only the first variable added to a raster sets up its Float64 time axis. A raster
            // fetched again by name already has one and keeps the time samples shared by all its
            // variables.
            if (raster.TimeAxisValueStore == null)
            {
                raster.Initialize(Host.Variable(BaseType.Float64));
            }

            return raster.LogVariables.AddNew(Host.Variable(baseType, scaling));
        }

        /// <summary>
        /// Compares base type, item count and each physical value one by one, so scaling is applied
        /// on both sides before the values are compared.
        /// </summary>
        private static void AssertSameValues(ISimulatorDataRingBuffer expected, ISimulatorDataRingBuffer actual)
        {
            Assert.Equal(expected.Variable.BaseType, actual.Variable.BaseType);
            Assert.Equal(expected.NumberOfItems, actual.NumberOfItems);
            for (int i = 0; i < expected.NumberOfItems; i++)
            {
                Assert.Equal(expected.GetPhysicalValue(i), actual.GetPhysicalValue(i));
            }
        }

        [Fact]
        public void LoadingIntoAnotherStoreMakesANewActiveResultWithTheSameData()
        {
            IExperimentStore target = dataLogger.CreateExperimentStore(targetId);
            Guid loadedId = Guid.NewGuid();

            // Loading with a result Id the target store does not hold yet creates a new result
            // with that Id and makes it the target's active result.
            ISystemDeskMetaDataResult metaData = dataLogger.LoadMdfFile(targetId, loadedId, file);

            IResultStore loaded = target.ActiveResultStore;
            Assert.Equal(loadedId, loaded.Id);
            // VPU order is kept: A before B, as in the saved result.
            Assert.Equal(new[] { vpuA, vpuB }, loaded.VpuDataStores.Select(vpu => vpu.Id));
            for (int v = 0; v < 2; v++)
            {
                IMeasurementRasters expectedRasters = result.VpuDataStores[v].MeasurementRasters;
                IMeasurementRasters actualRasters = loaded.VpuDataStores[v].MeasurementRasters;
                // Raster names must match in order; after that, time axes and variables are
                // compared index by index within each raster.
                Assert.Equal(expectedRasters.Select(raster => raster.Name), actualRasters.Select(raster => raster.Name));
                for (int r = 0; r < expectedRasters.Count; r++)
                {
                    AssertSameValues(expectedRasters[r].TimeAxisValueStore, actualRasters[r].TimeAxisValueStore);
                    Assert.Equal(expectedRasters[r].LogVariables.Select(variable => variable.Id), actualRasters[r].LogVariables.Select(variable => variable.Id));
                    for (int l = 0; l < expectedRasters[r].LogVariables.Count; l++)
                    {
                        AssertSameValues(expectedRasters[r].LogVariables[l].ValueStore, actualRasters[r].LogVariables[l].ValueStore);
                    }
                }
            }

            // Each kind of scaling survives the file: the linear LSB, the lookup table evaluated
            // at 5, and the absence of scaling.
            Assert.Equal(0.5, ((LinearScaling)loaded.VpuDataStores[0].MeasurementRasters[0].LogVariables[0].ValueStore.Variable.Scaling).Lsb);
            Assert.Equal(50.0, loaded.VpuDataStores[0].MeasurementRasters[1].LogVariables[0].ValueStore.Variable.Scaling.Compute(5));
            Assert.Null(loaded.VpuDataStores[1].MeasurementRasters[0].LogVariables[0].ValueStore.Variable.Scaling);

            // Measurement names and descriptions come back from the file. The folder,
            // configuration, platform and result names are fixed texts that the loader fills in.
            Assert.Equal(Enumerable.Range(0, 5).Select(i => "Signal " + i), metaData.MeasurementsFolder[0].Measurements.Select(m => m.Name));
            Assert.Equal("Description 4", metaData.MeasurementsFolder[0].Measurements[4].Description);
            Assert.Equal("Results loaded from file", metaData.MeasurementsFolder[0].Name);
            Assert.Equal("Selected Configuration", metaData.Configuration.Name);
            Assert.Equal(new[] { "Simulation platform 1", "Simulation platform 2" }, metaData.SimulationSystem.Vpus.Select(vpu => vpu.Name));
            Assert.StartsWith("Result loaded at ", metaData.Name);
        }

        [Fact]
        public void LoadingIntoTheStoreThatHoldsTheResultReusesIt()
        {
            // Adding another result makes it the active one, so the assertion below shows that
            // loading switched the active result back.
            IResultStore other = dataLogger.ExperimentStores[sourceId].ResultStores.AddNew(Guid.NewGuid());

            // The source store already holds the saved result, so that existing result is reused.
            // The fresh Id passed here does not become a new result, and metaData.Id reports the
            // saved result's Id.
            ISystemDeskMetaDataResult metaData = dataLogger.LoadMdfFile(sourceId, Guid.NewGuid(), file);

            Assert.Equal(result.Id, metaData.Id);
            Assert.Same(result, dataLogger.ExperimentStores[sourceId].ActiveResultStore);
            // No result was added, and the two existing results keep their order.
            Assert.Equal(new[] { result, other }, dataLogger.ExperimentStores[sourceId].ResultStores);
            Assert.Equal("Signal 2", metaData.MeasurementsFolder[0].Measurements[2].Name);
        }

        [Fact]
        public void LoadingAsMeasurementsPutsTheSignalsIntoRasters()
        {
            IExperimentStore target = dataLogger.CreateExperimentStore(targetId);

            // This overload takes no result Id and puts the signals into the target's live
            // measurement rasters instead of a result.
            ISystemDeskMetaDataMeasurement[] measurements = dataLogger.LoadMdfFile(targetId, file);

            Assert.Equal(Enumerable.Range(0, 5).Select(i => "Signal " + i), measurements.Select(m => m.Name));
            // Three rasters, one for each of the three rasters in the file.
            Assert.Equal(3, target.MeasurementRasters.Count);
            for (int i = 0; i < signals.Length; i++)
            {
                // Each returned measurement carries the Id under which its variable is now
                // registered with the data logger.
                ILogVariable loaded = dataLogger.LogVariables[measurements[i].LogVariableId];
                Assert.Same(target, loaded.MeasurementRaster.ExperimentStore);
                AssertSameValues(signals[i].ValueStore, loaded.ValueStore);
                AssertSameValues(signals[i].MeasurementRaster.TimeAxisValueStore, loaded.MeasurementRaster.TimeAxisValueStore);
            }
        }

        /// <summary>
        /// Saves a result whose only variable was never logged and whose metadata has no
        /// configuration or simulation system. Loading it must give a raster and a variable with
        /// zero samples.
        /// </summary>
        [Fact]
        public void EmptyRastersAndResultsWithoutFoldersAreSaved()
        {
            IResultStore empty = dataLogger.ExperimentStores[sourceId].ResultStores.AddNew(Guid.NewGuid());
            ILogVariable unlogged = Variable(empty.VpuDataStores.AddNew(vpuA).MeasurementRasters, "0", BaseType.Int32, null);
            ISystemDeskMetaDataResult metaData = dataLogger.CreateSystemDeskMetaDataResult();
            metaData.Id = empty.Id;
            metaData.MeasurementsFolder = metaData.GenerateMeasurementsFolder(1);
            metaData.MeasurementsFolder[0].Measurements = metaData.MeasurementsFolder[0].GenerateMeasurements(1);
            metaData.MeasurementsFolder[0].Measurements[0].LogVariableId = unlogged.Id;
            metaData.MeasurementsFolder[0].Measurements[0].VpuId = vpuA;
            string emptyFile = Path.Combine(folder, "empty.mf4");
            dataLogger.SaveMdfFile(sourceId, empty.Id, emptyFile, metaData);
            IExperimentStore target = dataLogger.CreateExperimentStore(targetId);

            dataLogger.LoadMdfFile(targetId, Guid.NewGuid(), emptyFile);

            IMeasurementRaster loaded = target.ActiveResultStore.VpuDataStores[0].MeasurementRasters[0];
            Assert.Equal(0, loaded.TimeAxisValueStore.NumberOfItems);
            Assert.Equal(0, Assert.Single(loaded.LogVariables).ValueStore.NumberOfItems);

            // Has no assertion: it passes only if saving with zero measurement folders does not
            // throw. It overwrites empty.mf4 with the first result.
            metaData.MeasurementsFolder = metaData.GenerateMeasurementsFolder(0);
            dataLogger.SaveMdfFile(sourceId, result.Id, emptyFile, metaData);
        }

        [Fact]
        public void FilesThatCannotBeWrittenOrReadAndUnknownStoresThrow()
        {
            string notMdf = Path.Combine(folder, "notes.txt");
            File.WriteAllText(notMdf, "these are no measurements");
            dataLogger.CreateExperimentStore(targetId);

            // The "missing" directory was never created, so the write fails and comes back wrapped
            // in MdfImportExportWrapperException.
            Assert.Throws<MdfImportExportWrapperException>(() => dataLogger.SaveMdfFile(sourceId, result.Id, Path.Combine(folder, "missing", "x.mf4"), dataLogger.CreateSystemDeskMetaDataResult()));
            // A plain text file is not readable as MDF, and both load overloads report this with
            // the same wrapper exception.
            Assert.Throws<MdfImportExportWrapperException>(() => dataLogger.LoadMdfFile(targetId, Guid.NewGuid(), notMdf));
            Assert.Throws<MdfImportExportWrapperException>(() => dataLogger.LoadMdfFile(targetId, notMdf));
            // The file is valid here, so the DataLoggerException comes from the unknown experiment
            // store Id, for loading and for saving.
            Assert.Throws<DataLoggerException>(() => dataLogger.LoadMdfFile(Guid.NewGuid(), file));
            Assert.Throws<DataLoggerException>(() => dataLogger.SaveMdfFile(Guid.NewGuid(), result.Id, file, dataLogger.CreateSystemDeskMetaDataResult()));
        }
    }
}
