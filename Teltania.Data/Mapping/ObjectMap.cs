using System;

namespace Teltania.Data.Mapping
{
  /// <summary>
  /// <para xml:lang="en">Map a name of an object type in project to a name in data source.</para>
  /// <para xml:lang="vi">Mapping từ tên kiểu đối tượng trong project sang tên trong nguồn dữ liệu.</para>
  /// </summary>
  public class ObjectMap
  {
    private Type mObjectEntity;
    private string mDataEntity = "";
    /// <summary>
    /// This mapper's OnGetEntity never sets this flag, so the value stays false unless set
    /// elsewhere.
    /// </summary>
    private bool mHasAutoIdentifier;

    /// <summary>
    /// <para xml:lang="en">Create a new instance.</para>
    /// <para xml:lang="vi">Tạo mới instance.</para>
    /// </summary>
    public ObjectMap() { }

    /// <summary>
    /// <para xml:lang="en">Create a new instance by specifying the type used in the project and the name of the type in data source.</para>
    /// <para xml:lang="vi">Tạo mới instance bằng cách chỉ định kiểu đối tượng được sử dụng trong project và tên của kiểu trong data-source.</para>
    /// </summary>
    /// <param name="objectEntity">
    /// <para xml:lang="en">Type used in a project.</para>
    /// <para xml:lang="vi">Kiểu được sử dụng trong project.</para>
    /// </param>
    /// <param name="dataEntity">
    /// <para xml:lang="en">Type name in data source.</para>
    /// <para xml:lang="vi">Tên kiểu được đặt trong data source.</para>
    /// </param>
    public ObjectMap(Type objectEntity, string dataEntity)
    {
      mObjectEntity = objectEntity;
      mDataEntity = dataEntity;
    }

    /// <summary>
    /// <para xml:lang="en">Type used in the project.</para>
    /// <para xml:lang="vi">Kiểu đối tượng được sử dụng trong project.</para>
    /// </summary>
    public Type ObjectEntity
    {
      get { return mObjectEntity; }
      set { mObjectEntity = value; }
    }

    /// <summary>
    /// <para xml:lang="en">Type name in the data source.</para>
    /// <para xml:lang="vi">Tên của kiểu trong data source.</para>
    /// </summary>
    public string DataEntity
    {
      get { return mDataEntity; }
      set { mDataEntity = value; }
    }

    /// <summary>
    /// <para xml:lang="en">True if any of the object attribute is mapped to identifier attribute that is defined as auto-generated.</para>
    /// <para xml:lang="vi">Nếu là True tức là bất kỳ trong các attribute của đối tượng được ánh xạ thành attribute làm vị trí định danh mà định danh này được sinh tự động là True.</para>
    /// </summary>
    public bool HasAutoIdentifier
    {
      get { return mHasAutoIdentifier; }
      set { mHasAutoIdentifier = value; }
    }
  }
}
