namespace Teltania.Data
{
  /// <summary>
  /// Sets how NestedCondition joins Left and Right. Text form uses &amp; for And and | for Or.
  /// </summary>
  public enum CombinationType
  {
    And,
    Or
  }
}
