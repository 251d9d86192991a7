/*
 * MonoBehaviour with no fields or methods of its own.
 */
namespace Gemini
{
  using UnityEngine;

  public class PreviewMonsterPanel : MonoBehaviour
  {
  }
}
