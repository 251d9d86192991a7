/*
 * Shows a two-tab fishing information dialog: one tab lists the seafood for the current fishing
 * zone, the other shows the current fishing event's ranking. On deploy the panel fetches the
 * current event, builds the tab menu once and subscribes to tab changes. Each tab change refills
 * that tab's list and shows only the matching content. Lists are created lazily on their first
 * refresh. SetFishingEvent stores the player's own rank, which the reward button later passes to
 * the reward dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.UI;

using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Fishing;
using GeServerAgent.Model.Service;
using Debug = UnityEngine.Debug;
using Input = UnityEngine.Input;
using Toggle = UnityEngine.UI.Toggle;
using UniRx;

namespace Gemini
{
	public class FishingInformationDialogPanel : DialogPanelBase<FishingInformationDialog, FishingInformationDialog.ShowParameter>
	{
		[SerializeField] private GameObject[] contents;
		[SerializeField] private Button closeButton;
		[SerializeField] private Button rewardButton;
		[SerializeField] private FishingEventRewardDialog fishingEventRewardDialogPrefab;
		private HorizontalTabMenu _tabMenu;
		[SerializeField] private Text titleText;
		[SerializeField] private Text myRankText;
		[SerializeField] private Text mySeafoodText;
		[SerializeField] private Text mySizeText;
		
		/// <summary>
		/// Set only by SetFishingEvent, so it stays null until the ranking tab has been filled, and
		/// also when the event has no rank for the player.
		/// </summary>
		private FishingRankingEntity _myRank;
		
		/// <summary>
		/// Values match the tab indices, which follow the order of the labels passed to Initialize.
		/// </summary>
		public enum FishingInformationTab
		{
			AreaSeafood,
			EventRanking
		}

		private FishingSeafoodList _seafoodList;
		private FishingRankingList _rankingList;
		/// <summary>
		/// Null when there is no current event; this disables the ranking tab and makes the ranking
		/// methods return early.
		/// </summary>
		private FishingEventRankingEntity _fishEvent;
		private FishingEventRewardDialog _fishingEventRewardDialog;
		
		public override bool UseDialogFrame => true;

		protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			Title = "釣り情報";

			if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
			{
				gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
			}

			// Fetched before the tab menu is built because EnabledTab below depends on whether an
			// event exists.
			_fishEvent = await FishService.Instance.GetCurrentFishEventRanking();

			// The menu and its subscription are created only on the first deploy; later deploys
			// reuse them.
			if (_tabMenu == null)
			{
				_tabMenu = await SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.DeployHorizontalTabMenu(
					this, new LayoutOption{MarginTop = 55, MarginLeft = 230}, null);
				_tabMenu.Initialize(new List<string> {"ここで釣れる魚", "大会ランキング"});
				// The list is refreshed before visibility is switched, so the new tab appears
				// already filled.
				_tabMenu.OnActiveTabIndex.Subscribe(async tabIndex =>
				{
					switch (tabIndex)
					{
					case 0:
						await UpdateSeafoodList();
						break;
					case 1:
						await UpdateRankingList();
						break;
					}
				
					for (var i = 0; i < contents.Length; i++)
					{
						contents[i].SetActive(i == tabIndex);
					}
				
					if (_seafoodList != null)
					{
						_seafoodList.gameObject.SetActive(tabIndex == (int)FishingInformationTab.AreaSeafood);
					}
				
					if (_rankingList != null)
					{
						_rankingList.gameObject.SetActive(tabIndex == (int)FishingInformationTab.EventRanking);
					}
				});
				_tabMenu.EnabledTab((int)FishingInformationTab.EventRanking, _fishEvent != null);
			}

			closeButton.OnClick(_ =>
			{
				_parentDialog.FadeOut();
			});
			
			rewardButton.OnClick(async _ =>
			{
				_fishingEventRewardDialog = await DialogComponentBase<FishingEventRewardDialog.DialogArgs>.DeployAsDialog(fishingEventRewardDialogPrefab, this, null, null);
				var dialogArgs = new FishingEventRewardDialog.DialogArgs()
				{
					EventId = _fishEvent.EventId,
					Rank = _myRank?.Rank,
					OnClose = () =>
					{
						_fishingEventRewardDialog.FishingEventRewardList.Clear();
						_fishingEventRewardDialog.FadeOut();
						_fishingEventRewardDialog = null;
					}
				};
				_fishingEventRewardDialog.Show(dialogArgs);
			});
		}

		protected override void OnPanelUndeploy()
		{
		}

		/// <summary>
		/// When the seafood tab is already active it refreshes here; otherwise it only switches to
		/// that tab.
		/// </summary>
		public async Task OnShow()
		{
			if (_tabMenu.ActiveTabIndex == (int)FishingInformationTab.AreaSeafood)
			{
				await UpdateSeafoodList();
			}
			else
			{
				_tabMenu.ActiveTabIndex = (int)FishingInformationTab.AreaSeafood;
			}
		}

		private async Task CreateSeafoodList()
		{
			var layout = new ListLayoutOption()
			{
				Width = 679,
				MarginLeft = 47,
				MarginTop = 120,
				MarginBottom = 100,
				SpacingScrollbarForSide = 12
			};

			_seafoodList = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeploySeafoodList(this, layout);
		}

		private async Task UpdateSeafoodList()
		{
			if (_seafoodList == null)
			{
				await CreateSeafoodList();
			}
			_seafoodList.Clear();
			
			_seafoodList.ListBody.DeactivateEmptyText();
			var fishingModel = SceneModel.FindModel<FishingModel>();
			var fishZoneId = fishingModel.fishingZoneId.Value;
			// The second OrderBy becomes the main key, and because LINQ sorting is stable,
			// ItemType remains the tie-breaker. Item type 11000 entries with Ids 5 and 3 therefore
			// come first as 3, 5, and all other entries follow in ItemType order.
			var list = (await FishService.Instance.GetSeafoodsInFishingZone(fishZoneId))
				.OrderBy(seafood => seafood.ItemType).OrderBy(seafood => (int)seafood.ItemType == 11000 ? seafood.Id  : long.MaxValue).ToList();
			// Keeps the same sorted order; the detail dialog receives this as the full list to
			// browse.
			List<FishingSeafoodEntity> show_list = list.FindAll(it => (int) it.ItemType == 11000);
			foreach (var seafood in list)
			{
				if ((int) seafood.ItemType == 11000)
				{
					var fishingSeafoodIcon = _seafoodList.AddIcon(seafood, false);
					fishingSeafoodIcon.UseWideFrameOnSelect = true;
					// The foreach variable is captured once per iteration, so each icon opens the
					// detail view for its own seafood.
					fishingSeafoodIcon.OnClick = async _seafood =>
					{
						_seafoodList.Select(_seafood.Id.ToString());

						var dialog = await SingletonMonoBehaviour<FishingPagePrefabCache>.Instance.DeployFishingDetailDialog(this);
						dialog.Show(new FishingDetailDialog.ShowParameter
						{
							fishingSeafoodEntity = seafood,
							seafoodsList = show_list,
							closeAction       = () =>
							{
								_parentDialog.Hide();
							},
						});
					};
				}
			}



			if (_seafoodList.IsEmpty())
			{
				_seafoodList.ListBody.DeactivateEmptyText();
			}

			_seafoodList.ScrollToTop();
		}

		/// <summary>
		/// Does nothing when the list already exists or there is no event, so _rankingList can
		/// remain null.
		/// </summary>
		private async Task CreateRankingList()
		{
			if (_rankingList != null || _fishEvent == null)
			{
				return;
			}
			
			var layout = new ListLayoutOption()
			{
				Width = 679,
				MarginLeft = 47,
				MarginTop = 255,
				MarginBottom = 91
			};

			_rankingList = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployFishingRankingList(this, layout, transform);
		}

		private async Task UpdateRankingList()
		{
			if (_rankingList == null)
			{
				await CreateRankingList();
			}
			// Whenever this passes, CreateRankingList has already built the list, so Clear below
			// has a list to act on.
			if (_fishEvent == null)
			{
				return;
			}
			_rankingList.Clear();

			SetFishingEvent();
			// Entries are shown by Score from highest to lowest, and each is rendered with the
			// event's unit.
			foreach (var fishingEvent in _fishEvent.TopRankers.OrderByDescending(x=>x.Score))
			{
				_rankingList.AddIcon(fishingEvent, _fishEvent.Unit);
			}
			
			_rankingList.ScrollToTop();
		}

		public void SetFishingEvent()
		{
			if (_fishEvent == null)
			{
				return;
			}
			var unitString = FishService.FishingUtil.GetFishingUnit(_fishEvent.Unit);
			
			titleText.text = _fishEvent.Title;
			
			_myRank = _fishEvent.MyRank;
			if (_myRank == null)
			{
				myRankText.text = "未参加";
				mySeafoodText.text = string.Empty;
				mySizeText.text = "0" + unitString;
			}
			else
			{
				myRankText.text = $"{_myRank.Rank}位";
				mySeafoodText.text = _myRank.SeafoodName;
				// Score is stored in hundredths: a score of 1234 displays as 12.34 followed by the
				// unit.
				mySizeText.text = $"{_myRank.Score / 100f:0.00}" + unitString;
			}
		}

		/// <summary>
		/// Returns the largest border strictly below the player's rank. For borders 10, 50 and 100
		/// with rank 37, it checks 100, then 50, then returns 10; rank 1 returns null. MyRank must
		/// be non-null.
		/// </summary>
		private int? GetBorder(FishingEventRankingEntity eventEntity)
		{
			var borders = eventEntity.Borders;
			var myRank = eventEntity.MyRank.Rank;

			foreach (var x in borders.OrderByDescending(x => x))
			{
				if (x < myRank)
				{
					return x;
				}
			}

			return null;
		}
		
		private long? GetBorderScore(FishingEventRankingEntity eventEntity)
		{
			var border = GetBorder(eventEntity);

			if (border != null)
			{
				// Borders and BorderScores are parallel lists; if a border value repeats, IndexOf
				// picks its first position.
				var borderIndex = eventEntity.Borders.IndexOf(border.Value);
				return eventEntity.BorderScores[borderIndex];
			}
			
			return null;
		}
	}
}
