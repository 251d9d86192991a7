/*
 * Dialog layer for a battle unit's status effects and, for allies, its medals, plus a medal detail
 * sub-dialog. Bind wires the BattleModel view events and buttons to it. The status event rebuilds
 * the panels for one unit and shows the main dialog. The medal-detail event hides the main dialog
 * and opens the detail directly. The medal field records which of these paths opened the layer,
 * and CloseDetailDialog uses it to decide whether closing the detail also closes the whole layer.
 */
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Battle;
using Gemini.UnitDetail;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using MedalEntity = GeServerAgent.Model.Entity.ViewModel.BattleMedal.MedalEntity;

namespace Gemini
{
    public class BattleStatusEffectDialogLayer : DefaultBinder
    {
        [SerializeField] private BattleStatusEffectPanel statusEffeectPanelPrefab;
        [SerializeField] private ScrollRect medalScrollRect;
        [SerializeField] private ScrollRect statusScrollRect;
        [SerializeField] private Toggle medalToggle;
        [SerializeField] private Toggle statusToggle;
        [SerializeField] private Button closeButton;
        [SerializeField] private BattleMedalPanel[] medalPanels;
        [SerializeField] private CanvasGroup mainDialogGroup;
        [SerializeField] private UnitDetailSkillMedalInfoDialogPanel detailDialog;
        [SerializeField] private MedalEntity[] medals;
        [SerializeField] private Text noEffectText;
        [SerializeField] private Button dimmerButton;
        [SerializeField] private Button detailDimmerButton;
        [SerializeField] private GameObject battleStatusEffectDialogPanel;

        /// <summary>
        /// Panels built for the unit currently shown; they are destroyed on the next SetBattleUnit.
        /// </summary>
        private List<BattleStatusEffectPanel> statusEffectPanels = new List<BattleStatusEffectPanel>();
        /// <summary>
        /// Non-null only when the layer was opened through OnShowMedalDetailDialog.
        /// </summary>
        private MedalEntity medal;

        private void Start()
        {
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                battleStatusEffectDialogPanel.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }
        }

        private void SetMedal(MedalEntity medal)
        {
            // Only the detail dialog is meant to be visible on this path.
            mainDialogGroup.gameObject.SetActive(false);
            this.medal = medal;
        }

        private void SetBattleUnit(BattleModel battle, BattleUnit u)
        {
            mainDialogGroup.gameObject.SetActive(true);
            foreach (var panel in statusEffectPanels)
            {
                Destroy(panel.gameObject);
                // Destroy takes effect later in the frame, so detaching removes the old panel from
                // the scroll content right away.
                panel.transform.SetParent(null);
            }
            statusEffectPanels.Clear();
            // The placeholder text appears only when the unit has no status effects.
            noEffectText.gameObject.SetActive(!u.StatusEffects.Any());
            foreach (var se in u.StatusEffects)
            {
                var panel = Instantiate(statusEffeectPanelPrefab, statusScrollRect.content);
                panel.SetStatusEffect(battle, se);
                statusEffectPanels.Add(panel);
            }
            // The medal tab is shown only for allies; enemies always get the status list.
            medalToggle.transform.parent.gameObject.SetActive(u.Index.IsAlly);
            if (u.Index.IsAlly)
            {
                // Panel 0 always holds the burst medal, and skill medals fill panels from index 1
                // onward. So medalPanels needs at least one more entry than SkillMedalSets has.
                medalPanels[0].SetMedal(u.BurstMedal, false);
                var medals = u.Entity.SkillMedalSets
                    .OrderByDescending(m => m.Count);
                // Specs that add to a medal type with EffectType 加算数値; their EffectValue values
                // are summed per medal type below.
                var magicMedals = u.Entity.FormationExcludingAbilities
                    .SelectMany(y => y.BattleSpecs.Where(x => x.AddMedalType.HasValue && x.EffectType == AbilityBattleEffectType.加算数値))
                    .ToList();
                for (var i = 0; i < medals.Count(); i++)
                {
                    var medal = medals.ElementAt(i).Medal;
                    // The second argument marks a match with the unit's GoodMedalType. The third
                    // is the summed bonus for this medal's type, which is 0 when no spec matches.
                    medalPanels[i + 1].SetMedal(
                        medal,
                        medal.BattleMedalType == u.Entity.Unit.GoodMedalType,
                        magicMedals
                            .Where(x => x.AddMedalType == medal.BattleMedalType)
                            .Select(x => x.EffectValue.Value)
                            .Sum());
                }

                // The toggle state is kept between openings, so an ally reopens on whichever tab
                // was last selected.
                if (medalToggle.isOn)
                {
                    ShowMedal();
                }
                else
                {
                    ShowStatus();
                }
            }
            else
            {
                ShowStatus();
            }
        }

        private void ShowStatus()
        {
            statusScrollRect.gameObject.SetActive(true);
            medalScrollRect.gameObject.SetActive(false);
        }

        private void ShowMedal()
        {
            statusScrollRect.gameObject.SetActive(false);
            medalScrollRect.gameObject.SetActive(true);
        }

        public override void Bind(SceneModel model)
        {
            var battle = model.FindModel<BattleModel>();
            var viewLayer = GetComponent<ViewLayer>();
            battle.View.OnShowStatusEffectDialog.Subscribe(u =>
            {
                // Clearing medal means closing the detail later returns to this dialog instead of
                // hiding the layer.
                medal = null;
                SetBattleUnit(battle, u);
                viewLayer.Show();
            }).AddTo(Disposables);
            battle.View.OnShowMedalDetailDialog.Subscribe(m =>
            {
                SetMedal(m);
                viewLayer.Show();
                ShowDetailDialog(medal);
            }).AddTo(Disposables);
            // Both close paths hide the add-medal image on every panel before hiding the layer.
            closeButton.OnClick(_ =>
            {
                foreach (var medalPanel in medalPanels)
                    medalPanel.HideAddMedalImage();
                viewLayer.Hide();
            });
            // Only the toggle turning on acts; turning off is ignored because the other toggle's
            // on event switches the view.
            statusToggle.OnValueChangedAsObservable()
                .Where(b => b)
                .Subscribe(_ => ShowStatus())
                .AddTo(Disposables);
            medalToggle.OnValueChangedAsObservable()
                .Where(b => b)
                .Subscribe(_ => ShowMedal())
                .AddTo(Disposables);
            foreach (var medalPanel in medalPanels)
            {
                medalPanel.DetailButton.OnClick(_ =>
                {
                    // This path leaves medal unchanged, so closing the detail returns to the main
                    // dialog if it was opened from a unit.
                    ShowDetailDialog(medalPanel.Medal);
                });
            }

            detailDialog.Bind();
            detailDialog.OnClickClose = CloseDetailDialog;

            dimmerButton.OnClick(_ =>
            {
                foreach (var medalPanel in medalPanels)
                    medalPanel.HideAddMedalImage();
                viewLayer.Hide();
            });
            detailDimmerButton.OnClick(_ => CloseDetailDialog());
        }

        public void ShowDetailDialog(MedalEntity medal)
        {
            // The main dialog stays visible but cannot be used while the detail is open.
            mainDialogGroup.interactable = false;
            detailDialog.gameObject.SetActive(true);
            // The async work is not awaited: the icon list is deployed first and the description
            // added after, while this method has already returned.
            Observable.ReturnUnit().Subscribe(async _ =>
            {
                await detailDialog.DeployIconList();
                detailDialog.AddSkillMedalDescriptionText(medal);
            });
        }

        public void CloseDetailDialog()
        {
            mainDialogGroup.interactable = true;
            detailDialog.gameObject.SetActive(false);
            detailDialog.UndeployComponents();
            // If the layer was opened straight into the detail, closing the detail closes the
            // whole layer.
            if (medal != null)
            {
                GetComponent<ViewLayer>().Hide();
            }
        }
    }
}
