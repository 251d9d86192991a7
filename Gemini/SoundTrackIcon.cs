/*
 * Drives one track row in the jukebox. Two sets of bar, name and button objects show whether the
 * track is on the home screen, and pressing the visible toggle button swaps the set and reports
 * the track id to the dialog. Tapping either bar plays the track, tells the dialog so it can turn
 * off the previously playing row, and shows the playing marker. OffPlaying is how the dialog
 * clears that marker.
 */
using System;
using GeServerAgent.Model.Entity.ViewModel.Item;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class SoundTrackIcon : MonoBehaviour
    {
        [SerializeField] private Button barImageForSettingOff;
        [SerializeField] private Button barImageForSettingOn;
        [SerializeField] private Text trackNameForHomeSettingOff;
        [SerializeField] private Text trackNameForHomeSettingOn;
        [SerializeField] private Button homeSettingOnButton;
        [SerializeField] private Button homeSettingOffButton;
        [SerializeField] private GameObject playingIcon;

        private SoundAlbumEntity.SoundAlbumTrackEntity track;
        private bool isPlaying = false;

        private Action<long> AddChangeHomeSettingTarget;
        private Action<SoundTrackIcon> SetPlayingIconForDialog;
        BgmSetting bgmSetting;
        SceneModel _sceneModel;

        public void Initialize(SoundAlbumEntity.SoundAlbumTrackEntity track, Action<long> addChangeHomeSettingTarget, Action<SoundTrackIcon> setPlayingIconForDialog, SceneModel sceneModel)
        {
            _sceneModel = sceneModel;
            AddChangeHomeSettingTarget = addChangeHomeSettingTarget;
            SetPlayingIconForDialog = setPlayingIconForDialog;
            playingIcon.SetActive(false);

            trackNameForHomeSettingOff.text = track.name;
            trackNameForHomeSettingOn.text = track.name;

            // The initial visual state follows the server's home setting flag.
            if(track.isHomeSetting)
            {
                setHomeSettingActive(true);
            }
            else
            {
                setHomeSettingActive(false);
            }

            this.track = track;
            var bgmPath = track.resourcePath;
            // One BGM setting is created per row from the track's resource path and reused for
            // every play.
            bgmSetting = BgmSetting.CreateInstance(bgmPath, false);

            barImageForSettingOff.OnClick(_ => OnPlaying());
            barImageForSettingOn.OnClick(_ => OnPlaying());

            //ホーム表示でオフの状態なのでOnボタンをおしたときにフラグを立てる
            homeSettingOffButton.OnClick(_ => {
                setHomeSettingActive(false);
                AddChangeHomeSettingTarget?.Invoke(this.track.trackId);
            });

            //ホーム表示でオンの状態なのでOffボタンをおしたときにフラグを立てる
            homeSettingOnButton.OnClick(_ => {
                setHomeSettingActive(true);
                AddChangeHomeSettingTarget?.Invoke(this.track.trackId);
            });
        }

        private void setHomeSettingActive(bool isActive)
        {
            // Exactly one of each pair is visible: true shows the On bar and name plus the Off
            // button, and false shows the Off bar and name plus the On button.
            homeSettingOnButton.gameObject.SetActive(!isActive);
            homeSettingOffButton.gameObject.SetActive(isActive);
            barImageForSettingOff.gameObject.SetActive(!isActive);
            barImageForSettingOn.gameObject.SetActive(isActive);
            trackNameForHomeSettingOff.gameObject.SetActive(!isActive);
            trackNameForHomeSettingOn.gameObject.SetActive(isActive);
        }

        private void OnPlaying()
        {
            // JUKEBOXではすべてのブロックをしたうえで認められている
            _sceneModel.View.NonAnimationBlock = true;

            // A tap on a row that is already playing changes nothing, because isPlaying is cleared
            // only by OffPlaying.
            if(!isPlaying)
            {
                SetPlayingIconForDialog?.Invoke(this);
                isPlaying = true;
                playingIcon.SetActive(true);

                // 音の鳴らし方(一回目は2回目で読み込みが完了して再生する必要がある)
                bgmSetting.Play(true, true);
            }

            _sceneModel.View.NonAnimationBlock = false;
        }

        public void OffPlaying()
        {
            isPlaying = false;
            playingIcon.SetActive(false);
        }
    }
}
