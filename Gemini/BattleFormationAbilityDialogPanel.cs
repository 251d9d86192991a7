/*
 * Displays a battle formation's abilities for one level at a time inside a vertical scroll list.
 * On deploy the panel scales itself on wide screens, wires the close button to hide the parent
 * dialog, builds the scroll list and a first FoldableList, and watches the level toggle group
 * every frame. Refresh stores the formation and rebuilds the list for the current level, and a
 * toggle change rebuilds it for the new level. RefreshList puts the first ability in FoldableList
 * and spawns extra lists, tracked in _moreAbilityLists, for the rest; the next rebuild destroys
 * those extra lists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Gemini.Resource.Sound;
using GeServerAgent.Model.Entity.ViewModel.BattleFormation;
using GeServerAgent.Model.Entity.ViewModel.Squad;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using GeServerAgent.Model.Entity.ViewModel.Ability;
using Gemini.Resource.Cache;

namespace Gemini
{
    public class BattleFormationAbilityDialogPanel : DialogPanelBase<BattleFormationAbilityDialog, BattleFormationAbilityDialog.DialogArgs>
    {
        override public bool UseDialogFrame { get { return true; } }

        public BattleFormationEntity BattleFormationEntity;

        [SerializeField] private Text battleFormationName;
        [SerializeField] private Button closeButton;

        private QuestIconVerticalList _iconList;
        string title = "陣形効果";

        [SerializeField] private ToggleGroup LevelToggleGroup;
        /// <summary>
        /// Level whose abilities are shown. It starts at 1, follows the toggle group and is kept
        /// across Refresh calls, so a new formation opens on the level last chosen.
        /// </summary>
        private int CurrentLevel = 1;

        public FoldableList FoldableList { get; set; }
        /// <summary>
        /// The lists of the level's second and later abilities, below FoldableList; made again on
        /// each refresh.
        /// </summary>
        private readonly List<FoldableList> _moreAbilityLists = new List<FoldableList>();

        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            if (ScreenUtil.ScreenIsWiderAspectThan(16, 9))
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }

            Title = title;

            closeButton.OnClick(button =>
            {
                _parentDialog.Hide();
            });


            // リスト
            var option = new ListLayoutOption
            {
                Width = 513,
                MarginTop = 187,
                MarginBottom = 110,
                MarginLeft = 51,

                SpacingScrollbarForSide = 12,
                ListSpacing = new Vector2(10, 0),
                ListPadding = new RectOffset(17, 0, 17, 17)
            };
            _iconList = await ListPrefabCache.Instance.DeployQuestIconVerticalList(this, option);

            // UpdateAsObservable fires every frame, so the comparison with CurrentLevel limits the
            // sound and the rebuild to an actual change. For example, when the active toggle's
            // Number goes from 1 to 2, the list is rebuilt for level 2 and CurrentLevel becomes 2;
            // later frames then do nothing. AddTo disposes the subscription together with the
            // panel.
            LevelToggleGroup.UpdateAsObservable().Subscribe(_ =>
            {
                var levelToggleIndex = LevelToggleGroup.ActiveToggles().FirstOrDefault().GetComponent<ToggleValue>().Number;

                if (levelToggleIndex != CurrentLevel)
                {
                    SingletonMonoBehaviour<AudioManager>.Instance.PlaySe(SystemSE.Button);
                    RefreshList(levelToggleIndex);
                    CurrentLevel = levelToggleIndex;

                    //すぐにRefreshListするとContentのPreferredHeightが更新されないのでNextFrameを挟む
                    Observable.NextFrame().Subscribe(__=>{
                        FoldableList.DoLayout();
                    });
                }
            }).AddTo(this);

            // Created only after the scroll list exists, because it is parented to the list's
            // ScrollRectContent; Refresh and RefreshList rely on it being present.
            FoldableList = Instantiate<FoldableList>(CommonComponentPrefabCache.Instance.FoldableList, _iconList.ScrollRectContent);

        }

        protected override void OnPanelUndeploy()
        {
            Destroy(FoldableList);
        }

        public void Refresh(BattleFormationEntity battleFormation)
        {
            // Stored so that RefreshList can later rebuild for another level without the formation
            // being passed again.
            BattleFormationEntity = battleFormation;

            battleFormationName.text = battleFormation.BattleFormationName;
            RefreshList(CurrentLevel);
        }

        private void RefreshList(int level)
        {
            // This query is evaluated lazily, so Any and the foreach below each walk Abilities
            // again. Both keep only entries that have an Ability and whose LinkLevel equals the
            // requested level.
            var abilities = BattleFormationEntity.Abilities
                .Where(a => a.Ability != null)
                .Where(a => a.LinkLevel == level)
                .Select(ab => ab.Ability);

            // Old content is removed first: FoldableList is cleared for reuse and the extra lists
            // from the previous rebuild are destroyed. This way abilities from another level or
            // another formation never remain on screen.
            FoldableList.Clear();
            _moreAbilityLists.ForEach(list => Destroy(list.gameObject));
            _moreAbilityLists.Clear();

            // With no matching ability, FoldableList is hidden and the scroll list shows its
            // empty-list message; otherwise the message is set to an empty string.
            var showFoldableList  = abilities.Any();

            FoldableList.gameObject.SetActive(showFoldableList);
            var emptyText = showFoldableList ? "" : "アビリティがありません";
            _iconList.SetEmptyText(emptyText);

            // Example: three level-1 abilities A, B and C put A into FoldableList, while B and C
            // each go into a new list held in _moreAbilityLists.
            FoldableList abilityList = null;
            foreach (var ability in abilities)
            {
                // The first ability fills FoldableList; each further one gets a list of its own
                // below the last, with its own title and details.
                if (abilityList == null)
                {
                    abilityList = FoldableList;
                }
                else
                {
                    abilityList = Instantiate<FoldableList>(CommonComponentPrefabCache.Instance.FoldableList, _iconList.ScrollRectContent);
                    _moreAbilityLists.Add(abilityList);
                }
                abilityList.SetTitle(ability.Name);

                // Each spec becomes one AbilityDetail under the current list, showing the spec's
                // description and the icon looked up in the ability icon atlas by IconResourceId.
                foreach (var spec in ability.GetAllSpecs())
                {
                    var detail = Instantiate<AbilityDetail>(CommonComponentPrefabCache.Instance.AbilityDetail, abilityList.Content);

                    detail.EffectDetail = spec.Description;
                    detail.AbilityIcon.sprite = SingletonMonoBehaviour<SpriteAtlasCache>.Instance.AbilityIconAtlas.GetSprite(spec.IconResourceId);
                }
                // Each list is laid out right after its details are added. The toggle handler also
                // lays out FoldableList again on the next frame.
                abilityList.DoLayout();
            }
        }
    }
}
