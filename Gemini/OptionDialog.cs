/*
 * Binds the option dialog to a scene. When the view raises a show-dialog event carrying
 * OptionDialogArgs, it pauses any battle models, deploys the main option panel once, and shows the
 * dialog layer. Hide events are split by name. An empty or null name saves options, may rebuild
 * the home emote player, undeploys tracked components, unpauses and hides. The name
 * "batchDownload" only saves, unpauses and hides. Every subscription is added to Disposables, so
 * they end together.
 */
using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;

using UnityEngine;

using UniRx;
using Gemini;
using GeServerAgent.Model.Entity.ViewModel.Option;
using GeServerAgent.Model.Entity.ViewModel.Unit;

namespace Gemini {
	public class OptionBinder : DefaultBinder, IDeployerComponent {
		[SerializeField]
		OptionMainPanel pagePanel;

		// ページパネル（ショップ、携帯端末、設定、など）
		private OptionMainPanel _pagePanel = null;

		// ---Properties------------------------------------------------

		// IDeployableComponentを当ててるなら一意な情報だけのこしておく
		public List<IDeployableComponent> DeployedComponents { get; set; }
		public SceneModel SceneModel { get; private set; }

		// ---Lifecycle------------------------------------------------

		public override void Bind(SceneModel model) {
            this.SceneModel = model;
            var dialog = GetComponent<ViewLayer>();

            // それ以降をハンドリング
            model.View.OnShowDialog.Where( x => x.args is OptionDialogArgs ).Subscribe( async dialogArgs => {
				// すべてのシーンが早急に止まったりしないのでOnShow直後に值を入れても問題はない
				SetPaused( model, true );

				// UIが空ならDeployする
				if( null == _pagePanel ) {
					// The panel is deployed and bound only on the first show; later shows reuse
					// it, so orderTab is read only from the arguments of that first show.
					_pagePanel = await pagePanel.Deploy<OptionMainPanel>( pagePanel, this,
						new LayoutOption() { Fill = true } );
					_pagePanel.OrderIndex = ((OptionDialogArgs)dialogArgs.args).orderTab;
					_pagePanel.Bind( model );
				}
				dialog.Show();
			} ).AddTo( Disposables );

            // Handles hides whose name is null or empty. Any exception in the sequence, starting
            // with the save, goes to the ExceptionHandler and skips the remaining steps.
            model.View.OnHideDialog.Where(x => x.args is OptionDialogArgs && string.IsNullOrEmpty(x.name)).Subscribe(async a => {
				try {
					var optionInstance = OptionService.Instance;
					await optionInstance.Save();
					var homeModel = SceneModel.FindModel<HomeModel>();
					// The emote player is rebuilt from the favorite unit only when random
					// character display is off, a HomeModel exists and the current scene is Home.
					if (!optionInstance.OptionData.IsEnabledRandomCharacter
						&& homeModel != null)
					{
						//ランダムキャラクター表示設定がOFFの場合は、HomeUnit情報を入れてEmotionPlayerを作成する
						if (SceneModel.Loader.CurrentScene == SceneFlag.Home)
						{
							UnitEntity unit = UnitService.Instance.GetFavoriteUnit();
							HomeUnitEntity homeUnit = new HomeUnitEntity
							{
								UnitId = unit.UnitId.Value,
								VariationNo = unit.VariationNumber
							};
							homeModel.InitializeEmotePlayer(homeUnit);
						}
					}

					// Each tracked component is undeployed, then the list is cleared so a later
					// hide does not undeploy the same components again.
					if ( DeployedComponents!= null) {
						foreach( var l in DeployedComponents ) {
							l.Undeploy( false );
						}
						DeployedComponents.Clear();
					}

					SetPaused( model, false );
					dialog.Hide();
				} catch( System.Exception e ) {
					SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle( e );
				}
			} ).AddTo( Disposables );

            // Hides named "batchDownload" only save, unpause and hide: there is no emote rebuild,
            // no undeploy and no exception handler.
            model.View.OnHideDialog.Where(x => x.args is OptionDialogArgs && x.name == "batchDownload").Subscribe(async a => {
					await OptionService.Instance.Save();
					SetPaused( model, false );
					dialog.Hide();
			} ).AddTo( Disposables );
        }

        /// <summary>
        /// 非推奨使用
        /// </summary>
        public UnityEngine.Transform GetTransform()
		{
			return base.transform;
		}

		public void SetPaused(SceneModel model, bool paused) {
			var battleMapModel = model.FindModel<BattleMapModel>();
			if( battleMapModel != null ) {
				// A battle map that already reports Paused is skipped for both pause and resume;
				// the battle model, when present, is set every time.
				if( !battleMapModel.Paused ) {
					battleMapModel.PauseAll = paused;
				}
			}
			var battleModel = model.FindModel<BattleModel>();
			if( battleModel != null ) {
				battleModel.PauseAll = paused;
			}
		}
	}

	public class OptionDialogArgs {
		public bool reloadEmotePlayer;
		public int orderTab;
	}
}
