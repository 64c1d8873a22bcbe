using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;
using torneTec.Veos.Common.Libraries.VeosTypes;

namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    /// <summary>
    /// Static class to perform serializing and deserializing for the DataLogger.
    /// </summary>
    public static class SerializeDeserialize
    {
        /// <summary>
        /// Serializes the given source object to byte array. Optionally the byte array is compressed.
        /// </summary>
        /// <param name="obj">The object, which will be serialized.</param>
        /// <param name="compress">If true, the serialized object will be compressed before result is returned.</param>
        /// <returns>The serialized object as byte[].</returns>
        public static byte[] SerializeToByteArray(object obj, bool compress)
        {
            MemoryStream stream = null;
            try
            {
                stream = new MemoryStream();
                // BinaryFormatter needs every object in the graph to be marked [Serializable], as
                // the collection classes are.
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);

                // if compress equals true, compress stream.
                if (compress)
                {
                    // The complete serialized buffer is copied out before compressing, so the
                    // caller receives the GZip bytes only.
                    return Compress(stream.ToArray());
                }
                else
                {
                    return stream.ToArray();
                }
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Deserializes from byte array. Optionally the byte array is decompressed before deserialization.
        /// </summary>
        /// <param name="data">The byte array which should be deserialized.</param>
        /// <param name="compressed">
        /// If true, the recieved byte array object is decompressed and the deserialized to obj.
        /// </param>
        /// <returns>The object derived from byte array.</returns>
        public static object DeserializeFromByteArray(byte[] data, bool compressed)
        {
            MemoryStream stream = null;
            try
            {
                // Only the types a serialized log variable is made of are bound, so foreign bytes
                // cannot make the formatter create any other type.
                var formatter = new BinaryFormatter { Binder = new LogVariableBinder() };

                // if compressed equals true, decompress stream.
                if (compressed)
                {
                    // The compressed flag must match how the bytes were produced. GZip
                    // decompression of uncompressed data fails with InvalidDataException before
                    // the formatter runs.
                    byte[] decompressedData = Decompress(data);
                    stream = new MemoryStream(decompressedData);
                    return formatter.Deserialize(stream);
                }
                else
                {
                    stream = new MemoryStream(data);
                    return formatter.Deserialize(stream);
                }
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Compresses the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>The compressed data.</returns>
        private static byte[] Compress(byte[] data)
        {
            MemoryStream returnStream = new MemoryStream();

            // Here we create the GZIP stream and choose 
            // whether or not to leave the stream open
            GZipStream compressionStream = new GZipStream(returnStream, CompressionMode.Compress, true);

            // Write the byte [] into the GZIPStream to compress it
            compressionStream.Write(data, 0, data.Length);

            // Closing flushes the last compressed block and the GZip footer. Reading returnStream
            // before this would give incomplete output.
            compressionStream.Close();

            return returnStream.ToArray();
        }

        /// <summary>
        /// Decompresses the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>The decompressed data.</returns>
        private static byte[] Decompress(byte[] data)
        {
            MemoryStream instream = new MemoryStream();

            instream.Write(data, 0, data.Length);
            // The position must return to the start after writing, or the decompressor would read
            // nothing.
            instream.Position = 0;

            GZipStream decompressionStream = new GZipStream(instream, CompressionMode.Decompress, true);

            MemoryStream outStream = new MemoryStream();

            // Data is decompressed in 64-byte reads until Read returns 0 at the end of the stream.
            // Only bytesRead bytes are copied, since a read may fill the buffer partly.
            byte[] buffer = new byte[64];

            int bytesRead = decompressionStream.Read(buffer, 0, buffer.Length);
            while (bytesRead > 0)
            {
                outStream.Write(buffer, 0, bytesRead);
                bytesRead = decompressionStream.Read(buffer, 0, buffer.Length);
            }

            decompressionStream.Close();

            return outStream.ToArray();
        }

        /// <summary>
        /// Binds the types of this component and of the host's type and variable descriptor
        /// libraries, primitives, strings and Guids, and arrays and generics made of them only.
        /// </summary>
        private sealed class LogVariableBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Type.GetType returns null when the assembly-qualified name cannot be resolved,
                // so an unknown type is refused the same way as a disallowed one.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("The type " + typeName + " is not part of a log variable.");
                }

                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are checked by their element type, recursively, so a Guid[][] passes
                // because Guid passes.
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }

                // Every generic argument must pass, and the type itself must also pass. For a
                // constructed generic, the assembly checked is that of its definition.
                return type.GetGenericArguments().All(IsAllowed)
                    && (type.IsPrimitive || type == typeof(string) || type == typeof(Guid)
                        || type.Assembly == typeof(SerializeDeserialize).Assembly
                        || type.Assembly == typeof(ExtendedVariableDescriptor).Assembly
                        || type.Assembly == typeof(BaseType).Assembly);
            }
        }
    }
}
