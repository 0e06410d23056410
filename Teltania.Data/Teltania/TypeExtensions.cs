using System;

namespace Teltania
{
  /// <summary>
  /// <para xml:lang="en">Mono 2.0 does not contain extension methods for Type and C# 2.0 also does not support extension method (which is new in C# 3.0), so this class gives some extra helper methods that should be placed in Type class in full .NET framework.</para>
  /// <para xml:lang="vi">Mono 2.0 không cho phép extension method cho Type, và C# 2.0 cũng không hỗ trợ extension method (vốn chỉ mới có trong C# 3.0) nên class này bổ sung cho những method cần thiết mà phải để trong class Type trong C# 3.0.</para>
  /// </summary>
  public static class TypeExtensions
  {
    /// <summary>
    /// <para xml:lang="en">Determines whether the type is a nullable type such as Nullable&lt;bool&gt; (bool?)</para>
    /// <para xml:lang="vi">Xác định kiểu có phải là kiểu nullable như Nullable&lt;bool&gt; (bool?)</para>
    /// </summary>
    public static bool IsNullableType(Type type)
    {
      // Only a closed Nullable<T> matches. A non-generic type returns false before
      // GetGenericTypeDefinition is called, which would throw on it.
      return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
     }
  }
}
