#region --- Using directives ---

using System;

#endregion

namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    /// <summary>
    /// Handler called to clean up buffers.
    /// </summary>
    /// <returns>Result of the clean up</returns>
    public delegate int CleanUpHandler();

    /// <summary>
    /// Interface of a typed ring buffer.
    /// </summary>
    /// <typeparam name="T">Type of the items</typeparam>
    public interface IRingBuffer<T> : global::torneTec.Veos.Common.Components.DataLogger.IRingBuffer
    {
        /// <summary>
        /// Returns the item of a given index.
        /// </summary>
        /// <param name="index">Index of the item being returned</param>
        /// <returns>The item</returns>
        T Get(int index);

        /// <summary>
        /// Returns an item at a given index without offset.
        /// </summary>
        /// <param name="index">Index of the item being returned</param>
        /// <returns>The item</returns>
        T GetAtRealIndex(int index);

        /// <summary>
        /// Returns a number of given items.
        /// </summary>
        /// <param name="index">Index of the first item being returned</param>
        /// <param name="numberOfItems">Number of items being returned</param>
        /// <returns>Array of items</returns>
        T[] Get(int index, int numberOfItems);

        /// <summary>
        /// Returns all items contained in the buffer.
        /// </summary>
        /// <returns>Array of all items</returns>
        T[] Get();

        /// <summary>
        /// Stores one item in the next free place of the buffer.
        /// </summary>
        /// <param name="item">The item</param>
        void Put(T item);

        /// <summary>
        /// Stores an array of items in the buffer.
        /// </summary>
        /// <param name="items">Array of all items as a single dimension array</param>
        void Put(T[] items);

        /// <summary>
        /// Stores an array of items in the buffer.
        /// </summary>
        /// <param name="items">Array of all items as a single dimension array</param>
        /// <param name="startIndex">Index of the first item to use</param>
        void Put(T[] items, int startIndex);

        /// <summary>
        /// Stores an array of items in the buffer.
        /// </summary>
        /// <param name="items">Array of all items as a single dimension array</param>
        /// <param name="startIndex">Index of the first item to use</param>
        /// <param name="numberOfItems">Number of items to store from the item array</param>
        void Put(T[] items, int startIndex, int numberOfItems);
    }
}
