// Stand-in for the MDF import/export wrapper (CmnDSMDFImportExportWrapper). No MDF library is
// served, so MdfWrapper.Write keeps the whole MdfData in a file of this stand-in's own layout and
// MdfWrapper.Read gives it back. These files are not ASAM MDF files.
namespace torneTec.CmnDSMDFImportExportWrapper
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using torneTec.CmnDSMDFImportExportWrapper.Exceptions;

    /// <summary>
    /// Data type of a channel. Each type has two names, and both name one value.
    /// </summary>
    public enum MdfDataType
    {
        DSMDF_VALUE_TYPE_UNKNOWN,
        DSMDF_VALUE_TYPE_BOOL,
        Boolean = DSMDF_VALUE_TYPE_BOOL,
        DSMDF_VALUE_TYPE_INT8,
        SByte = DSMDF_VALUE_TYPE_INT8,
        DSMDF_VALUE_TYPE_UINT8,
        Byte = DSMDF_VALUE_TYPE_UINT8,
        DSMDF_VALUE_TYPE_INT16,
        Int16 = DSMDF_VALUE_TYPE_INT16,
        DSMDF_VALUE_TYPE_UINT16,
        UInt16 = DSMDF_VALUE_TYPE_UINT16,
        DSMDF_VALUE_TYPE_INT32,
        Int32 = DSMDF_VALUE_TYPE_INT32,
        DSMDF_VALUE_TYPE_UINT32,
        UInt32 = DSMDF_VALUE_TYPE_UINT32,
        DSMDF_VALUE_TYPE_INT64,
        Int64 = DSMDF_VALUE_TYPE_INT64,
        DSMDF_VALUE_TYPE_UINT64,
        UInt64 = DSMDF_VALUE_TYPE_UINT64,
        DSMDF_VALUE_TYPE_FLOAT32,
        Float32 = DSMDF_VALUE_TYPE_FLOAT32,
        DSMDF_VALUE_TYPE_FLOAT64,
        Float64 = DSMDF_VALUE_TYPE_FLOAT64
    }

    public enum MdfScalingType
    {
        NoScaling,
        LinearScaling,
        FormulaInverse,
        TableInterpolation,
        TableNoInterpolation
    }

    public class MdfSettings
    {
        public MdfSettings(int majorVersion, int minorVersion)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }

        public int MajorVersion { get; private set; }

        public int MinorVersion { get; private set; }
    }

    public class MdfLinearScaling
    {
        public MdfLinearScaling(double gradient, double offset)
        {
            Gradient = gradient;
            Offset = offset;
        }

        public double Gradient { get; private set; }

        public double Offset { get; private set; }
    }

    public class MdfRationalScaling
    {
        public MdfRationalScaling(double[] numeratorCoefficients, double[] denominatorCoefficients)
        {
            NumeratorCoefficients = numeratorCoefficients;
            DenominatorCoefficients = denominatorCoefficients;
        }

        public double[] NumeratorCoefficients { get; private set; }

        public double[] DenominatorCoefficients { get; private set; }
    }

    public class MdfTableInterpolationScaling
    {
        public double InValue { get; set; }

        public double OutValue { get; set; }
    }

    /// <summary>
    /// A scaling; ScalingData holds an array of the scaling class that ScalingType names.
    /// </summary>
    public class MdfScaling
    {
        public MdfScalingType ScalingType { get; set; }

        public object[] ScalingData { get; set; }
    }

    /// <summary>
    /// The values of a channel, each boxed with the CLR type of its data type.
    /// </summary>
    public class MdfDataObject
    {
        public MdfDataType DataType { get; set; }

        public object[] Data { get; set; }
    }

    public abstract class MdfChannelData
    {
        public MdfDataObject DataObject { get; set; }

        public ushort NumberOfBits { get; set; }

        public string PhysicalUnit { get; set; }

        public MdfScaling Scaling { get; set; }
    }

    public class MdfXAxisData : MdfChannelData
    {
        public string Device { get; set; }

        public string Raster { get; set; }
    }

    public class MdfSignalData : MdfChannelData
    {
        public string SignalName { get; set; }

        public string SignalLongName { get; set; }

        public string SignalDescription { get; set; }

        public string Comment { get; set; }
    }

    /// <summary>
    /// Signals that share one x axis.
    /// </summary>
    public class MdfChannelGroup
    {
        public MdfChannelGroup(MdfXAxisData xAxisData, IList<MdfSignalData> signalDatas)
        {
            XAxisData = xAxisData;
            SignalDatas = signalDatas;
        }

        public MdfXAxisData XAxisData { get; private set; }

        public IList<MdfSignalData> SignalDatas { get; private set; }
    }

    public class MdfData
    {
        public MdfData()
        {
            ChannelGroups = new List<MdfChannelGroup>();
        }

        public string AuthorName { get; set; }

        public DateTime? DateAndTime { get; set; }

        public string DepartmentName { get; set; }

        public string GeneralComment { get; set; }

        public string MeasurementObject { get; set; }

        public string ProjectName { get; set; }

        /// <summary>
        /// Gets or sets the text block of the file.
        /// </summary>
        public string TextProgram { get; set; }

        public MdfSettings Settings { get; set; }

        public IList<MdfChannelGroup> ChannelGroups { get; private set; }

        public void AddChannelGroup(MdfXAxisData xAxisData, IList<MdfSignalData> signalDatas)
        {
            ChannelGroups.Add(new MdfChannelGroup(xAxisData, signalDatas));
        }
    }

    /// <summary>
    /// Writes and reads MdfData. The file layout is this stand-in's own, not ASAM MDF.
    /// </summary>
    public static class MdfWrapper
    {
        private const string FileTag = "DataLogger stand-in MDF data, not ASAM MDF, layout 1";

        public static void Write(string filename, MdfData data)
        {
            try
            {
                using (BinaryWriter writer = new BinaryWriter(File.Create(filename)))
                {
                    writer.Write(FileTag);
                    writer.Write(data.Settings.MajorVersion);
                    writer.Write(data.Settings.MinorVersion);
                    foreach (string text in new[] { data.AuthorName, data.DepartmentName, data.GeneralComment, data.MeasurementObject, data.ProjectName, data.TextProgram })
                    {
                        WriteText(writer, text);
                    }

                    writer.Write(data.DateAndTime.HasValue);
                    if (data.DateAndTime.HasValue)
                    {
                        writer.Write(data.DateAndTime.Value.ToBinary());
                    }

                    writer.Write(data.ChannelGroups.Count);
                    foreach (MdfChannelGroup channelGroup in data.ChannelGroups)
                    {
                        WriteChannel(writer, channelGroup.XAxisData);
                        WriteText(writer, channelGroup.XAxisData.Device);
                        WriteText(writer, channelGroup.XAxisData.Raster);
                        writer.Write(channelGroup.SignalDatas.Count);
                        foreach (MdfSignalData signalData in channelGroup.SignalDatas)
                        {
                            WriteChannel(writer, signalData);
                            WriteText(writer, signalData.SignalName);
                            WriteText(writer, signalData.SignalLongName);
                            WriteText(writer, signalData.SignalDescription);
                            WriteText(writer, signalData.Comment);
                        }
                    }
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException || exception is NotSupportedException)
            {
                throw new MdfException("Could not write " + filename + ": " + exception.Message);
            }
        }

        public static MdfData Read(string filename)
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(filename)))
                {
                    if (reader.ReadString() != FileTag)
                    {
                        throw new MdfException(filename + " was not written by MdfWrapper.");
                    }

                    MdfData data = new MdfData { Settings = new MdfSettings(reader.ReadInt32(), reader.ReadInt32()) };
                    data.AuthorName = ReadText(reader);
                    data.DepartmentName = ReadText(reader);
                    data.GeneralComment = ReadText(reader);
                    data.MeasurementObject = ReadText(reader);
                    data.ProjectName = ReadText(reader);
                    data.TextProgram = ReadText(reader);
                    if (reader.ReadBoolean())
                    {
                        data.DateAndTime = DateTime.FromBinary(reader.ReadInt64());
                    }

                    int channelGroupCount = reader.ReadInt32();
                    for (int group = 0; group < channelGroupCount; group++)
                    {
                        MdfXAxisData xAxisData = ReadChannel(reader, new MdfXAxisData());
                        xAxisData.Device = ReadText(reader);
                        xAxisData.Raster = ReadText(reader);
                        List<MdfSignalData> signalDatas = new List<MdfSignalData>();
                        int signalCount = reader.ReadInt32();
                        for (int signal = 0; signal < signalCount; signal++)
                        {
                            MdfSignalData signalData = ReadChannel(reader, new MdfSignalData());
                            signalData.SignalName = ReadText(reader);
                            signalData.SignalLongName = ReadText(reader);
                            signalData.SignalDescription = ReadText(reader);
                            signalData.Comment = ReadText(reader);
                            signalDatas.Add(signalData);
                        }

                        data.AddChannelGroup(xAxisData, signalDatas);
                    }

                    return data;
                }
            }
            catch (Exception exception) when (!(exception is MdfException))
            {
                throw new MdfException("Could not read " + filename + ": " + exception.Message);
            }
        }

        private static void WriteText(BinaryWriter writer, string text)
        {
            writer.Write(text != null);
            if (text != null)
            {
                writer.Write(text);
            }
        }

        private static string ReadText(BinaryReader reader)
        {
            return reader.ReadBoolean() ? reader.ReadString() : null;
        }

        private static void WriteChannel(BinaryWriter writer, MdfChannelData channel)
        {
            writer.Write((int)channel.DataObject.DataType);
            object[] values = channel.DataObject.Data;
            writer.Write(values == null ? -1 : values.Length);
            foreach (object value in values ?? new object[0])
            {
                TypeCode typeCode = Convert.GetTypeCode(value);
                writer.Write((byte)typeCode);
                switch (typeCode)
                {
                    case TypeCode.Boolean: writer.Write((bool)value); break;
                    case TypeCode.SByte: writer.Write((sbyte)value); break;
                    case TypeCode.Byte: writer.Write((byte)value); break;
                    case TypeCode.Int16: writer.Write((short)value); break;
                    case TypeCode.UInt16: writer.Write((ushort)value); break;
                    case TypeCode.Int32: writer.Write((int)value); break;
                    case TypeCode.UInt32: writer.Write((uint)value); break;
                    case TypeCode.Int64: writer.Write((long)value); break;
                    case TypeCode.UInt64: writer.Write((ulong)value); break;
                    case TypeCode.Single: writer.Write((float)value); break;
                    case TypeCode.Double: writer.Write((double)value); break;
                    default: throw new MdfException("Values of type " + typeCode + " cannot be written.");
                }
            }

            writer.Write(channel.NumberOfBits);
            WriteText(writer, channel.PhysicalUnit);
            writer.Write((int)channel.Scaling.ScalingType);
            object[] scalingData = channel.Scaling.ScalingData;
            writer.Write(scalingData == null ? -1 : scalingData.Length);
            foreach (object item in scalingData ?? new object[0])
            {
                if (item is MdfLinearScaling linear)
                {
                    writer.Write(linear.Gradient);
                    writer.Write(linear.Offset);
                }
                else if (item is MdfRationalScaling rational)
                {
                    WriteNumbers(writer, rational.NumeratorCoefficients);
                    WriteNumbers(writer, rational.DenominatorCoefficients);
                }
                else
                {
                    MdfTableInterpolationScaling table = (MdfTableInterpolationScaling)item;
                    writer.Write(table.InValue);
                    writer.Write(table.OutValue);
                }
            }
        }

        private static T ReadChannel<T>(BinaryReader reader, T channel) where T : MdfChannelData
        {
            channel.DataObject = new MdfDataObject { DataType = (MdfDataType)reader.ReadInt32() };
            int valueCount = reader.ReadInt32();
            if (valueCount >= 0)
            {
                object[] values = new object[valueCount];
                for (int i = 0; i < valueCount; i++)
                {
                    switch ((TypeCode)reader.ReadByte())
                    {
                        case TypeCode.Boolean: values[i] = reader.ReadBoolean(); break;
                        case TypeCode.SByte: values[i] = reader.ReadSByte(); break;
                        case TypeCode.Byte: values[i] = reader.ReadByte(); break;
                        case TypeCode.Int16: values[i] = reader.ReadInt16(); break;
                        case TypeCode.UInt16: values[i] = reader.ReadUInt16(); break;
                        case TypeCode.Int32: values[i] = reader.ReadInt32(); break;
                        case TypeCode.UInt32: values[i] = reader.ReadUInt32(); break;
                        case TypeCode.Int64: values[i] = reader.ReadInt64(); break;
                        case TypeCode.UInt64: values[i] = reader.ReadUInt64(); break;
                        case TypeCode.Single: values[i] = reader.ReadSingle(); break;
                        case TypeCode.Double: values[i] = reader.ReadDouble(); break;
                        default: throw new MdfException("Unknown value type.");
                    }
                }

                channel.DataObject.Data = values;
            }

            channel.NumberOfBits = reader.ReadUInt16();
            channel.PhysicalUnit = ReadText(reader);
            channel.Scaling = new MdfScaling { ScalingType = (MdfScalingType)reader.ReadInt32() };
            int scalingCount = reader.ReadInt32();
            if (scalingCount >= 0)
            {
                switch (channel.Scaling.ScalingType)
                {
                    case MdfScalingType.LinearScaling:
                        MdfLinearScaling[] linears = new MdfLinearScaling[scalingCount];
                        for (int i = 0; i < scalingCount; i++)
                        {
                            linears[i] = new MdfLinearScaling(reader.ReadDouble(), reader.ReadDouble());
                        }

                        channel.Scaling.ScalingData = linears;
                        break;
                    case MdfScalingType.FormulaInverse:
                        MdfRationalScaling[] rationals = new MdfRationalScaling[scalingCount];
                        for (int i = 0; i < scalingCount; i++)
                        {
                            rationals[i] = new MdfRationalScaling(ReadNumbers(reader), ReadNumbers(reader));
                        }

                        channel.Scaling.ScalingData = rationals;
                        break;
                    default:
                        MdfTableInterpolationScaling[] tables = new MdfTableInterpolationScaling[scalingCount];
                        for (int i = 0; i < scalingCount; i++)
                        {
                            tables[i] = new MdfTableInterpolationScaling { InValue = reader.ReadDouble(), OutValue = reader.ReadDouble() };
                        }

                        channel.Scaling.ScalingData = tables;
                        break;
                }
            }

            return channel;
        }

        private static void WriteNumbers(BinaryWriter writer, double[] numbers)
        {
            writer.Write(numbers.Length);
            foreach (double number in numbers)
            {
                writer.Write(number);
            }
        }

        private static double[] ReadNumbers(BinaryReader reader)
        {
            double[] numbers = new double[reader.ReadInt32()];
            for (int i = 0; i < numbers.Length; i++)
            {
                numbers[i] = reader.ReadDouble();
            }

            return numbers;
        }
    }
}

namespace torneTec.CmnDSMDFImportExportWrapper.Exceptions
{
    using System;

    /// <summary>
    /// A file that the wrapper cannot read or write.
    /// </summary>
    public class MdfException : Exception
    {
        public MdfException(string message)
            : base(message)
        {
        }
    }
}
