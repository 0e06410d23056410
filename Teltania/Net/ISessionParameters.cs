namespace Teltania.Net
{
    /// <summary>
    /// Values kept for the length of a session; a missing key gives null.
    /// </summary>
    public interface ISessionParameters
    {
        object this[object key] { get; set; }
    }
}
