/*
 * One mission row: it sets the label text and exposes its start button so SampleMissionListBinder
 * can subscribe to clicks.
 */
namespace Gemini
{
  using UnityEngine;
  using UnityEngine.UI;

  public class SampleMissionPanel : MonoBehaviour
  {
    [SerializeField] private Text missionName;
    [SerializeField] private Button startButton;
    public Button StartButton => startButton;

    public void SetMissionName(string name)
    {
      this.missionName.text = name;
    }
  }
}
