/*
 * Fixed error texts for an empty incoming or outgoing transformer stack, and for running a
 * listener or connector that has no host.
 */
namespace Teltania.Net
{
    /// <summary>
    /// Texts of the errors the networking layer raises itself.
    /// </summary>
    public static class NetExceptionMessages
    {
        /// <summary>
        /// The incoming and outgoing texts differ only in the direction they name.
        /// </summary>
        public const string IncomingTransformerHasNoElement = "The incoming transformer stack has no element";
        public const string OutgoingTransformerHasNoElement = "The outgoing transformer stack has no element";
        public const string CantRunTaskWithoutListenerHost = "The listener cannot run without a listener host";
        public const string CantRunTaskWithoutConnectorHost = "The connector cannot run without a connector host";
    }
}
