/*
 * Fills a success dialog for a number of made items. Init shows one of two effect objects, strips
 * their particle systems when the player's options turn particles off, and writes the message,
 * item icon and description. Init must run before the dialog is shown, as nothing else fills these
 * fields.
 */
namespace Gemini
{
    using GeServerAgent.Model.Service;
    using UnityEngine;
    using UnityEngine.UI;

    public class CreationsSuccessDialogContent : MonoBehaviour
    {
        [SerializeField]
        private GameObject _greateSuccessEffect;

        [SerializeField]
        private GameObject _successEffect;

        [SerializeField]
        private Text _text;

        [SerializeField]
        private RectTransform _itemIconArea;

        [SerializeField]
        private Text _descriptionText;

        public void Init(GeServerAgent.Model.Entity.ViewModel.Item.BaseItemEntity item, int count, bool isGreatSuccess)
        {
            // Exactly one effect object is active: the great-success one when isGreatSuccess is
            // true, otherwise the plain one.
            _greateSuccessEffect.SetActive(isGreatSuccess);
            _successEffect.SetActive(!isGreatSuccess);

            // Destroy removes only the ParticleSystem components, so both effect GameObjects stay
            // in place without emitting.
            if (!OptionService.Instance.OptionData.IsEnabledParticleSystem)
            {
                foreach (var particle in _greateSuccessEffect.GetComponentsInChildren<ParticleSystem>())
                {
                    Destroy(particle);
                }
                foreach (var particle in _successEffect.GetComponentsInChildren<ParticleSystem>())
                {
                    Destroy(particle);
                }
            }

            _text.text = $"{item.Name}が{count}個完成しました";
            // The icon is built as a child of _itemIconArea by the shared prefab cache.
            SingletonMonoBehaviour<Gemini.Resource.Cache.CommonComponentPrefabCache>.Instance.MakeItemIcon(_itemIconArea, item);
            _descriptionText.text = item.Description;
        }
    }
}
