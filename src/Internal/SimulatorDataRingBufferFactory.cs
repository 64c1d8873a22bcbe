using System;
using System.Collections.Generic;
using torneTec.Veos.Common.Components.DataLogger.Exceptions;
using torneTec.Veos.Common.Components.DataLogger.Messages;
using torneTec.Veos.Common.Libraries.ExperimentationSupportBase;
using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;

namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    /// <summary>
    /// Represents a factory class to create SimualtorDataRingBuffers.
    /// The factory checks whether the maximum number of bytes is exceeded.
    /// If so, it activates the simulator data ring buffer mode (of the factory and all registered windows).
    /// </summary>
    /// <image path="DataLogger.SimulatorDataRingBufferFactory.png"/>
    public class SimulatorDataRingBufferFactory
    {
        private IList<ISimulatorDataRingBuffer> simulatorDataRingBuffers;
        private int maximumByteCount;
        private bool automaticRingBufferMode;

        // for dynamic resizing
        private bool dynamicResizeInManualModeActive;
        private int maxAllowedMemoryChunk;
        private int ringbuffersInResizeMode;
        private int ringbuffersInResizeModeComplete;

        /// <summary>
        /// This is created on first access. Every caller shares this one factory and its byte
        /// budget.
        /// </summary>
        private static SimulatorDataRingBufferFactory instance;

        private SimulatorDataRingBufferFactory()
        {
            simulatorDataRingBuffers = new List<ISimulatorDataRingBuffer>();
            Mute = false;
            // Clear does not reset maximumByteCount. Until MaximumByteCount is set, the limit
            // stays 0, and registering any buffer with a positive ByteCount fails.
            Clear();
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static SimulatorDataRingBufferFactory Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SimulatorDataRingBufferFactory();
                }

                return instance;
            }
        }

        /// <summary>
        /// Called when [on clean up].
        /// </summary>
        public event CleanUpHandler OnCleanUp;

        #region Public Properties

        /// <summary>
        /// Gets the current overall bytes.
        /// </summary>
        /// <value>
        /// The current overall bytes.
        /// </value>
        public int OverallByteCount { get; private set; }

        /// <summary>
        /// Gets or sets the maximum number of bytes.
        /// </summary>
        /// <value>
        /// The maximum number of bytes.
        /// </value>
        public int MaximumByteCount
        {
            get { return maximumByteCount; }
            set
            {
                // The new value is compared with current usage, not with the old maximum. With
                // 1000 bytes in use, lowering the maximum from 2000 to 1500 is accepted. In
                // automatic mode this also leaves ring buffer mode.
                if (value > OverallByteCount)
                {
                    // maximum size will increase
                    maximumByteCount = value;
                    if (automaticRingBufferMode)
                    {
                        DeactivateRingBufferMode();
                    }
                }
                else if (value < OverallByteCount)
                {
                    // maximum size will decrease
                    ExpSupMessageForwarder.Submit(new RequestedBufferToSmallMessage());

                    // OverallByteCount here is the minimum buffer size
                    throw new DataLoggerException("Requested buffer was to small");
                }
                else if (value == OverallByteCount)
                {
                    maximumByteCount = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the start number of items.
        /// </summary>
        /// <value>
        /// The start number of items.
        /// </value>
        public int StartNumberOfItems { private get; set; }

        /// <summary>
        /// Gets or sets the maximum number of items.
        /// </summary>
        /// <value>
        /// The maximum number of items.
        /// </value>
        public int MaximumNumberOfItems { private get; set; }

        /// <summary>
        /// Gets a value indicating whether ring buffer mode is activatedn (true/false).
        /// </summary>
        public bool RingBufferModeActivated { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SimulatorDataRingBufferFactory"/> is mute.
        /// </summary>
        /// <value>
        ///   <c>true</c> if mute; otherwise, <c>false</c>.
        /// </value>
        public bool Mute { private get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Clears the all settings of the SimulatorDataRingBufferFactory.
        /// </summary>
        public void Clear()
        {
            simulatorDataRingBuffers.Clear();
            OverallByteCount = 0;
            RingBufferModeActivated = false;
            automaticRingBufferMode = true;
            // Clear drops all cleanup handlers, so subscribers must subscribe again afterwards.
            OnCleanUp = null;
            dynamicResizeInManualModeActive = false;
            maxAllowedMemoryChunk = 0;
            ringbuffersInResizeMode = 0;
            ringbuffersInResizeModeComplete = 0;
        }

        /// <summary>
        /// Switches to automatic ring buffer mode.
        /// </summary>
        public void SwitchToAutomaticRingBufferMode()
        {
            automaticRingBufferMode = true;
        }

        /// <summary>
        /// Switches to manual ring buffer mode.
        /// </summary>
        public void SwitchToManualRingBufferMode(bool activateRingbufferMode)
        {
            // In manual mode the caller's flag alone decides the mode, and it is applied to all
            // registered buffers at once.
            automaticRingBufferMode = false;

            if (activateRingbufferMode)
            {
                ActivateRingBufferMode();
            }
            else
            {
                DeactivateRingBufferMode();
            }
        }

        /// <summary>
        /// Creates a simulator data ring buffer,
        /// that allows registered windows to log their variable's values.
        /// This method uses the throw exception strategy.
        /// </summary>
        /// <param name="variable">The variable to be logged.</param>
        /// <returns>Returns a simulator data ring buffer to log the given variable.</returns>
        /// <exception cref="OutOfMemoryException">Occurres, if the buffer factory cannot create a ring buffer.</exception>
        public SimulatorDataRingBuffer CreateSimulatorDataRingBuffer(IExtendedVariableDescriptor variable)
        {
            // Unlike the overload below, an OutOfMemoryException from construction reaches the
            // caller without a message.
            var buffer = new SimulatorDataRingBuffer(variable, MaximumNumberOfItems, StartNumberOfItems);
            RegisterSimulatorDataRingBuffer(buffer);
            return buffer;
        }

        /// <summary>
        /// Creates a simulator data ring buffer,
        /// that allows registered windows to log their variable's values.
        /// This method uses the throw exception strategy.
        /// It uses the BufferProvider to allocate the memory.
        /// This method throws an <see cref="OutOfMemoryException"/>, if the buffer provider cannot provide the requested byte array.
        /// </summary>
        /// <param name="variable">The variable to be logged.</param>
        /// <param name="numberOfItems">The number of items for the simulator data ring buffer. </param>
        /// <returns></returns>
        /// <exception cref="OutOfMemoryException">Occurres, if the buffer factory cannot create a ring buffer.</exception>
        public SimulatorDataRingBuffer CreateSimulatorDataRingBuffer(IExtendedVariableDescriptor variable, int numberOfItems)
        {
            // The start size is capped at MaximumNumberOfItems. A request for 5000 items with a
            // maximum of 4000 starts at 4000.
            if (numberOfItems > MaximumNumberOfItems)
            {
                numberOfItems = MaximumNumberOfItems;
            }
            SimulatorDataRingBuffer buffer;
            try
            {
                buffer = new SimulatorDataRingBuffer(variable, MaximumNumberOfItems, numberOfItems);
            }
            catch (OutOfMemoryException)
            {
                ExpSupMessageForwarder.Submit(new OutOfMemoryMessage());
                throw;
            }
            RegisterSimulatorDataRingBuffer(buffer);
            return buffer;
        }

        /// <summary>
        /// Registers the simulator data ring buffer.
        /// </summary>
        /// <param name="ringBuffer">The simulator data ring buffer to be registered.</param>
        /// <exception cref="OutOfMemoryException">
        /// Occurres, if the buffer factory cannot register an additional ring buffer.
        /// </exception>
        public void RegisterSimulatorDataRingBuffer(ISimulatorDataRingBuffer ringBuffer)
        {
            // A buffer that is already registered is ignored, so its bytes are never counted
            // twice.
            if (!simulatorDataRingBuffers.Contains(ringBuffer))
            {
                // In automatic mode, no buffer is admitted while ring buffer mode is active.
                // Otherwise the limit is strict. With a maximum of 10000 and 9000 in use, a
                // 1000-byte buffer fits exactly, while a 1500-byte one is refused.
                if ((automaticRingBufferMode && RingBufferModeActivated)
                    || (OverallByteCount + ringBuffer.ByteCount > maximumByteCount))
                {
                    if (automaticRingBufferMode)
                    {
                        // Before refusing, automatic mode switches every registered buffer into
                        // ring buffer mode. The refused buffer is neither added nor counted.
                        ActivateRingBufferMode();
                    }

                    if (!Mute)
                    {
                        ExpSupMessageForwarder.Submit(new NotEnoughMemoryForAnotherRingbufferMessage());
                    }

                    throw new OutOfMemoryException("There is no space to register another ring buffer.");
                }

                if (!automaticRingBufferMode)
                {
                    // new ring buffer has to be in the currently adjusted mode
                    ringBuffer.RingBufferMode = RingBufferModeActivated;
                }

                simulatorDataRingBuffers.Add(ringBuffer);
                // Subscribing routes every later resize of this buffer through the factory's byte
                // budget.
                ringBuffer.OnBufferResize += RingBuffer_OnBufferResize;

                // The buffer is counted at its size at registration. Later growth is added in
                // RingBuffer_OnBufferResize.
                OverallByteCount += ringBuffer.ByteCount;
            }
        }

        /// <summary>
        /// Unregisters the given simulator data ring buffer.
        /// </summary>
        /// <param name="ringBuffer">The simulator data ring buffer to be unregistered.</param>
        public void UnregisterSimulatorDataRingBuffer(ISimulatorDataRingBuffer ringBuffer)
        {
            if (simulatorDataRingBuffers.Contains(ringBuffer))
            {
                // The buffer's current ByteCount is subtracted, including any growth granted since
                // registration.
                OverallByteCount -= ringBuffer.ByteCount;
                simulatorDataRingBuffers.Remove(ringBuffer);
                ringBuffer.OnBufferResize -= RingBuffer_OnBufferResize;

                if (automaticRingBufferMode)
                {
                    // In automatic mode every unregistration leaves ring buffer mode, because
                    // bytes were freed. The next refused registration or resize switches it back
                    // on.
                    DeactivateRingBufferMode();
                }
            }
        }

        /// <summary>
        /// Unregisters all simulator data ring buffers.
        /// </summary>
        public void UnregisterAllRingBuffers()
        {
            // Unregistering changes the list, so the first entry is taken until the list is empty,
            // instead of using foreach.
            while (simulatorDataRingBuffers.Count > 0)
            {
                UnregisterSimulatorDataRingBuffer(simulatorDataRingBuffers[0]);
            }
        }

        /// <summary>
        /// Handles the OnSimulatorDataRingBufferResize event of the simulatorDataRingBuffers control.
        /// </summary>
        /// <param name="ringBuffer">The source of the event.</param>
        /// <param name="oldNumberOfItems">The old number of items.</param>
        /// <param name="requestedNumberOfItems">The requested number of items.</param>
        /// <param name="allowedNumberOfItems">The allowed number of items.</param>
        private void RingBuffer_OnBufferResize(IRingBuffer ringBuffer, int oldNumberOfItems, int requestedNumberOfItems, out int allowedNumberOfItems)
        {
            // Only SimulatorDataRingBuffer instances are expected here, because the cast throws
            // for any other IRingBuffer.
            var ringBufferLocal = (SimulatorDataRingBuffer)ringBuffer;
            if (!automaticRingBufferMode)
            {
                // In manual mode, the first resize starts a round. The buffers not in ring buffer
                // mode are counted, and the free bytes are split among them. With a maximum of
                // 10000, 6000 in use and 4 such buffers, each gets 1000.
                if (!dynamicResizeInManualModeActive)
                {
                    InitMemoryAvailableList();
                }

                // A buffer wanting more than its share makes the cleanup free its excess times the
                // round size. An excess of 1500 bytes with 4 buffers asks for 6000.
                if (CalculateByteDifference(ringBufferLocal, requestedNumberOfItems) > maxAllowedMemoryChunk)
                {
                    CleanUp(CalculateMaxAllowance(CalculateByteDifference(ringBufferLocal, requestedNumberOfItems)));
                    // The freed memory is shared again among the buffers still to resize.
                    maxAllowedMemoryChunk = CalculateMemoryChunkPerResizingBuffer();
                }

                if (CalculateByteDifference(ringBufferLocal, requestedNumberOfItems) > maxAllowedMemoryChunk)
                {
                    // Growth is capped at the share, in whole items. A 1000-byte share with
                    // BaseTypeSize 8 allows 125 more items.
                    int diff = maxAllowedMemoryChunk / ringBufferLocal.Variable.BaseTypeSize;
                    allowedNumberOfItems = oldNumberOfItems + diff;
                }
                else
                {
                    allowedNumberOfItems = requestedNumberOfItems;
                }

                // The granted change is booked, and it is negative when the buffer shrinks.
                OverallByteCount += (allowedNumberOfItems - oldNumberOfItems) * ringBufferLocal.Variable.BaseTypeSize;
                // The round ends once as many resizes as counted buffers have been handled. The
                // next resize then starts a new count.
                --ringbuffersInResizeMode;
                dynamicResizeInManualModeActive = ringbuffersInResizeMode > 0;
                return;
            }

            // With 9000 in use, ArraySize 100, 200 items requested and BaseTypeSize 8, the new
            // total is 9800.
            if (CalculateNewTotalSize(ringBufferLocal, requestedNumberOfItems) > maximumByteCount)
            {
                // free up some space in bytes
                CleanUp(CalculateNewTotalSize(ringBufferLocal, requestedNumberOfItems) - maximumByteCount);
            }

            if (CalculateNewTotalSize(ringBufferLocal, requestedNumberOfItems) > maximumByteCount)
            {
                // cleanup had no success, use maximum possible
                allowedNumberOfItems = oldNumberOfItems + ((maximumByteCount - OverallByteCount) / ringBufferLocal.Variable.BaseTypeSize);

                // ringbuffermode could be deactivated at this point
                if (automaticRingBufferMode)
                {
                    ActivateRingBufferMode();
                }
            }
            else
            {
                allowedNumberOfItems = requestedNumberOfItems;
            }

            // OverallByteCount tracks every granted resize, so the limit checks stay in step with
            // the buffers' real sizes.
            OverallByteCount += (allowedNumberOfItems - oldNumberOfItems) * ringBufferLocal.Variable.BaseTypeSize;
        }

        private void CleanUp(int byteCount)
        {
            if (OnCleanUp != null)
            {
                int freedByteCount = 0;
                int freedByOneCleanUp;
                // Cleanup runs at least once, and then repeats until a call frees nothing or
                // enough is freed. With several subscribers, only the last handler's return value
                // is counted.
                do
                {
                    freedByOneCleanUp = OnCleanUp();
                    freedByteCount += freedByOneCleanUp;
                }
                while (freedByOneCleanUp > 0 && freedByteCount < byteCount);
            }
        }

        private int CalculateNewTotalSize(SimulatorDataRingBuffer ringBuffer, int newSize)
        {
            // This uses the buffer's current ArraySize, not the old item count passed to the
            // handler.
            return OverallByteCount + (newSize - ringBuffer.ArraySize) * ringBuffer.Variable.BaseTypeSize;
        }

        /// <summary>
        /// Activates the ring buffer mode.
        /// </summary>
        private void ActivateRingBufferMode()
        {
            // Messages are sent only in automatic mode and when not muted. Switches made in manual
            // mode are silent.
            if (!Mute && automaticRingBufferMode)
            {
                ExpSupMessageForwarder.Submit(new SwitchingToRingbufferModeMessage());
            }

            foreach (SimulatorDataRingBuffer currentSimulatorDataRingBuffer in simulatorDataRingBuffers)
            {
                currentSimulatorDataRingBuffer.RingBufferMode = true;
            }

            RingBufferModeActivated = true;
        }

        /// <summary>
        /// Deactivates the ring buffer mode.
        /// </summary>
        private void DeactivateRingBufferMode()
        {
            // Unlike activation, this does nothing when the mode is already off, and it sends no
            // message.
            if (RingBufferModeActivated)
            {
                if (!Mute && automaticRingBufferMode)
                {
                    ExpSupMessageForwarder.Submit(new DeactivatingRingbufferModeMessage());
                }

                foreach (SimulatorDataRingBuffer currentSimulatorDataRingBuffer in simulatorDataRingBuffers)
                {
                    currentSimulatorDataRingBuffer.RingBufferMode = false;
                }

                RingBufferModeActivated = false;
            }
        }

        private int CalculateMaxAllowance(int requestedExtraBytesPerBuffer)
        {
            // This scales one buffer's excess by the round's starting size. 1500 bytes times 4
            // buffers gives 6000.
            return requestedExtraBytesPerBuffer * ringbuffersInResizeModeComplete;
        }

        private int CalculateByteDifference(SimulatorDataRingBuffer workingBuffer, int newSize)
        {
            // respect diff to old value in Bytes
            return (newSize - workingBuffer.ArraySize) * workingBuffer.Variable.BaseTypeSize;
        }

        private void InitMemoryAvailableList()
        {
            ringbuffersInResizeMode = 0;

            foreach (ISimulatorDataRingBuffer buffer in simulatorDataRingBuffers)
            {
                // Only buffers not in ring buffer mode take part in a manual resize round.
                if (!buffer.RingBufferMode)
                {
                    ++ringbuffersInResizeMode;
                }
            }

            {
                maxAllowedMemoryChunk = CalculateMemoryChunkPerResizingBuffer();
                // The round's starting size is kept, because ringbuffersInResizeMode counts down
                // as buffers resize.
                ringbuffersInResizeModeComplete = ringbuffersInResizeMode;
            }
        }

        private int CalculateMemoryChunkPerResizingBuffer()
        {
            // With 4000 bytes free and 3 resizing buffers, each share is 1333. The remainder is
            // not handed out.
            int actualSize = maximumByteCount - OverallByteCount;
            // avoid division by zero: we already know that OverallByteCount < maximum at this point
            return actualSize / Math.Max(1, ringbuffersInResizeMode);
        }
        #endregion

    }
}
