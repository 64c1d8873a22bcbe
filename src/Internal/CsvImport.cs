using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using torneTec.Veos.Common.Components.DataLogger.Exceptions;
using torneTec.Veos.Common.Libraries.ExperimentationSupportBase;
using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;
using torneTec.Veos.Common.Libraries.VeosCore;
using torneTec.Veos.Common.Libraries.VeosTypes;
using torneTec.Veos.Common.Libraries.WcfTypes;

namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    internal static class CsvImport
    {
        // 64 KiB
        private const int FILE_BUFFER_SIZE = 65536;

        // ','     -value sep
        // ';'     -value sep
        // ' '     -value sep
        // '\t'    -value sep
        // 5.12    -number with '.' as separator
        // 0.12    -number with '.' as separator
        // .12     -number with '.' as separator
        // 12.     -number with '.' as separator
        // 0.      -number with '.' as separator      
        // 5,12345 -number with ',' as separator
        // 123e-12 -number in exponential format
        // -prefix "\"" with postfix "\""  -> identifier with space -> Name
        // "this is a headline"  with sep. between "" -> Name

        //NumberStyles: float
        //  [ws][sign] \d+(.\d+)?([eE][sign]\d+)?[ws]

        // Regex to match content
        private static Regex matchCsvRule = new Regex("(\"(?<Identifier>([^\"]*))\")|(?<Separator>([ ,;\\t]))|(?<Identifier>([^ ,;\\t]*))", RegexOptions.Singleline | RegexOptions.CultureInvariant);

        /// <summary>
        /// Must be set before ImportCSVFile runs, because each newly created variable is assigned
        /// through its experiment stores.
        /// </summary>
        public static IDataLogger RpDataLogger { private get; set; }

        /// <summary>
        /// Reads blocks of numeric rows; the first column is the time axis and each further column
        /// becomes one FLOAT64 log variable. An empty line closes the current block and starts a
        /// new raster; the last non-empty comment before a block's first row supplies the column
        /// names.
        /// </summary>
        public static ILogVariable[] ImportCSVFile(Guid experimentStoreId, string filename)
        {
            // A raster id is taken up front, so a file with no data rows still consumes one id.
            uint measurementRasterId = DataLoggerHelper.NextMeasurementRasterId;
            // Used as the name of any column that has no identifier from the header comment.
            string fallbackTimeAxisName = Path.GetFileNameWithoutExtension(filename);

            List<ILogVariable> logVariables = new List<ILogVariable>();
            ILogVariable[] currentLogVariables = null;

            // Invariant culture keeps '.' as the decimal mark whatever the machine's locale; with
            // ',' also a separator, a value like 5,12 is read as two numbers.
            IFormatProvider formatProvider = System.Globalization.NumberFormatInfo.InvariantInfo;
            double[] previousValues = null;
            string comment = null;
            string[] identifiers = null;

            using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, FILE_BUFFER_SIZE, FileOptions.SequentialScan))
            {
                using (StreamReader fileReader = new StreamReader(fileStream))
                {
                    string csvLine;
                    while ((csvLine = fileReader.ReadLine()) != null)
                    {
                        csvLine = csvLine.Trim();
                        // Empty line - new x-axis
                        if (string.IsNullOrEmpty(csvLine))
                        {
                            // A fresh raster id is drawn only when a block actually produced
                            // variables, so runs of blank lines do not waste ids.
                            if (currentLogVariables != null)
                            {
                                logVariables.AddRange(currentLogVariables);
                                currentLogVariables = null;
                                measurementRasterId = DataLoggerHelper.NextMeasurementRasterId;
                            }

                            // Names and fill-in values never carry across a blank line; each block
                            // needs its own header comment.
                            previousValues = null;
                            comment = null;
                            identifiers = null;
                        }
                        else if (csvLine.StartsWith("#"))
                        {
                            // Comment line
                            csvLine = csvLine.Substring(1).Trim();
                            // An empty comment keeps the earlier comment, so a bare "#" does not
                            // clear names already collected.
                            if (!string.IsNullOrEmpty(csvLine))
                            {
                                comment = csvLine;
                            }
                            // Empty comment line, will be in some application used to delimit
                            // sections. This will effectively use the filename for naming the 
                            // time-axis.
                        }
                        else
                        {
                            // real values now (they should come now)
                            double[] values = ParseCsvLine(csvLine, formatProvider, previousValues);

                            // A blank line can still reach here as an empty array, for example one
                            // made only of separators, and is skipped.
                            if (values.Length >= 1)
                            {
                                // this is the first X-Axis, this contains x and y values
                                if (currentLogVariables == null)
                                {
                                    // The column count is fixed by the first row of the block.
                                    // Later rows with more columns have the extra values ignored
                                    // by the loop bound below; rows with fewer are padded from the
                                    // previous row.
                                    currentLogVariables = new ILogVariable[values.Length - 1];
                                    // Slot 0 holds the x-axis name and is never used for a
                                    // variable, so header identifiers line up with value columns.
                                    identifiers = new string[values.Length];

                                    if (!string.IsNullOrEmpty(comment))
                                    {
                                        // Quoted text counts as one identifier, so "a b" becomes a
                                        // single name. The third alternative can also match empty
                                        // text, and those empty matches use up slots, which is why
                                        // empty identifiers fall back to the file name below.
                                        MatchCollection matches = matchCsvRule.Matches(comment);
                                        int index = 0;
                                        foreach (Match m in matches)
                                        {
                                            Group g = m.Groups["Identifier"];
                                            if (g != null && g.Success)
                                            {

                                                identifiers[index++] = g.Value;
                                                if (index >= values.Length)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                byte[] timeAxisValue = null;

                                // The bound of currentLogVariables.Length allows values.Length
                                // columns in total, column 0 plus one per variable.
                                for (int index = 0; index < values.Length && index <= currentLogVariables.Length; index++)
                                {
                                    double value = values[index];

                                    if (index == 0)
                                    {
                                        // this is used on further levels
                                        timeAxisValue = BitConverter.GetBytes(value);
                                    }
                                    else
                                    {
                                        ILogVariable logVariable = currentLogVariables[index - 1];

                                        if (logVariable == null)
                                        {
                                            IExtendedVariableDescriptor variableDescriptor = new ExtendedVariableDescriptor(new VariableDescriptor());
                                            variableDescriptor.BaseType = BaseType.FLOAT64;
                                            variableDescriptor.Description = "Imported from file: " + filename;
                                            variableDescriptor.Scaling = new LinearScaling(1, 0);
                                            variableDescriptor.Unit = DataUnit.NotDefined;

                                            // Guards against a header with fewer names than
                                            // columns, so those columns get the file name instead.
                                            if (identifiers.Length > index && !string.IsNullOrEmpty(identifiers[index]))
                                            {
                                                variableDescriptor.ElementPath = identifiers[index];
                                                variableDescriptor.DisplayName = identifiers[index];
                                            }
                                            else
                                            {
                                                variableDescriptor.ElementPath = fallbackTimeAxisName;
                                                variableDescriptor.DisplayName = fallbackTimeAxisName;
                                            }

                                            logVariable = currentLogVariables[index - 1] = new LogVariable(null, variableDescriptor);
                                            // Disable ring buffer mode because we want the full data here
                                            logVariable.ValueStore.RingBufferMode = false;
                                            // assign it so that in general can be queried from the experiment store
                                            RpDataLogger.ExperimentStores[experimentStoreId].AssignLogVariable(measurementRasterId, logVariable);

                                            // Look if we have to create also the time axis
                                            if (index == 1)
                                            {
                                                // Fake here an x-variable including a TimeAxisValueStore
                                                ExtendedVariableDescriptor xVariableDescriptor = new ExtendedVariableDescriptor(new VariableDescriptor());
                                                xVariableDescriptor.TargetSymbolName = Properties.Resources.TimeAxisName;
                                                xVariableDescriptor.BaseType = BaseType.FLOAT64;

                                                // This will create a new TimeAxisValueStore instance
                                                logVariable.MeasurementRaster.Initialize(xVariableDescriptor);
                                                // Turned off like the value stores, so long imports
                                                // keep every time point.
                                                logVariable.MeasurementRaster.TimeAxisValueStore.RingBufferMode = false;
                                            }
                                        }

                                        // Add the time value to the current measurement raster. This only adds it once - if the raster 
                                        // is already set up, this will be ignored.
                                        if (index == 1)
                                        {
                                            // 8 bytes is the size of the double turned into bytes
                                            // above.
                                            logVariable.MeasurementRaster.AddValueToTimeAxis(timeAxisValue, 0, 8, BaseType.FLOAT64);
                                        }

                                        // And also add the value to the value store
                                        logVariable.AddValueToValueStore(BitConverter.GetBytes(value), 0, 8, BaseType.FLOAT64);
                                    }
                                }

                                // Kept so a later shorter row can fill its missing trailing
                                // columns from this one.
                                previousValues = values;
                            }
                        }
                    }
                    fileReader.Close();

                    // don't forget last log variables if dangling there without comma...
                    if (currentLogVariables != null)
                    {
                        logVariables.AddRange(currentLogVariables);
                    }

                    return logVariables.ToArray();
                }
            }
        }

        /// <summary>
        /// Writes one block per measurement raster with a commented header. Variables of the same
        /// raster are grouped, and the order of the blocks follows dictionary order, not the input
        /// order.
        /// </summary>
        public static void ExportCSVFile(ILogVariable[] logVariables, IDictionary<ILogVariable, string> rasterNames, IDictionary<ILogVariable, string> measurementNames, string filename, string resultName)
        {
            // Some argument checks
            if (logVariables == null)
            {
                throw new ArgumentNullException("logVariables");
            }
            if (rasterNames == null)
            {
                throw new ArgumentNullException("rasterNames");
            }
            if (measurementNames == null)
            {
                throw new ArgumentNullException("measurementNames");
            }
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new ArgumentException("Filename should not be empty.", "filename");
            }
            if (string.IsNullOrWhiteSpace(resultName))
            {
                throw new ArgumentException("Result name should not be empty.", "resultName");
            }

            // Filter with same measurement raster id
            IDictionary<IMeasurementRaster, IList<ILogVariable>> dataLoggerDatasSameRaster = new Dictionary<IMeasurementRaster, IList<ILogVariable>>();
            foreach (ILogVariable logVariable in logVariables)
            {
                // Grouping uses the raster itself, so two distinct rasters with the same name keep
                // their own blocks and time axes.
                IMeasurementRaster measurementRaster = logVariable.MeasurementRaster;
                if (dataLoggerDatasSameRaster.ContainsKey(measurementRaster))
                {
                    dataLoggerDatasSameRaster[measurementRaster].Add(logVariable);
                }
                else
                {
                    IList<ILogVariable> logVariablesValue = new List<ILogVariable>() { logVariable };
                    dataLoggerDatasSameRaster.Add(measurementRaster, logVariablesValue);
                }
            }
            // export in csv here
            using (FileStream fsOutput = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read, FILE_BUFFER_SIZE))
            {
                using (StreamWriter swOutput = new StreamWriter(fsOutput))
                {
                    swOutput.WriteLine(@"####################################################################################################");
                    swOutput.WriteLine(@"### " + filename);
                    swOutput.WriteLine(@"### ");
                    swOutput.WriteLine(@"### This file contains measured data values in a comma-separated-value-like text format. The first");
                    swOutput.WriteLine(@"### column contains x-values, subsequent columns contain corresponding y-values. The beginning of a");
                    swOutput.WriteLine(@"### new x-axis is indicated by an empty text row.");
                    swOutput.WriteLine(@"### ");
                    string codeGeneratorString = SimulatorCore.CreateCodeGeneratorString();
                    if (!string.IsNullOrEmpty(codeGeneratorString))
                    {
                        // Splitting on both CR and LF yields empty entries between them; these are
                        // skipped below.
                        string[] lines = codeGeneratorString.Split(Environment.NewLine.ToCharArray());
                        if (lines.Length > 0)
                        {
                            foreach (string headerLine in lines)
                            {
                                if (!string.IsNullOrEmpty(headerLine))
                                {
                                    if (headerLine.Contains("$(DateTime)"))
                                    {
                                        swOutput.WriteLine(@"### " + headerLine.Replace("$(DateTime)", DateTime.Now.ToString(CultureInfo.InvariantCulture)));
                                    }
                                    else
                                    {
                                        swOutput.WriteLine(@"### " + headerLine);
                                    }
                                }
                            }
                        }
                    }
                    swOutput.WriteLine(@"### ");
                    swOutput.WriteLine(@"### Copyright (c) 2012 by torneTec GmbH, Sampletown, Germany.");
                    swOutput.WriteLine(@"### All Rights Reserved.");
                    swOutput.WriteLine(@"####################################################################################################");
                    swOutput.WriteLine();
                    swOutput.WriteLine(string.Format("# Exported from Result '{0}'", resultName));

                    // output in CSV format with ',' as separator
                    IFormatProvider formatProvider = System.Globalization.NumberFormatInfo.InvariantInfo;

                    StringBuilder line = new StringBuilder(1024);

                    foreach (IList<ILogVariable> logVariableValues in dataLoggerDatasSameRaster.Values)
                    {
                        if (logVariableValues != null && logVariableValues.Count != 0)
                        {
                            // The blank line ends the block, matching the import rule that an
                            // empty line starts a new x-axis.
                            swOutput.WriteLine();
                            if (rasterNames.ContainsKey(logVariableValues[0]))
                            {
                                swOutput.WriteLine(string.Format("# Measured values for raster '{0}'", rasterNames[logVariableValues[0]]));
                                swOutput.WriteLine("#");
                            }

                            line.Length = 0;
                            // The header is written as a comment so the importer reads the names
                            // from it; quoting lets names contain spaces or separators.
                            line.Append("# X-axis");
                            foreach (ILogVariable logVariable in logVariableValues)
                            {
                                // A variable without a measurement name gets an empty name, which
                                // keeps the header in step with the value columns.
                                if (measurementNames.ContainsKey(logVariable))
                                {
                                    line.AppendFormat(", \"{0}\"", measurementNames[logVariable]);
                                }
                                else
                                {
                                    line.Append(", \"\"");
                                }
                            }
                            swOutput.WriteLine(line.ToString());

                            IMeasurementRaster measurementRaster = logVariableValues[0].MeasurementRaster;
                            // The row count follows the first variable's time axis. Shorter value
                            // stores repeat their last value, as the importer does for missing
                            // values, so later columns do not shift.
                            int points = measurementRaster.TimeAxisValueStore.NumberOfItems;
                            // output all x/y values
                            for (int idP = 0; idP < points; idP++)
                            {
                                line.Length = 0;
                                line.Append(measurementRaster.TimeAxisValueStore.GetFloat64(idP).ToString(formatProvider));
                                foreach (ILogVariable logVariable in logVariableValues)
                                {
                                    //only if values are available
                                    int numberOfItems = logVariable.ValueStore.NumberOfItems;
                                    if (numberOfItems > 0)
                                    {
                                        // Physical values are written, so re-importing gives
                                        // scaled values with a 1:1 scaling.
                                        line.AppendFormat(", {0}", logVariable.ValueStore.GetPhysicalValue(Math.Min(idP, numberOfItems - 1)).ToString(formatProvider));
                                    }
                                }
                                swOutput.WriteLine(line.ToString());
                            }
                        }
                    }
                    swOutput.Close();
                }
            }
        }

        /// <summary>
        /// Convert the CSV separated line into double values.
        /// </summary>
        /// <param name="line">The CSV line.</param>
        /// <param name="formatProvider">The format provider used to parse the numbers.</param>
        /// <param name="previousValues">The values of the previous line, used for missing trailing values.</param>
        /// <returns>The parsed values.</returns>
        private static double[] ParseCsvLine(string line, IFormatProvider formatProvider, double[] previousValues)
        {
            //#### Split them all by , ; space and \t, no empty entries, and trim
            string[] parts = line.Split(new char[] { ',', ';', ' ', '\t' });
            List<double> values = new List<double>();

            // Split always returns at least one element, so this branch does not run.
            if (parts.Length < 1)
            {
                return values.ToArray();
            }

            //#### Foreach entry convert it to double - should always work
            foreach (string part in parts)
            {
                // Consecutive separators give empty parts, which are dropped; "1,,2" parses as two
                // values, not three.
                if (!string.IsNullOrWhiteSpace(part))
                {
                    string p = part.Trim();
                    double value;
                    // NumberStyles.Float accepts sign, decimal point, exponent and surrounding
                    // blanks but no thousands separator, so "1,000" would already have been split
                    // at the comma.
                    if (double.TryParse(p, System.Globalization.NumberStyles.Float, formatProvider, out value))
                    {
                        values.Add(value);
                    }
                    else
                    {
                        // Any token that is not a number aborts the whole import, including "n/a"
                        // or quoted text on a data line.
                        throw new CsvImportException("Malformed csv line: " + line + "\nCould not parse \"" + p + "\"");
                    }
                }
            }
            // Fill in values for "n-a" (some last values missing). A line of separators only
            // stays empty, so the caller skips it.
            if (previousValues != null && values.Count > 0 && previousValues.Length > values.Count)
            {
                for (int index = values.Count; index < previousValues.Length; index++)
                {
                    values.Add(previousValues[index]);
                }
            }
            return values.ToArray();
        }

    }
}
