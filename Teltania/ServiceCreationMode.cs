namespace Teltania
{
    /// <summary>
    /// How Services hands out the implementation of a contract.
    /// </summary>
    public enum ServiceCreationMode
    {
        /// <summary>
        /// One instance, created on the first request, serves every request.
        /// </summary>
        Singleton,
        /// <summary>
        /// Every request gets a new instance.
        /// </summary>
        NewOnEachRequest
    }
}
