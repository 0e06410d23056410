namespace Teltania.Serialization
{
	/// <summary>
	/// Turns objects into text and back, keeping the type of every value.
	/// </summary>
	public interface ISerializer
	{
		SerializationResult Serialize(object value);

		object Deserialize(string value);

		void Save(string path, object value);

		object Load(string path);
	}

	public class SerializationResult
	{
		private string mAsString;

		public string AsString
		{
			get { return mAsString; }
		}

		public SerializationResult(string value)
		{
			mAsString = value;
		}
	}
}
