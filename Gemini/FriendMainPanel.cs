using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using static Gemini.HorizontalTabMenu;

namespace Gemini
{
    public class FriendMainPanel : DeployableComponentBase
    {
		private HorizontalTabMenu _tabMenu;
		[SerializeField]
		List<FriendComponentBase> Panels;
		[SerializeField]
		Text FriendText;
		/// <summary>
		/// Starts at -1 so the subscriber ignores the initial value until a real tab index is set.
		/// </summary>
		ReactiveProperty<int> Index = new ReactiveProperty<int>(-1);
		Dictionary<int, FriendComponentBase> DeployDictionary = new Dictionary<int, FriendComponentBase>();
		const int DefaultIndex = 0;
		FriendModel FriendModel;

		public override bool UseFrameWindow {
			get {
				return true;
			}
		}
		public async void Bind(SceneModel model, FriendModel friendModel)
		{
			FriendModel = friendModel;
			//---------------------------------------------
			// ｺｰﾙﾊ゛ｯｸ設定
			//---------------------------------------------
			// フレンド数
			friendModel.refreshFriendCount = () =>
			{
				// Shows the count against the limit, for example 12 friends with a limit of 50
				// gives "12/50".
				FriendText.text = string.Format("{0}/{1}", friendModel.FriendCount, LimitInfoService.Instance.LimitInfo.FriendCountLimit);
			};
			Index.Subscribe(async (tabIndex) =>
			{
				if (tabIndex < 0)
				{
					return;
				}
				// Each tab panel is deployed only on its first selection and kept in
				// DeployDictionary afterwards.
				if (!DeployDictionary.ContainsKey(tabIndex))
				{
					var layout = new LayoutOption { MarginBottom = 10, StretchHeight = true };
					// Tab 3, the search tab, gets a larger top margin than the others: 113 instead
					// of 55.
					layout.MarginTop = (tabIndex == 3) ? 113 : 55;
					var panel = Panels[tabIndex];
					
					var view = await panel.Deploy<FriendComponentBase>( panel,this, layout, null );
					view.Initialize(model, friendModel);
					DeployDictionary.Add(tabIndex, view);
				}
				// Only the selected panel is active; all other deployed panels are hidden.
				foreach (var item in DeployDictionary) {
					item.Value.gameObject.SetActive(item.Key == tabIndex);
				}
				await DeployDictionary[tabIndex].OnChangeTab(friendModel);
			}).AddTo(this);

			//---------------------------------------------
			// 値リセット
			//---------------------------------------------
			// フレンド数
			FriendText.text = string.Format("{0}/{1}", friendModel.FriendCount, LimitInfoService.Instance.LimitInfo.FriendCountLimit);
			// A requested start tab overrides the default once and is then cleared, so the next
			// Bind opens the default tab.
			Index.Value = FriendModel.SpecifyIndex != null ? friendModel.SpecifyIndex.Value : DefaultIndex;
			friendModel.SpecifyIndex = null;
		}
		public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
		{
			if (ScreenUtil.ScreenIsWiderAspectThanDefault())
			{
				gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
				ScreenUtil.SetPosition(gameObject, new Vector3(-405, 0, 0));
			}


			if (_tabMenu == null) {
				_tabMenu = await Gemini.Resource.Cache.CommonComponentPrefabCache.Instance.DeployHorizontalTabMenu(
					deployer: this,
					layoutOption: new LayoutOption { MarginTop = 41, MarginLeft = 41 }
				);
				// The order of these labels sets the tab indices used by Panels and the index 3
				// margin check above.
				_tabMenu.Initialize(new List<string> { "フレンド一覧", "フレンド承認待ち", "フレンド申請中", "フレンド検索" });
				_tabMenu.OnActiveTabIndex.Subscribe(tabIndex => {
					Index.Value = tabIndex;
				});
				var friendModel = SceneModel.FindModel<FriendModel>();
				// Setting the active tab fires OnActiveTabIndex, which forwards the index to
				// Index.
				_tabMenu.ActiveTabIndex = friendModel.SpecifyIndex != null ? friendModel.SpecifyIndex.Value : DefaultIndex;
			}
		}
        public override void OnUndeploy()
        {
			// Disposing Index ends the tab subscription, and clearing the dictionary means panels
			// are deployed again on the next use.
			Index.Dispose();
			DeployDictionary.Clear();
        }
    }
}
