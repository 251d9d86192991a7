/*
 * Runs the Android account and payment flow against the game server. GetMyProfile fetches the
 * player's profile and stores it in PlayerService. It then posts that profile to the token
 * endpoint and keeps the returned token in RestApiConfig for later requests.
 * CallStartPaymentForAndroid creates a payment, registers its id with the server and opens the
 * platform payment view. A Succeeded event fetches the purchase result and hands it to the
 * caller's callback, while Failed, Cancelled or an error runs the failure callback. The callbacks
 * and the price live in static fields, so only one payment's handlers are held at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TORVATRA.Unity;
using static GeServerAgent.ServerProvider.Model;
using GeServerAgent.Utility;
using UniRx;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using GeServerAgent.Model.Service;
using ShopResultEntity = GeServerAgent.Model.Entity.ViewModel.Shop.ShopResultEntity;


namespace Gemini.Android
{
    /// <summary>
    /// JSON shape of the token endpoint's reply; MakeRequest reads only payload.token, and
    /// encrypted_payload is not read here.
    /// </summary>
    [System.Serializable]
    class Response
    {
        public string encrypted_payload;
        public Payload payload;
    }

    /// <summary>
    /// Nested object of Response holding the token that MakeRequest stores as
    /// RestApiConfig.Instance.CurrentToken.
    /// </summary>
    [System.Serializable]
    class Payload
    {
        public string token;
    }

    class AndroidAPI
    {
        /// <summary>
        /// Success handler for the current payment, set by CallStartPaymentForAndroid and called
        /// with the purchase result by SuccessStartPaymentAsync; when it is null, the result is
        /// fetched but passed to no one.
        /// </summary>
        private static Action<ShopResultEntity> _callback;

        /// <summary>
        /// Run by OnErrorOrCancel when the payment view reports failure or cancel, or when posting
        /// the payment or opening the view errors.
        /// </summary>
        private static Action _failureCallback;
        /// <summary>
        /// Price of the current payment, copied from the int Price argument and passed to DMP.Spend
        /// after a successful purchase.
        /// </summary>
        private static double _price;
        public static void GetMyProfile()
        {
            RestApiHelper.Request.GetMyProfile().Subscribe(result =>
            {
                var person = result.GetFirstEntry();

                int parsedAge;
                // TryParse returns false for null, empty or non-numeric text, so age becomes null
                // instead of throwing: "25" gives 25, "" gives null.
                int? age = int.TryParse(person.age, out parsedAge) ? parsedAge : (int?)null;
                // The profile is stored before the token request starts, so it is already set even
                // if that request fails.
                PlayerService.Instance.Profile = new GeServerAgent.Model.Entity.ViewModel.Player.PlayerProfile(
                    person.id,
                    person.nickname,
                    person.aboutMe,
                    person.birthday,
                    person.addresses.formatted,
                    person.gender,
                    age,
                    person.bloodType,
                    person.userType
                );

                // The token exchange starts only after the profile arrives, because it sends the
                // person's id, nickname and user type.
                MakeRequest(person);
            }, ex =>
            {
            });
        }

        /// <summary>
        /// GE-Server-API を呼ぶ前に、token を GE-Server-PHP に reqeust を投げる処理を交ぜる
        /// </summary>
        /// <param name="parson"></param>
        private static void MakeRequest(Person parson)
        {
            // The token endpoint sits under the same BaseEndpoint as the payment callback URL
            // built in CallStartPaymentForAndroid.
            string url = RestApiConfig.Instance.BaseEndpoint + "/api/token";
            var parameters = new Dictionary<string, string>();
            parameters.Add("opensocial_app_id", "YOUR_OPENSOCIAL_APP_ID");
            parameters.Add("opensocial_owner_id", parson.id);
            parameters.Add("nick_name", parson.nickname);
            parameters.Add("user_type", parson.userType);
            parameters.Add("is_low_spec", "false");
            // client_type is sent as the enum's numeric value in text form, not as its name.
            parameters.Add("client_type", ((int)GeClientType.Android).ToString());

            RestApiHelper.Batch.PostMakeRequest(url, parameters).Subscribe(result =>
            {
                // GeServerで取得したトークンを保持する
                var response = GeJson.FromJson<Response>(result.body);
                // Requests that read RestApiConfig.Instance.CurrentToken see this token only after
                // this reply has been handled.
                RestApiConfig.Instance.CurrentToken = response.payload.token;
            }, ex =>
            {
                //失敗した場合
            });
        }


        private static void OnErrorOrCancel()
        {
            // When no failure callback was given, a failure or cancel leads to no further action
            // here.
            if (_failureCallback != null)
            {
                _failureCallback();
            }
        }
        
        /// <summary>
        /// Creates a one-item payment for Count units at Price each, then registers it and opens
        /// it. Callback receives the purchase result on success, and FailureCallback runs on
        /// failure or cancel.
        /// </summary>
        public static void CallStartPaymentForAndroid(long ItemPriceId, string Name, string Description, int Price,
            int Count, string ItemImageURL, Action<ShopResultEntity> Callback = null,
            Action FailureCallback = null)
        {
            var payment = new Payment()
            {
                callbackUrl = RestApiConfig.Instance.BaseEndpoint + "/oauth/payment/handler",
                message = Description
            };

            // Because these fields are static, this call replaces the callbacks and price of any
            // earlier payment that has not finished.
            _callback = Callback;
            _failureCallback = FailureCallback;
            _price = Price;
            
            var paymentItem = new PaymentItem()
            {
                itemId = ItemPriceId.ToString(),
                itemName = Name,
                unitPrice = Price,
                quantity = Count,
                imageUrl = ItemImageURL,
                description = Description
            };

            // The item is added to the payment's list before the payment is posted.
            payment.paymentItems.Add(paymentItem);

            // The handler is async so that the payment id is registered with the server before the
            // view opens; if registration throws, the view is not opened.
            RestApiHelper.Request.PostPayment(payment).Subscribe(async result =>
            {
                var responsePayment = result.GetFirstEntry();

                // Uses the paymentId that the server assigned in its response.
                await RegisterPaymentId(responsePayment.paymentId, ItemPriceId, Name, Price, Count);

                OpenPaymentView(responsePayment);
            }, ex =>
            {
                OnErrorOrCancel();
            });
        }

        public static void OpenPaymentView(Payment responsePayment)
        {
            // Events from the payment view decide the outcome; any kind other than Succeeded,
            // Failed or Cancelled is ignored and runs neither callback.
            SdkPlugin.OpenPaymentViewAsObservable(responsePayment).Subscribe(result =>
            {
                switch (result.kind)
                {
                    case WebViewEventKind.Succeeded:
                        // Not awaited: the result lookup and the success callback complete after
                        // this handler has returned.
                        SuccessStartPaymentAsync(responsePayment.paymentId);
                        break;
                    case WebViewEventKind.Failed:
                        OnErrorOrCancel();
                        break;
                    case WebViewEventKind.Cancelled:
                        OnErrorOrCancel();
                        break;
                    default:
                        break;
                }
            }, (Exception ex) =>
            {
                // For HTTP failures only the status code is logged, and other exceptions are
                // logged whole; both paths then run the failure callback.
                HttpException httpEx = ex as HttpException;

                if (httpEx != null)
                {
                    GeLogger.Debug(string.Format("HTTP ERROR. :{0}", httpEx.result.statusCode));
                }
                else
                {
                    GeLogger.Debug(string.Format("androidPayment is failure. :{0}", ex));
                }
                OnErrorOrCancel();
            });
        }

        /// <summary>
        /// 課金情報の登録
        /// </summary>
        /// <param name="PaymentId"></param>
        /// <param name="ItemPriceId"></param>
        /// <param name="Name"></param>
        /// <param name="Price"></param>
        /// <param name="Count"></param>
        /// <returns></returns>
        public static async Task RegisterPaymentId(string PaymentId, long ItemPriceId, string Name, int Price, int Count)
        {
            try
            {
                // Exceptions are passed to the ExceptionHandler and then rethrown, so the awaiting
                // handler in CallStartPaymentForAndroid stops before it opens the view.
                await GeServerAgent.ServerProvider.Model.Shop.RegisterPaymentId(PaymentId, ItemPriceId, Name, Price, Count);
            }
            catch (Exception e)
            {
                SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                throw e;
            }
        }

        /// <summary>
        /// 課金完了後、購入結果を取得してコールバックに返す
        /// </summary>
        /// <param name="PaymentId"></param>
        /// <returns></returns>
        public static async void SuccessStartPaymentAsync(string PaymentId)
        {
            try
            {
                // The callback receives the server's result for this payment id. It runs before
                // DMP.Spend, so a callback that throws also skips Spend and its exception goes to
                // the ExceptionHandler.
                var entity = await GeServerAgent.ServerProvider.Model.Shop.PaymentResult(PaymentId);
                _callback?.Invoke(entity);
                DMP.Spend(_price);
            }
            catch (Exception e)
            {
                SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                throw e;
            }
        }
    }
}
