/*
 * Shows serial-code success details: two texts plus one item icon, with quantity, for each reward.
 * Shortly after each enable it sets the scrollbar value to 1.
 */
using System;
using System.Collections.Generic;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.SerialCode;
using GeServerAgent.Model.Service;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Gemini
{
    public class SerialCodeSuccessDialog : MonoBehaviour
    {
        [SerializeField] private Text rewardText;
        [SerializeField] private Text descriptionText;
        [SerializeField] private GameObject content;
        [SerializeField] private Scrollbar _scrollbar;


        private void OnEnable()
        {
            // The scrollbar is set 0.1 seconds after enabling; AddTo drops the pending call if
            // this component is destroyed first.
            Observable.ReturnUnit()
                .Delay(TimeSpan.FromSeconds(0.1f))
                .Subscribe(_ => ScrollBarPosition())
                .AddTo(this);
        }

        private void ScrollBarPosition()
        {
            if (_scrollbar.value != 1)
            {
                _scrollbar.value = 1;
            }
        }

        public void DialogInit(string reward, string description, List<RewardItem> itemList)
        {
            rewardText.text = reward;
            descriptionText.text = description;

            // Icons are added to content without clearing it, so calling DialogInit twice on one
            // object adds the rewards twice.
            foreach (var item in itemList)
            {
                // The numeric item_type is cast to ItemType to look up the master item with its id
                // and quantity.
                var masterItem = ItemService.Instance.GetMasterItem((ItemType) item.item_type,
                    item.item_id, item.quantity);
                var itemIcon = SingletonMonoBehaviour<Resource.Cache.CommonComponentPrefabCache>.Instance.MakeItemIcon(
                    content.transform, masterItem);
                itemIcon.ShowItemQuantity(true);
            }
        }
    }
}
