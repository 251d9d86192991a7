/*
 * Header row for the material place list: Initialize only sets the inherited title text, and
 * select and unselect do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GeServerAgent.Model.Entity.ViewModel.Recipe;
using GeServerAgent.Security;
using UniRx;
using GeServerAgent.Utility;

namespace Gemini
{
    public class MaterialHeaderIcon : MaterialPlaceIconBase
    {
        public void Initialize(string title)
        {
            titleText.text = title;
        }

        protected override void OnSelect() { }

        protected override void OnUnselect() { }
    }
}
