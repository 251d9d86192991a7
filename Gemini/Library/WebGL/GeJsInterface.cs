/*
 * Connects the Unity WebGL build with functions supplied by the page through "__Internal" imports.
 * Static Call… and Deploy… methods start browser-side work, and public instance methods that take
 * one string or int receive the answers. Results travel through static callback fields, so only
 * one payment, movie or title full-screen request can be pending at a time, and a new call
 * replaces the previous callback. For a payment, CallStartPayment must store the callbacks before
 * StartPayment runs, because SuccessStartPaymentAsync or FailureStartPayment reads them later.
 * Errors are passed to the shared ExceptionHandler instead of being thrown.
 */
using System;
using System.Runtime.InteropServices;
using GeServerAgent;
using GeServerAgent.Core;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.ViewModel.Player;
using GeServerAgent.Model.Config;
using GeServerAgent.Model.Entity.ViewModel.Shop;
using GeServerAgent.Model.Service;
using static GeServerAgent.ServerProvider;
using GeServerAgent.Utility;
using UnityEngine;

namespace Gemini.Library.WebGL
{
    public class GeJsInterface: MonoBehaviour
    {
        /// <summary>
        /// Set by CallStartPayment and invoked by SuccessStartPaymentAsync with the result the
        /// server reports for the payment.
        /// </summary>
        private static Action<ShopResultEntity> _shopCallback;
        private static Action _failureCallback;
        /// <summary>
        /// Holds the callback for the movie that CallPlayMovie started; FinishMovie runs it once
        /// and then clears it.
        /// </summary>
        private static Action _movieCallback;
        /// <summary>
        /// Set by CallChangeFullScreen and consumed once by ExecutedFullScreen.
        /// </summary>
        private static Action<bool> _titleFullScreenCallback;

        [DllImport("__Internal", EntryPoint = "SendAPIToken")]
        public static extern string SendAPIToken();

        [DllImport("__Internal", EntryPoint = "TryCopyToBuffer")]
        public static extern void TryCopyToBuffer(string textVal);

        [DllImport("__Internal", EntryPoint = "DeployConfirmDialogHTML")]
        private static extern void DeployConfirmDialogHTML(string confirmStr);

        [DllImport("__Internal", EntryPoint = "DeployEventPanelHTML")]
        private static extern void DeployEventPanelHTML(Int64 eventId);

        [DllImport("__Internal", EntryPoint = "StartPayment")]
        public static extern void StartPayment(int ItemPriceId, string Name, string Description, int Price, int Count,
            string ItemImageURL);

        [DllImport("__Internal", EntryPoint = "SetupMovie")]
        public static extern void SetupMovie();

        [DllImport("__Internal", EntryPoint = "PlayMovie")]
        public static extern void PlayMovie(string isMute, int BgmVolume);

        [DllImport("__Internal", EntryPoint = "ChangeScreenSize")]
        public static extern void ChangeScreenSize(int screenLevel);

        [DllImport("__Internal", EntryPoint = "IsFullScreen")]
        public static extern bool IsFullScreen();
        [DllImport("__Internal", EntryPoint = "ShowHowto")]
        public static extern void ShowHowto(int htmlHelpCategoryId);

        /// <summary>
        /// コールバックを受けるためのサーバーへのHTTP通信のためのトークンを取得する
        /// </summary>
        /// <param name="message"></param>
        public void ReceiveAPIToken(string message)
        {
            var serverToken = message;
            // Overwrites any earlier token in the shared RestApiConfig singleton, so later
            // requests use the most recent one.
            RestApiConfig.Instance.CurrentToken = serverToken;
        }

        /// <summary>
        /// StartPayment 支払いスタートさせる
        /// </summary>
        /// <param name="ItemPriceId"></param>
        /// <param name="Name"></param>
        /// <param name="Description"></param>
        /// <param name="Price"></param>
        /// <param name="Count"></param>
        /// <param name="ItemImageURL"></param>
        public static void CallStartPayment(int ItemPriceId, string Name, string Description, int Price, int Count,
            string ItemImageURL, Action<ShopResultEntity> callback = null, Action failureCallback = null)
        {
            // A failure in logging or in the native call goes to ExceptionHandler instead of
            // reaching the caller; if no handler is set, it is dropped.
            try
            {
                GeLogger.Debug(string.Format("CallStartPayment is start. ItemPriceId={0} Name={1} Description={2} Price={3} Count={4} ItemImageURL={5}", ItemPriceId, Name, Description, Price, Count, ItemImageURL));
                // Both fields are assigned even when the arguments are null, so an earlier
                // purchase's callbacks cannot run for this one.
                _shopCallback = callback;
                _failureCallback = failureCallback;
                GeLogger.Debug("Call StartPayment");
                StartPayment(ItemPriceId, Name, Description, Price, Count, ItemImageURL);
            }
            catch (Exception e)
            {
                ExceptionHandler?.Invoke(e);
            }
        }

        /// <summary>
        /// 支払いが成功したので、内容を通知する
        /// </summary>
        /// <param name="PaymentId"></param>
        public async void SuccessStartPaymentAsync(string PaymentId)
        {
            // The method is async void, so a caller cannot observe its exceptions; this try/catch
            // is the only place they are handled.
            try
            {
                GeLogger.Debug("StartPayment is success. PaymentId=" + PaymentId);

                // The shop callback runs only after the server returns a result for this
                // PaymentId; if that request throws, the callback is skipped and the exception
                // goes to ExceptionHandler.
                var result = await GeServerAgent.ServerProvider.Model.Shop.PaymentResult(PaymentId);
                GeLogger.Debug("end StartPayment. PaymentId=" + PaymentId);
                _shopCallback?.Invoke(result);
            }
            catch (Exception e)
            {
                ExceptionHandler?.Invoke(e);
            }
        }

        /// <summary>
        /// 支払いが失敗したので、内容を通知する
        /// </summary>
        /// <param name="errorCode"></param>
        public void FailureStartPayment(int errorCode)
        {
            GeLogger.Debug(string.Format("StartPayment is failure. ErrorCode={0}", errorCode));
            // The failure callback runs before both fields are cleared, so the pending purchase
            // ends even when the error code below reports nothing.
            _failureCallback?.Invoke();
            _shopCallback = null;
            _failureCallback = null;
            // Only two codes produce an error. UnexpectedError raises a plain Exception, and
            // PaymentFailure raises an ApiError of type WebGlFailure with ServerErrorCode.None.
            // Any other code only runs the failure callback.
            switch (errorCode)
            {
                case (int)DealResult.UnexpectedError:
                    ExceptionHandler?.Invoke(new Exception(string.Format("StartPayment is failure. ErrorCode={0}", errorCode)));
                    break;
                case (int)DealResult.PaymentFailure:
                    ExceptionHandler?.Invoke(new ApiError(ApiErrorType.WebGlFailure, ServerErrorCode.None, string.Format("StartPayment is failure. ErrorCode={0}", errorCode)));
                    break;
            }
        }

        public static void CallSetupMovie()
        {
            SetupMovie();
        }

        public static void CallPlayMovie(bool isMute, int BgmVolume, Action callback = null)
        {
            _movieCallback = callback;
            // The native PlayMovie takes the mute flag as the text "true" or "false", not as a
            // bool.
            string muteFlg;
            // suete muteFlg "true" or "false"
            if (isMute)
            {
                muteFlg = "true";
            }
            else
            {
                muteFlg = "false";
            }

            PlayMovie(muteFlg, BgmVolume);
        }

        public void FinishMovie()
        {
            // Clearing after the call means a second FinishMovie without a new CallPlayMovie does
            // nothing.
            _movieCallback?.Invoke();
            _movieCallback = null;
        }

        public void FullScreen()
        {
            // Toggles Unity's own full-screen flag directly and does not go through
            // ChangeScreenSize.
            Screen.fullScreen = !Screen.fullScreen;
        }

        public static void CallChangeScreenSize(int screenLevel)
        {
            ChangeScreenSize(screenLevel);
        }

        public static void CallChangeFullScreen(int defaultScreenLevel, bool isFullScreen, Action<bool> callback = null)
        {
            _titleFullScreenCallback = callback;
            // Level 3 is used for full screen and the caller's default otherwise:
            // CallChangeFullScreen(1, true) sends 3, while CallChangeFullScreen(1, false) sends 1.
            int screenLevel = 3;
            if (!isFullScreen)
            {
                screenLevel = defaultScreenLevel;
            }

            ChangeScreenSize(screenLevel);
        }
        
        public void ExecutedFullScreen(string isFullscreen)
        {
            // Only the exact text "true" counts as full screen; any other value, including null,
            // reports false.
            if(isFullscreen == "true")
                _titleFullScreenCallback?.Invoke(true);
            else
                _titleFullScreenCallback?.Invoke(false);
            
            _titleFullScreenCallback = null;
        }

        /// <summary>
        /// Unlike the title callback, this one stays registered and runs on every
        /// OnFullScreenChange until it is replaced.
        /// </summary>
        private static Action<bool> onFullScreenChange;

        public static void SetFullScreenChangeCallback(Action<bool> callback)
        {
            onFullScreenChange = callback;
        }

        public void OnFullScreenChange(int isFullScreen)
        {
            // Any nonzero value means full screen, so 0 gives false while 1 or -1 gives true.
            onFullScreenChange?.Invoke(isFullScreen != 0);
        }

        /// <summary>
        /// runtime.jslib に @playerProfileDataJson で定義されているDTOに対応したクラス
        /// DateTime 型で GeJsInterface.SendPlayerProfile.PlayerProfileData を定義してしまった場合、
        /// JSON文字列を受け取る関数を呼び出すと以下のエラーになる。
        ///　 Type `System.DateTime` is not marked as serializable.
        /// </summary>
        [Serializable]
        private class PlayerProfileData
        {
            /// <summary>
            /// Every field is a string so JsonUtility can fill it; SetPlayerProfile converts
            /// birthday and age afterwards.
            /// </summary>
            public string userId;
            public string nickName;
            public string aboutMe;
            public string birthday;
            public string address;
            public string gender;
            public string age;
            public string bloodType;
            public string userType;
        }
        
        /// <summary>
        /// JSから受け取ったプレイヤー情報を共有データに格納する
        /// cf. playerProfileDataJson をセットしている runtime.jslib
        /// DateTime? 型で GeJsInterface.SendPlayerProfile.PlayerProfileData を作ってしまうと、JSONで value を受けたときにシリアライズ出来ない
        /// </summary>
        /// <param name="profileJson"></param>
        public void SetPlayerProfile(string profileJson)
        {
            GeLogger.Debug(">>> SetPlayerProfile " + profileJson);
            var data = JsonUtility.FromJson<PlayerProfileData>(profileJson);
            var birthday = ParseDateTime(data.birthday);
            int? age = null;
            // A missing or non-numeric age becomes null instead of failing; "25" becomes 25.
            if (int.TryParse(data.age, out int i))
            {
                age = i;
            }
            // Replaces the whole shared profile; nothing from the previous profile is kept.
            PlayerService.Instance.Profile = new PlayerProfile
            (
                data.userId,
                data.nickName,
                data.aboutMe,
                birthday,
                data.address,
                data.gender,
                age,
                data.bloodType,
                data.userType
            );
        }

        /// <summary>
        /// 日付を DataTime にパースする。
        ///　try-catch 句でランタイム例外が発生するのは、親クラスを持っているときに以下の静的コンストラクタが失敗してしまうのが原因。
        /// https://stackoverflow.com/questions/22488058/case-specific-exception-is-always-caught-by-general-exception-handler-with-c-sh
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private DateTime? ParseDateTime(string value)
        {
            DateTime dateValue;
            DateTime? retDateTime;
            try
            {
                // A null or unparseable value gives null instead of an exception; for example
                // "1990-04-01" gives that date.
                retDateTime = DateTime.TryParse(value, out dateValue) ? dateValue : (DateTime?)null;
            }
            catch(TypeInitializationException)
            {
                // The same parse is tried once more after a TypeInitializationException; if the
                // retry also throws, the exception reaches the caller.
                retDateTime = DateTime.TryParse(value, out dateValue) ? dateValue : (DateTime?)null;
            }

            return retDateTime;

        }
        
        /// <summary>
        /// A public wrapper around the private native import.
        /// </summary>
        public static void DeployWebGLConfirmDialogHTML(string confirmStr)
        {
            DeployConfirmDialogHTML(confirmStr);
        }

        public static void DeployWebGLEventPanelHTML(Int64 eventId)
        {
            DeployEventPanelHTML(eventId);
        }
        
        /// <summary>
        /// CallBackFromJs invokes this without clearing it, so it runs on every call until it is
        /// replaced.
        /// </summary>
        public static Action FromJsCallback;

        /// <summary>
        /// The one place where this class reports errors; while it is null, those errors are lost
        /// without notice.
        /// </summary>
        public static Action<Exception> ExceptionHandler;

        public void CallBackFromJs()
        {
            FromJsCallback?.Invoke();
        }
    }
}
