/*
 * Implements ITranslator for English under the group named by DataExceptionConstants.GroupID. It
 * turns a message key and its format arguments into a readable sentence.
 */
using System;

using Teltania.Application.Language;

namespace Teltania.Data.Exceptions
{
  public class EnglishTranslator : ITranslator
  {
    public string GroupID
    {
      get
      {
        return DataExceptionConstants.GroupID;
      }
    }

    public string SupportedDialect
    {
      get
      {
        return "English";
      }
    }

    /// <summary>
    /// Compares message against each key in turn using string equality. A key that matches none of
    /// them returns the empty string. Keys with placeholders read their arguments by position, so
    /// callers must pass at least as many arguments as the sentence uses.
    /// </summary>
    public string Translate(string message, params object[] parameters)
    {
      string result = "";
      if (message == DataExceptionConstants.CanNotOpenConnection)
      {
        result = "Cannot open connection to database";
      }
      else if (message == DataExceptionConstants.TypeNotSupported)
      {
        // Expects one argument, the unsupported attribute type. Calling with no arguments throws
        // IndexOutOfRangeException.
        result = string.Format("Attribute type [{0}] is not supported by current SQL dialect", parameters[0]);
      }
      else if (message == DataExceptionConstants.NoIdentifier)
      {
        result = string.Format("Please specify at least one identifier attribute for type {0}", parameters[0]);
      }
      else if (message == DataExceptionConstants.NoValueInQuery)
      {
        result = string.Format("Query has no value to process");
      }
      else if (message == DataExceptionConstants.AttributeNotFound)
      {
        // Expects two arguments in order: the type, then the missing attribute name. For example,
        // (typeof(Customer), "Code") fills {0} and {1}.
        result = string.Format("Type {0} does not have attribute [{1}]. Double-check your mapping", parameters[0], parameters[1]);
      }
      else if (message == DataExceptionConstants.NothingToDelete)
      {
        result = "A delete query must have at least one object or one From statement";
      }
      else if (message == DataExceptionConstants.EntityNotSpecified)
      {
        result = "Entity not specified. Please set at least one entity using From";
      }
      else if (message == DataExceptionConstants.NoParentTransaction)
      {
        result = "This query does not have a parent transaction to begin a new child transaction scope";
      }
      return result;
    }
  }
}
