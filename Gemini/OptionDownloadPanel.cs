/*
 * Handles the options tab's download button. Each click checks that the current screen and
 * tutorial state allow a batch download, checks free storage, starts the download, then opens a
 * progress dialog. The download's progress values are streamed into that dialog until its cancel
 * callback disposes the subscription stored in ProgressDipposable.
 */
using System;
using System.Threading.Tasks;
using Assets.Scripts.Library.Resource;
using Gemini.Resource;
using GeServerAgent.Model.Entity.ViewModel.Option;
using GeServerAgent.Model.Service;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Gemini
{
    public class OptionDownloadPanel : DeployableComponentBase
    {
        [SerializeField] private Button downloadButton;
        
        IDisposable ProgressDipposable;
        
        public override Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            downloadButton.OnClick(async _ =>
            {
                // From TitleMain the download goes ahead directly; from any other view it needs
                // HomeMain with no tutorial running, so HomeMain during a tutorial shows the
                // notice and stops.
                if(deployer.SceneModel.View.CurrentFlagName != ViewLayerFlagName.TitleMain)
                {
                    if(TutorialInfo.Instance.IsTutorialActive() ||
                       ScenarioPlayerManager.IsTutorial || //Tutorial Check
                       deployer.SceneModel.View.CurrentFlagName !=
                       ViewLayerFlagName.HomeMain)
                    {
                        SceneModel.View.ShowMessageDialog("確認", "この機能はHOME画面に移動してからご使用ください");
                        return;
                    }
                }
                //ディスク容量のチェック
                if (BatchDownloadForAndroid.Instance.CheckAvailableStorage() == false)
                {
                    SceneModel.View.ShowMessageDialog("エラー",$"端末の空き容量が不足しています。\r\n １ＧＢの空き容量を用意してから再度お試しください。");
                    return;
                }
                // The download starts before the dialog is awaited; progress is subscribed only
                // afterwards because each value is forwarded to dialog.dialogPanel.
                BatchDownloadForAndroid.Instance.TryDownload(false);
                var dialog = await BatchDownloadDialog.ShowDialog(
                    new BatchDownloadDialog.DialogArgs(() =>
                    {
                        ProgressDipposable?.Dispose();
                    }),//キャンセルボタンと背景のキャンセル時
                    this);
                // AddTo(this) also ends the subscription when this component is destroyed.
                ProgressDipposable =
                    BatchDownloadForAndroid.Instance.OnProgressValue.Subscribe(x =>
                        dialog.dialogPanel.Progress(x)
                    ).AddTo(this);
                deployer.SceneModel.View.HideDialog("batchDownload",
                    new OptionDialogArgs());
            });
            return Task.CompletedTask;
        }

        public override void OnUndeploy()
        {
            
        }
    }
}
