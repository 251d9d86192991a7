/*
 * Builds a vertical column of tab icons from a list of labels and keeps one of them active. Every
 * Initialize overload ends in the one taking OrganizationTabInfo, which clones the template per
 * label, stacks the clones downward, assigns sprites and wires clicks: a click on an inactive tab
 * activates it and forwards its index to the model's OnTabClick, while a click on the active tab
 * only acts in scenes set through SetSceneFlag. When a model and a SceneModel are present,
 * view-layer changes also move the active tab through the model, and OnUndeploy releases that
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Utility;

namespace Gemini
{
	/// <summary>
	/// タブメニュー
	/// </summary>
	public class TabMenuPanel : DeployableComponentBase
	{
		#region Editor Fields
		[SerializeField] private RectTransform tabArea;
		[SerializeField] private TabMenuTabIcon tabIconTemplate;
		[SerializeField] private OrganizationTabImages tabOnSpritSet;
		[SerializeField] private OrganizationTabImages tabOffSpritSet;
		#endregion
		
		#region Fields
		public List<TabMenuTabIcon> TabPanels = new List<TabMenuTabIcon>();	// 作成済みのタブたちのパネル
		/// <summary>
		/// Index of the active tab, written only by SetActiveTab and the start of Initialize, and
		/// published through OnTabIndex.
		/// </summary>
		private ReactiveProperty<int> _tabIndex = new ReactiveProperty<int>();
		private IDisposable _viewLayerSubscriber;
		private ITabMenuModel _tabMenuModel;
		private SceneFlag _sceneFlag;
		#endregion

		#region Properties
		public int CurrentTabIndex => _tabIndex.Value;
		public IObservable<int> OnTabIndex => _tabIndex;
		#endregion

		#region Functions
		/// <summary>
		/// サーバーからもらったタブ情報を元に内容を作成
		/// </summary>
		/// <param name="tabMenuModel"></param>
		/// <param name="initialTabIndex">初期タブ</param>
		public void Initialize( ITabMenuModel tabMenuModel, int initialTabIndex = 0 )
		{
			// Stored before delegating so the final overload can subscribe to view-layer changes;
			// the other overloads do not set it.
			_tabMenuModel = tabMenuModel;

			var arrLabels = tabMenuModel.TabMenuItems.Select(item => item.Label).ToArray();

			Initialize(
				new OrganizationTabInfo(arrLabels),
				initialTabIndex);
		}

		/// <summary>
		/// サーバーからもらったタブ情報を元に内容を作成
		/// </summary>
		/// <param name="tabLabels">タブ名リスト</param>
		/// <param name="initialTabIndex">初期タブ</param>
		public void Initialize(List<string> tabLabels, int initialTabIndex)
		{
			Initialize(new OrganizationTabInfo(tabLabels.ToArray()), initialTabIndex);
		}

		
		/// <summary>
		/// サーバーからもらったタブ情報を元に内容を作成
		/// </summary>
		/// <param name="inData">タブ情報</param>
		/// <param name="initialTabIndex">初期タブ</param>
		public void Initialize( OrganizationTabInfo inData, int initialTabIndex = 0 )
		{
			// Set before the null checks, so the index is recorded even when no tabs are built.
			_tabIndex.Value = initialTabIndex;

			if ( inData == null )
			{
				GeLogger.Warning( "inData is null" );
				return;
			}

			if ( null == tabIconTemplate )
			{
				GeLogger.Warning( "tabIconTemplate is null" );
				return;
			}

			// On each view-layer change the model picks the matching tab and its index is
			// activated; a layer with no matching tab leaves the model's tab as is and its current
			// index is applied again.
			if ( _tabMenuModel != null && null != SceneModel)
			{
				// 画面遷移によるタブの切り替え対応
				_viewLayerSubscriber = SceneModel.View.OnLayerFlag
					.Subscribe(
						layerFlag =>
						{
							_tabMenuModel.ChangeTab(layerFlag);
							SetActiveTab(_tabMenuModel.CurrentTabIndex);
						}
					);
			}
			
			for ( int iLoop = 0; iLoop < inData.TabTitles.Length; ++iLoop )
			{
				TabMenuTabIcon clone = Instantiate( tabIconTemplate );
				var rect = clone.GetTabOffButtonRect();
				clone.transform.SetParent( tabArea.transform, false );

				// Tabs stack downward by button height plus spacing: with height 60 and spacing 2,
				// tab 0 sits at y 0, tab 1 at -62 and tab 2 at -124.
				float spacingY = (rect.sizeDelta.y + inData.Spacing) * -iLoop;
				clone.transform.localPosition = new Vector3(0f, spacingY, 0f);
				
				// Sprites repeat when there are more tabs than sprites: with 3 sprites, tab 4 uses
				// sprite 1.
				Sprite tabOnSprit = tabOnSpritSet.Sprites[iLoop % tabOnSpritSet.Sprites.Length];
				Sprite tabOffSprit = tabOffSpritSet.Sprites[iLoop % tabOffSpritSet.Sprites.Length];

				clone.Initialize( iLoop, inData.TabTitles[iLoop], tabOnSprit, tabOffSprit, inData.IsLeftAnim );
				TabPanels.Add( clone );

				// A click on an inactive tab activates it here first, then tells the model.
				clone.OnTabOffButtonClick = tabIndex =>
				{
					SetActiveTab( tabIndex );	// タブ選択に伴ってパネルのアクティブを切り替え
					_tabMenuModel?.OnTabClick?.Invoke(tabIndex);
				};
				// A click on the already active tab does nothing except in the two scenes checked
				// below.
				clone.OnTabOnButtonClick = tabIndex =>
				{
					if (_sceneFlag == SceneFlag.DearEvent)
					{
						SetDearEventLayerFlag(tabIndex);
					}
					if (_sceneFlag == SceneFlag.Shop)
					{
						ClickShopTab(tabIndex);
					}
				};
			}

			// Applied after the loop so every panel exists to be activated or deactivated.
			SetActiveTab( initialTabIndex );	// 初期のアクティブ切り替え	
		}

		public void SetSceneFlag(SceneFlag sceneFlag)
		{
			_sceneFlag = sceneFlag;
		}

		/// <summary>
		/// Maps tab positions 0 and 1 to fixed view layers; any other index changes nothing.
		/// </summary>
		private void SetDearEventLayerFlag(int tabIndex)
		{
			var layerFlagName = ViewLayerFlagName.None;
			switch (tabIndex)
			{
				case 0:
					layerFlagName = ViewLayerFlagName.DearEventMain;
					break;
				case 1:
					layerFlagName = ViewLayerFlagName.PictureBookMain;
					break;
				default:
					layerFlagName = ViewLayerFlagName.None;
					break;
			}
			if (layerFlagName != ViewLayerFlagName.None)
			{
				SceneModel.View.LayerFlag = layerFlagName;
			}
		}

		private void ClickShopTab(int tabIndex)
		{
			// Only index 3 is handled, the same way a click on an inactive tab is.
			if (tabIndex == 3)
			{
				SetActiveTab(tabIndex);
				_tabMenuModel?.OnTabClick?.Invoke(tabIndex);	
			}
		}

		/// <summary>
		/// 切り替え
		/// </summary>
		/// <param name="index"></param>
		public void SetActiveTab( int index )
		{
			// The index is stored even when out of range; then no panel matches and every tab
			// shows as inactive.
			_tabIndex.Value = index;
			
			if( null == TabPanels )
			{
				return;
			}

			for ( int iLoop = 0; iLoop < TabPanels.Count; ++iLoop )
			{
				TabPanels[ iLoop ].Activate( index == iLoop );
			}
		}

		public override Task OnDeploy( IDeployerComponent deployer, LayoutOption layoutOption )
		{
			// On screens wider than the default aspect the panel is scaled and shifted by fixed
			// amounts.
			if ( ScreenUtil.ScreenIsWiderAspectThanDefault() )
			{
				var rect = GetRect();
				rect.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
				rect.anchoredPosition = new Vector2(136f, 0f);
			}
			
			return Task.CompletedTask;
		}

		public override void OnUndeploy()
		{
			// Stops following view-layer changes; the created tab panels are left in place.
			_viewLayerSubscriber?.Dispose();
			_viewLayerSubscriber = null;
		}

		#endregion
	}

	// 個別のパラメータ
	public class OrganizationTabInfo
	{
		/// <summary>
		/// ボタンの表示のれつ
		/// </summary>
		public string[] TabTitles { get; set; }
		
		/// <summary>
		/// アニメ遷移先が左なのかどうか.
		/// </summary>
		public bool IsLeftAnim { get; set; }

		/// <summary>
		/// ホバーのXY遷移加算値.
		/// </summary>
		private static Vector2 DefaultHoverAnimTo;

		/// <summary>
		/// タブの上下の間隔.
		/// </summary>
		public float Spacing { get; set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OrganizationTabInfo(string[] tabs, bool isLeftAnim = true, float spacing = 2f)
		{
			TabTitles = new string[tabs.Length];
			TabTitles = tabs;
			IsLeftAnim = isLeftAnim;
			// Spacing is added to the button height to get each tab's vertical step in
			// TabMenuPanel.Initialize.
			Spacing = spacing;
		}
	}
}
