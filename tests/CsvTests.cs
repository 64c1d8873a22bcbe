/*
 * Exercises CSV import and export: how an imported file splits into blocks with their own time
 * axes, how columns are named from comment lines, which separators and number formats are read,
 * and whether exported physical values survive a round trip. Each test writes into its own
 * temporary folder, which Dispose deletes, and imports into the store created in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using torneTec.Veos.Common.Components.DataLogger.Exceptions;
using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;
using torneTec.Veos.Common.Libraries.VeosTypes;
using Xunit;

namespace torneTec.Veos.Common.Components.DataLogger.Tests
{
    public class CsvTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("datalogger-csv-").FullName;
        private readonly IDataLogger dataLogger = Host.StartDataLogger();
        private readonly Guid storeId = Guid.NewGuid();

        public CsvTests()
        {
            dataLogger.CreateExperimentStore(storeId);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string Write(string name, params string[] lines)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        private static double[] Values(ISimulatorDataRingBuffer buffer)
        {
            // Reads every item as a physical value, so scaled and unscaled stores compare as
            // doubles.
            return Enumerable.Range(0, buffer.NumberOfItems).Select(buffer.GetPhysicalValue).ToArray();
        }

        [Fact]
        public void BlocksBecomeRastersNamedByTheirLastComment()
        {
            // The later comment supplies the column names in place of "# ignored". The ",;," row
            // holds no values, and the data rows mix comma, semicolon, tab and space. The second
            // block's header names only its time column.
            string file = Write("engine.csv", "# ignored", "# Time, \"Vehicle speed\", Throttle", "0, 1.5, 2e1", ",;,", "0.5;3", "1.0\t5 6", "", "# Time", "0, 7", "2, 8");
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German culture uses a decimal comma, so this shows that "1.5" and "2e1" are still
            // read with a decimal point.
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
            ILogVariable[] imported;
            try
            {
                imported = dataLogger.ImportCsvFile(storeId, file);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            // The third column has no header name, so it takes the file name without its
            // extension.
            Assert.Equal(new[] { "Vehicle speed", "Throttle", "engine" }, imported.Select(v => v.ValueStore.Variable.DisplayName));
            Assert.Equal(new[] { 1.5, 3, 5 }, Values(imported[0].ValueStore));
            // The row "0.5;3" has no Throttle value, and Throttle is expected to repeat its
            // previous 20.
            Assert.Equal(new[] { 20.0, 20, 6 }, Values(imported[1].ValueStore));
            Assert.Equal(new[] { 0, 0.5, 1 }, Values(imported[1].MeasurementRaster.TimeAxisValueStore));
            Assert.Same(imported[0].MeasurementRaster, imported[1].MeasurementRaster);
            Assert.NotSame(imported[0].MeasurementRaster, imported[2].MeasurementRaster);
            Assert.Equal(new[] { 0.0, 2 }, Values(imported[2].MeasurementRaster.TimeAxisValueStore));
            Assert.Equal(2, dataLogger.ActiveExperimentStore.MeasurementRasters.Count);
        }

        [Fact]
        public void MalformedNumbersAndUnknownStoresAreRefused()
        {
            string file = Write("bad.csv", "0, 1", "0.1, n/a");

            // "n/a" is not a number, so the import fails with CsvImportException. A new id names
            // no experiment store, which gives DataLoggerException instead.
            Assert.Throws<CsvImportException>(() => dataLogger.ImportCsvFile(storeId, file));
            Assert.Throws<DataLoggerException>(() => dataLogger.ImportCsvFile(Guid.NewGuid(), file));
        }

        [Fact]
        public void ExportedPhysicalValuesImportBackUnderTheSameNames()
        {
            IMeasurementRaster raster = dataLogger.ActiveExperimentStore.MeasurementRasters.AddNew("fast");
            raster.Initialize(Host.Variable(BaseType.Float64));
            ILogVariable scaled = raster.LogVariables.AddNew(Host.Variable(BaseType.Int16, new LinearScaling(0.25, 100)));
            ILogVariable plain = raster.LogVariables.AddNew(Host.Variable(BaseType.Float64));
            for (int i = 0; i < 5; i++)
            {
                // The Int16 raw values -10, -3, 4, 11 and 18 scale by 0.25 and offset 100 to 97.5,
                // 99.25, 101, 102.75 and 104.5.
                Host.Log(raster, i * 0.01, (scaled, BitConverter.GetBytes((short)(i * 7 - 10))), (plain, BitConverter.GetBytes(i / 3.0)));
            }

            ILogVariable[] exported = { scaled, plain };
            string file = Path.Combine(folder, "export.csv");
            // The two dictionaries give each variable its raster name and its column name. The
            // column names come back as the imported display names.
            dataLogger.ExportCsvFile(exported, exported.ToDictionary(v => v, v => "fast"), new Dictionary<ILogVariable, string> { { scaled, "Scaled value" }, { plain, "plain" } }, file, "Result 1");
            ILogVariable[] imported = dataLogger.ImportCsvFile(storeId, file);

            Assert.Equal(new[] { "Scaled value", "plain" }, imported.Select(v => v.ValueStore.Variable.DisplayName));
            // The import matches the physical values rather than the raw Int16 values, so the file
            // must hold scaled values.
            Assert.Equal(Values(scaled.ValueStore), Values(imported[0].ValueStore));
            Assert.Equal(Values(plain.ValueStore), Values(imported[1].ValueStore));
            Assert.Equal(Values(raster.TimeAxisValueStore), Values(imported[0].MeasurementRaster.TimeAxisValueStore));
        }

        [Fact]
        public void RastersOfTheSameNameAreExportedWithTheirOwnTimeAxes()
        {
            IResultStore result = dataLogger.ActiveExperimentStore.ResultStores.AddNew(Guid.NewGuid());
            ILogVariable[] exported = new ILogVariable[2];
            for (int v = 0; v < exported.Length; v++)
            {
                // Each raster sits in its own VPU data store under the same name "0". Raster v
                // receives v + 1 samples, starting at time v.
                IMeasurementRaster raster = result.VpuDataStores.AddNew(Guid.NewGuid()).MeasurementRasters.AddNew("0");
                raster.Initialize(Host.Variable(BaseType.Float64));
                exported[v] = raster.LogVariables.AddNew(Host.Variable(BaseType.Float64));
                for (int i = 0; i <= v; i++)
                {
                    Host.Log(raster, v + i * 0.5, (exported[v], BitConverter.GetBytes(i * 10.0)));
                }
            }

            string file = Path.Combine(folder, "rasters.csv");
            dataLogger.ExportCsvFile(exported, exported.ToDictionary(v => v, v => "0"), exported.ToDictionary(v => v, v => "Signal"), file, "Result 1");
            ILogVariable[] imported = dataLogger.ImportCsvFile(storeId, file);

            // Equal raster names and equal column names still give two rasters. The second keeps
            // its own times 1 and 1.5 instead of sharing the first raster's single time 0.
            Assert.NotSame(imported[0].MeasurementRaster, imported[1].MeasurementRaster);
            Assert.Equal(new[] { 1, 1.5 }, Values(imported[1].MeasurementRaster.TimeAxisValueStore));
            Assert.Equal(new[] { 0.0, 10 }, Values(imported[1].ValueStore));
        }

        [Fact]
        public void ExportWithAMissingArgumentThrows()
        {
            // A null variable array and a whitespace-only file path each raise CsvExportException.
            Assert.Throws<CsvExportException>(() => dataLogger.ExportCsvFile(null, new Dictionary<ILogVariable, string>(), new Dictionary<ILogVariable, string>(), Path.Combine(folder, "x.csv"), "Result"));
            Assert.Throws<CsvExportException>(() => dataLogger.ExportCsvFile(new ILogVariable[0], new Dictionary<ILogVariable, string>(), new Dictionary<ILogVariable, string>(), " ", "Result"));
        }
    }
}
