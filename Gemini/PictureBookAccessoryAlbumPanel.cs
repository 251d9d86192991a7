/*
 * Shows an accessory's details in a two-tab panel: a profile tab with stats and description, and
 * an ability tab with a scrollable icon list. OnDeploy must run first. It scales the panel for
 * wide screens, deploys the tab menu and wires tab switching, then deploys the ability icon list
 * under the scroll rect. Show fills the texts, loads the rarity icon and stand image, rebuilds the
 * ability icons and selects the profile tab. OnUndeploy drops the icon list reference, so Show
 * cannot work after it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Security;
using Gemini.Resource.Cache;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class PictureBookAccessoryAlbumPanel : DeployableComponentBase, IDetailComponent
    {
        /// <summary>
        /// Values match the order of the tab labels passed to the menu; the tab subscription casts
        /// the index to this enum, so reordering either one breaks the switching.
        /// </summary>
        enum Tab
        {
            Profile,
            Ability
        }

        private HorizontalTabMenu _tabMenu;
        [SerializeField]
        private Text accessoryName;

        [SerializeField]
        private Image rarityIcon;

        [SerializeField]
        private Image standImage;

        #region プロフィール
        [Header("プロフィール")]
        [SerializeField]
        private GameObject profileObj;

        [SerializeField]
        private Text profileText;

        [SerializeField]
        private GameObject statusBase;

        [SerializeField]
        private GameObject profileBase;

        [SerializeField]
        private Text hitPointText;
        [SerializeField]
        private Text attackText;
        [SerializeField]
        private Text defendText;
        [SerializeField]
        private Text activityText;
        #endregion

        #region アビリティ
        [Header("アビリティ")]
        [SerializeField]
        private GameObject abilityObj;

        [SerializeField]
        private ScrollRect scrollRect;

        [SerializeField]
        private UnitDetailAbilityInfoDialogPanel unitDetailAbilityInfoDialogPanelPrefab;
        #endregion

        private AbilityIconList _iconList;
        private FoldableList _foldableList;
        public override async Task OnDeploy(IDeployerComponent deployer, LayoutOption layoutOption)
        {
            // On screens wider than the default aspect, the panel and the stand image are scaled
            // and the panel is moved to a fixed position.
            if (ScreenUtil.ScreenIsWiderAspectThanDefault())
            {
                this.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
                ScreenUtil.SetPosition(this.gameObject, new Vector3(-405, 225, 0));
                standImage.gameObject.transform.localScale = ScreenUtil.SCALE_FOR_WIDE_SCREEN;
            }
            _tabMenu = await SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.DeployHorizontalTabMenu(
                this,
                new LayoutOption
                {
                    MarginTop = 119,
                    MarginLeft = 36,
                });
            // Label order sets the indices: 0 is the profile tab and 1 is the ability tab.
            _tabMenu.Initialize(new List<string>
            {
                "プロフィール",
                "アビリティ"
            });

            //  ボタンのタブと画面の切り替え
            _tabMenu.OnActiveTabIndex.Subscribe(index =>
            {
                // A negative index is ignored, so the cast to Tab never sees a value below zero.
                if (index < 0) return;
                var tab = (Tab)index;
                profileObj.SetActive(tab == Tab.Profile);
                abilityObj.SetActive(tab == Tab.Ability);
            });
            // プロフィール外部データ取得
            var model = this.SceneModel.FindModel<PictureBookModel>();

            // アビリティ
            var args = new ListLayoutOption
            {
                Width = 760,
                MarginTop = 185,
                MarginBottom = 35,
                MarginLeft = 40,
                SpacingScrollbarForSide = 12
            };

            _iconList = await SingletonMonoBehaviour<ListPrefabCache>.Instance.DeployAbilityIconList(this, args);
            // Reparenting puts the deployed list under the scroll rect so that it scrolls with it.
            _iconList.transform.SetParent(scrollRect.transform);
        }

        public async Task Show(AccessoryEntity accessory, bool isVisibleStatus)
        {
            accessoryName.text = accessory.AccessoryName;
            
            // When status is hidden, the stat texts keep whatever an earlier Show wrote, but their
            // containers are hidden below.
            if (isVisibleStatus)
            {
                hitPointText.text = accessory.HitPoint.ToString();
                attackText.text = accessory.Attack.ToString();
                defendText.text = accessory.Defense.ToString();
                activityText.text = accessory.Activity.ToString();
                profileText.text = accessory.Description;
            }

            statusBase.SetActive(isVisibleStatus);
            profileBase.SetActive(isVisibleStatus);
            
            rarityIcon.sprite = accessory.Rarity.GetIcon();            

            // The stand image is hidden while its sprite loads, so the previous accessory's art
            // does not appear next to the new name. Making it the first sibling draws it behind
            // the other children.
            standImage.gameObject.SetActive(false);
            var imageSetting = AccessoryStandImageSetting.CreateInstance(accessory.IconResourceId);
            standImage.sprite = await imageSetting.Load();

            standImage.preserveAspect = true;
            standImage.transform.SetAsFirstSibling();
            standImage.gameObject.SetActive(true);

            // Icons from the previous accessory are cleared first. The FoldableList is created
            // once under the scroll content and reused on later calls.
            _iconList.Clear();
            if (_foldableList == null)
                _foldableList = Instantiate<FoldableList>(SingletonMonoBehaviour<CommonComponentPrefabCache>.Instance.FoldableList, scrollRect.content);
            foreach (var ability in accessory.UsableAbilities)
            {
                SetAbilityList(ability);
            }
            // Each Show goes back to the profile tab.
            _tabMenu.ActiveTabIndex = 0;
        }

        /// <summary>
        /// アビリティリスト
        /// </summary>
        /// <param name="ability"></param>
        private void SetAbilityList(GeServerAgent.Model.Entity.ViewModel.Ability.AbilityEntity ability)
        {
            // Every detail click deploys a new ability info dialog, fills and binds it, and
            // undeploys it when it is closed.
            var icon = _iconList.AddIcon(ability);
            icon.detailClick = async () =>
            {
                var panel = await unitDetailAbilityInfoDialogPanelPrefab.Deploy<UnitDetailAbilityInfoDialogPanel>(unitDetailAbilityInfoDialogPanelPrefab, this, new LayoutOption(), transform);
                panel.AddAbilityDescriptionText(ability);
                panel.Bind();
                panel.OnClickClose = () =>
                {
                    panel.Undeploy();
                };
            };
        }

        public override void OnUndeploy()
        {
            // Only the icon list reference is dropped; the tab menu and the foldable list are
            // kept.
            _iconList = null;
        }

        public Task LoadAsync(DetailDialogArgs args)
        {
            // Completes at once; the accessory data comes in through Show.
            return Task.CompletedTask;
        }

        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }

        public void SetEditable(bool editable)
        {
        }
    }
}
