/*
 * Lists the player's themes for selection. Deploy sets the title, wires cancel and loads the owned
 * themes from ProfileService. Initialize creates one named icon per theme, marks the current one,
 * and flags themes acquired less than a day ago as new. Tapping an icon records a recent theme's
 * id in the shared profileIconIds set, moves the selection there and remembers its id, name and
 * resource path. OK awaits the caller's change callback with these values only when an icon was
 * tapped, then closes the dialog.
 */
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Profile;
using GeServerAgent.Model.Entity.ViewModel.Profile.Item;
using GeServerAgent.Model.Service;
using UnityEngine.UI;
using UnityEngine;
using UniRx.Triggers;
using UniRx;
using static Gemini.Util;
using System.Collections.Generic;

namespace Gemini{
    public class ThemaSettingDialogPanel : DialogPanelBase<ThemaSettingDialog, ThemaSettingDialog.ShowParameterType> {

        [SerializeField] private SpriteAtlasSetting themeSampleAtlasSetting = null;
        [SerializeField] private Button okButton = null;
        [SerializeField] private Button cancelButton = null;
        [SerializeField] private ScrollRect scrollView = null;
        [SerializeField] private Scrollbar scrollBar = null;

        [SerializeField] private ProfileThemaIcon profileThemaIconPrefab = null;

        private List<ProfileThemaIcon> profileThemaIconList = new List<ProfileThemaIcon>();
        private List<IProfileThemeForList> themeList = new List<IProfileThemeForList>();

        /// <summary>
        /// Starts as the currently set id; only an icon tap changes it, together with the name and
        /// resource path.
        /// </summary>
        private long themeId = 0;
        private string themeName;
        private string themeResourcePath;
        /// <summary>
        /// Stays false until a tap, so pressing OK without one leaves the theme unchanged.
        /// </summary>
        private bool isChangeTheme = false;

        public override bool UseDialogFrame => true;

        /// <summary>
        /// Aliases the static ProfileService.profileIconIds set, the same set the stamp panel
        /// writes to.
        /// </summary>
        private HashSet<long> iconIds { get { return ProfileService.profileIconIds; } }

        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption){
            Title = "テーマ設定";
            cancelButton.OnClick(_ => {
                _parentDialog.Hide();
            }, 0.5f);

            // Loads once per deploy; later Initialize calls build icons from this same list.
            themeList.AddRange(await ProfileService.Instance.GetMyTheme());
        }

        public void Initialize(ThemaSettingDialog.ShowParameterType param) {
            themeId = param.settingThemeId;
            var rt = GetComponentInChildren<ScrollRect>().content;
            var content = rt.transform;
            var nowTime = TimeService.Instance.NowOnServer;

            foreach (var thema in themeList) {
                var icon = Instantiate(profileThemaIconPrefab, content);
                // The icon shows the sprite at SampleResourcePath, while OK passes ResourcePath to
                // the callback.
                var sprite = themeSampleAtlasSetting.GetCachedSpriteAtlas().GetSprite(thema.SampleResourcePath);
                profileThemaIconList.Add(icon);
                var diffTime = nowTime - thema.CreatedAt;
                 // The new badge shows when the theme is under one whole day old and its id is not
                 // yet in iconIds; for example, 10 hours gives Days 0 and shows it.
                 icon.Initialize(sprite, thema.Name, diffTime.Days < 1 && !iconIds.Contains(thema.ItemId), thema.ItemId == themeId);
                icon.button.OnClick(_ => {
                    //選択したら、リストのIDを入れておいて後でまとめて送信して呼んでもらう
                    if(diffTime.Days < 1) {
                        // Recording the id keeps the new badge off the next time icons are built.
                        iconIds.Add(thema.ItemId);
                    }

                    // Clearing every icon first leaves only the tapped one highlighted.
                    UnSelectAll();
                    icon.Select();
                    themeId = thema.ItemId;
                    themeName = thema.Name;
                    themeResourcePath = thema.ResourcePath;
                    isChangeTheme = true;
                }, 0.5f);
            }

            // The dialog hides only after the awaited callback finishes; if it throws, Hide is not
            // reached.
            okButton.OnClick(async _ => {
                if(isChangeTheme && param.changeTheme != null){
                    //テーマに変更
                    await param.changeTheme.Invoke(themeId, themeName, themeResourcePath);
                }
                _parentDialog.Hide();
            }, 0.5f);
        }

        private void UnSelectAll() {
            foreach (var icon in profileThemaIconList) {
                icon.Unselect();
            }
        }

        protected override void OnPanelUndeploy(){
        }

    }
}
