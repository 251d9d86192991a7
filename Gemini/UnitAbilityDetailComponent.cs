/*
 * Shows a unit's abilities and those of each equipped accessory in one shared icon list. It
 * changes which icons are visible instead of rebuilding the list. CreateAllAbilities fills
 * abilityInstanceList: key 0 holds unit ability icons, and keys 1, 2 and so on hold the icons of
 * each accessory that has abilities, in order. abilitiesCountList keeps running totals per toggle
 * so ToAbilityKey can map a toggle index to a key. OnDeploy must finish before any load, because
 * it creates the accessory icons under the toggles and deploys _iconList, which the other methods
 * use. The unit toggle shows key 0, the accessory toggle shows every accessory icon, and each
 * accessory toggle narrows the view to one key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gemini.Resource.Sound;
using GeServerAgent;
using GeServerAgent.Model.Entity.ViewModel.Ability;
using GeServerAgent.Model.Service;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using Gemini.Resource.Cache;

namespace Gemini
{
    public class UnitAbilityDetailComponent : DeployableComponentBase, IDetailComponent
    {
        public class AbilityInfo
        {
            public string IconResourceId { get; set; }
            public string Description { get; set; }
        }

        public enum ShowAccessoryType
        {
            All = 0,    // ALL表示
            Select = 1, // 選択された種類の表示
        }

        [SerializeField] private Toggle unitAbilityToggle;              // ユニットアビリティのトグル
        [SerializeField] private Toggle accessoryAbilityToggle;         // アクセサリのアビリティのトグル
        [SerializeField] private ToggleGroup accessoryToggleGroup;      // アクセサリのアビリティのトグルグループ
        /// <summary>
        /// Toggle index 0 shows every accessory's abilities; index i+1 belongs to accessory i.
        /// OnDeploy reads indexes 1 to 6, so the list needs at least seven entries.
        /// </summary>
        [SerializeField] private List<Toggle> accessoryToggles;         // アクセサリのアビリティのトグルリスト
        [SerializeField] private ScrollRect scrollRect;                 // アビリティリストのスクロールビュー
        [SerializeField] private RectTransform abilityIconListParent;   // アビリティリストの親オブジェクト
        [SerializeField] private UnitDetailAbilityInfoDialogPanel unitDetailAbilityInfoDialogPanelPrefab;

        /// <summary> 表示切り替え用のリスト </summary>
        private List<List<FoldableList>> abilities = new List<List<FoldableList>>();
        /// <summary>
        /// Key 0 holds unit ability icons; key k of 1 or more holds the icons of the k-th accessory
        /// that has abilities. Keys run without gaps from 0, which the loops indexing up to Count
        /// rely on.
        /// </summary>
        private Dictionary<int, List<AbilityIcon>> abilityInstanceList = new Dictionary<int, List<AbilityIcon>>();  
        private AbilityIconList _iconList;
        private GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity currentUnit;
        /// <summary>
        /// Running totals: entry 0 is the unit's ability count, and entry i adds accessory i's
        /// count. For example, a unit with 3 abilities and accessories with 2, 0 and 1 gives [3, 5,
        /// 5, 6].
        /// </summary>
        private List<int> abilitiesCountList = new List<int>();
        
        [SerializeField] private Toggle allToggleButton;                // ALL表示のトグル

        public async Task LoadAsync(DetailDialogArgs args)
        {
            switch (args.dataType)
            {
                case DetailDataType.PlayerUnit:
                {
                    var unit = args.unit ?? UnitService.Instance.GetUnit(args.dataId);
                    await LoadUnitAsync(unit);
                    break;
                }
            }
        }

        public void SetVisible(bool visible)
        {
            // If the unit toggle was off, setting it runs the listener added in OnDeploy, which
            // shows unit abilities.
            unitAbilityToggle.isOn = true;
            gameObject.SetActive(visible);
        }

        public void SetEditable(bool editable)
        {
        }

        public async Task LoadUnitAsync(GeServerAgent.Model.Entity.ViewModel.Unit.UnitEntity unit)
        {
            currentUnit = unit;
            await Refresh();
            // Unit abilities are shown after Refresh even when Refresh restored an accessory view;
            // the toggle states are not changed here.
            ShowUnitAbility(0);
        }
        
        public Task Refresh()
        {
            CreateAllAbilities();
            
            // Keeps the current tab after the rebuild. If an accessory toggle is selected but its
            // accessory is gone (the toggle is hidden), ALL is selected instead.
            if (unitAbilityToggle.isOn)
            {
                ShowUnitAbility(0);
            }
            else
            {
                for (int i = 0; i < accessoryToggles.Count; i++)
                {
                    if (accessoryToggles[i].isOn)
                    {
                        if (accessoryToggles[i].gameObject.activeSelf)
                        {
                            SwitchEveryAccessoryAbilities(i);
                        }
                        else
                        {
                            allToggleButton.isOn = true;
                        }
                    }
                }
            }

            return Task.CompletedTask;
        }
        
        private void CreateAllAbilities()
        {
            ClearAbilities();
            // Key 0 exists even when the unit has no abilities, so accessory keys start at 1.
            abilityInstanceList[0] = new List<AbilityIcon>();

            // ユニットのアビリティ
            var unitAbilityEntities = currentUnit.UsableAbilities;
            foreach (var ability in unitAbilityEntities)
            {
                // ユニットの分のアビリティ
                AddUnitAbility(ability);
            }

            var abilitiesCount = unitAbilityEntities.Count;
            abilitiesCountList.Clear();
            abilitiesCountList.Add(unitAbilityEntities.Count);

            // E.クリスタルのアビリティ
            var accessories = currentUnit.Accessories;
            // Next accessory key. It advances only after an accessory that added icons, so
            // accessories with no abilities get no key. For example, accessories with 2, 0 and 1
            // abilities use keys 1 and 2.
            int index = 1;
            for (int i = 0; i < accessories.Count; i++)
            {
                // Toggle i+1 belongs to accessory i, so the accessory count must be less than
                // accessoryToggles.Count.
                var accessoryToggle = accessoryToggles[i + 1];
                accessoryToggle.gameObject.SetActive(true);

                var accessoryAbilities = accessories[i].UsableAbilities;
                foreach (var ability in accessoryAbilities)
                {
                    // アクセサリのアビリティ
                    AddAccessoryAbility(ability, index);
                }

                if (accessoryAbilities.Count > 0)
                {
                    index++;
                }
                
                abilitiesCount += accessoryAbilities.Count;
                abilitiesCountList.Add(abilitiesCount);
                
                accessoryToggle.GetComponentInChildren<AccessoryIcon>().OnRefresh(accessories[i]);
            }

            // Toggles beyond the equipped accessories are hidden; Refresh checks this state.
            for (int i = accessories.Count + 1; i < accessoryToggles.Count; i++)
            {
                accessoryToggles[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < accessoryToggles.Count; i++)
            {
                // Copied into a local so each listener captures its own index.
                var toggleIndex = i;
                var accessoryToggle = accessoryToggles[i];
                accessoryToggle.onValueChanged.RemoveAllListeners();
                accessoryToggle.onValueChanged.AddListener((bool isOn) =>
                {
                    if (isOn)
                    {
                        // The toggle index is mapped to the dictionary key in
                        // SwitchEveryAccessoryAbilities.
                        SwitchEveryAccessoryAbilities(toggleIndex);
                    }
                });
            }
        }

        /// <summary>
        /// ユニットのアビリティを追加する(初回起動時のみ表示する)
        /// </summary>
        private void AddUnitAbility(AbilityEntity abilityEntity)
        {
            SetAbilityList(abilityEntity, AbilityIcon.AbilityType.Unit, 0);
        }

        /// <summary>
        /// アクセサリーアビリティを追加する(初回起動時のみ表示する)
        /// </summary>
        private void AddAccessoryAbility(AbilityEntity abilityEntity, int index)
        {
            SetAbilityList(abilityEntity, AbilityIcon.AbilityType.Accessory, index);
        }

        private void OnClearDummy()
        {
            _iconList.ActivateEmptyText(false);
        }
        
        private void ClearAbilities()
        {
            OnClearDummy();
            abilityInstanceList.Clear();
            _iconList.Clear();
        }

        /// <summary>
        /// ユニットのアビリティを表示する
        /// </summary>
        private void ShowUnitAbility(int index)
        {
            OnClearDummy();
            // Accessory toggles are hidden while unit abilities are shown.
            accessoryToggleGroup.gameObject.SetActive(false);
            // With index 0, only key 0's unit icons are made visible, and icons under other keys
            // are hidden. The empty text is turned on if key 0 is empty.
            ShowAbilityIcon(AbilityIcon.AbilityType.Unit, index);
        }

        /// <summary>
        /// アクセサリのアビリティを表示する
        /// </summary>
        private void ShowAccessoryAbility()
        {
            accessoryToggleGroup.gameObject.SetActive(true);
            // アクセサリが何も付いていない場合に表示させるダミー
            bool isEmpty = true;
            // Walks keys in order. The empty text is turned on while no accessory key with icons
            // has been seen, and cleared at the first one that has icons. Unit and None icons are
            // hidden, others shown, and each moves to the end so the list follows key order.
            for (int i = 0; i < abilityInstanceList.Count; i++)
            {
                var abilityList = abilityInstanceList[i];
                var abilityListCount = abilityList.Count;
                if (isEmpty == true && i != 0 && abilityListCount == 0)
                {
                    _iconList.ActivateEmptyText(true);
                }
                else if (!(abilityListCount == 0 || i == 0) && isEmpty)
                {
                    isEmpty = false;
                    OnClearDummy();
                }

                foreach (var ability in abilityList)
                {
                    if (ability.IconAbilityType == AbilityIcon.AbilityType.Unit || ability.IconAbilityType == AbilityIcon.AbilityType.None)
                    {
                        ability.gameObject.SetActive(false);
                        ability.transform.SetAsLastSibling();
                    }
                    else
                    {
                        ability.gameObject.SetActive(true);
                        ability.transform.SetAsLastSibling();
                    }
                }
            }
            
            // Only key 0 exists when no accessory has abilities, so the empty text is shown.
            if (abilityInstanceList.Count <= 1)
            {
                _iconList.ActivateEmptyText(true);
            }
        }

        /// <summary>
        /// アクセサリ(特定)
        /// </summary>
        private void SwitchEveryAccessoryAbilities(int index)
        {
            // Toggle 0 shows every accessory key from 1 upward, so icons end up in accessory
            // order.
            if (index == 0)
            {
                for (int i = 1; i < abilityInstanceList.Count; i++)
                {
                    ShowAbilityIcon(abilityInstanceList[i], AbilityIcon.AbilityType.Accessory, true);
                }
                // 表示するものがなければ「なし」アビリティのダミーを表示する
                if (abilityInstanceList.Count <= 1)
                {
                    // An empty list makes ShowAbilityIcon turn on the empty text.
                    ShowAbilityIcon(new List<AbilityIcon>(),AbilityIcon.AbilityType.Accessory, false);
                }
            }
            else
            {
                // A key of -1 matches no list, so every icon is hidden.
                ShowAbilityIcon(AbilityIcon.AbilityType.Accessory, ToAbilityKey(index));
            }
        }

        /// <summary>
        /// Counts how many accessories up to and including this toggle added abilities. Returns -1
        /// when the toggle has no entry or its accessory added none. With totals [3, 5, 5, 6],
        /// toggle 1 gives 1, toggle 2 gives -1 and toggle 3 gives 2. Callers pass only indexes of 1
        /// or more, because entry toggleIndex - 1 is read.
        /// </summary>
        private int ToAbilityKey(int toggleIndex)
        {
            if (toggleIndex >= abilitiesCountList.Count || abilitiesCountList[toggleIndex] == abilitiesCountList[toggleIndex - 1])
            {
                return -1;
            }
            int key = 0;
            for (int j = 1; j <= toggleIndex; j++)
            {
                if (abilitiesCountList[j] > abilitiesCountList[j - 1])
                {
                    key++;
                }
            }
            return key;
        }

        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // Listeners are replaced so a repeated OnDeploy does not stack handlers.
            unitAbilityToggle.onValueChanged.RemoveAllListeners();
            unitAbilityToggle.onValueChanged.AddListener(isOn =>
            {
                if (isOn)
                {
                    AudioManager.Instance.PlaySe(SystemSE.Button);
                    OnClearDummy();
                    ShowUnitAbility(0);
                }
            });
            accessoryAbilityToggle.onValueChanged.RemoveAllListeners();
            accessoryAbilityToggle.onValueChanged.AddListener(isOn =>
            {
                if (isOn)
                {
                    AudioManager.Instance.PlaySe(SystemSE.Button);
                    OnClearDummy();
                    ShowAccessoryAbility();
                }
            });

            // Puts an AccessoryIcon under toggles 1 to 6 for CreateAllAbilities to refresh. The
            // icon's own button and image are disabled, and its Image becomes the toggle's target
            // graphic.
            for (int i = 0; i < 6; i++)
            {
                var toggle = accessoryToggles[i + 1];
                toggle.interactable = true;
                var icon = AccessoryIcon.GetInstance(null, AccessoryIcon.UsingSituationType.AbilityDetail);
                icon.transform.SetParent(toggle.transform, false);
                icon.IconButton.enabled = false;
                icon.IconButton.image.enabled = false;
                toggle.targetGraphic = icon.GetComponent<Image>();

                var trans = icon.GetComponent<RectTransform>();
                trans.anchorMin = Vector2.zero;
                trans.anchorMax = Vector2.one;
                // Stretched over the toggle, 3 units smaller in each dimension.
                trans.sizeDelta = new Vector2(-3, -3);
            }

            // リストのレイアウト
            var layout = new ListLayoutOption
            {
                Width = 740,
                MarginTop = 200,
                MarginBottom = 140,
                MarginLeft = 191,
                SpacingScrollbarForSide = 12,
            };
            // _iconList must exist before any load, since CreateAllAbilities adds icons to it.
            _iconList = await ListPrefabCache.Instance.DeployAbilityIconList(this, layout);
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(this.gameObject, null, new Vector2(-5, 0));
            }
            
            // 親下にAddする
            
            var abilityIconTrans = _iconList.GetComponent<RectTransform>();
            // Reparented under abilityIconListParent and stretched to fill it.
            abilityIconTrans.SetParent(abilityIconListParent);
            abilityIconTrans.SetStretchAnchor();
        }
        
        /// <summary>
        /// Disposes the accessory icons, then empties the per-key lists and the icon list.
        /// _iconList itself stays referenced for the next load.
        /// </summary>
        public override void OnUndeploy()
        {
            // 門、エンハンサーの破棄
            foreach (var accessoryToggle in accessoryToggles)
            {
                // Toggles without an AccessoryIcon child are skipped.
                var accessory = accessoryToggle.GetComponentInChildren<AccessoryIcon>();
                if (accessory != null)
                {
                    accessory.Dispose();
                }
            }
            
            // アビリティの開放
            foreach (var value in abilityInstanceList.Values)
            {
                value.Clear();
            }
            OnClearDummy();
            abilityInstanceList.Clear();
            _iconList.Clear();
        }

        /// <summary>
        /// アビリティのアイコンを取得
        /// </summary>
        private void ShowAbilityIcon(AbilityIcon.AbilityType abilityType, int index)
        {
            // Only the list at index shows icons, and only those of the given type; icons under
            // other keys are hidden. Empty lists at other keys are skipped so they do not turn on
            // the empty text.
            for (int i = 0; i < abilityInstanceList.Count; i++)
            {
                if (index == i || abilityInstanceList[i].Count > 0)
                {
                    ShowAbilityIcon(abilityInstanceList[i], abilityType, (index == i));
                }
            }
        }

        /// <summary>
        /// アビリティのアイコンを取得
        /// </summary>
        private void ShowAbilityIcon(List<AbilityIcon> abilityList, AbilityIcon.AbilityType abilityType, bool isMatchIndex)
        {
            // Turns the empty text on but never off; callers clear it with OnClearDummy where
            // needed.
            if (abilityList.Count <= 0)
            {
                _iconList.ActivateEmptyText(true);
            }
            
            // 型が一致しているものを表示する
            foreach (var ability in abilityList)
            {
                ability.gameObject.SetActive(ability.IconAbilityType == abilityType && isMatchIndex);
                // Moving each icon to the end rebuilds sibling order in the order the lists are
                // visited.
                ability.gameObject.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// アビリティのリストに値をセットする
        /// </summary>
        private void SetAbilityList(AbilityEntity ability, AbilityIcon.AbilityType abilityType, int index)
        {
            // Icons are added to _iconList in creation order, and their visibility is later
            // switched by key.
            var icon = _iconList.AddIcon(ability);

            if (!abilityInstanceList.ContainsKey(index))
            {
                abilityInstanceList.Add(index, new List<AbilityIcon>{ icon });
            }
            else
            {
                abilityInstanceList[index].Add(icon);
            }

            icon.IconAbilityType = abilityType;
            // Each click deploys a new info panel under this component, filled with the captured
            // ability; closing it undeploys that panel.
            icon.detailClick = async () =>
            {
                var abilityInfoDialog = await unitDetailAbilityInfoDialogPanelPrefab.Deploy(
                    unitDetailAbilityInfoDialogPanelPrefab, this, new LayoutOption(), transform);
                var panel = abilityInfoDialog;
                panel.AddAbilityDescriptionText(ability);
                panel.Bind();
                panel.OnClickClose = () =>
                {
                    panel.Undeploy();
                };
            };
        }
    }
}
