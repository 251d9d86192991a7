/*
 * Accessory vote cell that adds a point text to the accessory icon; SetPoint writes the quantity
 * as plain digits, for example 12 for 12.
 */
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Accessory;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider;
using GeServerAgent.Utility;
using Gemini.Resource.Cache;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Gemini
{
    public class VoteWrapAccessoryIcon : WrapAccessoryIcon
    {
        [SerializeField]
        private Text point;

        public void SetPoint(long quantity)
        {
            point.text = quantity.ToString();
        }
    }
}
