/*
 * Builds and runs the jukebox dialog. Initialize fetches the album list, loads the album atlas and
 * creates one entry per album that has tracks, and Show wires the close and OK buttons. Entries
 * report back through callbacks: which track ids the user flipped, and which track icon is now
 * playing. OK sends the collected ids and the priority checkbox to the server, then reloads home
 * resources. Initialize must run before Show, because Show's OK handler uses the home model that
 * Initialize stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using GeServerAgent.Model.Service;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace Gemini
{
    public class JukeboxDialogPanel : MonoBehaviour
    {
        private List<SoundAlbumInformation> albumInformationList = new List<SoundAlbumInformation>();

        [SerializeField]
        private Button closeButton;
        [SerializeField]
        private Button okButton;
        [SerializeField]
        private SoundAlbumInformation soundAlbumInformationPrefab;
        [SerializeField]
        private VerticalLayoutGroup group;

        [SerializeField]
        private JukeboxDialog _parent;
        private SoundTrackIcon currentPlayingTrackIcon;

        /// <summary>
        /// Holds track ids whose home setting differs from what was loaded. Flipping the same track
        /// a second time removes its id, so only net changes are sent.
        /// </summary>
        private List<long> homeSettingChangeTrackIdList = new List<long>();
        [SerializeField]
        private Toggle priorityLimitedCheckBox;

        HomeModel homeModel;
        SceneModel sceneModel;

        public async Task Initialize(SceneModel sceneModel)
        {
            this.sceneModel = sceneModel;
            List<SoundAlbumEntity> albumList = await HomeService.Instance.GetSoundAlbumList();
            //bgm優先度限定チェックボックス初期化
            priorityLimitedCheckBox.isOn = HomeService.Instance.isPriorityLimitedBgm();

            // Entries from an earlier Initialize are destroyed so albums are not listed twice.
            foreach (var album in albumInformationList)
            {
                Destroy(album.gameObject);
            }
            albumInformationList.Clear();

            // スプライトアトラス初期化
            SoundAlbumAtlasSetting soundAlbumAtlasSetting = new SoundAlbumAtlasSetting();
            homeModel = sceneModel.FindModel<HomeModel>();
            // The atlas must be loaded before entries are created, because each entry looks up its
            // album image in it.
            await soundAlbumAtlasSetting.Initialize(homeModel);

            foreach (var album in albumList)
            {
                //トラックが存在しないアルバムは表示しない
                if (album.hasTrack)
                {
                    var soundAlbumInformation = Instantiate(soundAlbumInformationPrefab, group.transform);
                    soundAlbumInformation.Initialize(album,
                        trackId =>
                        {
                            if(homeSettingChangeTrackIdList.Contains(trackId))
                            {
                                /// 設定を戻して変更フラグを消すパターン
                                homeSettingChangeTrackIdList.Remove(trackId);
                            }
                            else
                            {
                                /// 変更フラグを立てるパターン
                                homeSettingChangeTrackIdList.Add(trackId);
                            }
                        },
                        playingIcon =>
                        {
                            // Only one track shows as playing: the previous icon is turned off
                            // before the new one is stored.
                            if(currentPlayingTrackIcon != null)
                                currentPlayingTrackIcon.OffPlaying();
                            currentPlayingTrackIcon = playingIcon;
                        },
                        soundAlbumAtlasSetting,
                        sceneModel);
                    albumInformationList.Add(soundAlbumInformation);
                }
            }
        }

        public void Show(JukeboxDialog.ShowParameter parameter)
        {
            closeButton.OnClick(_ =>
            {
                _parent.Hide();
            });

            okButton.OnClick(async _ =>
            {
                // The view stays blocked during the save and reload, and is released only after
                // the dialog hides.
                sceneModel.View.NonAnimationBlock = true;

                await HomeService.Instance.WriteSoundAlbumTrackSetting(homeSettingChangeTrackIdList, priorityLimitedCheckBox.isOn);

                //ホームに戻ったときに正しく表示するため
                await homeModel.Resource.LoadAsync();

                _parent.Hide();
                sceneModel.View.NonAnimationBlock = false;
            });
        }
    }
}
