/*
 * Turns exceptions raised during startup or play into one of the client's own error categories,
 * then uses that category to choose a dialog title, a message and a handling mode. The public
 * entry points log the exception and classify it, with the startup flag deciding between the Start
 * variants and the mid-game ones. The private Handle method then lifts input blocks, notifies
 * OnEventOccurs subscribers and shows the dialog. It either returns to the title scene or freezes
 * the game by setting the time scale to 0 and pausing the TimeNode root. Initialize must run
 * before the first error, because every handling path goes through the model's View and Loader.
 */
namespace Gemini
{
    using System;

    using GeServerAgent.Core;
    using GeServerAgent.Utility;
    using UniRx;
    using UnityEngine;
    using GeServerAgent.Model.Entity.Define;

    using GeServerAgent.Model.Config;
    using ApiError = GeServerAgent.Core.ApiTask.ApiError;
    using ApiErrorType = GeServerAgent.Core.ApiTask.ApiErrorType;

    [Prefab("ExceptionHandler", true)]
    public class ExceptionHandler : SingletonMonoBehaviour<ExceptionHandler>
    {
        /// <summary>
        /// Set only by Initialize. It is dereferenced unguarded in Handle and GoToTitle, so an
        /// error handled before Initialize would throw inside the handler itself.
        /// </summary>
        private SceneModel model;

        /// <summary>
        /// Emits Unit.Default once per handled error, before any dialog appears. It is never
        /// completed, so subscriptions last as long as this singleton does.
        /// </summary>
        private Subject<Unit> _eventOccurs = new Subject<Unit>();
        public IObservable<Unit> OnEventOccurs => this._eventOccurs;

        // エラーコード
        private string[] BaseErrorCode = new string[] {
            "EC_001",
            "SE_001",
            "UM_001",
            "AP_001",
            "CR_001",
            "RE_001",
            "AP_002",
            "AP_003",
            "CR_002",
            "RE_002",
            "SE_002",
            "US_001",
            "AP_004",
            "US_002",
            "AT_001",
            "SE_003",
            "SE_004",

        };

        // エラー判定（クライアント側で独自で作ったもの）
        private enum ErrorType
        {
            /// <summary>
            /// GetErrorCode indexes BaseErrorCode by each member's ordinal, so the member order
            /// must match the table order: Unknown (0) takes the first entry and TimeOut (16) the
            /// seventeenth. Inserting or reordering members changes the code shown to the user.
            /// </summary>
            Unknown,
            NotWorking,                 // 処理時間4倍最大でも応答なしの場合はタイムアウトした
            Maintenance,                // DBメンテナンス
            StartApi,                   // ゲーム起動時のサーバー通信エラー (サーバーからのエラーコードは返ってきている)
            StartApiOnClient,           // ゲーム起動時のサーバー通信エラー (xhr.Errorのなど・・サーバーからのエラーコードは返ってきていない)
            StartResource,              // ゲーム起動時のリソース通信エラー
            StartCommunication,         // ゲーム起動時の通信エラー（Timeout - ソケットを開けない）
            Api,                        // サーバー通信エラー (サーバーからのエラーコードは返ってきている)
            ApiOnClient,                // サーバー通信エラー (xhr.Errorのなど・・サーバーからのエラーコードは返ってきていない)
            Resource,                   // リソース通信エラー
            Version,                    // バージョン不一致エラー
            Ban,                        // BAN判定エラー
            Communication,              // 通信エラー（Timeout - ソケットを開けない）
            Storage,                    // ストレージ容量不足
            ApiToken,                   // APIトークン不一致
            TooManyAttempts,            // リクエスト回数過多
            TimeOut,                    // タイムアウト
        }

        private enum HandlingType
        {
            /// <summary>
            /// Handle has no branch for Ignore, so that value would only lift the input blocks and
            /// notify subscribers, without showing a dialog.
            /// </summary>
            Ignore,
            Abort,
            Title,
        }

        public void Initialize(SceneModel model)
        {
            this.model = model;
        }

        /// <summary>
        /// Passes gameStart = true, so server and client failures map to Start variants. Every
        /// Start variant aborts instead of returning to the title.
        /// </summary>
        public void HandleOnGameStart(Exception e)
        {
            GeLogger.Error(e);
            this.Handle(GetErrorType(e, true));
        }

        /// <summary>
        /// Passes gameStart = false. For example, an ApiError whose ErrorType is HttpError and
        /// whose code is not special becomes Communication, which shows a dialog that returns to
        /// the title.
        /// </summary>
        public void Handle(Exception e)
        {
            GeLogger.Error(e);
            this.Handle(GetErrorType(e, false));
        }

        private void Handle(ErrorType e)
        {
            // Input blocks are lifted first so the error dialog can be tapped.
            this.model.View.Block = false;
            this.model.View.NonAnimationBlock = false;
            // Subscribers are notified for every error, including those handled as Ignore.
            this._eventOccurs.OnNext(Unit.Default);

            switch (this.GetHandlingType(e))
            {
                // Abort leaves the game stopped with no way out; only the Version case on Android
                // offers an action, opening the store.
                case HandlingType.Abort:
                    // setDisplaySleepにより Time.timeScale = 1を強制している場合が存在する
                    // Time.timeScale = 0としても強制リセットされロックアップすることを防止
                    bool isClient = (ClientType.Android == EnvironmentConfig.CurrentClientType);
                    // The update button appears only when both conditions hold: a Version error on
                    // Android. On other clients, a Version error gets the plain dialog with no
                    // action.
                    if (ErrorType.Version == e && isClient)
                    {
                        string storeUrl = "http://www.appstore.example/app/-/appstore/download?action=detail&content_id=633358&is_digital=0";
                        // The callback only opens the store page. The game stays paused
                        // afterwards, because the time scale and the pause are set below
                        // regardless of the branch taken.
                        this.model.View.ShowExceptionDialog(this.GetDialogTitle(e), this.GetDialogMessage(e), () => {
                            Application.OpenURL(storeUrl);
                        }, "アップデートする");
                    }
                    else
                    {
                        this.model.View.ShowExceptionDialog(this.GetDialogTitle(e), this.GetDialogMessage(e));
                    }

                    // Set after the dialog is shown because showing it forces the time scale back
                    // to 1.
                    Time.timeScale = 0;  // エラーダイアログ作成メソッドで表示にした分、戻しておく

                    // ゲーム画面と描画系の停止
                    Gemini.TimeNode.Root.Paused = true;

                    break;

                case HandlingType.Title:
                    // GoToTitle runs as the dialog callback. This path does not touch
                    // Time.timeScale or the TimeNode pause.
                    this.model.View.ShowExceptionDialog(this.GetDialogTitle(e), this.GetDialogMessage(e), this.GoToTitle);
                    break;
            }
        }

        private void GoToTitle()
        {
            // Loading runs from a subscription so the dialog callback returns at once. An
            // exception from the async lambda is not observed here.
            Observable.ReturnUnit().Subscribe(async _ =>
            {
                await this.model.Loader.Load(SceneFlag.Title);
            });
        }

        /// <summary>
        /// Worked trace: for an ApiError with an ordinary code and ErrorType ApiError, gameStart
        /// false gives Api (return to title). The same error with gameStart true gives StartApi,
        /// which aborts.
        /// </summary>
        private ErrorType GetErrorType( Exception e, bool gameStart)
        {
            // Anything that is not an ApiError is treated as a client-side failure; gameStart
            // picks the Start variant so startup failures abort instead of returning to title.
            var apiError = e as ApiError;
            if (apiError == null)
            {
                GeLogger.Warning($">>> >>> SystemException {e.Message}");
                if(!gameStart)
                    return ErrorType.ApiOnClient;
                else
                    return ErrorType.StartApiOnClient;
            }


            GeLogger.Warning($">>> >>> ApiError errorCode={apiError.ErrorCode}, errorType={apiError.ErrorType}");
            // The error code is checked before the error type. Maintenance, Version, Ban and
            // ApiToken therefore map the same way whatever the ErrorType is, and whether or not
            // the game is starting.
            switch (apiError.ErrorCode) {
                case ServerErrorCode.Maintenance:
                    return ErrorType.Maintenance;
                case ServerErrorCode.Version:
                    return ErrorType.Version;
                case ServerErrorCode.Ban:
                    return ErrorType.Ban;
                // A cache reload notice returns to title mid-game (Communication) but aborts at
                // startup.
                case ServerErrorCode.CacheFileReloadNotification:
                    if(!gameStart)
                        return ErrorType.Communication;
                    else
                        return ErrorType.StartApi;
                case ServerErrorCode.ApiToken:
                    return ErrorType.ApiToken;
                default:
                    switch (apiError.ErrorType) {
                        case ApiErrorType.HttpError:
                            if(!gameStart)
                                return ErrorType.Communication;
                            else
                                return ErrorType.StartCommunication;
                        // Other server errors count as TimeOut mid-game, which aborts rather than
                        // returning to title.
                        case ApiErrorType.OtherServerError:
                            if (!gameStart)
                                return ErrorType.TimeOut;
                            else
                                return ErrorType.StartCommunication;
                        case ApiErrorType.ApiError:
                            if (!gameStart)
                                return ErrorType.Api;
                            else
                                return ErrorType.StartApi;
                        // Any other ApiErrorType becomes Unknown mid-game. Unknown has no case in
                        // GetHandlingType, so it reaches the final Abort fallback.
                        default:
                            if (!gameStart)
                                return ErrorType.Unknown;
                            else
                                return ErrorType.StartApi;
                    }
            }
        }

        /// <summary>
        /// Only Maintenance, Version and Ban get distinct titles; every other category, listed or
        /// not, shares the generic title.
        /// </summary>
        private string GetDialogTitle(ErrorType errorType)
        {
            switch (errorType)
            {
                case ErrorType.NotWorking: return "エラー";
                case ErrorType.Maintenance: return "メンテナンス";
                case ErrorType.StartApi: return "エラー";
                case ErrorType.StartApiOnClient: return "エラー";
                case ErrorType.StartResource: return "エラー";
                case ErrorType.StartCommunication: return "エラー";
                case ErrorType.Api: return "エラー";
                case ErrorType.ApiOnClient: return "エラー";
                case ErrorType.Resource: return "エラー";
                case ErrorType.Version: return "アップデート";
                case ErrorType.Ban: return "接続エラー";
                case ErrorType.Communication: return "エラー";
                case ErrorType.Storage: return "エラー";
                case ErrorType.ApiToken: return "エラー";
                case ErrorType.TooManyAttempts: return "エラー";
                case ErrorType.TimeOut: return "エラー";
                default: return "エラー";
            }
        }

        /// <summary>
        /// The result is the code line, including its trailing newline, followed by the body text.
        /// For example, Maintenance (ordinal 2) shows the third table entry on the first line, with
        /// the maintenance notice below it.
        /// </summary>
        private string GetDialogMessage(ErrorType errorType)
        {
            var errorCode = GetErrorCode(errorType);
            var message = GetErrorMessage(errorType);
            return errorCode + message;
        }
        private string GetErrorCode(ErrorType errorType)
        {
            // エラー判定（クライアント側で独自で作ったもの）からエラーコードを取得する
            int i = (int)errorType;
            string code;
            // Ordinals past the table fall back to the bare number, e.g. ErrorType 20 shows "20".
            // Today all 17 values have a code.
            if(i < this.BaseErrorCode.Length){
                code = this.BaseErrorCode[i];
            }
            else{
                code = $"{i}";
            }

            return $"エラーコード : {code}\n";
        }
        private string GetErrorMessage(ErrorType errorType)
        {
            switch (errorType)
            {
                case ErrorType.NotWorking: return "タイムアウトしました。\n時間をおいてアプリ・ブラウザの再起動をお願いいたします。";
                case ErrorType.Maintenance: return "メンテナンスが開始されました。\nメンテナンス終了までお待ちください。\nメンテナンス終了後に\n再度アプリ・ブラウザを立ち上げて頂くようお願いいたします。";
                case ErrorType.StartApi: return "エラーが発生しました。\n時間をおいてアプリ・ブラウザの再起動をお願いいたします。";
                case ErrorType.StartApiOnClient: return "エラーが発生しました。\n時間をおいてアプリ・ブラウザの再起動をお願いいたします。";
                case ErrorType.StartResource: return "エラーが発生しました。\n時間をおいてアプリ・ブラウザの再起動をお願いいたします。";
                case ErrorType.StartCommunication: return "タイムアウトしました。\n時間をおいてアプリ・ブラウザの再起動をお願いいたします。";
                case ErrorType.Api: return "エラーが発生しました。\nタイトル画面へ戻ります。";
                case ErrorType.ApiOnClient: return "エラーが発生しました。\n時間をおいてアプリ・ブラウザの再起動をお願いいたします。";
                case ErrorType.Resource: return "エラーが発生しました。\nタイトル画面へ戻ります。";
                case ErrorType.Version:

                    // The message depends on the client type, matching the Android-only update
                    // button that Handle adds for Version errors.
                    ClientType clientType = EnvironmentConfig.CurrentClientType;

                    if(clientType == ClientType.Android)
                        return "アプリのアップデートをお願いいたします。\n\n※「アップデートする」をタップすると\nTORVATRA Gamesストアへ遷移します";
                    else
                        return "新しいデータがあります。\nブラウザの再起動をお願いいたします。";

                case ErrorType.Ban: return "お客様のユーザーデータに不具合が見つかりましたため\nお手数ですがお問合せフォームより\nお問い合わせください。";
                case ErrorType.Communication: return "タイムアウトしました。\nタイトル画面へ戻ります。";
                case ErrorType.Storage: return "空き容量がないため、ダウンロードができません。\nお手数ですが、一度アプリを終了し空き容量をご確認ください。";
                case ErrorType.ApiToken: return "別の端末によってログインが行われました。\nアプリ・ブラウザの再起動をお願いいたします。";
                case ErrorType.TooManyAttempts: return "リクエスト数の上限に到達しました。\nタイトル画面へ戻ります。";
                case ErrorType.TimeOut: return "タイムアウトしました。\n時間をおいてアプリ・ブラウザの再起動をお願いいたします。";
                default: return "エラーが発生しました。\n時間をおいてアプリ・ブラウザの再起動をお願いいたします。";
            }
        }

        /// <summary>
        /// Only Api, Resource and Communication return to title; every other type, including
        /// Unknown through the fallback, aborts. Ignore is never returned.
        /// </summary>
        private HandlingType GetHandlingType(ErrorType errorType)
        {
            switch(errorType)
            {
                // タイトルに戻すやつ
                case ErrorType.Api:
                case ErrorType.Resource:
                case ErrorType.Communication:
                    return HandlingType.Title;

                // ゲーム機能を停止するやつ
                case ErrorType.NotWorking:
                case ErrorType.Maintenance:
                case ErrorType.StartApi:
                case ErrorType.StartApiOnClient:
                case ErrorType.StartResource:
                case ErrorType.StartCommunication:
                case ErrorType.ApiOnClient:
                case ErrorType.Version:
                case ErrorType.Ban:
                case ErrorType.Storage:
                case ErrorType.ApiToken:
                case ErrorType.TooManyAttempts:
                case ErrorType.TimeOut:
                    return HandlingType.Abort;
            }

            // Reached for any category not listed above, such as Unknown, so unrecognised
            // categories stop the game instead of being ignored.
            return HandlingType.Abort;
        }
    }
}
