using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
  /// <summary>
  /// Shows only the squad-number image whose index equals the given number; a number outside the
  /// array hides them all.
  /// </summary>
  public class RaidBossPursueAnimation : MonoBehaviour
  {
    [SerializeField] Image[] squadNumber = new Image[10];

    public void SetSquadNumber(int number)
    {
      for (var i = 0; i < squadNumber.Length; i++)
      {
        squadNumber[i].gameObject.SetActive(number == i);
      }
    }
  }
}
