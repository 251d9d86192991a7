/*
 * Runs one in-app purchase on Android and waits for its outcome. StartPayment first validates the
 * API token, reporting a failure through failureAction and ExceptionHandler. It then works out the
 * price and hands the item to the Android bridge with success and error callbacks. The task
 * completes only after one of those callbacks has run.
 */
using System.Threading.Tasks;
using UnityEngine;
using UniRx;
using GeServerAgent.Core.ApiTask;
using System;
using GeServerAgent.Core;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using GeServerAgent.Model.Service;

namespace Gemini
{
    class PaymentComponent : MonoBehaviour
    {
        public static async Task StartPayment(SceneModel model,
            ShopItemEntity shopItem,
            Action<ShopResultEntity> shopResultAction,
            Action failureAction = null
            )
        {
            // APIトークンを更新して、TokenExpiredError を回避する
            var isReset = model.View.Block;
            if (!await AuthService.Instance.ValidateApiToken())
            {
                failureAction?.Invoke();
                ExceptionHandler.Instance.Handle(new ApiError(ApiErrorType.ApplicationError,
                    ServerErrorCode.ApiApplicationError, ""));
                return;
            }
            
            // Puts back the View.Block value that was read before token validation.
            model.View.Block = isReset;
            var url = ItemUtil.GetImageUrl(shopItem);
            var price = shopItem.Price;
            // The discount price applies only while a discount limit exists and is not used up.
            // With limit 3, 2 bought charges DiscountPrice and 3 bought charges Price; with limit
            // 0, Price is always charged.
            if (shopItem.DiscountLimitQuantity != 0 &&
                shopItem.DiscountBoughtCount < shopItem.DiscountLimitQuantity)
            {
                price = shopItem.DiscountPrice;
            }

            // Both callbacks clear waiting, and WaitWhile checks it, so the task ends after
            // whichever callback fires. If neither fires, it never completes.
            var waiting = true;
            void successAction(ShopResultEntity e)
            {
                shopResultAction?.Invoke(e);
                waiting = false;
            }

            void errorAction()
            {
                failureAction?.Invoke();
                waiting = false;
            }

            Android.AndroidAPI.CallStartPaymentForAndroid(
                shopItem.Id, 
                shopItem.ItemName, 
                shopItem.Description, 
                price, 
                1, 
                url, 
                successAction, 
                errorAction);
            await new WaitWhile(() => waiting);
        }
    }
}
