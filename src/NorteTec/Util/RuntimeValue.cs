namespace NorteTec.Util
{
  /// <summary>
  /// This class defines all the static variables used in runtime
  /// </summary>
  public class RuntimeValue
  {
    /// <summary>
    /// Get-only with no initializer or static constructor, so it is always false.
    /// </summary>
    public static bool RunOnCloud { get; }
  }
}
