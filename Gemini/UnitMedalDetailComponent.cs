/*
 * Builds the medal section of a unit detail view as a column of panels under one root. It adds a
 * burst medal title and a single burst medal panel, then a skill medal title and one panel per
 * non-empty skill medal category (Battle, Normal, Field). The categories are ordered by how many
 * medals each holds. Each skill medal panel gets that count, whether its category matches the
 * unit's good medal type, and a bonus summed from accessory abilities. Selecting any panel's
 * callback deploys an info dialog with that medal's description. ClearList destroys the previous
 * panels before each load and again on undeploy.
 */
using System.Collections.Generic;
using System.Linq;
using GeServerAgent.Model.Entity.ViewModel.Unit;
using static GeServerAgent.ServerProvider.Model;
using UnityEngine;
using Gemini.UnitDetail;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.Ability;
using GeServerAgent.Model.Entity.ViewModel.BattleMedal;

namespace Gemini
{
    /// <summary>
    /// ユニット詳細ダイアログの右サイドコンポーネント
    /// </summary>
    public class UnitMedalDetailComponent : DeployableComponentBase, IDetailComponent
    {
        /// <summary>勲章プレハブ</summary>
        [SerializeField]
        private SkillMedalImage medalImagePrefab;
        /// <summary>UnitDetailSkillMedalPanels 親</summary>
        [SerializeField]
        private RectTransform unitDetailSkillMedalPanelsRoot;

        [SerializeField]
        private UnitDetailSkillMedalBackTitlePanel unitDetailSkillMedalBackTitlePanelPrefab;
        [SerializeField]
        private UnitDetailSkillMedalItemPanel unitDetailSkillMedalItemPanelPrefab;
        [SerializeField]
        private UnitDetailSkillMedalInfoDialogPanel unitDetailSkillMedalInfoDialogPanelPrefab;

        /// <summary>
        /// Game objects created by LoadUnitAsync. ClearList empties this list, but the destruction
        /// itself is driven by the root's children.
        /// </summary>
        private List<GameObject> panelList = new List<GameObject>();

        /// <summary>
        /// ユニット詳細ダイアログの表示データを読み込む
        /// </summary>
        /// <param name="args">ユニット詳細ダイアログの表示引数</param>
        /// <returns>Task</returns>
        public async System.Threading.Tasks.Task LoadAsync(DetailDialogArgs args)
        {
            // Only PlayerUnit data is handled, and any other data type leaves the panels
            // untouched.
            switch (args.dataType)
            {
                case DetailDataType.PlayerUnit:
                    // A unit passed in the arguments takes priority, and only when it is null is
                    // the unit looked up by dataId.
                    UnitEntity unitEntity = args.unit ?? UnitService.Instance.GetUnit(args.dataId);
                    await LoadUnitAsync(unitEntity);
                    break;
            }
        }
        /// <summary>ユニット詳細の表示データを読み込む</summary>
        /// <param name="unitEntity">UnitEntity</param>
        /// <returns>Task</returns>
        public async System.Threading.Tasks.Task LoadUnitAsync(UnitEntity unitEntity)
        {
            // Clearing first keeps repeated loads from stacking new panels under the old ones.
            ClearList();

            var burstbackTitle = Instantiate(unitDetailSkillMedalBackTitlePanelPrefab, unitDetailSkillMedalPanelsRoot);
            burstbackTitle.SetTitleText("バーストメダル");

            panelList.Add(burstbackTitle.gameObject);

            // The burst medal is resolved from the unit id together with its burst medal level, so
            // a different level can yield a different medal.
            var burstMedal = Medal.GetBurstMedalByUnitId(unitEntity.UnitId, unitEntity.BurstMedalLevel);
            var burstPanel = Instantiate(unitDetailSkillMedalItemPanelPrefab, unitDetailSkillMedalPanelsRoot);
            burstPanel.medalImagePrefab = medalImagePrefab;
            // Arguments follow the skill medal call further down: never marked as good, a count of
            // 1 and a bonus of 0.
            await burstPanel.Load(burstMedal, false, 1, 0);

            //詳細説明のコールバックにも表示判定を追加するかもしれないので変数として定義しておく
            System.Action burstCall = async () =>
            {
                // The dialog is parented to this component's transform with a default layout,
                // while skill medal dialogs below use Fill = true.
                var infoPanel = await this.unitDetailSkillMedalInfoDialogPanelPrefab.Deploy(unitDetailSkillMedalInfoDialogPanelPrefab, this, new LayoutOption(), transform as RectTransform);
                infoPanel.Bind();
                infoPanel.OnClickClose = () =>
                {
                    // Closing undeploys the dialog, so each selection deploys a fresh one.
                    infoPanel.Undeploy(true);
                };
                infoPanel.AddSkillMedalDescriptionText(burstMedal);
            };
            // The lambda handed to Bind only forwards to burstCall, so any display check can be
            // added to burstCall without touching the binding.
            await burstPanel.Bind(() =>
            {
                burstCall();
            });
            panelList.Add(burstPanel.gameObject);

            var skillbackTitle = Instantiate(unitDetailSkillMedalBackTitlePanelPrefab, unitDetailSkillMedalPanelsRoot);
            skillbackTitle.SetTitleText("スキルメダル");

            panelList.Add(skillbackTitle.gameObject);

            var skillMedals = unitEntity.UsableSkillMedals;

            //スキルメダルを戦闘、通常、フィールドに分け、枚数の多い順に並び替えをして表示する
            var temporaryStorageSkillMedals = skillMedals.Where(skill => skill.BattleMedalType == BattleMedalType.Battle).ToList();
            // Each list keeps the order of UsableSkillMedals and holds a single BattleMedalType,
            // which makes its first element stand for the whole group.
            var normalSkillMedals = skillMedals.Where(skill => skill.BattleMedalType == BattleMedalType.Normal).ToList();
            var fieldSkillMedals = skillMedals.Where(skill => skill.BattleMedalType == BattleMedalType.Field).ToList();

            // LINQ ordering is stable, so groups with equal counts stay in Battle, Normal, Field
            // order. For example, counts 2, 3, 2 display as Normal, Battle, Field.
            var displaySortSkillMedals = new List<List<MedalEntity>>
            {
                temporaryStorageSkillMedals,
                normalSkillMedals,
                fieldSkillMedals
            }.OrderByDescending(list => list.Count).ToList();

            // Flattens every battle spec of every usable ability on every accessory, keeping only
            // AddMedalValue effects that name a medal type.
            var addMedalInfo = unitEntity.Accessories
                    .SelectMany(z => z.UsableAbilities
                            .SelectMany(x => x.BattleSpecs)
                            .Where(y => y.AddMedalType.HasValue && y.EffectType == AbilityBattleEffectType.AddMedalValue))
                                .ToList();

            foreach (var medal in displaySortSkillMedals)
            {
                // An empty group yields null and produces no panel, so a unit with no Field medals
                // shows only two skill medal rows.
                var medalEntity = medal.FirstOrDefault();
                if (medalEntity != null)
                {
                    var itemPanel = Instantiate(unitDetailSkillMedalItemPanelPrefab, unitDetailSkillMedalPanelsRoot);
                    itemPanel.medalImagePrefab = medalImagePrefab;
                    
                    // Compares categories rather than individual medals, so every medal in the
                    // matching group counts as good.
                    var isGoodMedal = unitEntity.GoodMedalType == medalEntity.BattleMedalType;

                    // Bonus for this group is the sum of matching spec values;
                    // e.g. two specs of 1 and 2 for the same type give 3, and no match gives 0.
                    // EffectValue.Value throws if a matching spec has no value.
                    var addMedalValue = addMedalInfo.Where(x => x.AddMedalType == medalEntity.BattleMedalType).Select(x => x.EffectValue.Value).Sum();
                    // medal.Count is the number of medals in the group, not a medal level.
                    await itemPanel.Load(medalEntity, isGoodMedal, medal.Count, addMedalValue);


                    //詳細説明のコールバックにも表示判定を追加するかもしれないので変数として定義しておく
                    System.Action medalCall = async () =>
                    {
                        // medalEntity is declared inside the loop body, so each closure keeps its
                        // own group's medal rather than the last one.
                        var infoPanel = await this.unitDetailSkillMedalInfoDialogPanelPrefab.Deploy(unitDetailSkillMedalInfoDialogPanelPrefab, this, new LayoutOption() { Fill = true }, transform as RectTransform);
                        infoPanel.Bind();
                        infoPanel.OnClickClose = () =>
                        {
                            infoPanel.Undeploy(true);
                        };
                        infoPanel.AddSkillMedalDescriptionText(medalEntity);
                    };
                    await itemPanel.Bind(() =>
                    {
                        medalCall();
                    });
                    panelList.Add(itemPanel.gameObject);
                }
            }
        }

        /// <summary>
        /// Visibility is switched by activating or deactivating the whole game object.
        /// </summary>
        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }

        /// <summary>
        /// Intentionally empty, so this component ignores edit mode.
        /// </summary>
        public void SetEditable(bool editable)
        {
        }

        /// <summary>配置完了時の処理</summary>
        /// <param name="deployer">ディプロイヤー</param>
        /// <param name="layoutOption">レイアウトオプション</param>
        /// <returns>なし</returns>
        public override System.Threading.Tasks.Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Only wider-than-default screens are adjusted, and default aspect screens keep the
            // prefab's layout.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                // The target is the first child of the first child, so the prefab's hierarchy must
                // keep that shape.
                var t = transform.GetChild(0)?.GetChild(0)?.GetComponent<RectTransform>();

                // When no RectTransform is found, the method returns without scaling anything.
                if (t == null)
                {
                    return System.Threading.Tasks.Task.CompletedTask;
                }

                t.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                t.anchoredPosition = DetailFrameWindowPanel.LeftWindowAnchoredPositionAtWideAspectRatio;
            }
            
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private void ClearList()
        {
            panelList.Clear();
            // Unity defers Destroy until the end of the frame, so enumerating the children while
            // destroying them does not skip any.
            foreach(Transform child in unitDetailSkillMedalPanelsRoot)
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>配置解除時の処理</summary>
        public override void OnUndeploy() 
        {
            ClearList();
        }
    }
}
