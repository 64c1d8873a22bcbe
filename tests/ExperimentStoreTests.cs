/*
 * Checks the lifetime of experiment stores through the port of a started component. Creating a
 * store also makes it active, and activation switches between stores. Removing the active store
 * leaves none active, Reset clears all stores, and unknown or duplicate ids fail with the id in
 * the message.
 */
using System;
using torneTec.Veos.Common.Components.DataLogger.Exceptions;
using Xunit;

namespace torneTec.Veos.Common.Components.DataLogger.Tests
{
    public class ExperimentStoreTests
    {
        [Fact]
        public void StartedComponentOffersAWorkingDataLoggerPort()
        {
            IDataLogger dataLogger = Host.StartDataLogger();

            Guid id = Guid.NewGuid();
            IExperimentStore store = dataLogger.CreateExperimentStore(id);

            Assert.Equal(id, store.Id);
            Assert.Same(store, dataLogger.ActiveExperimentStore);
            // 100 items per buffer is the value when neither SignalHistory nor SampleTime has been
            // set.
            Assert.Equal(100, dataLogger.NumberOfItemsPerBuffer);
        }

        [Fact]
        public void StoresAreCreatedActivatedRemovedAndReset()
        {
            IDataLogger dataLogger = Host.StartDataLogger();
            Guid first = Guid.NewGuid();
            Guid second = Guid.NewGuid();
            dataLogger.CreateExperimentStore(first);
            dataLogger.CreateExperimentStore(second);

            dataLogger.ActivateExperimentStore(first);
            Assert.Equal(first, dataLogger.ActiveExperimentStore.Id);

            dataLogger.RemoveExperimentStore(first);
            // The remaining store does not become active in place of the removed one.
            Assert.Null(dataLogger.ActiveExperimentStore);
            Assert.False(dataLogger.ExperimentStores.ContainsKey(first));
            Assert.True(dataLogger.ExperimentStores.ContainsKey(second));

            dataLogger.Reset();
            Assert.Empty(dataLogger.ExperimentStores);
            Assert.Null(dataLogger.ActiveExperimentStore);
        }

        [Fact]
        public void UnknownOrDuplicateStoreIdsThrowNamingTheId()
        {
            IDataLogger dataLogger = Host.StartDataLogger();
            Guid id = Guid.NewGuid();

            // Both calls fail for an id that was never created, even while no store exists at all.
            Assert.Contains(id.ToString(), Assert.Throws<DataLoggerException>(() => dataLogger.ActivateExperimentStore(id)).Message);
            Assert.Contains(id.ToString(), Assert.Throws<DataLoggerException>(() => dataLogger.RemoveExperimentStore(id)).Message);

            dataLogger.CreateExperimentStore(id);
            // A second creation with the same id is refused rather than replacing the store.
            Assert.Contains(id.ToString(), Assert.Throws<DataLoggerException>(() => dataLogger.CreateExperimentStore(id)).Message);
        }
    }
}
