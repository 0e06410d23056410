/*
 * Chooses whether a nested condition joins its two sides with AND or OR.
 */
namespace Teltania.Data
{
  public enum CombinationType
  {
    And,
    Or
  }
}
