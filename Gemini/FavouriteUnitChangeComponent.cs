/*
 * Confirms a change of the player's favourite unit. Initialize rebuilds the before and after icons
 * and names. It shows the variation toggle only when the target unit's current uncap entity has a
 * variation number above zero. OnDeploy wires the OK, Cancel and dimmer actions. OK reads Unit, so
 * Initialize must run before OK is pressed. OK turns the toggle state into variation 1 or 0, lets
 * the optional OnChange hook supply a home unit, and changes the favourite on the server. It then
 * passes the hook's result to the changed callback and hides the dialog. Cancel and the dimmer
 * only hide it, so the same instance can be initialised and shown again.
 */
using GeServerAgent;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider;
using UniRx;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Gemini.Resource.Cache;

namespace Gemini
{
    public class FavouriteUnitChangeComponent : DeployableComponentBase
    {
        [SerializeField] private RectTransform BeforeUnitParent;
        [SerializeField] private Text BeforeUnitName;
        [SerializeField] private RectTransform AfterUnitParent;
        [SerializeField] private Text AfterUnitName;
        [SerializeField] public Toggle IsGodStandImageCheck;
        [SerializeField] public Button OkButton;
        [SerializeField] public Button CancelButton;
        
        /// <summary> 閉じるボタンを兼ねたディマー </summary>
        private DialogDimmerButton _dimmer;
        
        /// <summary>
        /// The after unit stored by Initialize; OK sends its UnitId to the server.
        /// </summary>
        private UnitEntity Unit;
        /// <summary>
        /// Receives OnChange's result, which is null when no OnChange hook was given.
        /// </summary>
        private Action<HomeUnitEntity> ChangedCallback;
        
        // 見た目の切り替えを行うコールバック
        private Func<HomeUnitEntity, HomeUnitEntity> OnChange;
        
        public override bool UseFrameWindow => true;

        public void Initialize(UnitEntity beforeUnit, UnitEntity afterUnit, Action<HomeUnitEntity> callback = null, Func<HomeUnitEntity, HomeUnitEntity> onChange = null)
        {
            // Old icons are destroyed first because Initialize can run again on the same instance
            // each time the dialog is reopened.
            foreach (Transform child in BeforeUnitParent.transform)
            {
                Destroy(child.gameObject);
            }
            
            foreach (Transform child in AfterUnitParent.transform)
            {
                Destroy(child.gameObject);
            }

            var icon = UnitIcon.GetInstance(beforeUnit, BeforeUnitParent);
            var afterIcon = UnitIcon.GetInstance(afterUnit, AfterUnitParent);
            afterIcon.IsLongClickable = false;

            BeforeUnitName.text = beforeUnit.UnitName;
            AfterUnitName.text = afterUnit.UnitName;
            
            // 神スタンドの表示を設定
            var currentUncapEntity = LimitBreakService.Instance.GetCurrentUncapEntity(afterUnit);
            // Property pattern: false when the uncap entity is null or its VariationNumber is 0 or
            // less. For example, VariationNumber 2 gives true.
            var visible = currentUncapEntity is { VariationNumber: > 0 };
            IsGodStandImageCheck.interactable = visible;
            // The toggle starts on whenever it is shown, so OK sends variation 1 unless the user
            // unticks it; a hidden toggle is off and sends 0.
            IsGodStandImageCheck.isOn = visible;
            IsGodStandImageCheck.gameObject.SetActive(visible);
            
            Unit = afterUnit;
            ChangedCallback = callback;
            OnChange = onChange;
        }
        
        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // 変更するを選択
            OkButton.OnClick(async (_) =>
            {
                try
                {
                    var changeVariation = IsGodStandImageCheck.isOn ? 1 : 0;
                    
                    var homeUnitEntity = new HomeUnitEntity
                    {
                        UnitId = Unit.UnitId,
                        VariationNo = changeVariation
                    };
                    // When no hook was given this is null, so the third server argument falls back
                    // to Unit.UnitId and ChangedCallback receives null.
                    var homeUnitInfo = OnChange?.Invoke(homeUnitEntity);
                    
                    var unitId = homeUnitInfo?.UnitId ?? Unit.UnitId;
                    // If this call throws, the callback and the hide are skipped and the dialog
                    // stays open, with the exception passed to the shared handler.
                    await GeServerAgent.ServerProvider.Model.Unit.ChangeFavorite(Unit.UnitId, changeVariation, unitId);
                    ChangedCallback?.Invoke(homeUnitInfo);
                    gameObject.SetActive(false);
                }
                catch (Exception e)
                {
                    ExceptionHandler.Instance.Handle(e);
                }
            });
            
            // キャンセルを選択
            CancelButton.OnClick((_) =>
            {
                base.gameObject.SetActive(false);
            });
            
            // The dimmer is deployed once per instance; later deploys keep the first one.
            if (null == _dimmer)
            {
                _dimmer = await DialogPrefabCache.Instance.DeployDialogDimmerButton(this);
                _dimmer.OnClick = () => { gameObject.SetActive(false); };
            }
        }
            
        public override void OnUndeploy()
        {
        }
    }
}
