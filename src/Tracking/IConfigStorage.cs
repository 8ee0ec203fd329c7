namespace Tracking
{
    /// <summary>
    /// Base key-value storage.
    /// </summary>
    internal interface IConfigStorage<T>
    {
        /// <summary>
        /// Save value by key.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        /// <returns>Task.</returns>
        System.Threading.Tasks.Task Put(string key, T value);

        /// <summary>
        /// Retreive value by key.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns>Value by key.</returns>
        System.Threading.Tasks.Task<T> Get(string key);

        /// <summary>
        /// Remove value by key.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns>Task.</returns>
        System.Threading.Tasks.Task Remove(string key);
    }
}
