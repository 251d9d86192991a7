using UnityEngine;

namespace Gemini {
  /// <summary>
  /// フラグ立て用Enumアトリビュート
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Enum)]
  public sealed class EnumFlagsAttribute : PropertyAttribute{}
}
