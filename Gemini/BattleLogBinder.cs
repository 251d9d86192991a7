/*
 * Shows the allied medal commands of each computed result as up to three icon and medal slots
 * linked by arrows, visible only during Action and scaled down on wide screens.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Gemini
{
	public class BattleLogBinder : DefaultBinder
	{
		private const int IconAmount = 3;

		[SerializeField]
		private Transform medalsParent;

		[SerializeField]
		private SkillMedalImage[] medals;

		[SerializeField]
		private Image[] icons;

		[SerializeField]
		private Image[] nexts;

		public override void Bind(SceneModel model)
		{
			BattleModel battle = model.FindModel<BattleModel>();

			// スマホ対応縮尺.
			const float aspectRatioNormal = 16f / 9f;
			const float aspectRatioUpperLimit = 2f;
			float aspectRatio = ScreenUtil.GetScreenAspect();

			// 16:9 gives 1 and 2:1 gives 0.6; narrower screens clamp to 1, wider ones keep
			// shrinking.
			float scale = Mathf.Min(1f, (1f - 0.4f * (aspectRatio - aspectRatioNormal) / (aspectRatioUpperLimit - aspectRatioNormal)));

			medalsParent.transform.localScale = scale * Vector3.one;

			battle.OnState
				.Subscribe(s =>
				{
					this.medalsParent.gameObject.SetActive(s == BattleLogicState.Action);
				})
				.AddTo(this.Disposables);

			battle.OnRecieveComputedResult
				.Subscribe(commandList =>
				{
					// index counts filled slots and must stay below the lengths of icons, medals
					// and IconAmount.
					int index = 0;
					foreach (BattleCommand command in commandList.Commands.Where(command => command.IsMedalCommand && command.User.IsAlly))
					{
						this.icons[index].gameObject.SetActive(true);
						this.medals[index].gameObject.SetActive(true);
						this.icons[index].sprite = command.User.Resource.Icon;
						this.medals[index].LoadMedal(command.Medal, command.Medal.IsBurstMedal, command.Medal.BattleMedalType == command.User.Entity.Unit.GoodMedalType);
						// nexts[i] is the arrow after slot i, so only the first two exist.
						if (index < 2)
						{
							this.nexts[index].gameObject.SetActive(true);
						}

						++index;
					}

					for (; index < IconAmount; ++index)
					{
						this.icons[index].gameObject.SetActive(false);
						this.medals[index].gameObject.SetActive(false);
						// Hiding slot index also hides its preceding arrow, e.g. one command hides
						// nexts[0] and nexts[1].
						if (index > 0)
						{
							this.nexts[index - 1].gameObject.SetActive(false);
						}
					}
				})
				.AddTo(this.Disposables);
		}
	}
}
