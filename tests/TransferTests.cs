/*
 * Moves a log variable between experiment stores by serializing it to bytes and deserializing it
 * into another store. The tests check that the restored variable keeps its Id, its raster name,
 * its values and its time axis, and that the source raster still has its variable. They also check
 * that unknown Ids give empty bytes and that unreadable or foreign bytes give Guid.Empty.
 * ForeignObject records, in a static flag, whether the deserializer ever built it.
 */
using System;
using System.Runtime.Serialization;
using torneTec.Veos.Common.Components.DataLogger.Internal;
using torneTec.Veos.Common.Libraries.VeosTypes;
using Xunit;

namespace torneTec.Veos.Common.Components.DataLogger.Tests
{
    public class TransferTests
    {
        private readonly IDataLogger dataLogger = Host.StartDataLogger();

        [Fact]
        public void SerializedLogVariableIsRestoredInAnotherStore()
        {
            IExperimentStore target = dataLogger.CreateExperimentStore(Guid.NewGuid());
            IExperimentStore source = dataLogger.CreateExperimentStore(Guid.NewGuid());
            IMeasurementRaster raster = source.MeasurementRasters.AddNew("fast");
            raster.Initialize(Host.Variable(BaseType.Float64));
            ILogVariable original = raster.LogVariables.AddNew(Host.Variable(BaseType.Int32));
            for (int i = 0; i < 4; i++)
            {
                // Four samples at times 0, 0.25, 0.5 and 0.75, with the values 0, 1, 4 and 9.
                Host.Log(raster, i * 0.25, (original, BitConverter.GetBytes(i * i)));
            }

            // The returned Id is the restored variable's Id, which equals the original's.
            Guid restoredId = dataLogger.DeserializeLogVariable(target.Id, dataLogger.SerializeLogVariable(original.Id));

            Assert.Equal(original.Id, restoredId);
            // The target store gets a raster with the source raster's name.
            IMeasurementRaster restoredRaster = target.MeasurementRasters.GetMeasurementRasterByName("fast");
            ILogVariable restored = Assert.Single(restoredRaster.LogVariables);
            Assert.Equal(original.Id, restored.Id);
            // Index 3 holds 3 × 3 = 9, logged at 3 × 0.25 = 0.75.
            Assert.Equal(9, restored.ValueStore.GetInt32(3));
            Assert.Equal(0.75, restoredRaster.TimeAxisValueStore.GetFloat64(3));
            Assert.Equal(4, restoredRaster.TimeAxisValueStore.NumberOfItems);
            // Serializing leaves the original variable in its source raster.
            Assert.Single(raster.LogVariables);
        }

        [Fact]
        public void UnknownIdsAndForeignBytesGiveEmptyResults()
        {
            Guid storeId = Guid.NewGuid();
            dataLogger.CreateExperimentStore(storeId);

            // An Id that no variable has gives an empty byte array, not an exception.
            Assert.Empty(dataLogger.SerializeLogVariable(Guid.NewGuid()));
            Assert.Equal(Guid.Empty, dataLogger.DeserializeLogVariable(storeId, new byte[] { 1, 2, 3 }));

            // Valid serialized bytes of some other type must still be turned down.
            byte[] foreignBytes = SerializeDeserialize.SerializeToByteArray(new ForeignObject(), true);
            Assert.Equal(Guid.Empty, dataLogger.DeserializeLogVariable(storeId, foreignBytes));
            // The flag stays false, so no ForeignObject was ever built from the bytes.
            Assert.False(ForeignObject.Created);
        }

        [Serializable]
        private sealed class ForeignObject
        {
            /// <summary>
            /// A static field, so the result of deserialization can be seen without a reference to
            /// the object.
            /// </summary>
            public static bool Created;

            [OnDeserialized]
            private void OnDeserialized(StreamingContext context)
            {
                Created = true;
            }
        }
    }
}
