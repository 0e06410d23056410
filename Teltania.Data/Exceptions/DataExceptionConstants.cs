/*
 * String keys shared by the exception translators. GroupID names the message group that both
 * translators report. Each other field is a message key that Translate compares by value.
 */
namespace Teltania.Data.Exceptions
{
  public class DataExceptionConstants
  {
    public static string GroupID = "DataExceptionBase";

    public static string CanNotOpenConnection = "CanNotOpenConnection";
    public static string TypeNotSupported = "TypeNotSupported";
    public static string NoIdentifier = "NoIdentifier";
    public static string NoValueInQuery = "NoValueInQuery";
    /// <summary>
    /// The key's text differs from the field name. This does not matter, because the translators
    /// compare against this field's value.
    /// </summary>
    public static string AttributeNotFound = "NoSuchAttribute";
    public static string NothingToDelete = "NothingToDelete";
    public static string EntityNotSpecified = "EntityNotSpecified";
    public static string NoParentTransaction = "NoParentTransaction";
  }
}
