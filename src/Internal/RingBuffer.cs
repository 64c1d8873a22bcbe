using System;

namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    /// <summary>
    /// Cyclic buffer which can hold up to a maximum number of items.
    /// </summary>
    [Serializable]
    public class RingBuffer<T> : IRingBuffer<T>, IRingBuffer
    {
        /// <summary>
        /// Index of the first item or -1 if there is none.
        /// </summary>
        private int indexOfFirstItem;

        /// <summary>
        /// Index of the next item to insert.
        /// </summary>
        private int indexOfNextItemToInsert;

        /// <summary>
        /// Maximum number of items the buffer can hold.
        /// </summary>
        private int maximumNumberOfItems;

        /// <summary>
        /// Initial array length; Reset always reallocates to this size, discarding any growth.
        /// </summary>
        private int startNumberOfItems;

        /// <summary>
        /// The value buffer which stores the values additional to the header.
        /// The first entry is the undefined entry.
        /// </summary>
        private T[] valueBuffer;

        /// <summary>
        /// Initializes new instance of RingBuffer.
        /// </summary>
        public RingBuffer(int maximumNumberOfItems, int startNumberOfItems)
        {
            // Both sizes must be positive and the start size may not exceed the maximum, so the
            // buffer always has at least one slot.
            if (maximumNumberOfItems <= 0 || startNumberOfItems <= 0 || startNumberOfItems > maximumNumberOfItems)
            {
                throw new ArgumentException(Properties.Resources.NumberOfItemsNotValid);
            }

            this.maximumNumberOfItems = maximumNumberOfItems;
            this.startNumberOfItems = startNumberOfItems;

            Reset();
        }

        #region IRingBuffer<T> Members

        // Array size should be <= maximumNumberOfItems
        public int ArraySize
        {
            get { return valueBuffer.Length; }
        }
        /// <summary>
        /// Gets a value indicating the maximum number of items which should be stored in the buffer.
        /// </summary>
        /// <value>
        /// Maximum number of items the buffer can hold at the same time.
        /// </value>
        public int MaximumNumberOfItems
        {
            get { return maximumNumberOfItems; }
        }

        /// <summary>
        /// Gets a value indicating the number of items in the buffer.
        /// </summary>
        public int NumberOfItems
        {
            get;private set;
        }

        /// <summary>
        /// Gets a value indicating the number of items put into the buffer since the last reset.
        /// </summary>
        public int OverallNumberOfItems
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating that the since last reset put method overflowed the buffer.
        /// </summary>
        /// <value><c>true</c> if an overflow occurred; otherwise, <c>false</c>.</value>
        public bool Overflow
        {
            get;private set;
        }



        /// <summary>
        /// Makes the memory for the buffer as small as possible by shrinking the array size to the number of elements.
        /// </summary>
        public void Minimize()
        {
            // A full buffer at maximum size is left alone; otherwise the array shrinks to
            // NumberOfItems, e.g. length 8 holding 5 items becomes length 5. An empty buffer keeps
            // one slot, so Put can still grow it by doubling.
            if (NumberOfItems < maximumNumberOfItems)
            {
                int oldSize = valueBuffer.Length;
                int newSize = Math.Max(NumberOfItems, 1);
                if (oldSize > newSize)
                {
                    Array.Resize(ref valueBuffer, newSize);
                    if (OnBufferResized != null)
                    {
                        OnBufferResized(this, oldSize, newSize);
                    }
                }
            }
        }

        /// <summary>
        /// Resets the buffer.
        /// </summary>
        public void Reset()
        {
            indexOfFirstItem = 0;
            indexOfNextItemToInsert = 0;
            NumberOfItems = 0;
            OverallNumberOfItems = 0;

            // there has been no overflow
            Overflow = false;
            valueBuffer = new T[startNumberOfItems];


            
        }

        /// <summary>
        /// After Delete the array is null, so any Put or Get throws until Reset allocates a new
        /// one.
        /// </summary>
        public void Delete()
        {
            valueBuffer = null;
        }

        /// <summary>
        /// Gets the items specified by the indexOfFirstItem with the given number of items from the header and value buffer.
        /// </summary>
        /// <param name="index">Start index.</param>
        /// <returns>The specified items.</returns>
        public T Get(int index)
        {

            // Index is relative to the oldest item and wraps modulo NumberOfItems; with an empty
            // buffer this divides by zero. Example: first at 3, 4 items, index 2 gives slot
            // (3+2)%4 = 1.
            return valueBuffer[(indexOfFirstItem + (index % NumberOfItems)) % NumberOfItems];
        }
        // Gibt den rohen Wert am rohen Index zurück
        public T GetAtRealIndex(int index)
        {
            // Reads the raw array slot, ignoring where the oldest item lies.
            return valueBuffer[index];
        }


        /// <summary>
        /// Gets the items specified by the indexOfFirstItem with the given number of items from the header and value buffer.
        /// </summary>
        /// <param name="index">Start index.</param>
        /// <param name="numberOfItems">Number of items to get.</param>
        /// <returns>The specified items.</returns>
        public T[] Get(int index, int numberOfItems)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Gets all items of the header and value buffer by calling Get(0, NumberOfItems).
        /// </summary>
        /// <returns>All items from the buffer.</returns>
        public T[] Get()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Puts an item into the buffer.
        /// </summary>
        /// <param name="item">The item to put in the buffer.</param>
        public void Put(T item)
        {
            // if ring buffer should grow dynamically when more space is needed
            if (indexOfNextItemToInsert == valueBuffer.Length && !RingBufferMode && valueBuffer.Length < maximumNumberOfItems)
            {
                int oldSize = valueBuffer.Length;

                // calculate new size
                int newSize = oldSize * 2;

                if (newSize > maximumNumberOfItems)
                {
                    newSize = maximumNumberOfItems;
                }
                
                // ask threshold to allow space
                int allowedNewSize  = newSize;
                if (OnBufferResize != null)
                {
                    // Handlers may lower the size, but it must stay between the old and proposed
                    // sizes or the checks below throw.
                    OnBufferResize(this, oldSize, newSize, out allowedNewSize);
                }

                // simple check that size is plausible. We possibly need to remove that to save runtime
                if (allowedNewSize < oldSize)
                {
                    throw new Exception("Allowed size should not be smaller then old size");
                }
                if (allowedNewSize > newSize)
                {
                    throw new Exception("Allowed size should not be bigger then new size");
                }

                // resize if necessary: 
                if (allowedNewSize > oldSize)
                {
                    // If handlers allowed no growth the array keeps its size and the full-buffer
                    // branch below overwrites the oldest item.
                    Array.Resize(ref valueBuffer, allowedNewSize);

                    // Reports the size the array really got, and only when it grew.
                    if (OnBufferResized != null)
                    {
                        OnBufferResized(this, oldSize, allowedNewSize);
                    }
                }
            }


            // if buffer is full, ...
            if (NumberOfItems == valueBuffer.Length)
            {
                // there was an overflow
                Overflow = true;

                // set the reference from the next item to the first item (cyclic buffer - like a ring).
                if (indexOfNextItemToInsert == valueBuffer.Length)
                {
                    indexOfNextItemToInsert = 0;
                }

                // set the reference of the first item to the next item
                indexOfFirstItem++;

                // set index of start item to zero if index of next item is over last item
                if (indexOfFirstItem == valueBuffer.Length)
                {
                    indexOfFirstItem = 0;
                }
            }

            // Writing happens after the indices are adjusted so the new item replaces the one just
            // dropped.
            valueBuffer[indexOfNextItemToInsert] = item;

            // increase the index of the next item; the number of items only if buffer is not full

            indexOfNextItemToInsert++;
            OverallNumberOfItems++;
            // NumberOfItems stops at the array length while OverallNumberOfItems keeps counting
            // every Put since Reset.
            if (NumberOfItems < valueBuffer.Length)
            {
                NumberOfItems++;
            }
        }

        /// <summary>
        /// Puts an array of items into the buffer.
        /// </summary>
        /// <param name="items">The items to put in the buffer.</param>
        public void Put(T[] items)
        {
            foreach (T item in items)
            {
                Put(item);
            }
        }

        /// <summary>
        /// Puts specified items into the buffer starting by specified start index.
        /// </summary>
        /// <param name="items">The items to put in the buffer.</param>
        /// <param name="startIndex">Index at which to begin putting items.</param>
        public void Put(T[] items, int startIndex)
        {
            // Puts items from startIndex to the end; a startIndex past the end puts nothing.
            for (int i = startIndex; i < items.Length; i++)
            {
                Put(items[i]);
            }
        }

        /// <summary>
        /// Puts specified items into the buffer starting by specified start index.
        /// </summary>
        /// <param name="items">The items to put in the buffer.</param>
        /// <param name="startIndex">Index at which to begin putting items.</param>
        /// <param name="numberOfItems">Number of items which to put in the buffer.</param>
        public void Put(T[] items, int startIndex, int numberOfItems)
        {
            // Items must hold startIndex + numberOfItems entries or the indexer throws after
            // earlier items are already put.
            for (int i = startIndex; i < startIndex + numberOfItems; i++)
            {
                Put(items[i]);
            }
        }

        [field: NonSerialized]
        public event BufferResizedHandler OnBufferResized;

        [field: NonSerialized]
        public event BufferResizeHandler OnBufferResize;

        /// <summary>
        /// Gets or sets a value indicating whether to use the ring buffer mode.
        /// </summary>
        /// <value>
        ///  true if ring buffer mode shall be used; otherwise, false.
        /// </value>
        /// <remarks>The ring buffer mode means that items are deleted if the buffer limit is reached. This is used for example in case of StopRecording mode.</remarks>
        public bool RingBufferMode { get; set; }
        #endregion
    }
}
