/*
 * Fixed id and name that BeginScope hands to each listener when a scope opens.
 */
namespace Teltania.Logging
{
    internal sealed class LogScope : ILogScope
    {
        public LogScope(int id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
    }
}
