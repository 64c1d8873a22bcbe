/*
 * Drives the DataLogger port from the command line. A newly generated experiment store id links
 * store creation to the CSV import. The variables that the import returns are printed and then
 * passed back to the CSV export, together with a raster name and a display name for each.
 */
namespace torneTec.Veos.Common.Components.DataLogger.Example
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Plays the host's part: starts the DataLogger component, imports the CSV file named by the
    /// first argument into an experiment store and exports its variables as CSV to the second.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Any argument count other than two prints only the usage line and exits with code 2,
            // while a completed run returns 0.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: DataLoggerExample <input.csv> <output.csv>");
                return 2;
            }

            DataLoggerComponent component = new DataLoggerComponent();
            component.Start();
            IDataLogger dataLogger = component.GetPort<IDataLogger>();

            Guid experimentStoreId = Guid.NewGuid();
            dataLogger.CreateExperimentStore(experimentStoreId);
            ILogVariable[] logVariables = dataLogger.ImportCsvFile(experimentStoreId, args[0]);

            // The keys are the returned variable objects, and indexer assignment replaces an entry
            // rather than throwing, so a variable returned twice keeps one entry in each map.
            Dictionary<ILogVariable, string> rasterNames = new Dictionary<ILogVariable, string>();
            Dictionary<ILogVariable, string> measurementNames = new Dictionary<ILogVariable, string>();
            foreach (ILogVariable logVariable in logVariables)
            {
                string name = logVariable.ValueStore.Variable.DisplayName;
                Console.WriteLine("{0}: {1} values", name, logVariable.ValueStore.NumberOfItems);
                rasterNames[logVariable] = logVariable.MeasurementRaster.Name;
                measurementNames[logVariable] = name;
            }

            dataLogger.ExportCsvFile(logVariables, rasterNames, measurementNames, args[1], "Example");
            Console.WriteLine("Exported {0} variables to {1}", logVariables.Length, args[1]);
            return 0;
        }
    }
}
