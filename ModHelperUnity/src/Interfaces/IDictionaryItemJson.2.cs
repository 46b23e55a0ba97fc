namespace ModHelperUnity.Interfaces
{
    //required by some serialization (json) libraries, that need for additional constructor parameters for incoming data
    public interface IDictionaryItemJson<T>
    {
        /// <summary>
        /// The key is a string whatever T is.
        /// </summary>
        string Key { get; }
        T Value { get; }
    }
}
