namespace Tracking
{
    /// <summary>
    /// Base key-value storage.
    /// </summary>
    internal interface IConfigStorage<T0>
    {
        /// <summary>
        /// Save value by key.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        /// <returns>Task.</returns>
        System.Threading.Tasks.Task Put(string key, T0 value);

        /// <summary>
        /// Retreive value by key.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns>Value by key.</returns>
        System.Threading.Tasks.Task<T0> Get(string key);

        /// <summary>
        /// Remove value by key.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns>Task.</returns>
        System.Threading.Tasks.Task Remove(string key);
    }
}
