/*
 * Drives the Android start-up flow around a batch-download confirmation dialog. The constructor
 * first subscribes once to _sendDialog, which shows the dialog with three callbacks. The first
 * disables the scenario UI camera, plays the movie animation and applies the volume options. The
 * second starts the Android resource download. The third completes the animation, ends the
 * download, restores the common dialog sibling order and loads Home. It then saves the sibling
 * order and asks the view for a dialog-order canvas, on which the dialog is deployed and pushed
 * into _sendDialog. The class acts as the deployer, and its GetTransform returns null.
 */
using System;
using GeServerAgent.Model.Service;
using UniRx;
using System.Collections.Generic;
using Gemini.Resource;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using UnityEngine;

namespace Gemini
{
    public class MoviePlayerDialogForAndroid : MoviePlayerBase, IDeployerComponent
    {
        public SceneModel SceneModel => _model;
        public List<IDeployableComponent> DeployedComponents { get; set; } = new List<IDeployableComponent>();
        /// <summary>
        /// Carries the deployed dialog from the canvas callback to the show logic; through First,
        /// only the first dialog sent is shown.
        /// </summary>
        private Subject<BatchDownloadConfirmDialog> _sendDialog = new Subject<BatchDownloadConfirmDialog>();

        public MoviePlayerDialogForAndroid(SceneModel model) : base(model)
        {
            _model = model;
            _sendDialog.ObserveOnMainThread().First().Subscribe(dialog => 
                dialog.Show(new BatchDownloadConfirmDialog.DialogArgs(() =>
                    {
                        //アンドロイドの開始時にMovie再生
                        model.Camera.ScenarioUiCamera.enabled = false;
                        model.PlayMovieAnimation();

                        //ボリュームセット
                        SingletonMonoBehaviour<AudioManager>.Instance.SetVolume(OptionService.Instance.OptionData);
                    }, () => { model.TryResourceDownloadForAndroid(); }, 
                    () =>
                    {
                        model.CompletedMovieAnimation();
                        model.EndResourceDownloadForAndroid();
                        model.InvokeCommonDialogSibling(CommonDialogLayer.CommonDialogSiblingState.Restore);
                        // OnLoadHome runs after the sibling order is restored, so Home loads with
                        // the common dialogs back in their saved positions.
                        OnLoadHome();
                    }, model)));
            // The sibling order is saved before the canvas request, so the restore in the third
            // callback can return to it.
            model.InvokeCommonDialogSibling(CommonDialogLayer.CommonDialogSiblingState.Save);

            //モーダルの表示
            model.View.InvokeCanvasSender(new SceneViewModel.CanvasSenderParam()
            {
                Order = SceneView.Order.Dialog,
                SendCanvas = async sender =>
                {
                    // The dialog is deployed with this object as its deployer, then reparented
                    // under the canvas the view supplies.
                    var dialog = await SingletonMonoBehaviour<DialogPrefabCache>.Instance.DeployBatchDownloadConfirmDialog(this);
                    dialog.transform.SetParent(sender.transform);
                    _sendDialog.OnNext(dialog);
                }
            });

            // Called right after the canvas request is issued, and set apart from the Save and
            // Restore states.
            model.InvokeCommonDialogSibling(CommonDialogLayer.CommonDialogSiblingState.SecondFromLast);
        }

        public Transform GetTransform()
        {
            // Callers asking this deployer for a transform always get null.
            return null;
        }

    }
}
