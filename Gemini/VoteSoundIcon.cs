/*
 * Vote cell for a sound track: shows name, album image and vote points, and keeps a BGM setting
 * made from the track's resource path. Initialize must run before OnViewing, which plays the track
 * and calls the onViewing callback while the scene view's NonAnimationBlock flag is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GeServerAgent.Security;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Entity.ViewModel.Item;

namespace Gemini
{
    public class VoteSoundIcon : IconBase
    {
        [SerializeField]
        private Text pointText;

        [SerializeField]
        private Text soundName;

        [SerializeField]
        private Button viewingButton;

        [SerializeField]
        private Image albumImage;

        private BgmSetting bgmSetting;

        private SceneModel sceneModel;

        public System.Action<Sprite> OnClick { get; set; }
        /// <summary>
        /// Called from OnViewing after playback starts; replaced by the callback passed to
        /// Initialize.
        /// </summary>
        public System.Action onViewing { get; set; }

        public void Initialize(SoundAlbumEntity.SoundAlbumTrackEntity sound, 
            long quantity,
            SoundAlbumAtlasSetting soundAlbumAtlasSetting,
            System.Action onViewing,
            SceneModel sceneModel)
        {
            SetQuantity(quantity);
            soundName.text = sound.name;
            albumImage.sprite = soundAlbumAtlasSetting.GetSprite(sound.imagePath);
            bgmSetting = BgmSetting.CreateInstance(sound.resourcePath);
            this.onViewing = onViewing;
            this.sceneModel = sceneModel;
        }

        public void Click()
        {
            OnClick?.Invoke(albumImage.sprite);
        }

        public void SetQuantity(long quantity)
        {
            pointText.text = quantity.ToString();
        }

        /// <summary>
        /// The flag is set before playback and cleared after the callback returns; if Play or the
        /// callback throws, it stays set.
        /// </summary>
        public void OnViewing()
        {
            sceneModel.View.NonAnimationBlock = true;
            bgmSetting.Play(true, true);
            onViewing?.Invoke();
            sceneModel.View.NonAnimationBlock = false;
        }

        protected override void OnSelect() { }

        protected override void OnUnselect() { }
    }
}
