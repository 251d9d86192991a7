/*
 * Fills the raid reward dialog. Initialize fetches the raid's reward table from RaidService,
 * writes the boss header and shows the Defeat rewards first, and the four toggle handlers each
 * reload the grid with their own reward category. AddIcon rebuilds the grid from the stored
 * RewardList, so switching categories makes no new request, and each item icon opens an item place
 * detail dialog when clicked. View input is blocked with NonAnimationBlock while the first fetch
 * runs.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Item;
using GeServerAgent.Model.Entity.ViewModel.Quest;
using GeServerAgent.Model.Entity.ViewModel.Raid;
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using Gemini.Resource.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Quest
{
    public class RaidRewardListDialogPanel : DialogPanelBase<RaidRewardListDialog, RaidRewardListDialog.DialogArgs>
    {
        public override bool UseDialogFrame => true;
        [SerializeField]
        private ItemPlaceDetailDialog itemPlaceDetailDialog;
        
        [SerializeField]
        private Text level;

        /// <summary>
        /// The setter adds a prefix, so setting "35" shows "Lv.35".
        /// </summary>
        public string Level
        {
            get => level.text;
            set => level.text = "Lv." + value;
        }
        [SerializeField]
        private Text _bossName;

        public string BossName
        {
            get => _bossName.text;
            set => _bossName.text = value;
        }
        [SerializeField]
        private Image weakAttribute;

        public Sprite WeakAttribute
        {
            get => weakAttribute.sprite;
            set => weakAttribute.sprite = value;
        }
        
        [SerializeField]
        private Button closeButton;
        private string title = "報酬一覧";
        [SerializeField]
        private Toggle DefeatToggle;
        [SerializeField]
        private Toggle BattleDamageToggle;
        [SerializeField]
        private Toggle LastAttackToggle;
        [SerializeField]
        private Toggle DiscoverToggle;

        /// <summary>
        /// Set by Initialize; AddIcon reads RewardList, so AddIcon needs the first fetch to have
        /// finished.
        /// </summary>
        private RaidQuestEntity Raid { get; set; }
        private RaidRewardResult RewardList { get; set; }

        private QuestIconGridList _iconList;

        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            Title = title;
            closeButton.OnClick(button => { _parentDialog.FadeOut(); });
            ListLayoutOption option = new ListLayoutOption
            {
                Width = 730,
                MarginTop = 180,
                MarginBottom = 105,
                MarginLeft = 50,
                SpacingScrollbarForSide = 15,
            };
            _iconList = await ListPrefabCache.Instance.DeployQuestIconGridList(this, option);
            _iconList.SetEmptyText("報酬がありません");
        }

        protected override void OnPanelUndeploy()
        {
        }

        public async Task Initialize(RaidRewardListDialog.DialogArgs args)
        {
            // Blocks view input during the server request and header setup, and releases it only
            // after the Defeat category is built.
            this.SceneModel.View.NonAnimationBlock = true;
            RewardList = await RaidService.Instance.GetRaidRewardList(args.Raid.RaidQuestId);
            Raid = args.Raid;
            BossName = Raid.Raid.RaidName;
            Level = Raid.Level.ToString();
            WeakAttribute = Raid.WeakAttribute.GetIcon();
            AddIcon(RaidRewardType.Defeat);
            this.SceneModel.View.NonAnimationBlock = false;
        }
        
        

        public void AddIcon(RaidRewardType type)
        {
            _iconList.Clear();
            // A running index is appended to each grid key so repeated item ids get different
            // keys; for example, id 500 as the second item gives the key "5002".
            var i = 1;
            List<BaseItemEntity> iconList = new List<BaseItemEntity>();
            // If the category is not in the dictionary, the grid stays cleared with no icons.
            if(RewardList.GetRewards().TryGetValue(type, out iconList))
            {
                foreach (var item in iconList)
                {
                    var icon = CommonComponentPrefabCache.Instance.MakeItemIcon(null, item);
                    _iconList.AddIcon(item.Id + i.ToString(),icon);
                    // Enables the icon button so that clicks reach OnClick.
                    icon.IconButton.enabled = true;
                    // On each click the dialog cache is asked to deploy the detail dialog, which
                    // is then shown with the item passed to the handler.
                    icon.OnClick = async _item =>
                    {
                        var dialog = await DialogPrefabCache.Instance.DeployItemPlaceDetailDialog(this);
                        var param = new ItemPlaceDetailDialog.ShowParameter{Item = _item};
                        dialog.Show(param);
                    };
                    i++;
                }
            }
        }

        /// <summary>
        /// Each toggle handler acts only when its own toggle is on, so a toggle being switched off
        /// neither plays the sound nor reloads the grid; the three handlers below follow the same
        /// pattern.
        /// </summary>
        public void OnDefeat()
        {
            if (DefeatToggle.isOn)
            {
                AudioManager.Instance.PlaySe(SystemSE.Button);
                AddIcon(RaidRewardType.Defeat);
            }
        }

        public void OnDamage()
        {
            if (BattleDamageToggle.isOn)
            {
                AudioManager.Instance.PlaySe(SystemSE.Button);
                AddIcon(RaidRewardType.Damage);
            }
        }

        public void OnLast()
        {
            if (LastAttackToggle.isOn)
            {
                AudioManager.Instance.PlaySe(SystemSE.Button);
                AddIcon(RaidRewardType.Last);
            }
        }

        public void OnDiscover()
        {
            if (DiscoverToggle.isOn)
            {
                AudioManager.Instance.PlaySe(SystemSE.Button);
                AddIcon(RaidRewardType.Discover);
            }
        }
    }
}
