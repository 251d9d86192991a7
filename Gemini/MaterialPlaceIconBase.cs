/*
 * Base for rows of the material place list: it holds the title Text that subclasses write to and
 * makes select and unselect do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Security;
using Gemini.Resource.Cache;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider;
using UniRx;

namespace Gemini
{
    public class MaterialPlaceIconBase : IconBase
    {
        [SerializeField]
        protected Text titleText;

        protected override void OnSelect() { }

        protected override void OnUnselect() { }
    }
}
