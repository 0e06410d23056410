using System;

namespace Teltania.Data.Mapping
{
  /// <summary>
  /// <para xml:lang="en">Define a table/collection in the database.</para>
  /// <para xml:lang="vi">Định nghĩa một bảng/collection trong cơ sở dữ liệu.</para>
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class TableAttribute : Attribute
  {
    /// <summary>
    /// Null when the parameterless constructor is used and Name is never set.
    /// </summary>
    private string mName;

    /// <summary>
    /// <para xml:lang="en">Create a new instance.</para>
    /// <para xml:lang="vi">Tạo mới instance.</para>
    /// </summary>
    public TableAttribute() { }

    /// <summary>
    /// <para xml:lang="en">Create a new instance by specifying the name of the table/collection.</para>
    /// <para xml:lang="vi">Tạo mới instance bằng cách chỉ định tên table/collection.</para>
    /// </summary>
    /// <param name="tableName"></param>
    public TableAttribute(string tableName)
    {
      mName = tableName;
    }

    /// <summary>
    /// <para xml:lang="en">Name of the table/collection.</para>
    /// <para xml:lang="vi">Tên của table/collection.</para>
    /// </summary>
    public string Name
    {
      get { return mName; }
      set { mName = value; }
    }
  }
}
