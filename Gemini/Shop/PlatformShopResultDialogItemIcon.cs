/*
 * Exposes a serialized Text through the read-only ItemText property so other code can fill this
 * item row's label.
 */
using GeServerAgent.Model.Service;
using Gemini.Resource.Cache;
using GeServerAgent;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Shop
{
    public class PlatformShopResultDialogItemIcon : MonoBehaviour
    {
        #region UnitySerializeField

        [SerializeField] private Text itemText;
        #endregion

        public Text ItemText { get { return itemText; } }
    }

}
