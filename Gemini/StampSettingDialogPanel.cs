/*
 * Lists the player's stamps for selection. Deploy sets the title, wires cancel and loads the owned
 * stamps from ProfileService. Initialize creates one icon per loaded stamp, marks the current one,
 * and flags stamps acquired less than a day ago as new. Tapping an icon records a recent stamp's
 * id in the shared profileIconIds set, moves the selection there and remembers its id and sprite.
 * OK passes these to the caller only if a tap happened.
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
using System;
using System.Collections.Generic;

namespace Gemini{
    public class StampSettingDialogPanel : DialogPanelBase<StampSettingDialog, StampSettingDialog.ShowParameterType> {

        [SerializeField] private SpriteAtlasSetting stampSampleAtlasSetting = null;
        [SerializeField] private Button okButton = null;
        [SerializeField] private Button cancelButton = null;
        [SerializeField] private ScrollRect scrollView = null;
        [SerializeField] private Scrollbar scrollBar = null;

        [SerializeField] private ProfileStampIcon profileStampIconPrefab = null;

        private List<ProfileStampIcon> profileStampIconList = new List<ProfileStampIcon>();
        private List<IProfileStampForList> stampList = new List<IProfileStampForList>();
        
        /// <summary>
        /// Starts as the currently set id; only an icon tap changes it.
        /// </summary>
        private long stampId = 0;
        
        private Sprite stampSprite = null;
        /// <summary>
        /// Stays false until a tap, so pressing OK without one sends nothing, even though stampId
        /// holds the current id.
        /// </summary>
        private bool isChangeStamp = false;

        public override bool UseDialogFrame => true;

        /// <summary>
        /// Aliases the static ProfileService.profileIconIds set, so ids added here are seen by
        /// every other user of that set.
        /// </summary>
        private HashSet<long> iconIds{ get { return ProfileService.profileIconIds; } }

        protected override async Task OnPanelDeploy(IDeployerComponent deployer, LayoutOption layoutOption){
            Title = "スタンプ設定";
            cancelButton.OnClick(_ => {
                _parentDialog.Hide();
            }, 0.5f);

            // Loads once per deploy; later Initialize calls build icons from this same list.
            stampList.AddRange(await ProfileService.Instance.GetMyStamp());
        }

        public void Initialize(StampSettingDialog.ShowParameterType param) {
            stampId = param.settingStampId;
            var rt = GetComponentInChildren<ScrollRect>().content;
            var content = rt.transform;
            // Server time is read once, and every stamp in this pass is compared against it.
            var nowTime = TimeService.Instance.NowOnServer;

            foreach (var stamp in stampList) {
                var icon = Instantiate(profileStampIconPrefab, content);
                var sprite = stampSampleAtlasSetting.GetCachedSpriteAtlas().GetSprite(stamp.ResourcePath);
                profileStampIconList.Add(icon);
                var diffTime = nowTime - stamp.CreatedAt;
                 // The new badge shows when the stamp is under one whole day old and its id is not
                 // yet in iconIds; for example, 23 hours gives Days 0 and shows it, and 25 hours
                 // gives Days 1 and hides it.
                 icon.Initialize(sprite, diffTime.Days < 1  && !iconIds.Contains(stamp.ItemId), stamp.ItemId == stampId);
                icon.button.OnClick(_ => {
                    //選択したら、リストのIDを入れておいて後でまとめて送信して呼んでもらう
                    if(diffTime.Days < 1) {
                        // Recording the id keeps the new badge off the next time icons are built.
                        iconIds.Add(stamp.ItemId);
                    }

                    // Clearing every icon first leaves only the tapped one highlighted.
                    UnSelectAll();
                    icon.Select();
                    stampId = stamp.ItemId;
                    stampSprite = sprite;
                    isChangeStamp = true;
                }, 0.5f);
            }

            okButton.OnClick(_ => {
                if(isChangeStamp){
                    //スタンプNo送る
                    param.changeStamp?.Invoke(stampId, stampSprite);
                }
                _parentDialog.Hide();
            }, 0.5f);
        }

        private void UnSelectAll() {
            foreach (var icon in profileStampIconList) {
                icon.Unselect();
            }
        }

        protected override void OnPanelUndeploy(){
        }

    }
}
