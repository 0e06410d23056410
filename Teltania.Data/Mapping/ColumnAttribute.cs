using System;
using System.Data;

namespace Teltania.Data.Mapping
{
  /// <summary>
  /// <para xml:lang="en">Define a column in the database (table).</para>
  /// <para xml:lang="vi">Định nghĩa một cột trong nơi chứa dữ liệu (thường là bảng trong CSDL).</para>
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
  public class ColumnAttribute : Attribute
  {
    private string mName = "";
    /// <summary>
    /// Columns are required by default unless Required is set to false.
    /// </summary>
    private bool mRequired = true;
    private bool mDbTypeSpecified;
    /// <summary>
    /// A type passed to the three-argument constructor is stored without setting DbTypeSpecified;
    /// only the Type setter sets that flag.
    /// </summary>
    private DbType mType;
    private int mSize;

    /// <summary>
    /// <para xml:lang="en">Create a new instance.</para>
    /// <para xml:lang="vi">Tạo mới instance.</para>
    /// </summary>
    public ColumnAttribute() { }

    /// <summary>
    /// <para xml:lang="en">Create a new instance by specifying the name of the column in the database (table).</para>
    /// <para xml:lang="vi">Tạo mới instance bằng cách chỉ định tên cột trong data-source.</para>
    /// </summary>
    /// <param name="columnName">
    /// <para xml:lang="en">Name of the column in the data-source (table).</para>
    /// <para xml:lang="vi">Tên cột trong nguồn dữ liệu (table).</para>
    /// </param>
    public ColumnAttribute(string columnName)
    {
      mName = columnName;
    }

    /// <summary>
    /// <para xml:lang="en">Create a new instance by specifying the column's name, data type and whether the column is required (not null).</para>
    /// <para xml:lang="vi">Tạo mới instance bằng cách chỉ định tế, kiểu dữ liệu và cho biết giá trị của column là bắt buộc (khác Null) hay không.</para>
    /// </summary>
    /// <param name="columnName">
    /// <para xml:lang="en">Name of the column in the data-source (table).</para>
    /// <para xml:lang="vi">Tên cột trong nguồn dữ liệu (table).</para>
    /// </param>
    /// <param name="dataType">
    /// <para xml:lang="en">Data type of the column in the data-source (table).</para>
    /// <para xml:lang="vi">Kiểu dữ liệu của cột trong nguồn dữ liệu (table).</para>
    /// </param>
    /// <param name="required">
    /// <para xml:lang="en">True if the value of the column is required (not null).</para>
    /// <para xml:lang="vi">Nếu là True, giá trị của column bắt buộc phải có (khác Null).</para>
    /// </param>
    public ColumnAttribute(string columnName, DbType dataType, bool required)
    {
      mName = columnName;
      mType = dataType;
      mRequired = required;
    }

    /// <summary>
    /// <para xml:lang="en">Name of the column in the data source (table).</para>
    /// <para xml:lang="vi">Tên của cột trong nguồn dữ liệu (table).</para>
    /// </summary>
    public string Name
    {
      get { return mName; }
      set { mName = value; }
    }

    /// <summary>
    /// <para xml:lang="en">True if the user wants to specify the DbType of the column.</para>
    /// <para xml:lang="vi">Nếu là True tức người dùng muốn tự chỉ định DbType của column.</para>
    /// </summary>
    public bool DbTypeSpecified
    {
      get { return mDbTypeSpecified; }
    }

    /// <summary>
    /// <para xml:lang="en">Data type (in DbType) of the column in the data source (table).</para>
    /// <para xml:lang="vi">Kiểu dữ liệu (dưới dạng DbType) của column.</para>
    /// </summary>
    public DbType Type
    {
      get { return mType; }
      // Marks the type as explicitly chosen, so mappers copy it into the AttributeMap.
      set 
      { 
        mType = value;
        mDbTypeSpecified = true;
      }
    }

    /// <summary>
    /// <para xml:lang="en">Maximum number of characters of the value in the column. Apply to the string type only.</para>
    /// <para xml:lang="vi">Chiều dài của chuỗi (trong cột) nếu là kiểu string, không áp dụng cho các kiểu khác.</para>
    /// </summary>
    public int Size
    {
      get { return mSize; }
      set { mSize = value; }
    }

    /// <summary>
    /// <para xml:lang="en">True if the value of the column is required (not null).</para>
    /// <para xml:lang="vi">Nếu là True, giá trị của column bắt buộc phải có (khác Null).</para>
    /// </summary>
    public bool Required
    {
      get { return mRequired; }
      // The reflection mapper overrides this to false for Nullable<T> members.
      set { mRequired = value; }
    }
  }
}
