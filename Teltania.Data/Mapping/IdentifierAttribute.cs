using System;

namespace Teltania.Data.Mapping
{
  /// <summary>
  /// <para xml:lang="en">Define identifier (primary key) of an object.</para>
  /// <para xml:lang="vi">Định nghĩa giá trị định danh (khóa chính) của một đối tượng.</para>
  /// </summary>
  [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
  public class IdentifierAttribute : Attribute
  {
    /// <summary>
    /// When true, the stored identifier replaces the value the user set once the object is saved.
    /// </summary>
    private bool mAuto = false;

    /// <summary>
    /// <para xml:lang="en">True if the identifier value is computed by the data source automatically (such Auto-increment column). If this value is set to true, the user's setting of identifier value will be overridden after the object was saved to the data source (such the record was inserted into a database).</para>
    /// <para xml:lang="vi">Nếu là True tức giá trị định danh này được nguồn dữ liệu tự tính và gán vào ID (như cột Autoincrement). Nếu giá trị này là True, giá trị ID của đối tượng trong ứng dụng sẽ bị thay đổi sau khi đối tượng được lưu vào nguồn dữ liệu (ví dụ insert vào bảng).</para>
    /// </summary>
    public bool Auto
    {
      get { return mAuto; }
      set { mAuto = value; }
    }
  }
}
