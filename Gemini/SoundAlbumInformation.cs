/*
 * Fills one album entry in the jukebox list with its name and atlas image. It then creates one
 * track icon per track in track-number order, passing the dialog's callbacks and the scene model
 * down to each icon.
 */
using System;
using System.Collections.Generic;
using GeServerAgent.Model.Entity.ViewModel.Item;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class SoundAlbumInformation : MonoBehaviour
    {
        [SerializeField] private Text AlbumName;
        [SerializeField] private Image AlbumImage;
        [SerializeField] private SoundTrackIcon soundTrackIconPrefab;
        [SerializeField] private VerticalLayoutGroup group;

        private List<SoundTrackIcon> trackList = new List<SoundTrackIcon>();

        public void Initialize(
            SoundAlbumEntity album,
            Action<long> addChangeHomeSettingTarget,
            Action<SoundTrackIcon> setPlayingIconForDialog,
            SoundAlbumAtlasSetting soundAlbumAtlasSetting,
            SceneModel sceneModel)
        {
            AlbumName.text = album.name;
            // The image becomes null when the atlas has no matching sprite.
            AlbumImage.sprite = soundAlbumAtlasSetting.GetSprite(album.resourcePath);

            //トラック番号順に並び替え
            album.trackList.Sort((SoundAlbumEntity.SoundAlbumTrackEntity first, SoundAlbumEntity.SoundAlbumTrackEntity second) =>
            {
                return first.trackNumber - second.trackNumber;
            });

            foreach (var track in album.trackList)
            {
                var soundTrackIcon = Instantiate(soundTrackIconPrefab, group.transform);
                soundTrackIcon.Initialize(track, addChangeHomeSettingTarget, setPlayingIconForDialog, sceneModel);
                trackList.Add(soundTrackIcon);
            }
        }
    }
}
