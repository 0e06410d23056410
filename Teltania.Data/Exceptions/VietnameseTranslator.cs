/*
 * Implements ITranslator for Vietnamese under the same group as the English translator. It covers
 * the same message keys, with the same argument positions.
 */
using Teltania.Application.Language;

namespace Teltania.Data.Exceptions
{
  public class VietnameseTranslator : ITranslator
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
        return "Vietnamese";
      }
    }

    /// <summary>
    /// Checks the keys in the same order as the English translator, using string equality. An
    /// unknown key yields the empty string. The placeholder sentences index parameters directly, so
    /// too few arguments throws IndexOutOfRangeException.
    /// </summary>
    public string Translate(string message, params object[] parameters)
    {
      string result = "";
      if (message == DataExceptionConstants.CanNotOpenConnection)
      {
        result = "Không kết nối được tới cơ sở dữ liệu";
      }
      else if (message == DataExceptionConstants.TypeNotSupported)
      {
        // {0} is the attribute type, as in the English text.
        result = string.Format("SQL dialect hiện tại không hỗ trợ thuộc tính kiểu [{0}]", parameters[0]);
      }
      else if (message == DataExceptionConstants.NoIdentifier)
      {
        result = string.Format("Vui lòng chỉ rõ ít nhất một identifier cho đối tượng kiểu {0}", parameters[0]);
      }
      else if (message == DataExceptionConstants.NoValueInQuery)
      {
        result = string.Format("Query không có dữ liệu để thực thi");
      }
      else if (message == DataExceptionConstants.AttributeNotFound)
      {
        // {0} is the type and {1} the attribute name, matching the English argument order.
        result = string.Format("Đối tượng kiểu {0} không có thuộc tính [{1}]", parameters[0], parameters[1]);
      }
      else if (message == DataExceptionConstants.NothingToDelete)
      {
        result = "Query dùng để xóa phải có ít nhất 1 giá trị hoặc From phải được chỉ định";
      }
      else if (message == DataExceptionConstants.EntityNotSpecified)
      {
        result = "Chưa chỉ định kiểu đối tượng. Hãy sử dụng From để chỉ định";
      }
      else if (message == DataExceptionConstants.NoParentTransaction)
      {
        result = "Query này không có transaction cha để bắt đầu một transaction con mới";
      }
      return result;
    }
  }
}
