/*
 * Dialog that, when shown, deploys the given deployable component under its deployer root and then
 * reports the deployed object through OnCallBack. The dimmer button is bound once in
 * OnDialogDeploy and forwards clicks to the callback from the latest ShowParameter. Hide and
 * undeploy drop the deployed reference so the next show can deploy again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Item;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Gemini.GameEvent;
using UnityEngine.SceneManagement;

namespace Gemini
{
    public class EventDialog : DialogComponentBase<EventDialog.ShowParameter>
    {
        public System.Action _onClickDimmer;
        [SerializeField] Button _dimmerButton;
        [SerializeField] RectTransform _deployerRoot;
        [SerializeField] EventDetailDialogPanel _detailPanel;

        private DeployableComponentBase _targetEventDetailObject;

        public RectTransform DeployerRoot => _deployerRoot;

        public Action<DeployableComponentBase> OnCallBack;

        public class ShowParameter
        {
            public Action OnClickDimmer { get; set; }

            public DeployableComponentBase TargetDeployableObject { get; set; }

            public List<BaseItemEntity> ItemEntityList { get; set; }
        }

        protected override Task OnDialogDeploy()
        {
            Bind();
            return Task.CompletedTask;
        }

        protected override void OnDialogHide()
        {
            _targetEventDetailObject = null;
        }

        protected override void OnDialogShow(ShowParameter param)
        {
            // While a deployed object is still referenced, further show calls are ignored until
            // hide or undeploy resets the field.
            if (_targetEventDetailObject != null)
            {
                return;
            }

            _onClickDimmer = param.OnClickDimmer;

            // Deployment runs inside an async subscription, so OnDialogShow returns before it
            // finishes and the field stays null until the await completes; AddTo ties the
            // subscription to this component's lifetime.
            Observable.Return(Unit.Default)
                .Subscribe(async _ =>
                {
                    _targetEventDetailObject =
                        await param.TargetDeployableObject.Deploy<DeployableComponentBase>(
                            param.TargetDeployableObject, this,
                            new LayoutOption(), DeployerRoot);
                    
                    OnCallBack?.Invoke(_targetEventDetailObject);
                })
                .AddTo(this);
        }

        protected override void OnDialogUndeploy()
        {
            _onClickDimmer = null;
            _targetEventDetailObject = null;
        }

        private void Bind()
        {
            // The handler reads the field at click time, so it uses whichever OnClickDimmer the
            // last show stored, and does nothing when that is null.
            _dimmerButton.OnClick(_ => { _onClickDimmer?.Invoke(); });
        }
    }
}
