/*
 * Fills the total-score reward dialog. Initialize builds one row per item of every reward fetched
 * from ShootingService, then shows the formatted total score. It wires the close and dimmer
 * buttons to close the panel and then destroy it.
 */
using System.Collections.Generic;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Service;
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
	public class ShootingTotalScoreRewardDialogPanel : ShootingDialogBase
	{
		[SerializeField] private VerticalLayoutGroup group;

		[SerializeField]　private ShootingRewardInformation rewardInformationPrefab;
		private List<ShootingRewardInformation> rewardInformationList = new List<ShootingRewardInformation>();

		[SerializeField] private Text totalScoreText;
		[SerializeField] private Button closeButton;
		[SerializeField] private ScrollRect scrollRect;
		
		public void Initialize(SceneModel model, long totalScore)
		{
			var rewardList = ShootingService.Instance.GetRewardList();

			rewardInformationList.Clear();
			// Rows nest by reward, then item: two rewards with three items each give six rows,
			// each told the total score.
			foreach (var item in rewardList)
			{
				foreach (var massage in item.ItemList)
				{
					Transform transformInstance = group.transform;

                    var rewardInit = Instantiate(rewardInformationPrefab, transformInstance);
					rewardInit.Initialize(item, massage, totalScore);
					rewardInformationList.Add(rewardInit);
				}
			}

			// Waiting two frames lets the layout group place the new rows before the scroll is set
			// to (1,1), its top-right end.
			Observable
				.Return(Unit.Default).DelayFrame(2)
				.Subscribe(_ => { scrollRect.normalizedPosition = new Vector2(1.0f, 1.0f); }
				);

			// Thousands separators with at least one digit: 1234567 shows 1,234,567 and 0 shows 0.
			totalScoreText.text = $"{totalScore:#,0}";
			closeButton.OnClick(_ =>
			{
				Observable.FromCoroutine(__ => Close(model))
					.Subscribe(__ => { Destroy(this.gameObject); }
					);
			});
			
			DimmerButton.OnClick(_ =>
			{
				Observable.FromCoroutine(__ => Close(model))
					.Subscribe(__ => { Destroy(this.gameObject); }
					);
			});
		}
	}
}
