namespace Teltania.Data
{
  /// <summary>
  /// Unique has no comparison in Condition.IsMatch, so it always fails there.
  /// </summary>
  public enum ComparisionType
  {
    Equal,
    NotEqual,
    Greater,
    GreaterOrEqual,
    Less,
    LessOrEqual,
    Unique,
    NotEmpty
  }
}
