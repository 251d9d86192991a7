/*
 * Shows one raid event item with its icon, quantity and name, and runs a given async action when
 * its button is clicked.
 */
using System;
using System.Threading.Tasks;
using GeServerAgent.Model.Entity.ViewModel.Item;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini
{
    public class RaidEventItem : MonoBehaviour
    {
        [SerializeField]
        private GameObject itemIcon;
        [SerializeField]
        private Text quantityText;
        [SerializeField]
        private Text itemText;
        [SerializeField]
        private Button eventButton;

        private ItemIcon _icon;
        private CompositeDisposable _disposable;

        public void Initialize(BaseItemEntity item, Func<Task> action)
        {
            // When the item is reused, the previous icon is destroyed and the previous disposable
            // released before new ones are made. This releases the click registration tied to that
            // disposable, so repeated calls don't stack handlers.
            if (_icon != null)
            {
                Destroy(_icon.gameObject);
                _icon = null;
                _disposable?.Dispose();
            }
            _icon = SingletonMonoBehaviour<Resource.Cache.CommonComponentPrefabCache>.Instance.MakeItemIcon(itemIcon.transform, item, false, true, null, true);
            // The quantity is shown in quantityText instead of on the icon itself.
            _icon.ShowItemQuantity(false);
            _disposable = new CompositeDisposable();

            quantityText.text = item.Quantity.ToString();
            itemText.text = item.Name;
            
            eventButton.OnClick(async (_) =>
            {
                await action.Invoke();
            },
            0.5f, _disposable);
        }

    }
}
