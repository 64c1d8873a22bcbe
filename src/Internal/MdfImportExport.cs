/*
 * Converts between the data logger's in-memory result stores and MDF files through MdfWrapper.
 * Saving walks one result store's VPU data stores and measurement rasters. Each raster becomes one
 * channel group, with the time axis ring buffer as its x axis and its log variables as signals,
 * and the metadata result is embedded as XML in the file's TextProgram field. Loading reads the
 * file and deserializes that XML, then either rebuilds ring buffers in a result store or, in the
 * second overload, assigns new log variables straight to the experiment store. Both directions go
 * through the static RpDataLogger, which has to be set before any public method runs, and the
 * scaling conversions are written as mirror pairs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using torneTec.CmnDSMDFImportExportWrapper;
using torneTec.CmnDSMDFImportExportWrapper.Exceptions;
using torneTec.Veos.Common.Components.DataLogger.Exceptions;
using torneTec.Veos.Common.Components.DataLogger.Internal.MetaData;
using torneTec.Veos.Common.Components.DataLogger.MetaData;
using torneTec.Veos.Common.Components.DataLogger.Properties;
using torneTec.Veos.Common.Libraries.ExperimentationSupportBase;
using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;
using torneTec.Veos.Common.Libraries.VeosTypes;
using torneTec.Veos.Common.Libraries.WcfTypes;

using MdfDataType = torneTec.CmnDSMDFImportExportWrapper.MdfDataType;
using MdfScaling = torneTec.CmnDSMDFImportExportWrapper.MdfScaling;
using MdfScalingType = torneTec.CmnDSMDFImportExportWrapper.MdfScalingType;
using MdfSettings = torneTec.CmnDSMDFImportExportWrapper.MdfSettings;
using MdfSignalData = torneTec.CmnDSMDFImportExportWrapper.MdfSignalData;
using MdfTableInterpolationScaling = torneTec.CmnDSMDFImportExportWrapper.MdfTableInterpolationScaling;
using MdfWrapper = torneTec.CmnDSMDFImportExportWrapper.MdfWrapper;
using MdfXAxisData = torneTec.CmnDSMDFImportExportWrapper.MdfXAxisData;
using MdfDataObject = torneTec.CmnDSMDFImportExportWrapper.MdfDataObject;
using MdfData = torneTec.CmnDSMDFImportExportWrapper.MdfData;

namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    /// <summary>
    /// Class containing the mdf import/export functionalities.
    /// </summary>
    internal static class MdfImportExport
    {
        /// <summary>
        /// Sets the <see cref="IDataLogger"/> contained in RealPart.
        /// </summary>
        public static IDataLogger RpDataLogger
        {
            // The getter is private, so only the methods below read the logger; they dereference
            // it without a null check, so it has to be assigned before SaveMdfFile or either
            // LoadMdfFile is called.
            private get;
            set;
        }

        #region SaveMdfFile

        /// <summary>
        /// Saves a mdf file using the parameters as well as the mdfMetaDataResult.
        /// </summary>
        /// <param name="experimentStoreId">The Id of the experiment store the active result store is contained in.</param>
        /// <param name="resultStoreId">Id of the result store to save.</param>
        /// <param name="filename">The name of the file containing the mdf file extension.</param>
        /// <param name="mdfMetaDataResult">RealPart DataLogger MetaData result instance.</param>
        public static void SaveMdfFile(Guid experimentStoreId, Guid resultStoreId, string filename, ISystemDeskMetaDataResult mdfMetaDataResult)
        {
            // Only the author, time stamp and description come from the metadata result; the
            // department, measurement object and project fields are written as empty strings.
            MdfData mdfData = new MdfData
            {
                AuthorName = mdfMetaDataResult.AuthorName,
                DateAndTime = mdfMetaDataResult.DateTime,
                DepartmentName = string.Empty,
                GeneralComment = mdfMetaDataResult.Description,
                MeasurementObject = string.Empty,
                ProjectName = string.Empty
            };

            // The whole metadata result is serialized as SystemDeskMetaDataResult without
            // formatting; LoadMdfFile deserializes TextProgram with the same type, so both sides
            // must stay in step for a saved file to load again.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(SystemDeskMetaDataResult));
            TextWriter textWriter = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(textWriter) { Formatting = Formatting.None };
            xmlSerializer.Serialize(xmlWriter, mdfMetaDataResult);

            mdfData.TextProgram = textWriter.ToString();
            mdfData.Settings = new MdfSettings(3, 0);
            // Only the result store with the given ids is written, whichever store is currently
            // active.
            IResultStore resultStore = RpDataLogger.ExperimentStores[experimentStoreId].ResultStores[resultStoreId];
            foreach (IVpuDataStore vpuDataStore in resultStore.VpuDataStores)
            {
                // Each measurement raster becomes one channel group, so the channel group order in
                // the file follows the enumeration order of VPU stores and rasters; LoadMdfData
                // later names rasters by that channel group position.
                foreach (IMeasurementRaster measurementRaster in vpuDataStore.MeasurementRasters)
                {
                    MdfXAxisData mdfXAxisData = RingBufferToMdfXAxisData(measurementRaster.TimeAxisValueStore);
                    List<MdfSignalData> mdfSignalDataList = new List<MdfSignalData>();
                    foreach (ILogVariable logVariable in measurementRaster.LogVariables)
                    {
                        // Name, long name and comment come from the metadata measurement whose
                        // LogVariableId equals this log variable's Id; without such a measurement
                        // the signal carries only the data, bit count, unit and scaling taken from
                        // its buffer.
                        MdfSignalData mdfSignalData = RingBufferToMdfSignalData(logVariable.ValueStore);
                        ISystemDeskMetaDataMeasurement activeMetaDataMeasurement = DetermineMetaDataMeasurement(mdfMetaDataResult, logVariable.Id);
                        if (activeMetaDataMeasurement != null)
                        {
                            mdfSignalData.Comment = activeMetaDataMeasurement.Description;
                            mdfSignalData.SignalName = activeMetaDataMeasurement.Name;
                            mdfSignalData.SignalLongName = activeMetaDataMeasurement.Name;
                        }

                        mdfSignalDataList.Add(mdfSignalData);
                    }

                    // Signals are added in log variable order, and LoadMdfData pairs them by
                    // position with the measurements of the metadata folders on load.
                    mdfData.AddChannelGroup(mdfXAxisData, mdfSignalDataList);
                }
            }

            // A wrapper failure is rethrown as MdfImportExportWrapperException carrying only the
            // message, the same mapping both LoadMdfFile overloads use.
            try
            {
                MdfWrapper.Write(filename, mdfData);
            }
            catch (MdfException mdfException)
            {
                throw new MdfImportExportWrapperException(mdfException.Message);
            }
        }

        /// <summary>
        /// Builds one signal from a ring buffer's samples and variable descriptor; names and
        /// comment are left for SaveMdfFile to fill in.
        /// </summary>
        private static MdfSignalData RingBufferToMdfSignalData(ISimulatorDataRingBuffer ringBuffer)
        {
            IExtendedVariableDescriptor extendedVariableDescriptor = ringBuffer.Variable;
            // NumberOfBits is the base type size in bytes times eight, for example a size of 4
            // gives 32 bits; the scaling is converted by SDScalingToMdfScaling.
            MdfSignalData mdfSignalData = new MdfSignalData
            {
                DataObject = RingBufferToMdfDataObject(ringBuffer),
                NumberOfBits = (ushort)(extendedVariableDescriptor.BaseTypeSize * 8),
                PhysicalUnit = extendedVariableDescriptor.UnitString,
                Scaling = SDScalingToMdfScaling(extendedVariableDescriptor.Scaling)
            };
            return mdfSignalData;
        }

        /// <summary>
        /// Same mapping as RingBufferToMdfSignalData but producing the x axis type used for a
        /// raster's time axis, so the two need the same changes when fields are added.
        /// </summary>
        private static MdfXAxisData RingBufferToMdfXAxisData(ISimulatorDataRingBuffer ringBuffer)
        {
            IExtendedVariableDescriptor extendedVariableDescriptor = ringBuffer.Variable;
            MdfXAxisData mdfXAxisData = new MdfXAxisData
            {
                DataObject = RingBufferToMdfDataObject(ringBuffer),
                NumberOfBits = (ushort)(extendedVariableDescriptor.BaseTypeSize * 8),
                PhysicalUnit = extendedVariableDescriptor.UnitString,
                Scaling = SDScalingToMdfScaling(extendedVariableDescriptor.Scaling)
            };
            return mdfXAxisData;
        }

        private static MdfDataObject RingBufferToMdfDataObject(ISimulatorDataRingBuffer ringBuffer)
        {
            // The MDF data type is derived from the variable's base type; Data starts null and
            // stays null when the buffer holds no items, which MdfDataObjectToRingBuffer reads as
            // zero samples.
            MdfDataObject mdfDataObject = new MdfDataObject
            {
                DataType = DataLoggerHelper.BaseTypeToMdfDataType(ringBuffer.Variable.BaseType),
                Data = null
            };

            // Items are read by index from 0 to NumberOfItems - 1 with the getter matching the
            // base type and stored boxed in the object array, for example three Int16 items fill
            // an array of length 3 through GetInt16(0) to GetInt16(2).
            int numberOfItems = ringBuffer.NumberOfItems;
            if (numberOfItems > 0)
            {
                object[] values = new object[numberOfItems];
                switch (ringBuffer.Variable.BaseType)
                {
                    case BaseType.Boolean:
                        for (int i = 0; i < numberOfItems; i++)
                        {
                            values[i] = ringBuffer.GetBoolean(i);
                        }

                        break;
                    case BaseType.Int8:
                        for (int i = 0; i < numberOfItems; i++)
                        {
                            values[i] = ringBuffer.GetInt8(i);
                        }

                        break;
                    case BaseType.UInt8:
                        for (int i = 0; i < numberOfItems; i++)
                        {
                            values[i] = ringBuffer.GetUInt8(i);
                        }

                        break;
                    case BaseType.Int16:
                        for (int i = 0; i < numberOfItems; i++)
                        {
                            values[i] = ringBuffer.GetInt16(i);
                        }

                        break;
                    case BaseType.UInt16:
                        for (int i = 0; i < numberOfItems; i++)
                        {
                            values[i] = ringBuffer.GetUInt16(i);
                        }

                        break;
                    case BaseType.Int32:
                        for (int i = 0; i < numberOfItems; i++)
                        {
                            values[i] = ringBuffer.GetInt32(i);
                        }

                        break;
                    case BaseType.UInt32:
                        for (int i = 0; i < numberOfItems; i++)
                        {
                            values[i] = ringBuffer.GetUInt32(i);
                        }

                        break;
                    case BaseType.Int64:
                        for (int i = 0; i < numberOfItems; i++)
                        {
                            values[i] = ringBuffer.GetInt64(i);
                        }

                        break;
                    case BaseType.UInt64:
                        for (int i = 0; i < numberOfItems; i++)
                        {
                            values[i] = ringBuffer.GetUInt64(i);
                        }

                        break;
                    case BaseType.Float32:
                        for (int i = 0; i < numberOfItems; i++)
                        {
                            values[i] = ringBuffer.GetFloat32(i);
                        }

                        break;
                    case BaseType.Float64:
                        for (int i = 0; i < numberOfItems; i++)
                        {
                            values[i] = ringBuffer.GetFloat64(i);
                        }

                        break;
                    // A base type without a getter here leaves Data null, so the channel is
                    // written without samples.
                    default:
                        values = null;
                        break;
                }

                // An empty buffer skips this block, so Data stays null rather than becoming an
                // empty array.
                mdfDataObject.Data = values;
            }

            return mdfDataObject;
        }

        /// <summary>
        /// Maps the logger's scaling to an MDF scaling whose ScalingData holds a one-element array
        /// or a table; any other scaling type, or null, gives NoScaling with null data.
        /// </summary>
        private static MdfScaling SDScalingToMdfScaling(IScaling scaling)
        {
            MdfScaling mdfScaling = new MdfScaling
            {
                ScalingData = null,
                ScalingType = MdfScalingType.NoScaling
            };
            // Lsb becomes the MDF gradient; MdfScalingToSDScaling reads Gradient back into a
            // LinearScaling together with the offset, so a round trip keeps both values.
            if (scaling is LinearScaling)
            {
                LinearScaling linearScaling = scaling as LinearScaling;
                double lsb = linearScaling.Lsb;
                double offset = linearScaling.Offset;
                MdfLinearScaling mdfLinearScaling = new MdfLinearScaling(lsb, offset);

                mdfScaling.ScalingData = new MdfLinearScaling[1];
                mdfScaling.ScalingData[0] = mdfLinearScaling;
                mdfScaling.ScalingType = MdfScalingType.LinearScaling;
            }
            else if (scaling is RationalScaling)
            {
                // A rational scaling is stored as FormulaInverse with its numerator and
                // denominator coefficient arrays handed over as they are, and FormulaInverse is
                // mapped back to a RationalScaling on load.
                RationalScaling rationalScaling = scaling as RationalScaling;
                double[] numeratorCoefficients = rationalScaling.RationalFunction.Numerator.Coefficients;
                double[] denominatorCoefficients = rationalScaling.RationalFunction.Denominator.Coefficients;
                MdfRationalScaling mdfRationalScaling = new MdfRationalScaling(numeratorCoefficients, denominatorCoefficients);

                mdfScaling.ScalingData = new MdfRationalScaling[1];
                mdfScaling.ScalingData[0] = mdfRationalScaling;
                mdfScaling.ScalingType = MdfScalingType.FormulaInverse;
            }
            else if (scaling is LookupTableScaling)
            {
                // Each table point is stored with Y as InValue and X as OutValue, and the load
                // side passes OutValue first and InValue second, so a point with X = 2 and Y = 10
                // is written as InValue 10, OutValue 2 and rebuilt as new XYValue(2, 10).
                LookupTableScaling lookupTableScaling = scaling as LookupTableScaling;
                int length = lookupTableScaling.LookupTable.Count;
                MdfTableInterpolationScaling[] mdfTableInterpolationScaling = new MdfTableInterpolationScaling[length];
                for (int i = 0; i < length; i++)
                {
                    IXYValue xYValue = lookupTableScaling.LookupTable[i];
                    mdfTableInterpolationScaling[i] = new MdfTableInterpolationScaling { InValue = xYValue.Y, OutValue = xYValue.X };
                }

                mdfScaling.ScalingData = mdfTableInterpolationScaling;
                mdfScaling.ScalingType = MdfScalingType.TableInterpolation;
            }

            return mdfScaling;
        }
        #endregion SaveMdfFile

        #region LoadMdfFile

        /// <summary>
        /// Loads a mdf file storing the contained data in an ISDResult.
        /// </summary>
        /// <param name="experimentStoreId">The ID of the experiment store the result store of the file should be added to.</param>
        /// <param name="resultStoreId">If the result does not already exist in the <see cref="IExperimentStore"/>, its new ID.</param>
        /// <param name="filename">The name of the file containing the mdf file extension.</param>
        /// <returns>The generated or updated result.</returns>
        public static ISystemDeskMetaDataResult LoadMdfFile(Guid experimentStoreId, Guid resultStoreId, string filename)
        {
            // The whole file is read first, so a wrapper failure surfaces as
            // MdfImportExportWrapperException before any store is touched.
            MdfData mdfData;
            try
            {
                mdfData = MdfWrapper.Read(filename);
            }
            catch (MdfException mdfException)
            {
                throw new MdfImportExportWrapperException(mdfException.Message);
            }

            // TextProgram has to hold the XML that SaveMdfFile wrote; a null or non-matching
            // TextProgram makes this step throw. DTD processing is prohibited and no resolver is
            // set, so the XML cannot pull in external entities.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(SystemDeskMetaDataResult));
            TextReader textReader = new StringReader(mdfData.TextProgram);
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            ISystemDeskMetaDataResult mdfMetaDataResult = (ISystemDeskMetaDataResult)xmlSerializer.Deserialize(XmlReader.Create(textReader, xmlReaderSettings));
            bool isNewResult;
            IResultStore resultStore;
            // A result whose Id already exists in the experiment store is reused and activated;
            // with isNewResult false its data stores stay as they are and only the metadata is
            // refreshed.
            if (RpDataLogger.ExperimentStores[experimentStoreId].ResultStores.ContainsKey(mdfMetaDataResult.Id))
            {
                resultStore = RpDataLogger.ExperimentStores[experimentStoreId].ResultStores[mdfMetaDataResult.Id];
                RpDataLogger.ExperimentStores[experimentStoreId].ActivateResultStore(mdfMetaDataResult.Id);
                isNewResult = false;
            }
            else
            {
                // Otherwise a new result store is added under the caller's resultStoreId and the
                // saved simulation id, then read back as the experiment store's active result
                // store and given the saved persistence flag.
                RpDataLogger.ExperimentStores[experimentStoreId].ResultStores.AddNew(resultStoreId, mdfMetaDataResult.SimulationId);
                resultStore = RpDataLogger.ExperimentStores[experimentStoreId].ActiveResultStore;
                resultStore.Persistent = mdfMetaDataResult.IsPersistent;
                isNewResult = true;
            }

            // Passed by ref because LoadMdfData replaces a null result with a new instance, and
            // the caller then returns that instance.
            LoadMdfData(mdfData, ref mdfMetaDataResult, resultStore, isNewResult);

            // The flag is set on every result this overload returns, new or existing.
            mdfMetaDataResult.IsSystemDeskResult = true;
            return mdfMetaDataResult;
        }

        /// <summary>
        /// Loads a mdf file storing the contained data as SDMeasurements and adding them into the specified <see cref="IExperimentStore"/>.
        /// </summary>
        /// <param name="experimentStoreId">The ID of the experiment store the result store of the file should be added to.</param>
        /// <param name="filename">The name of the file containing the mdf file extension.</param>
        /// <returns>The generated <see cref="ISystemDeskMetaDataMeasurement"/>s.</returns>
        public static ISystemDeskMetaDataMeasurement[] LoadMdfFile(Guid experimentStoreId, string filename)
        {
            // Unlike the other overload, no result store is created; each channel group becomes a
            // measurement raster of the experiment store itself and each signal a new log
            // variable.
            IExperimentStore expStore = RpDataLogger.ExperimentStores[experimentStoreId];
            List<ISystemDeskMetaDataMeasurement> newSdMeasurements = new List<ISystemDeskMetaDataMeasurement>();
            MdfData mdfData;
            try
            {
                mdfData = MdfWrapper.Read(filename);
            }
            catch (MdfException mdfException)
            {
                throw new MdfImportExportWrapperException(mdfException.Message);
            }

            foreach (MdfChannelGroup mdfChannelGroup in mdfData.ChannelGroups)
            {
                // A fresh raster id is taken per channel group, and the raster is looked up below
                // by that id written as an invariant decimal string.
                uint measurementRasterId = DataLoggerHelper.NextMeasurementRasterId;
                foreach (MdfSignalData signalData in mdfChannelGroup.SignalDatas)
                {
                    // The target symbol name is the signal name with spaces removed, for example
                    // "Engine Speed" gives "EngineSpeed", while Name below keeps the original
                    // text.
                    ISystemDeskMetaDataMeasurement sdMeasurement = new SystemDeskMetaDataMeasurement { TargetSymbolName = signalData.SignalName.Replace(" ", string.Empty) };

                    // The measurement is newly constructed, so the file's author is filled in
                    // unless the constructor already set one.
                    if (string.IsNullOrEmpty(sdMeasurement.AuthorName))
                    {
                        sdMeasurement.AuthorName = mdfData.AuthorName;
                    }

                    sdMeasurement.Description = signalData.Comment;
                    sdMeasurement.Name = signalData.SignalName;
                    ILogVariable logVariable = new LogVariable();
                    try
                    {
                        // A signal whose buffer cannot be built, for example because of a cast
                        // failure, is skipped. It gets no measurement and is not returned.
                        logVariable.Initialize(MdfSignalDataToRingBuffer(signalData));
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    // The measurement is linked to its samples through the log variable Id, and
                    // the variable is assigned to the raster with id measurementRasterId.
                    sdMeasurement.LogVariableId = logVariable.Id;
                    expStore.AssignLogVariable(measurementRasterId, logVariable);
                    newSdMeasurements.Add(sdMeasurement);
                }

                // Updating of the added MeasurementRaster's time since no result store, vpu and measurement raster ids are used.
                if (expStore.MeasurementRasters.ContainsKey(measurementRasterId.ToString(CultureInfo.InvariantCulture)))
                {
                    // The raster only exists if at least one signal of the group was assigned to
                    // it; its time axis is built after the signals, and a failure here is
                    // swallowed while the group's measurements are still returned.
                    try
                    {
                        IMeasurementRaster measurementRaster = expStore.MeasurementRasters.GetMeasurementRasterByName(measurementRasterId.ToString(CultureInfo.InvariantCulture));
                        measurementRaster.Initialize(MdfXAxisDataToRingBuffer(mdfChannelGroup.XAxisData));
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Only signals whose buffer could be built appear, in channel group and signal order.
            return newSdMeasurements.ToArray();
        }

        /// <summary>
        /// Copies the file header into the metadata result and fills empty names and authors in the
        /// configuration, simulation system, VPUs and measurement folders. It then pairs signals
        /// with folder measurements and, for a new result only, loads their samples into the result
        /// store.
        /// </summary>
        private static void LoadMdfData(MdfData data, ref ISystemDeskMetaDataResult systemDeskMetaDataResult, IResultStore resultStore, bool isNewResult)
        {
            if (systemDeskMetaDataResult == null)
            {
                systemDeskMetaDataResult = new SystemDeskMetaDataResult();
            }

            // Author, date and description always come from the file header and replace the values
            // deserialized from TextProgram.
            systemDeskMetaDataResult.AuthorName = data.AuthorName;
            systemDeskMetaDataResult.DateTime = data.DateAndTime;
            systemDeskMetaDataResult.Description = data.GeneralComment;

            #region Updating Meta Data Nodes
            if (string.IsNullOrEmpty(systemDeskMetaDataResult.Name))
            {
                // The default name is formatted with the German culture, using the file's date or,
                // when the file has none, the current time.
                CultureInfo cultureInfo = CultureInfo.GetCultureInfo("DE-de");
                if (data.DateAndTime != null)
                {
                    systemDeskMetaDataResult.Name = string.Format(cultureInfo.DateTimeFormat, Resources.EntityNameResultLoaded, data.DateAndTime.Value.ToString(cultureInfo));
                }
                else
                {
                    systemDeskMetaDataResult.Name = string.Format(cultureInfo.DateTimeFormat, Resources.EntityNameResultLoadedAt, DateTime.Now.ToString(cultureInfo));
                }
            }

            // Configuration and SimulationSystem are only given defaults when the XML contained
            // them.
            if (systemDeskMetaDataResult.Configuration != null)
            {
                if (string.IsNullOrEmpty(systemDeskMetaDataResult.Configuration.AuthorName))
                {
                    systemDeskMetaDataResult.Configuration.AuthorName = data.AuthorName;
                }

                // Null descriptions become empty strings while empty ones are kept; names and
                // authors are replaced when null or empty.
                if (systemDeskMetaDataResult.Configuration.Description == null)
                {
                    systemDeskMetaDataResult.Configuration.Description = string.Empty;
                }

                if (string.IsNullOrEmpty(systemDeskMetaDataResult.Configuration.Name))
                {
                    systemDeskMetaDataResult.Configuration.Name = Resources.EntityNameConfiguration;
                }
            }

            if (systemDeskMetaDataResult.SimulationSystem != null)
            {
                if (string.IsNullOrEmpty(systemDeskMetaDataResult.SimulationSystem.AuthorName))
                {
                    systemDeskMetaDataResult.SimulationSystem.AuthorName = data.AuthorName;
                }

                if (systemDeskMetaDataResult.SimulationSystem.Description == null)
                {
                    systemDeskMetaDataResult.SimulationSystem.Description = string.Empty;
                }

                if (string.IsNullOrEmpty(systemDeskMetaDataResult.SimulationSystem.Name))
                {
                    systemDeskMetaDataResult.SimulationSystem.Name = Resources.EntityNameSimulationSystem;
                }

                if (systemDeskMetaDataResult.SimulationSystem.Vpus != null && systemDeskMetaDataResult.SimulationSystem.Vpus.Length > 0)
                {
                    // The counter advances only for non-null VPUs, so for VPUs [a, null, b]
                    // without names, a gets number 1 and b gets number 2.
                    uint counter = 1;
                    foreach (ISystemDeskMetaDataVpu vpu in systemDeskMetaDataResult.SimulationSystem.Vpus)
                    {
                        if (vpu != null)
                        {
                            if (string.IsNullOrEmpty(vpu.AuthorName))
                            {
                                vpu.AuthorName = data.AuthorName;
                            }

                            if (vpu.Description == null)
                            {
                                vpu.Description = string.Empty;
                            }

                            if (string.IsNullOrEmpty(vpu.Name))
                            {
                                vpu.Name = string.Format(Resources.EntityNameVpu, counter.ToString());
                            }

                            counter++;
                        }
                    }
                }
            }

            // Shared across all folders: a signal paired with a measurement in one folder is
            // skipped by every later folder.
            var alreadyAddedSignalDatasList = new List<MdfSignalData>();
            for (int folderIndex = 0; folderIndex < systemDeskMetaDataResult.MeasurementsFolder.Length; folderIndex++)
            {
                // A null folder slot becomes a new folder; having no measurements, it pairs with
                // no signal and ends with an empty array.
                if (systemDeskMetaDataResult.MeasurementsFolder[folderIndex] == null)
                {
                    systemDeskMetaDataResult.MeasurementsFolder[folderIndex] = new SystemDeskMetaDataMeasurementsFolder();
                }

                if (string.IsNullOrEmpty(systemDeskMetaDataResult.MeasurementsFolder[folderIndex].AuthorName))
                {
                    systemDeskMetaDataResult.MeasurementsFolder[folderIndex].AuthorName = data.AuthorName;
                }

                if (systemDeskMetaDataResult.MeasurementsFolder[folderIndex].Description == null)
                {
                    systemDeskMetaDataResult.MeasurementsFolder[folderIndex].Description = string.Empty;
                }

                if (string.IsNullOrEmpty(systemDeskMetaDataResult.MeasurementsFolder[folderIndex].Name))
                {
                    systemDeskMetaDataResult.MeasurementsFolder[folderIndex].Name = Resources.EntityNameMeasurementsFolder;
                }

                var alreadyAddedSystemDeskMeasurementsList = new List<ISystemDeskMetaDataMeasurement>();
                int signalDataIndex = 0;
                // measurementRasterId restarts at 0 for each folder and rises once per fully
                // walked channel group, so it equals the group's position and names its raster
                // "0", "1" and so on.
                var measurementRasterId = 0u;
                bool quitIterating = false;
                // Signals are walked in channel group order, and the measurement at
                // signalDataIndex goes to the next unclaimed signal. A missing or null measurement
                // at that index stops both loops and leaves the rest for the next folder. Example:
                // folder 0 with three measurements and two groups of two signals takes signals 0
                // to 2 in rasters "0", "0" and "1"; folder 1 skips those and gives its first
                // measurement to the fourth signal in raster "1".
                foreach (MdfChannelGroup mdfChannelGroup in data.ChannelGroups)
                {
                    foreach (MdfSignalData mdfSignalData in mdfChannelGroup.SignalDatas)
                    {
                        if (!alreadyAddedSignalDatasList.Contains(mdfSignalData))
                        {
                            if (systemDeskMetaDataResult.MeasurementsFolder[folderIndex].Measurements != null && systemDeskMetaDataResult.MeasurementsFolder[folderIndex].Measurements.Length > signalDataIndex && systemDeskMetaDataResult.MeasurementsFolder[folderIndex].Measurements[signalDataIndex] != null)
                            {
                                ISystemDeskMetaDataMeasurement systemDeskMeasurement = systemDeskMetaDataResult.MeasurementsFolder[folderIndex].Measurements[signalDataIndex];
                                // The signal is claimed before its data is loaded, so a signal
                                // whose buffer fails is not tried again by a later folder.
                                alreadyAddedSignalDatasList.Add(mdfSignalData);
                                if (string.IsNullOrEmpty(systemDeskMeasurement.AuthorName))
                                {
                                    systemDeskMeasurement.AuthorName = data.AuthorName;
                                }

                                // Description and Name are always overwritten from the file, while
                                // the author is only filled in when empty.
                                systemDeskMeasurement.Description = mdfSignalData.Comment;
                                systemDeskMeasurement.Name = mdfSignalData.SignalName;
                                // For an existing result only the metadata is updated and no
                                // samples are loaded.
                                if (isNewResult)
                                {
                                    Guid vpuId = systemDeskMeasurement.VpuId;
                                    // VPU data store and raster are created on first use, so
                                    // signals of one channel group whose measurements name
                                    // different VPUs end up in separate rasters with the same
                                    // name.
                                    IVpuDataStore vpuDataStore = resultStore.VpuDataStores.AddNewOrGetExisting(vpuId);
                                    IMeasurementRaster measurementRaster = vpuDataStore.MeasurementRasters.AddNewOrGetExisting(measurementRasterId.ToString(CultureInfo.InvariantCulture));
                                    // The time axis is built only once per raster, from the
                                    // channel group of the first signal placed in it.
                                    if (measurementRaster.TimeAxisValueStore == null)
                                    {
                                        measurementRaster.Initialize(MdfXAxisDataToRingBuffer(mdfChannelGroup.XAxisData));
                                    }

                                    // The log variable takes the measurement's LogVariableId,
                                    // which DetermineMetaDataMeasurement uses on a later save to
                                    // find this measurement again.
                                    var logVariable = measurementRaster.LogVariables.AddNew(systemDeskMeasurement.LogVariableId);
                                    try
                                    {
                                        logVariable.Initialize(MdfSignalDataToRingBuffer(mdfSignalData));
                                    }
                                    catch (Exception)
                                    {
                                        // On failure the log variable is removed again and the
                                        // measurement is dropped from the folder, but its slot is
                                        // counted, so the next signal keeps its own measurement.
                                        measurementRaster.LogVariables.Remove(logVariable.Id);
                                        signalDataIndex++;
                                        continue;
                                    }
                                }

                                // Only measurements whose data loaded, or any paired measurement
                                // for an existing result, are kept.
                                alreadyAddedSystemDeskMeasurementsList.Add(systemDeskMeasurement);

                                // The index advances only for paired signals, so skipping
                                // already-claimed signals does not use up measurements.
                                signalDataIndex++;
                            }
                            else
                            {
                                quitIterating = true;
                                break;
                            }
                        }
                    }

                    if (quitIterating)
                    {
                        break;
                    }

                    measurementRasterId++;
                }

                // The folder's measurements are replaced by the paired ones, so measurements
                // without a signal, those after a null slot and those whose data failed to load
                // are dropped.
                systemDeskMetaDataResult.MeasurementsFolder[folderIndex].Measurements = alreadyAddedSystemDeskMeasurementsList.ToArray();
            }
            #endregion Updating MetaData Nodes
        }

        #region RingBuffer
        /// <summary>
        /// Builds a ring buffer from a signal, carrying its name, description, unit and scaling
        /// into a new descriptor; the base type is filled in by MdfDataObjectToRingBuffer.
        /// </summary>
        private static ISimulatorDataRingBuffer MdfSignalDataToRingBuffer(MdfSignalData signalData)
        {
            IExtendedVariableDescriptor variable = new ExtendedVariableDescriptor(new VariableDescriptor())
            {
                Description = signalData.SignalDescription,
                TargetSymbolName = signalData.SignalName,
                Scaling = MdfScalingToSDScaling(signalData.Scaling),
                UnitString = signalData.PhysicalUnit,
                DisplayName = signalData.SignalName
            };
            return MdfDataObjectToRingBuffer(signalData.DataObject, variable);
        }

        /// <summary>
        /// The time axis descriptor has no description or display name; its target symbol name
        /// joins device and raster with a double slash, for example device "D" and raster "R" give
        /// "D//R".
        /// </summary>
        private static ISimulatorDataRingBuffer MdfXAxisDataToRingBuffer(MdfXAxisData xAxisData)
        {
            IExtendedVariableDescriptor variable = new ExtendedVariableDescriptor(new VariableDescriptor())
            {
                TargetSymbolName = xAxisData.Device + "//" + xAxisData.Raster,
                Scaling = MdfScalingToSDScaling(xAxisData.Scaling),
                UnitString = xAxisData.PhysicalUnit
            };
            return MdfDataObjectToRingBuffer(xAxisData.DataObject, variable);
        }

        private static ISimulatorDataRingBuffer MdfDataObjectToRingBuffer(MdfDataObject dataObject, IExtendedVariableDescriptor variable)
        {
            // The base type is set on the descriptor before the descriptor is handed to the ring
            // buffer.
            variable.BaseType = DataLoggerHelper.MdfDataTypeToBaseType(dataObject.DataType);
            object[] data = dataObject.Data;
            // Data is null for a buffer that was empty when SaveMdfFile wrote it.
            int dataLength = data == null ? 0 : data.Length;
            // Capacity equals the sample count, so all samples fit and none is overwritten. An
            // empty buffer still gets the one item a ring buffer needs at least.
            var ringBuffer = new SimulatorDataRingBuffer(variable, Math.Max(dataLength, 1), Math.Max(dataLength, 1));
            // Each value is unboxed with a cast to the exact type for the MDF data type, so a
            // value boxed as another type throws InvalidCastException, which the signal loading
            // paths catch to skip that signal. A data type not listed here leaves the buffer
            // empty.
            switch (dataObject.DataType)
            {
                case MdfDataType.Boolean:
                    for (int i = 0; i < dataLength; i++)
                    {
                        ringBuffer.Put((bool)data[i]);
                    }

                    break;
                case MdfDataType.SByte:
                    for (int i = 0; i < dataLength; i++)
                    {
                        ringBuffer.Put((sbyte)data[i]);
                    }

                    break;
                case MdfDataType.Byte:
                    for (int i = 0; i < dataLength; i++)
                    {
                        ringBuffer.Put((byte)data[i]);
                    }

                    break;
                case MdfDataType.Int16:
                    for (int i = 0; i < dataLength; i++)
                    {
                        ringBuffer.Put((short)data[i]);
                    }

                    break;
                case MdfDataType.UInt16:
                    for (int i = 0; i < dataLength; i++)
                    {
                        ringBuffer.Put((ushort)data[i]);
                    }

                    break;
                case MdfDataType.Int32:
                    for (int i = 0; i < dataLength; i++)
                    {
                        ringBuffer.Put((int)data[i]);
                    }

                    break;
                case MdfDataType.UInt32:
                    for (int i = 0; i < dataLength; i++)
                    {
                        ringBuffer.Put((uint)data[i]);
                    }

                    break;
                case MdfDataType.Int64:
                    for (int i = 0; i < dataLength; i++)
                    {
                        ringBuffer.Put((long)data[i]);
                    }

                    break;
                case MdfDataType.UInt64:
                    for (int i = 0; i < dataLength; i++)
                    {
                        ringBuffer.Put((ulong)data[i]);
                    }

                    break;
                case MdfDataType.Float32:
                    for (int i = 0; i < dataLength; i++)
                    {
                        ringBuffer.Put((float)data[i]);
                    }

                    break;
                case MdfDataType.Float64:
                    for (int i = 0; i < dataLength; i++)
                    {
                        ringBuffer.Put((double)data[i]);
                    }

                    break;
            }

            return ringBuffer;
        }

        /// <summary>
        /// Inverse of SDScalingToMdfScaling; linear and rational scalings read only the first array
        /// element, and NoScaling or any other type returns null.
        /// </summary>
        private static Scaling MdfScalingToSDScaling(MdfScaling mdfScaling)
        {
            Scaling scaling = null;
            switch (mdfScaling.ScalingType)
            {
                case MdfScalingType.LinearScaling:
                    MdfLinearScaling[] mdfLinearScalings = (MdfLinearScaling[])mdfScaling.ScalingData;
                    double gradient = mdfLinearScalings[0].Gradient;
                    double offset = mdfLinearScalings[0].Offset;
                    scaling = new LinearScaling(gradient, offset);

                    break;

                case MdfScalingType.FormulaInverse:
                    MdfRationalScaling[] mdfRationalScalings = (MdfRationalScaling[])mdfScaling.ScalingData;
                    Polynomial numerator = new Polynomial(mdfRationalScalings[0].NumeratorCoefficients);
                    Polynomial denominator = new Polynomial(mdfRationalScalings[0].DenominatorCoefficients);
                    var rationalFunction = new RationalFunction(numerator, denominator);
                    scaling = new RationalScaling(rationalFunction);

                    break;
                // Both table types become the same LookupTableScaling, so whether the table
                // interpolated is not kept.
                case MdfScalingType.TableNoInterpolation:
                case MdfScalingType.TableInterpolation:
                    MdfTableInterpolationScaling[] mdfTableInterpolationScalings = (MdfTableInterpolationScaling[])mdfScaling.ScalingData;
                    int length = mdfTableInterpolationScalings.Length;
                    XYValue[] lookupTable = new XYValue[length];
                    for (int i = 0; i < length; i++)
                    {
                        double inVal = mdfTableInterpolationScalings[i].InValue;
                        double outVal = mdfTableInterpolationScalings[i].OutValue;
                        lookupTable[i] = new XYValue(outVal, inVal);
                    }

                    scaling = new LookupTableScaling(lookupTable);

                    break;
            }

            return scaling;
        }
        #endregion RingBuffer
        /// <summary>
        /// Returns the metadata measurement whose LogVariableId equals the given Id, or null. The
        /// break leaves only the inner loop, so the search continues through later folders and a
        /// match there replaces an earlier one.
        /// </summary>
        private static ISystemDeskMetaDataMeasurement DetermineMetaDataMeasurement(ISystemDeskMetaDataResult mdfMetaDataResult, Guid logVariableId)
        {
            ISystemDeskMetaDataMeasurement activeSystemDeskMeasurement = null;
            // Folders that are null or have no Measurements are skipped.
            if (mdfMetaDataResult != null && mdfMetaDataResult.MeasurementsFolder != null)
            {
                foreach (ISystemDeskMetaDataMeasurementsFolder measurementsFolder in mdfMetaDataResult.MeasurementsFolder)
                {
                    if (measurementsFolder == null || measurementsFolder.Measurements == null)
                    {
                        continue;
                    }

                    foreach (ISystemDeskMetaDataMeasurement metaDataMeasurement in measurementsFolder.Measurements)
                    {
                        if (metaDataMeasurement != null && metaDataMeasurement.LogVariableId == logVariableId)
                        {
                            activeSystemDeskMeasurement = metaDataMeasurement;
                            break;
                        }
                    }
                }
            }

            return activeSystemDeskMeasurement;
        }
        #endregion LoadMdfFile
    }
}
