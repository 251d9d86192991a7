/*
 * Shows the confirmation step of status raising. Show receives the base unit, the chosen material
 * IDs and their icons. For each of the four raised stats it works out the bonus after the
 * materials, clamps it to the rarity cap, and draws before/after values, arrows and crown markers.
 * OnPanelDeploy runs first: it blanks the texts and wires the buttons. OK sends the stored unit
 * and IDs to StatusRaisingService and hands the result to the page model, while cancel returns to
 * the selection dialog. Show must run before OK is pressed, since OK reads the fields Show fills
 * and only Show re-enables the OK button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
using System;
using UniRx;
using GeServerAgent.Security;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Service;

namespace Gemini.Party
{
    public class PartyStatusRaisingDialogConfirmPanel : DialogPanelBase<PartyStatusRaisingDialog, PartyStatusRaisingDialog.ShowParameter>
    {
        public override bool UseDialogFrame => true;

        /// <summary>
        /// Left texts hold the current bonus and are hidden when nothing changes; right texts
        /// always show a value, in yellow when it will change.
        /// </summary>
        [SerializeField] private Text hitPointPlusLeftText;
        [SerializeField] private Text attackPlusLeftText;
        [SerializeField] private Text defensePlusLeftText;
        [SerializeField] private Text activityPlusLeftText;

        [SerializeField] private Text hitPointPlusRightText;
        [SerializeField] private Text attackPlusRightText;
        [SerializeField] private Text defensePlusRightText;
        [SerializeField] private Text activityPlusRightText;

        /// <summary>
        /// After Show, exactly one of each stat's On/Off crown objects is active; On marks a stat
        /// whose bonus reaches its rarity cap.
        /// </summary>
        [SerializeField] private GameObject hitPointCrownOn;
        [SerializeField] private GameObject attackCrownOn;
        [SerializeField] private GameObject defenseCrownOn;
        [SerializeField] private GameObject activityCrownOn;
        [SerializeField] private GameObject hitPointCrownOff;
        [SerializeField] private GameObject attackCrownOff;
        [SerializeField] private GameObject defenseCrownOff;
        [SerializeField] private GameObject activityCrownOff;
        /// <summary>
        /// Arrows are shown only for stats whose value will change.
        /// </summary>
        [SerializeField] private GameObject hitPointArrow;
        [SerializeField] private GameObject attackArrow;
        [SerializeField] private GameObject defenseArrow;
        [SerializeField] private GameObject activityArrow;

        /// <summary>
        /// Parent of the copied material icons; Show clears and refills its children on every call.
        /// </summary>
        [SerializeField] private GridLayoutGroup layout;

        [SerializeField] private Button okButton;

        [SerializeField] private Button cancelButton;

        /// <summary>
        /// Set by Show and read by the OK handler; null until Show has run.
        /// </summary>
        private UnitEntity _baseEntity;

        private List<long> _materialItemIdList;

        private CompositeDisposable disposables = new CompositeDisposable();

        protected override Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = "強化合成確認";
            // Blanks all eight stat texts so values from an earlier use do not show before Show
            // fills them.
            EmptyStatusPlusTextAll();

            var partyModel = SceneModel.FindModel<PartyPageModel>();

            // On screens wider than the default aspect, the whole panel is scaled by a shared
            // constant.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }

            // Returns to the material-selection dialog without contacting the service; the stored
            // unit and IDs stay until the next Show.
            cancelButton.OnClick(_ =>
            {
                partyModel.StatusRaisingPanel.SwitchDialog(PartyStatusRaisingDialog.DialogEnum.Select);
                disposables.Dispose();
            });

            okButton.OnClick(async _ =>
            {
                // Blocks input and disables OK so a second tap cannot send the request twice, and
                // stops frame transitions while the request is in flight.
                SceneModel.View.NonAnimationBlock = true;
                okButton.interactable = false;
                partyModel.IsTransitionInFrame(false);

                try
                {
                    UnitEntity baseEntity = _baseEntity;
                    var result =
                        await StatusRaisingService.Instance.DoStatusRaising(baseEntity, _materialItemIdList);

                    // An expired item aborts the step: transitions are allowed again and a message
                    // dialog is shown. OK stays disabled, since only Show turns it back on.
                    if (result.itemUsageState == ItemUsageState.Expired)
                    {
                        partyModel.IsTransitionInFrame(true);
                        SceneModel.View.ShowMessageDialog("確認", "アイテムの使用期限が過ぎています。");
                        SceneModel.View.NonAnimationBlock = false;
                        return;
                    }

                    // On success the page model receives the post-raise unit before the result
                    // dialog opens.
                    partyModel.ChangeUnitParamter(result.after);

                    partyModel.StatusRaisingPanel.ShowUnitResultDialog(result);
                }
                catch (Exception ex)
                {
                    // Any failure, including one from the service call, goes to the shared
                    // ExceptionHandler; the block is then lifted below so the screen does not stay
                    // locked.
                    SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(ex);
                }

                // Reached after success or after an exception, but not after the expired branch,
                // which lifts the block itself before returning.
                SceneModel.View.NonAnimationBlock = false;
            });

            // All the wiring is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        protected override void OnPanelUndeploy()
        {
        }

        private void EmptyStatusPlusTextAll()
        {
            hitPointPlusLeftText.text = "";
            hitPointPlusRightText.text = "";
            attackPlusLeftText.text = "";
            attackPlusRightText.text = "";
            defensePlusLeftText.text = "";
            defensePlusRightText.text = "";
            activityPlusLeftText.text = "";
            activityPlusRightText.text = "";
        }

        /// <summary>
        /// materialItemIconObjectList holds icon objects that are copied into the layout; the
        /// originals are neither moved nor destroyed here.
        /// </summary>
        public Task Show(List<GameObject> materialItemIconObjectList,
            UnitEntity unit, List<long> materialItemIdList)
        {
            _baseEntity = unit;
            _materialItemIdList = materialItemIdList;

            // Current and future values start out equal; the loop below then raises only the
            // future ones.
            var nowHitPoint = _baseEntity.statusRaising.HitPointPlus.Value;
            var nowAttack = _baseEntity.statusRaising.AttackPlus.Value;
            var nowDefense = _baseEntity.statusRaising.DefensePlus.Value;
            var nowActivity = _baseEntity.statusRaising.ActivityPlus.Value;
            var futureHitPoint = _baseEntity.statusRaising.HitPointPlus.Value;
            var futureAttack = _baseEntity.statusRaising.AttackPlus.Value;
            var futureDefense = _baseEntity.statusRaising.DefensePlus.Value;
            var futureActivity = _baseEntity.statusRaising.ActivityPlus.Value;

            // Each selected item adds its Value to the future total for its StatusType; types
            // other than the four listed are ignored.
            var itemList = StatusRaisingService.Instance.GetItemList(materialItemIdList);
            foreach (var item in itemList)
            {
                switch (item.StatusType)
                {
                    case StatusRaisingType.HitPoint:
                        futureHitPoint += item.Value;
                        break;
                    case StatusRaisingType.Attack:
                        futureAttack += item.Value;
                        break;
                    case StatusRaisingType.Defense:
                        futureDefense += item.Value;
                        break;
                    case StatusRaisingType.Activity:
                        futureActivity += item.Value;
                        break;
                }
            }

            // Each future value is clamped to the cap for its stat and the unit's rarity. Example:
            // a current HP bonus of 10 plus two HP items worth 5 and 8 gives 23, which a cap of 20
            // cuts to 20.
            var hitPointUnitLifeTime =
                UnitConfig.GetLimitStatusRaising(StatusRaisingType.HitPoint, unit.Rarity);
            if (futureHitPoint > hitPointUnitLifeTime)
            {
                futureHitPoint = hitPointUnitLifeTime;
            }

            var attackUnitLifeTime =
                UnitConfig.GetLimitStatusRaising(StatusRaisingType.Attack, unit.Rarity);
            if (futureAttack > attackUnitLifeTime)
            {
                futureAttack = attackUnitLifeTime;
            }

            var defenseUnitLifeTime =
                UnitConfig.GetLimitStatusRaising(StatusRaisingType.Defense, unit.Rarity);
            if (futureDefense > defenseUnitLifeTime)
            {
                futureDefense = defenseUnitLifeTime;
            }

            var activityUnitLifeTime =
                UnitConfig.GetLimitStatusRaising(StatusRaisingType.Activity, unit.Rarity);
            if (futureActivity > activityUnitLifeTime)
            {
                futureActivity = activityUnitLifeTime;
            }

            // When the value changes, both columns show, with the current value on the left and
            // the future value in yellow on the right, plus an arrow. Otherwise only the right
            // text shows the current value. In the example, the left reads 10, the right a yellow
            // 20, and the arrow is on.
            if (futureHitPoint != nowHitPoint)
            {
                hitPointPlusLeftText.gameObject.SetActive(true);
                hitPointPlusLeftText.text = $"{nowHitPoint}";
                hitPointPlusRightText.text = $"<color=yellow>{futureHitPoint}</color>";
                hitPointArrow.SetActive(true);
            }
            else
            {
                hitPointPlusLeftText.gameObject.SetActive(false);
                hitPointPlusRightText.text = $"{nowHitPoint}";
                hitPointArrow.SetActive(false);
            }

            // The crown is on when the bonus is already at or above the cap, or when the clamped
            // future value is not below it. In the example, a future value of 20 equals the cap of
            // 20, so the On crown shows.
            var isHitPointUp = nowHitPoint >= hitPointUnitLifeTime ||
                               !(futureHitPoint < hitPointUnitLifeTime);
            hitPointCrownOn.SetActive(isHitPointUp);
            hitPointCrownOff.SetActive(!isHitPointUp);

            // Attack, defense and activity repeat the same display and crown rules, each with its
            // own cap.
            if (futureAttack != nowAttack)
            {
                attackPlusLeftText.gameObject.SetActive(true);
                attackPlusLeftText.text = $"{nowAttack}";
                attackPlusRightText.text = $"<color=yellow>{futureAttack}</color>";
                attackArrow.SetActive(true);
            }
            else
            {
                attackPlusLeftText.gameObject.SetActive(false);
                attackPlusRightText.text = $"{nowAttack}";
                attackArrow.SetActive(false);
            }

            var isAttackUp = nowAttack >= attackUnitLifeTime || !(futureAttack < attackUnitLifeTime);
            attackCrownOn.SetActive(isAttackUp);
            attackCrownOff.SetActive(!isAttackUp);

            if (futureDefense != nowDefense)
            {
                defensePlusLeftText.gameObject.SetActive(true);
                defensePlusLeftText.text = $"{nowDefense}";
                defensePlusRightText.text = $"<color=yellow>{futureDefense}</color>";
                defenseArrow.SetActive(true);
            }
            else
            {
                defensePlusLeftText.gameObject.SetActive(false);
                defensePlusRightText.text = $"{nowDefense}";
                defenseArrow.SetActive(false);
            }

            var isDefenseUp =
                nowDefense >= defenseUnitLifeTime || !(futureDefense < defenseUnitLifeTime);
            defenseCrownOn.SetActive(isDefenseUp);
            defenseCrownOff.SetActive(!isDefenseUp);

            if (futureActivity != nowActivity)
            {
                activityPlusLeftText.gameObject.SetActive(true);
                activityPlusLeftText.text = $"{nowActivity}";
                activityPlusRightText.text = $"<color=yellow>{futureActivity}</color>";
                activityArrow.SetActive(true);
            }
            else
            {
                activityPlusLeftText.gameObject.SetActive(false);
                activityPlusRightText.text = $"{nowActivity}";
                activityArrow.SetActive(false);
            }

            var isActivityUp =
                nowActivity >= activityUnitLifeTime || !(futureActivity < activityUnitLifeTime);
            activityCrownOn.SetActive(isActivityUp);
            activityCrownOff.SetActive(!isActivityUp);

            // Unity's Destroy is deferred to the end of the frame, so indexing children by
            // childCount stays valid during the loop, and the old icons are gone before the next
            // render.
            for (var i = 0; i < layout.transform.childCount; i++)
            {
                Destroy(layout.transform.GetChild(i).gameObject);
            }

            // Each icon is cloned under the layout, and its local z is set to 0 so it lies flat in
            // the grid's plane.
            materialItemIconObjectList.ForEach(materialItemIcon =>
            {
                var icon = Instantiate(materialItemIcon, layout.transform);
                icon.transform.localPosition = new Vector3(icon.transform.localPosition.x,
                    icon.transform.localPosition.y, 0);
            });

            // Re-enables OK, which the OK handler leaves disabled after a tap.
            okButton.interactable = true;

            return Task.CompletedTask;
        }
    }
}
