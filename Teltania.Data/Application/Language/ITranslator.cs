namespace Teltania.Application.Language
{
	/// <summary>
	/// Supplies the texts of one message group in one language.
	/// </summary>
	public interface ITranslator
	{
		string GroupID { get; }

		string SupportedDialect { get; }

		string Translate(string message, params object[] parameters);
	}
}
