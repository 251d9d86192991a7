/*
 * Fills four scrollable mission lists from SampleMissionModel's main, daily, event and campaign
 * names, and lets the toggles switch which list is visible. AddMissions creates one panel per
 * name, hooks its start button to a confirm dialog and sizes the scroll content to fit.
 * ShowMissionList activates one scroll by position and records it. Bind reads scrolls 0 to 3
 * directly, so missionScrolls needs at least four entries. Toggles and scrolls are paired by
 * index.
 */
namespace Gemini
{
  using System.Collections.Generic;
  using Gemini.Resource.Sound;
  using UnityEngine;
  using UnityEngine.UI;
  using UniRx;
  using UniRx.Triggers;

  /// <summary>
  /// ミッションリスト
  /// </summary>
  public class SampleMissionListBinder : DefaultBinder
  {
    [SerializeField] private Toggle[] missionToggles = new Toggle[4];
    [SerializeField] private ScrollRect[] missionScrolls = new ScrollRect[4];
    [SerializeField] private SampleMissionPanel missionPanelPrefab;
    /// <summary>
    /// Index of the visible scroll; toggle handlers compare against it to skip re-selecting the
    /// current list.
    /// </summary>
    private int currentListIndex;

    private void AddMissions(SceneModel model, ScrollRect scroll, IEnumerable<string> missionNames)
    {
      var rectMission = this.missionPanelPrefab.GetComponent<RectTransform>();
      var sizeMission = rectMission.sizeDelta;
      // missionNames is an IEnumerable with no count, so panels are counted in the loop; the total
      // sets the content height below.
      int numMissions = 0;

      foreach (var missionName in missionNames)
      {
        ++numMissions;
        var missionPanel = Object.Instantiate(this.missionPanelPrefab, scroll.content.transform);
        missionPanel.SetMissionName(missionName);
        missionPanel.StartButton.OnClickAsObservable()
          .Subscribe(_ =>
          {
            AudioManager.Instance.PlaySe(SystemSE.Button, 1f);
            // The foreach variable is fresh on each pass, so every panel's dialog quotes its own
            // mission name.
            model.View.ShowConfirmDialog("ミッション",
              $"「{missionName}」\nを開始しますか？", null, null, null, null, true);
          })
          .AddTo(missionPanel);
      }

      var content = scroll.content.GetComponent<VerticalLayoutGroup>();
      var rectContent = scroll.content.GetComponent<RectTransform>();

      // Height is top plus bottom padding plus one spacing and one panel height per mission. With
      // padding 10 and 10, spacing 5 and panels 100 tall, three missions give 20 + 3 × 105 = 335;
      // an empty list leaves just the padding.
      var sizeContent = ((content.padding.top + content.padding.bottom)
        + ((numMissions * (content.spacing + sizeMission.y))));

      rectContent.SetHeightDelta(sizeContent);
    }

    private void ShowMissionList(int index)
    {
      for (var i = 0; i < this.missionScrolls.Length; i++)
      {
        this.missionScrolls[i].gameObject.SetActive(i == index);
      }

      this.currentListIndex = index;
    }

    public override void Bind(SceneModel model)
    {
      var sample = model.FindModel<SampleMissionModel>();

      AddMissions(model, this.missionScrolls[0], sample.MainMissions);
      AddMissions(model, this.missionScrolls[1], sample.DailyMissions);
      AddMissions(model, this.missionScrolls[2], sample.EventMissions);
      AddMissions(model, this.missionScrolls[3], sample.CampaigneMissions);

      ShowMissionList(0);

      for (int i = 0; i < this.missionToggles.Length; i++)
      {
				// The copy gives each closure its own index instead of the shared loop variable.
				var listIndex = i;

        this.missionToggles[i]
          .OnValueChangedAsObservable()
          .Where(b => b)
          .Subscribe(_ =>
          {
            // Turning on the toggle of the list already shown does nothing, so no sound plays.
            if (this.currentListIndex == listIndex)
            {
              return;
            }

            AudioManager.Instance.PlaySe(SystemSE.Button, 1f);
            this.ShowMissionList(listIndex);
          })
          .AddTo(this.missionToggles[i]);
      }
    }
  }
}
