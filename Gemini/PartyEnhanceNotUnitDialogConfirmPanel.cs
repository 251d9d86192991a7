/*
 * Previews an accessory or guardian enhancement and sends the enhance request once the player
 * confirms. OnPanelDeploy must run first, because it assigns the OK button that Show and the click
 * handler use. Show then fills in the material icons and the before and after plus values, and
 * builds the request delegate for the target type. It also subscribes that delegate once to a
 * private subject. The OK handler may first open a rarity confirmation, and both its paths reach
 * ShowNotUnitResultDialog, which pushes to the subject. A push therefore sends a request only if
 * Show has armed the subscription, and at most once per Show.
 */
using Gemini.Config;
using Gemini.Party;
using GeServerAgent.Model.Entity;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Entity.ViewModel.Guardian;
using GeServerAgent.Model.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    /// <summary>
    /// A panel of PartyEnhanceUnitDialog, used for targets that are not units; the cancel paths
    /// return the dialog to its selection view.
    /// </summary>
    public class PartyEnhanceNotUnitDialogConfirmPanel : DialogPanelBase<PartyEnhanceUnitDialog, PartyEnhanceUnitDialog.ShowParameter>
    {
        [SerializeField]
        private Text confirmDescriptionText;

        [SerializeField]
        private Button cancelButton;

        [SerializeField]
        private Text beforePlusText;

        [SerializeField]
        private Text afterPlusText;

        [SerializeField]
        private GridLayoutGroup layout;

        [SerializeField]
        private BlueLongButtonHolder okButtonHolder;

        [SerializeField]
        private UnitEnhanceRarityConfirmDialog rarityConfirmDialog;

        private Button _okButton;

        /// <summary>
        /// The entity being enhanced, set by each Show and cast in Show to the type that
        /// EnhanceTargetType selects.
        /// </summary>
        private IEnhanceableEntity _baseEntity;

        /// <summary>
        /// One list that is reused: Show clears and refills it, so ContainsHighRarity and the
        /// request delegate always read the latest selection.
        /// </summary>
        private List<long> _materialPlayerEntityIds = new List<long>();

        private Dictionary<long, int> _materialItems;

        /// <summary>
        /// Pushes made while nothing is subscribed are dropped, so the OK button has no effect on
        /// the server until Show has run.
        /// </summary>
        private Subject<Unit> _tryEnhance = new Subject<Unit>();

        /// <summary>
        /// Keeps the current one-shot subscription so the next Show can dispose it, leaving at most
        /// one request delegate live.
        /// </summary>
        private IDisposable _pendingTryEnhanceStream;

        private CompositeDisposable disposables = new CompositeDisposable();

        /// <summary>
        /// Must be set before Show, because it picks the preview branch there and the service that
        /// ContainsHighRarity queries.
        /// </summary>
        public EnhanceTargetType EnhanceTargetType { get; set; }

        public override bool UseDialogFrame => true;

        private IObservable<Unit> OnTryEnhance => _tryEnhance;

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            base.Title = "強化合成確認";
            PartyPageModel partyModel = base.SceneModel.FindModel<PartyPageModel>();
            // Wider screens get a fixed scale so the panel keeps its layout.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                base.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }
            // Cancel returns to selection without sending anything and disposes the panel's
            // composite disposables.
            cancelButton.OnClick(delegate
            {
                partyModel.EnhancePanel.SwitchDialog(PartyEnhanceUnitDialog.UnitDialogEnum.Select);
                disposables.Dispose();
            });
            _okButton = okButtonHolder.Deploy(this);
            _okButton.OnClick(async delegate
            {
                // The button is locked before any await, so repeated taps cannot arm a second
                // request; only the rarity-decline path or the next Show unlock it.
                _okButton.interactable = false;
                okButtonHolder.ChangeIntaractableButtonTextColor(ButtonColor.Lock);
                // This checks the material ids stored by the most recent Show.
                if (ContainsHighRarity())
                {
                    // The accept callback fires the request; the decline callback unlocks the
                    // button and goes back to the selection view.
                    UnitEnhanceRarityConfirmDialog.ShowParameter par = new UnitEnhanceRarityConfirmDialog.ShowParameter(delegate
                    {
                        ShowNotUnitResultDialog();
                    }, delegate
                    {
                        _okButton.interactable = true;
                        okButtonHolder.ChangeIntaractableButtonTextColor(ButtonColor.Red);
                        partyModel.EnhancePanel.SwitchDialog(PartyEnhanceUnitDialog.UnitDialogEnum.Select);
                        disposables.Dispose();
                    }, EnhanceTargetType);
                    // The rarity dialog is deployed from its prefab on each press that needs it,
                    // then shown with the parameters built above.
                    UnitEnhanceRarityConfirmDialog dialog = await DialogComponentBase<UnitEnhanceRarityConfirmDialog.ShowParameter>.DeployAsDialog(rarityConfirmDialog, this, null, null);
                    dialog.Show(par);
                    dialog.Refresh();
                }
                else
                {
                    ShowNotUnitResultDialog();
                }
            });
            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
        }

        /// <summary>
        /// Must run after deploy, since it uses _okButton assigned there. Each call replaces the
        /// preview and replaces the one-shot enhance subscription.
        /// </summary>
        public async Task Show(List<GameObject> iconObjectList, IEnhanceableEntity baseEntity, List<IEnhanceableEntity> materialEntity, IEnumerable<long> materialPlayerEntityIds, Dictionary<long, int> materialItems)
        {
            _baseEntity = baseEntity;
            _materialPlayerEntityIds.Clear();
            // ToList reads the incoming sequence once, before the rows are copied into the reused
            // list.
            _materialPlayerEntityIds.AddRange(materialPlayerEntityIds.ToList());
            _materialItems = materialItems;
            // Unity's Object.Destroy waits until the end of the frame, so childCount stays the
            // same while this loop clears the old icons by index.
            for (int i = 0; i < layout.transform.childCount; i++)
            {
                UnityEngine.Object.Destroy(layout.transform.GetChild(i).gameObject);
            }
            iconObjectList.ForEach(delegate (GameObject obj)
            {
                GameObject gameObject = UnityEngine.Object.Instantiate(obj, layout.transform);
                // Each copied icon keeps its x and y but has z set to 0 inside the grid.
                gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y, 0f);
            });
            // Every Show unlocks the button again, including after an earlier press locked it.
            _okButton.interactable = true;
            okButtonHolder.ChangeIntaractableButtonTextColor(ButtonColor.Red);
            Func<Task> showResultDialog = null;
            PartyPageModel partyModel = SceneModel.FindModel<PartyPageModel>();
            // Any type other than Accessory takes the guardian path below.
            if (EnhanceTargetType == EnhanceTargetType.Accessory)
            {
                AccessoryEntity accessory = _baseEntity as AccessoryEntity;
                int plusValueAfterEnhance = EnhanceAccessoryService.Instance.GetPlusValue(accessory, materialEntity);
                beforePlusText.text = $"+{accessory.PlusValue}";
                afterPlusText.text = $"+{plusValueAfterEnhance}";
                // At or above the cap the new value turns red, otherwise yellow; with a cap of 10,
                // an after-value of 10 is red and 9 is yellow.
                if (accessory.MaxPlusValue <= plusValueAfterEnhance)
                {
                    TextOutlineConfig.SwitchColor(TextColorType.TextRed_LineWhite, afterPlusText);
                }
                else
                {
                    TextOutlineConfig.SwitchColor(TextColorType.TextYellow_LineBlue, afterPlusText);
                }
                // When it runs, the delegate sends the accessory id, its unit id and a fresh copy
                // of the material ids. It then shows the result and passes the updated accessory
                // to the party model.
                showResultDialog = async delegate
                {
                    EnhanceAccessoryResult enhanceAccessoryResult = await AccessoryService.Instance.EnhanceAccessory((long)accessory.PlayerAccessoryId, accessory.PlayerUnitId, _materialPlayerEntityIds.ToList());
                    partyModel.EnhancePanel.ShowAccessoryResultDialog(enhanceAccessoryResult);
                    partyModel.InvokeAccessoryChange(enhanceAccessoryResult.after);
                };
            }
            else
            {
                GuardianEntity guardian = _baseEntity as GuardianEntity;
                int plusValueAfterEnhance = EnhanceGuardianService.Instance.GetPlusValue(guardian, materialEntity);
                beforePlusText.text = $"+{guardian.PlusValue}";
                afterPlusText.text = $"+{plusValueAfterEnhance}";
                if (guardian.MaxPlusValue <= plusValueAfterEnhance)
                {
                    TextOutlineConfig.SwitchColor(TextColorType.TextRed_LineWhite, afterPlusText);
                }
                else
                {
                    TextOutlineConfig.SwitchColor(TextColorType.TextYellow_LineBlue, afterPlusText);
                }
                // The guardian request sends only the guardian id and the materials, then shows
                // the result; unlike the accessory path, it makes no change notification.
                showResultDialog = async delegate
                {
                    IEnhanceableEntity enhanceableEntity = await GuardianService.Instance.EnhanceGuardian((long)guardian.PlayerGuardianId, _materialPlayerEntityIds.ToList());
                    partyModel.EnhancePanel.ShowGuardianResultDialog(enhanceableEntity);
                };
            }
            // Dropping the earlier subscription stops a delegate built for an older preview from
            // firing.
            _pendingTryEnhanceStream?.Dispose();
            IDisposable tryEnhanceStream = null;
            // The handler disposes its own subscription on the first push, which makes each Show
            // good for a single request.
            tryEnhanceStream = OnTryEnhance.AsObservable().Subscribe(async delegate
                                {
                                    tryEnhanceStream?.Dispose();
                                    tryEnhanceStream = null;
                                    // The subscribed lambda is async with no caller to await it,
                                    // so failures are caught here and passed to the exception
                                    // handler.
                                    try
                                    {
                                        await showResultDialog();
                                    }
                                    catch (Exception e)
                                    {
                                        SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                                    }
                                }).AddTo(this);
            _pendingTryEnhanceStream = tryEnhanceStream;
        }

        public void ShowNotUnitResultDialog()
        {
            _tryEnhance.OnNext(default(Unit));
        }

        /// <summary>
        /// Types without a case count as having no high-rarity material.
        /// </summary>
        public bool ContainsHighRarity()
        {
            switch (EnhanceTargetType)
            {
                case EnhanceTargetType.Unit:
                    return EnhanceUnitService.Instance.ContainsHighRarityCharacter(_materialPlayerEntityIds);
                case EnhanceTargetType.Guardian:
                    return EnhanceGuardianService.Instance.ContainsHighRarity(_materialPlayerEntityIds);
                case EnhanceTargetType.Accessory:
                    return EnhanceAccessoryService.Instance.ContainsHighRarity(_materialPlayerEntityIds);
                default:
                    return false;
            }
        }
    }
}
