/*
 * Plays a newcomer introduction. SetBackGround loads the backdrop and opens the message window.
 * Play then turns a map of unit-id strings to stand sprites into a queue of entries, each holding
 * a name, self-introduction text, view setting and voice action. The first entry is shown at once,
 * and each press of the next button advances one entry. Once the index passes the end, the voice
 * stops, OnCompleted runs, and both the queue and the caller's map are cleared.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Resource;
using GeServerAgent.Model.Service;
using Gemini.Resource.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Gacha
{
	public class GachaNewComerPanel : MonoBehaviour
	{
		public class NewComerInfo
		{
			public long UnitId { get; set; }
			public Sprite Stand { get; set; }
			public string Name { get; set; }
			public string Talk { get; set; }
			public Action PlayVoice { get; set; }
			public ResourceViewSettingEntity ViewSetting { get; set; }
		}

		private List<NewComerInfo> NewComerList { get; set; } = new List<NewComerInfo>();
		[SerializeField] private GameObject messageWindowRoot;
		[SerializeField] private Image backgroundImage;
		[SerializeField] private Image standImage;
		[SerializeField] private Text unitName;
		[SerializeField] private Text talk;

		[SerializeField] private Button nextButton;
		[SerializeField] private Button skipIntroductionButton;

		[SerializeField] private NewComerSkipDialog skipDialog;

		private Action _onClear;

		public Image StandImage
		{
			get { return this.standImage; }
		}

		public NewComerSkipDialog SkipDialog
		{
			get { return this.skipDialog; }
		}

		public SceneModel SceneModel { get; set; }

		public Action OnCompleted { get; set; }

		public async Task SetBackGround()
		{
			if ((SceneModel != null) && (SceneModel.View != null))
			{
				SceneModel.View.Block = true;
			}

			this.NewComerList.Clear();

			// While the sprite loads, the stand is transparent and the background is black, so no
			// stale picture shows. Setting white afterwards restores the sprite's own colours.
			this.standImage.color = Color.clear;
			this.backgroundImage.color = Color.black;
			this.backgroundImage.sprite = await BackgroundImageSetting.CreateInstance("bg_00200002.png").Load(true);
			this.backgroundImage.color = Color.white;

			messageWindowRoot.SetActive(true);
		}

		public void Play(Dictionary<string, Sprite> list)
		{
			if ((SceneModel != null) && (SceneModel.View != null))
			{
				SceneModel.View.Block = true;
			}

			foreach (var item in list)
			{
				// Keys that don't parse as a long are skipped and get no entry.
				if (long.TryParse(item.Key, out long unitId))
				{
					var unitEntity = ServerProvider.Model.Unit.CreateEmptyUnitEntity(unitId, 0, 1);
					var name = unitEntity.UnitName;
					var talk = UnitService.Instance.GetUnitProfile(unitId).SelfIntroductionFirst
						.ChangeAtoB(Environment.NewLine, "\\n", "<br>");
					VoiceSetting voiceSetting = VoiceSetting.CreateInstance($"{unitId}", VoiceType.UnitDialogue);

					var viewSetting =
						ServerProvider.Model.Resource.GetUnitResourceViewSetting(unitEntity.UnitId);

					var stand = item.Value;
					NewComerInfo info = new NewComerInfo
					{
						Stand = stand,
						Name = name,
						Talk = talk,
						ViewSetting = viewSetting,
						PlayVoice = () =>
						{
							// Stops any playing voice first, so voices from successive entries
							// don't overlap.
							VoiceManager.Instance.StopVoice();
							voiceSetting.PlayVoice();
						},
					};

					this.NewComerList.Add(info);
				}
			}

			// Shows the first entry right away. With an empty list it just returns true and
			// nothing is shown.
			this.IsLastInfo(0);

			// Clearing the passed-in dictionary also empties the caller's map, because it is the
			// same instance. The handler then removes itself, so it runs once.
			this._onClear = () =>
							{
								list.Clear();
								this.NewComerList.Clear();

								this._onClear = null;
							};

			if ((SceneModel != null) && (SceneModel.View != null))
			{
				SceneModel.View.Block = false;
			}

			this.Bind();
		}

		/// <summary>
		/// Shows entry index and returns false, or returns true once index is past the end.
		/// </summary>
		private bool IsLastInfo(int index)
		{
			if (this.NewComerList.Count <= index)
			{
				return true;
			}

			NewComerInfo info = this.NewComerList[index];

			this.standImage.color = Color.white;
			ImageUtility.SetStandImage(this.standImage, info.Stand, info.ViewSetting, false, true, new Vector2(0.5f, 0.7f), false);
			this.unitName.text = info.Name;
			this.talk.text = info.Talk;

			info.PlayVoice?.Invoke();

			return false;
		}

		private void Bind()
		{
			var index = 0;

			// index lives in this closure and starts at 0, the entry Play already showed. Each
			// press pre-increments it, so with 3 entries the third press asks for index 3 and
			// finishes.
			this.nextButton.OnClick(_ =>
									{
										if (this.IsLastInfo(++index))
										{
											VoiceManager.Instance.StopVoice();
											OnCompleted?.Invoke();

											this._onClear?.Invoke();
										}
									});

			this.skipIntroductionButton.OnClick(_ =>
												{
													this.skipDialog.gameObject.SetActive(true);
												});

			// Stores the delegate OnCompleted holds at this moment, so OnCompleted must be set
			// before Play.
			this.skipDialog.OnClickSkipButton = OnCompleted;
			this.skipDialog.Bind();
		}

		public void Refresh()
		{
			this.NewComerList.Clear();
		}
	}
}
