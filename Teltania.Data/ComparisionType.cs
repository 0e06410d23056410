/*
 * Operations a single condition applies to a field; Unique and NotEmpty take no compare value.
 */
namespace Teltania.Data
{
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
