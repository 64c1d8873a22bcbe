using System;
using System.Collections.Generic;
using torneTec.Veos.Common.Components.DataLogger.Exceptions;
using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;
using torneTec.Veos.Common.Libraries.VeosCore;

namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    [Serializable]
    internal class LogVariables : List<ILogVariable>, ILogVariables
    {
        /// <summary>
        /// The owner is used by DataLoggerHelper.FindDataLogger to reach the data logger. Without
        /// one, AddNew creates nothing.
        /// </summary>
        internal LogVariables(IDataLoggerBase owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Gets the unique ID of the LogVariables object.
        /// </summary>
        public Guid Id
        {
            // A collection has no ID of its own, so this is always Guid.Empty.
            get { return Guid.Empty; }
        }

        /// <summary>
        /// Gets or sets the reference to the owner of the LogVariables object.
        /// </summary>
        public IDataLoggerBase Owner { get; set; }

        /// <summary>
        /// Adds a new logvariable object to the logvariable object collection.
        /// </summary>
        public ILogVariable AddNew()
        {
            IDataLogger dataLogger = DataLoggerHelper.FindDataLogger(this);

            ILogVariable logVariable = null;

            // If no data logger owns this collection, nothing is created or added and null is
            // returned.
            if (dataLogger != null)
            {
                if (!double.IsNaN(dataLogger.SignalHistory)
                    && !double.IsNaN(dataLogger.SampleTime))
                {
                    logVariable = new LogVariable(this);
                }
                else
                {
                    logVariable = new LogVariable(this);
                }

                Add(logVariable);
            }

            return logVariable;
        }

        /// <summary>
        /// Adds a new <see cref="LogVariables"/> object to the LogVariables object collection.
        /// </summary>
        /// <param name="guid">The Guid of the new LogVariables.</param>
        /// <returns>The new object.</returns>
        public ILogVariable AddNew(Guid guid)
        {
            // Null, as from AddNew, when no data logger owns this collection.
            var result = (LogVariable)AddNew();
            if (result != null)
            {
                // The given guid replaces the ID the variable was created with. No check is made
                // against IDs already in the list.
                result.Id = guid;
            }

            return result;
        }

        public ILogVariable AddNew(IExtendedVariableDescriptor variableDescriptor)
        {
            IDataLogger dataLogger = DataLoggerHelper.FindDataLogger(this);

            ILogVariable logVariable = null;

            if (dataLogger != null)
            {
                // The variable is sized to the logger's NumberOfItemsPerBuffer only when both
                // SignalHistory and SampleTime are set (not NaN). Otherwise the descriptor-only
                // constructor decides the size.
                if (!double.IsNaN(dataLogger.SignalHistory)
                    && !double.IsNaN(dataLogger.SampleTime))
                {
                    logVariable = new LogVariable(this, variableDescriptor, dataLogger.NumberOfItemsPerBuffer);
                }
                else
                {
                    logVariable = new LogVariable(this, variableDescriptor);
                }
                
                Add(logVariable);
            }

            return logVariable;
        }

        /// <summary>
        /// Removes the ILogVariable object with the specified GUID in Id from the LogVariables object list.
        /// </summary>
        /// <param name="logVariableId">The Guid of the ILogVariable to be removed.</param>
        /// <returns>
        /// True if the logVariable is successfully found and removed; otherwise, false.
        /// </returns>
        public bool Remove(Guid logVariableId)
        {
            LogVariable removedItem = null;
            bool success = false;

            // Each item is cast to LogVariable, and the first one with a matching ID is taken.
            foreach (LogVariable item in this)
            {
                if (item.Id == logVariableId)
                {
                    removedItem = item;
                    break;
                }
            }

            if (removedItem != null)
            {
                // The value store is unregistered first, which subtracts its bytes from the
                // factory's OverallByteCount. Only then does the variable leave the list and get
                // deleted.
                SimulatorDataRingBufferFactory.Instance.UnregisterSimulatorDataRingBuffer(removedItem.ValueStore);
                Remove(removedItem);
                removedItem.Delete();
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Determines whether the ILogVariable with the given GUID is within this collection.
        /// </summary>
        /// <param name="logVariableId">The GUID of the ILogVariable to test</param>
        /// <returns>
        /// True if the ILogVariable is within the collection; otherwise, false.
        /// </returns>
        public bool ContainsKey(Guid logVariableId)
        {
            foreach (ILogVariable item in this)
            {
                if (item.Id == logVariableId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Calls inside this class resolve to this private method, which sets Owner before adding.
        /// base.Add is needed to reach the list itself.
        /// </summary>
        private void Add(ILogVariable logVariable)
        {
            logVariable.Owner = this;
            base.Add(logVariable);
        }
    }
}
