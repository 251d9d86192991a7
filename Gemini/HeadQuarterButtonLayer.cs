/*
 * Drives the headquarters main button bar. ViewLayerBind wires each button to a dialog, a scene
 * load or a history back, and subscribes UpdateButton to the HeadQuarterModel's selection stream,
 * so the facility buttons and description follow the selected place. It also polls recipe progress
 * once a second to drive the cook and craft notice icons. Both subscriptions are added to
 * Disposables. The cook, craft and fishing buttons share one local flag, so only one scene load
 * runs at a time. OnEnterViewLayer only moves two buttons on wide screens.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Utility;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.HeadQuarter;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UniRx;
using GeServerAgent.Model.Entity.ViewModel.Recipe;

namespace Gemini
{
    public class HeadQuarterButtonLayer : ViewLayerBase
    {
        #region Inspector属性

        [SerializeField]
        private Button listButton;

        [SerializeField]
        private Button effectButton;

        [SerializeField]
        private Button infoButton;

        [SerializeField]
        private Button lvUpButton;

        [SerializeField]
        private Button destructButton;

        [SerializeField]
        private Button constructButton;

        [SerializeField]
        private Button completeButton;
        
        // ---

        [SerializeField]
        private GameObject templeLvUpLock;

        // ---

        [SerializeField]
        private Button backButton;

        [SerializeField]
        private HeadQuarterEffectButtonComponent effectComponentPrefab;

        [SerializeField]
        private HeadQuarterAbilityDetailComponent abilityDetailComponentPrefab;

        [SerializeField]
        private HeadQuarterParameterBonusListComponent parameterBonusListComponentPrefab;

        // ---

        [SerializeField]
        private Button cookButton;

        [SerializeField]
        private Button craftButton;

        [SerializeField]
        private Button fishingButton;
        
        // ---

        [SerializeField]
        private GameObject cookNoticeIcon;

        [SerializeField]
        private GameObject craftNoticeIcon;
        
        // ---
        
        [SerializeField]
        private RectTransform description;
        
        [SerializeField]
        private Text descriptionText;

        #endregion

        #region プロパティ

        public override ViewLayerFlagName MyLayerFlagName => ViewLayerFlagName.HeadQuarterMain;

        protected override UiSceneType? MySceneType => UiSceneType.HeadQuarter;

        #endregion

        #region ViewLayerBase

        protected override void ViewLayerBind(SceneModel model)
        {
            // hq is captured by every click handler below, so each handler reads SelectedPlace
            // when it is clicked, not when the layer is bound.
            var hq = model.FindModel<HeadQuarterModel>();

            // ボタン
            listButton.OnClick(_ =>
            {
                model.View.ShowDialog(new HeadQuarterListLayerArgs());
            });

            effectButton.OnClick(_ =>
            {
                // Shows the bonus list inside a message dialog using the prefab. The second
                // callback takes the dialog's object, finds the list component on it and
                // initializes that component with hq.
                model.View.ShowMessageDialog(
                    "ユニットパラメーターボーナス",
                    parameterBonusListComponentPrefab.gameObject,
                    () => { },
                    (obj, ok) =>
                    {
                        var list = obj.GetComponent<HeadQuarterParameterBonusListComponent>();
                        list.Initialize(hq);
                    });
            });

            infoButton.OnClick(_ =>
            {
                var place = hq.SelectedPlace;
                // Repeats the visibility rule from UpdateButton, so a click on a place without a
                // facility does nothing.
                if (!place.HasFacility) return;

                model.View.ShowDialog(new HeadQuarterFacilityInfoLayerArgs(place, null, HeadQuarterFacilityInfoLayerArgs.InfoType.Facility, null));
            });

            lvUpButton.OnClick(_ =>
            {
                var place = hq.SelectedPlace;
                model.View.ShowDialog(new HeadQuarterEnhanceLayerArgs(place));
            });

            constructButton.OnClick(_ =>
            {
                var place = hq.SelectedPlace;
                model.View.ShowDialog(new HeadQuarterConstructionListLayerArgs(place));
            });

            destructButton.OnClick(_ =>
            {
                var place = hq.SelectedPlace;
                var type = HeadQuarterConstructionMaterialInfoLayer.Type.Destruct;
                model.View.ShowDialog(new HeadQuarterConstructionMaterialInfoLayerArgs(place, type));
            });

            completeButton.OnClick(_ =>
            {
                var place = hq.SelectedPlace;
                // A finished construction is completed at once. One that is not finished opens the
                // material dialog in FastConstruct mode instead.
                if (place.IsFinished)
                {
                    hq.CompleteConstruction(place, false);
                }
                else
                {
                    var type = HeadQuarterConstructionMaterialInfoLayer.Type.FastConstruct;
                    model.View.ShowDialog(new HeadQuarterConstructionMaterialInfoLayerArgs(place, type));
                }
            });

            // Every selection change recomputes which place buttons are visible. The subscription
            // lives until Disposables is disposed.
            hq.OnSelect
                .Subscribe(p => UpdateButton(p))
                .AddTo(Disposables);
            
            // Polls every second so the notice icons turn on when a recipe's completion time
            // passes, even if the selection never changes.
            Observable.Interval(TimeSpan.FromSeconds(1))
                .Subscribe(_ => UpdateNoticeIcon())
                .AddTo(Disposables);
            
            // With null, every conditional button and the description start hidden until a place
            // is selected.
            UpdateButton(null);

            // Shared by the cook, craft and fishing handlers. Taps made while a load is being
            // awaited return early, so two scene loads cannot overlap.
            bool canChangeScene = true;
            // 料理
            cookButton.OnClick(async _ =>
            {
                if (!canChangeScene)
                    return;
                canChangeScene = false;

                await model.Loader.Load(SceneFlag.Cook);

                canChangeScene = true;
            });

            // 錬金術
            craftButton.OnClick(async _ =>
            {
                if (!canChangeScene)
                    return;
                canChangeScene = false;

                await model.Loader.Load(SceneFlag.Craft);

                canChangeScene = true;
            });

            // 漁
            fishingButton.OnClick(async _ =>
            {
                if (!canChangeScene)
                    return;
                canChangeScene = false;

                await model.Loader.Load(SceneFlag.Fishing);

                canChangeScene = true;
            });

            // Back goes through the loader's history and does not check canChangeScene.
            backButton.OnClick(async _ =>
            {
                await model.Loader.HistoryBack();
            });
        }

        /// <summary>
        /// Formats numbers compactly. 0 returns "0" because the "#,#" pattern would print an empty
        /// string for zero, and 1234 gives "1,234". From 10000 up the value is divided by 1000, so
        /// 12345 becomes 12.345 and prints as "12.3 K".
        /// </summary>
        private string ValueToString(int value)
        {
            if (value == 0)
            {
                return "0";
            }
            else if (value < 10000)
            {
                return value.ToString("#,#");
            }
            else
            {
                return (value/1000f).ToString("#,#.# K");
            }
        }

        /// <summary>
        /// Joins two formatted values, so a count of 1500 and a max of 20000 give "1,500 / 20 K".
        /// </summary>
        private string StorageValueToString(int count, int max)
        {
            return ValueToString(count) + " / " + ValueToString(max);
        }

        public void UpdateButton(HeadQuarterPlace p)
        {
            // Each button's visibility is recomputed from the place flags, and a null place hides
            // them all. Destruct needs a facility that is not running, not stable and not being
            // constructed or enhanced.
            infoButton.gameObject.SetActive(p != null && p.HasFacility);
            lvUpButton.gameObject.SetActive(p != null && p.IsEnhanceable);
            destructButton.gameObject.SetActive(p != null && p.HasFacility && !p.IsRunning && !p.IsStable && !p.IsConstructingOrEnhancing);
            constructButton.gameObject.SetActive(p != null && p.IsOpened && !p.IsConstructingOrEnhancing);
            completeButton.gameObject.SetActive(p != null && p.IsRunning);

            // The lock overlay is handled only when it is assigned. A locked enhancement disables
            // the level-up button and shows the overlay.
            if (p != null && templeLvUpLock != null)
            {
                lvUpButton.interactable = !(p.IsEnhanceLocked);
                templeLvUpLock.SetActive(p.IsEnhanceLocked);
            }
            
            // The text is replaced only when there is a facility. Otherwise the description panel
            // is hidden below, and the old text stays out of sight.
            if (p != null && p.HasFacility)
            {
                descriptionText.text = p.FacilityEntity.Description;
            }

            description.gameObject.SetActive(p != null && p.HasFacility);
        }
        
        private void UpdateNoticeIcon()
        {
            var cook = RecipeService.Instance.GetRecipeProgress(RecipeType.Cook);
            var craft = RecipeService.Instance.GetRecipeProgress(RecipeType.Craft);

            // The icon is active only when a recipe is in progress and its CompleteAt is at or
            // before server time. If there is no progress, the icon is hidden.
            cookNoticeIcon.SetActive(cook != null ? cook.CompleteAt <= TimeService.Instance.NowOnServer : false);
            craftNoticeIcon.SetActive(craft != null ? craft.CompleteAt <= TimeService.Instance.NowOnServer : false);
        }

        /// <summary>
        /// Shows or hides the button and colours its child Text labels: white when it is
        /// interactable, 0.58 grey when it is not.
        /// </summary>
        private void SetButtonEnabled(Button button, bool active, bool interactable)
        {
            button.interactable = interactable;
            button.gameObject.SetActive(active);
            foreach (var text in button.GetComponentsInChildren<Text>())
            {
                text.color = interactable ? Color.white : new Color(0.58f, 0.58f, 0.58f);
            }
        }

        protected override async Task OnEnterViewLayer(bool isFirstEnter)
        {
            // 横長画面向けの座標調整
            try
            {
                // On screens wider than 16:9, the list and effect buttons move to fixed local
                // positions. Any exception here is logged as a warning and does not reach the
                // caller.
                if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
                {
                    listButton.transform.localPosition = new Vector2(564, 100);
                    effectButton.transform.localPosition = new Vector2(564, 11);
                }
            }
            catch (Exception ex)
            {
                GeLogger.Warning($">>> >>> Exception In HeadQuarterButtonLayer.OnEnterViewLayer : {ex}");
            }
        }

        protected override async Task OnLeaveViewLayer()
        {
            // 何もしない
        }
    }

    #endregion
}
