/*
 * Runs the TORVATRA SDK's batch, request and web-view calls from UI buttons and shows the SDK log
 * as colored lines in a scroll view. Awake sets up the plugin and subscribes to the named logger.
 * It then builds one Concat chain of most tests and binds each button to a single test wrapped in
 * ShowLoading. Every test is a deferred observable that logs a start line, calls one API, logs the
 * result fields, and may store part of the result in a reactive state field: profile, friends,
 * payment, user texts or ignore candidates. Those fields switch buttons on and off, and the
 * CheckAndGet helpers read them as preconditions that throw TestException when empty. Each test
 * logs and swallows its own error, so the chain goes on after a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Diagnostics;
using TORVATRA;
using TORVATRA.Unity;
using UnityEngine;
using UnityEngine.UI;
using System.Net;

namespace TORVATRA.Unity.Sample
{
    /// <summary>
    /// The UI references below are used in Awake, the log handler and the loading methods with no
    /// null check, so each one must be set in the scene before the component wakes. The state
    /// fields are shared in two directions: the test observables write them from their result
    /// callbacks, and the button subscriptions in Awake read their counts or null state to switch
    /// buttons on and off.
    /// </summary>
    public class TestUIController : MonoBehaviour 
    {
    
        #region UI参照
        /// <summary>
        /// Set from whichever Person was last stored in _myProfile by one of the three profile
        /// tests, through the subscription in Awake.
        /// </summary>
        public Text userIdText;
        /// <summary>
        /// Updated in the same _myProfile subscription as userIdText, so the two always show the
        /// same stored profile.
        /// </summary>
        public Text nicknameText;
        /// <summary>
        /// Hides every current log line and pushes it onto _textObjectCache. Nothing is destroyed.
        /// </summary>
        public Button clearAllLogsButton;
        /// <summary>
        /// Its content RectTransform is the parent of every log line. After each line is added, its
        /// normalized position is reset so the view shows the bottom.
        /// </summary>
        public ScrollRect logViewScrollRect;
        /// <summary>
        /// Must carry a Text component, because the log subscriber calls GetComponent&lt;Text&gt;()
        /// on each new instance and writes text and color to the result.
        /// </summary>
        public GameObject logViewItemPrefab;
        /// <summary>
        /// Only the active state of this component's GameObject is changed, by BeginLoading and
        /// EndLoading. No CanvasGroup property is read or set here.
        /// </summary>
        public CanvasGroup loadingView;
        /// <summary>
        /// Runs the whole Concat chain built in Awake under a single loading overlay.
        /// </summary>
        public Button testAllAPIsButton;
        /// <summary>
        /// Calls TestObsoleteAPIs.Test directly on the click, with no loading overlay and no
        /// observable around it.
        /// </summary>
        public Button testObsoleteAPIsButton;
        public Button batchGetProfileButton;
        public Button batchGetFriendsButton;
        /// <summary>
        /// Interactable only while _myFriends has at least one entry, because the message
        /// recipients come from CheckAndGetFriendIds.
        /// </summary>
        public Button batchPostMessageButton;
        /// <summary>
        /// Interactable only after a payment has been stored in _payment by RequestPostPayment.
        /// </summary>
        public Button batchGetPaymentButton;
        /// <summary>
        /// Interactable only while _userTexts is not empty, because the query sends every stored
        /// text ID.
        /// </summary>
        public Button batchGetInspectionButton;
        /// <summary>
        /// Has no precondition. Its results add candidates to _ignoreTargetIds and so can enable
        /// batchExistsInIgnorelistButton.
        /// </summary>
        public Button batchGetIgnorelistButton;
        /// <summary>
        /// Interactable only while _ignoreTargetIds holds at least one ID.
        /// </summary>
        public Button batchExistsInIgnorelistButton;
        /// <summary>
        /// Interactable only while _myFriends holds at least one entry. The thumbnail query takes
        /// all friend IDs.
        /// </summary>
        public Button batchGetThumbnailButton;
        public Button batchPostMakeRequestButton;
        /// <summary>
        /// The request buttons call the RestApiHelper.Request versions of the tests. Their
        /// preconditions match the batch versions that read the same state.
        /// </summary>
        public Button requestGetMyProfileButton;
        public Button requestGetMyFriendsButton;
        public Button requestPostActivityButton;
        public Button requestPostMessageButton;
        public Button requestPostPaymentButton;
        public Button requestGetInspectionButton;
        public Button requestPutInspectionButton;
        /// <summary>
        /// Never disabled, because this post is the call that fills _userTexts for the other
        /// inspection buttons.
        /// </summary>
        public Button requestPostInspectionButton;
        /// <summary>
        /// Disabled again as soon as a delete empties _userTexts, because the count subscription in
        /// Awake sees the drop to zero.
        /// </summary>
        public Button requestDeleteInspectionButton;
        public Button requestGetMyIgnorelistButton;
        public Button requestExistsInMyIgnorelistButton;
        public Button requestGetThumbnailButton;
        /// <summary>
        /// The two web-view buttons are bound without ShowLoading, so no overlay is shown while the
        /// web view is open.
        /// </summary>
        public Button openInviteViewButton;
        /// <summary>
        /// Shares the payment precondition with batchGetPaymentButton. OpenPaymentView passes the
        /// stored Payment object itself.
        /// </summary>
        public Button openPaymentViewButton;
        #endregion

        #region 定数
        /// <summary>
        /// ログのLogger名
        /// </summary>
        private const string LoggerName = "TORVATRA SDK TEST";
        #endregion
    
        #region ローカル定義型
        /// <summary>
        /// テスト用の例外
        /// </summary>
        private class TestException : Exception
        {
            /// <summary>
            /// Thrown by the CheckAndGet helpers when a precondition field is empty. Those helpers
            /// run inside Observable.Defer, so the throw becomes an OnError that the test's error
            /// handler logs and that CatchIgnore then swallows.
            /// </summary>
            public TestException(string message) : base(message) { }
            public TestException(string message, Exception innerException) : base(message, innerException) { }
        }
        #endregion

        #region フィールド
        /// <summary>
        /// SDK動作のログ
        /// </summary>
        UniRx.Diagnostics.Logger _logger = new UniRx.Diagnostics.Logger(LoggerName);

        /// <summary>
        /// Logger用テキスト欄生成用の cache
        /// </summary>
        Stack<Text> _textObjectCache = new Stack<Text>();

        /// <summary>
        /// ステート
        /// </summary>
        /// <remarks>
        /// ユーザー自身のプロフィール
        /// </remarks>
        ReactiveProperty<Person> _myProfile = new ReactiveProperty<Person>();

        /// <summary>
        /// ステート
        /// </summary>
        /// <remarks>
        /// 自分のフレンド
        /// </remarks>
        ReactiveDictionary<string, Person> _myFriends = new ReactiveDictionary<string, Person>();

        /// <summary>
        /// ステート
        /// </summary>
        /// <remarks>
        /// テスト用のPayment
        /// </remarks>
        ReactiveProperty<Payment> _payment = new ReactiveProperty<Payment>();

        /// <summary>
        /// ステート
        /// </summary>
        /// <remarks>
        /// テスト用のUserText
        /// </remarks>
        ReactiveDictionary<string, UserText> _userTexts = new ReactiveDictionary<string, UserText>();

        /// <summary>
        /// ステート
        /// </summary>
        /// <remarks>
        /// 禁止リストテスト用対象ID
        /// </remarks>
        ReactiveCollection<string> _ignoreTargetIds = new ReactiveCollection<string>();

        #endregion

        #region パブリックメソッド
        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <remarks>
        /// アプリケーション開始時に呼ばれます
        /// </remarks>
        void Awake()
        {
            // 初期化の実行
            SdkPlugin.Initialize();

            // ロガーイベントリスナー併合ストリーム
            var logs = ObservableLogger.Listener
                .Where(x => x.LoggerName == LoggerName);

            // ログ欄の更新
            logs
                .Select(x => new LogEntry(x.LoggerName, x.LogType, x.Timestamp, "[" + LoggerName + "]: " + x.Message, x.Context, x.Exception, x.StackTrace, x.State))
                .ObserveOnMainThread()
                .LogToUnityDebug()
                .AddTo(this);
            // Recycled Text items are reused before new ones are made: a popped item is moved to
            // the last sibling index so it shows at the bottom of the log, then reactivated. Items
            // hidden by the clear button come back here in reverse order of when they were pushed.
            logs
                .ObserveOnMainThread()
                .Subscribe(x => 
                    {
                        // Declared without a value. Both branches below assign it before any use.
                        Text txt;
                        // The cache is empty until the clear button has been pressed once, so
                        // until then every message creates a new item. Example: 10 lines, one
                        // clear, then 3 new messages: 3 hidden items are reused and 7 stay hidden
                        // in the cache.
                        if(_textObjectCache.Count > 0)
                        {
                            // Stack order means the item pushed last by the clear loop, which was
                            // the last child of the content, is reused first.
                            txt = _textObjectCache.Pop();
                            // The parent is never null here, because every cached item was a child
                            // of the scroll content when it was pushed. Example: with 5 children,
                            // childCount - 1 is 4, so the item moves to index 4, the last
                            // position.
                            txt.rectTransform.SetSiblingIndex(txt.rectTransform.parent.childCount - 1);
                            // The item is reactivated only after it has moved, so it first appears
                            // at the bottom instead of at its old position.
                            txt.gameObject.SetActive(true);
                        }
                        else
                        {
                            // A new item is created only when the cache is empty. It has no parent
                            // until SetParent below attaches it to the scroll content.
                            txt = Instantiate(logViewItemPrefab).GetComponent<Text>();
                        }
                        // This stream uses the raw message. The "[TORVATRA SDK TEST]: " prefix is
                        // added only in the other stream that writes to the Unity console, so
                        // on-screen lines have no prefix.
                        txt.text = x.Message;
                        // The color is set on every item, reused or new, so a recycled item never
                        // keeps the color of the message it showed before.
                        switch(x.LogType)
                        {
                            // Warnings come from LogWarning-style calls on the logger. None appear
                            // in this file, but any would be shown in yellow.
                            case LogType.Warning:
                                txt.color = Color.yellow;
                                break;

                            // The tests' failure lines, written with _logger.Error or ErrorFormat,
                            // and the HTTP status line from DumpError are shown in red.
                            case LogType.Error:
                                txt.color = Color.red;
                                break;

                            // The exception that DumpError logs through _logger.Exception is shown
                            // in magenta, so it stands apart from the red failure line before it.
                            case LogType.Exception:
                                txt.color = Color.magenta;
                                break;
                        
                    		// Asserts share the red color of errors.
                    		case LogType.Assert: 
                                txt.color = Color.red;
                                break;

                            // Plain Log and LogFormat lines, which make up most of the output and
                            // include the empty separator lines, are shown in white.
                            default:
                                txt.color = Color.white;
                                break;

                        }
                        // Passing false for worldPositionStays keeps the prefab's local layout
                        // values, so the item fits the content's layout instead of keeping its
                        // world position.
                        txt.rectTransform.SetParent(logViewScrollRect.content, false);
                        // Normalized position (0, 0) is the bottom of the scroll view, so the
                        // newest line stays in view after each append.
                        logViewScrollRect.normalizedPosition = new Vector2(0, 0);
                    })
                .AddTo(this);

            // 各テストをシーケンシャルに実行する
            // 
            // ウィンドウ生成系（WEBアプリ連携系API）は最後に配置する。
            // 前半でプロフィール、ペイメント、禁止リスト（自分の分）を生成するので、ウィンドウは無理にログイン操作させず確認できる。
            var testAll =
                TestBatchGetProfile()
                .Concat(TestBatchGetFriends())
                .Concat(TestBatchGetFriend())
                .Concat(TestBatchPostMessage())
                .Concat(TestBatchGetIgnorelist()) // 他人の禁止リストを取得できる状態にしておく
                .Concat(TestBatchExistsInIgnorelist())
                .Concat(TestBatchGetThumbnail())
                .Concat(TestBatchPostMakeRequest())
                .Concat(TestRequestGetProfile())
                .Concat(TestRequestGetFriends())
                .Concat(TestRequestGetFriend())
                .Concat(TestRequestGetMyProfile())
                .Concat(TestRequestGetMyFriends())
                .Concat(TestRequestGetMyFriend())
                .Concat(TestRequestPostActivity())
                .Concat(TestRequestPostMessage())
                .Concat(TestRequestPostPayment())
                .Concat(TestBatchGetPayment())
                .Concat(TestRequestPostInspection())
                .Concat(TestRequestPutInspection())
                .Concat(TestBatchGetInspection())
                .Concat(TestRequestGetInspection())
                .Concat(TestRequestDeleteInspection())
                .Concat(TestRequestGetIgnorelist())
                .Concat(TestRequestExistsInIgnorelist())
                .Concat(TestRequestGetMyIgnorelist())
                .Concat(TestRequestExistsInMyIgnorelist())
                .Concat(TestRequestGetThumbnail())
                .SubscribeOn(Scheduler.ThreadPool);

            // 各ボタン押下時の処理の紐づけ
            clearAllLogsButton.OnClickAsObservable()
                .Subscribe(_ => 
                {
                    // Items are hidden and pushed onto the cache, never destroyed. The log
                    // subscriber above takes them back before it instantiates new ones.
                    foreach(RectTransform item in logViewScrollRect.content)
                    {
                        // Hidden children stay under the content in their order. When reused, each
                        // is moved back to the end before it shows.
                        item.gameObject.SetActive(false);
                        // GetComponent<Text>() relies on every child of the content having been
                        // created from logViewItemPrefab.
                        _textObjectCache.Push(item.gameObject.GetComponent<Text>());
                    }
                });

            // ユーザー（ログインした自分自身）のプロフィール、フレンドリスト等の取得に絡んだグループ
            {

                // ユーザー情報の反映
                _myProfile
                    .Where(x => x != null)
                    .ObserveOnMainThread()
                    .Subscribe(x =>
                    {
                        // This runs on the main thread through ObserveOnMainThread, because the
                        // profile tests set _myProfile from result callbacks that may arrive off
                        // the main thread, for example inside the thread-pool test chain.
                        userIdText.text = x.id;
                        // A profile whose nickname field was not requested or returned shows
                        // whatever value the Person carries, possibly empty.
                        nicknameText.text = x.nickname;
                    });

                // フレンドリストの有無によるボタンの反応
                _myFriends
                    .ObserveCountChanged()
                    .StartWith(0)
                    .Select(x => x > 0)
                    .ObserveOnMainThread()
                    .Subscribe(x => 
                    {
                        // These four buttons need at least one friend ID. The CheckAndGet helpers
                        // throw TestException on an empty friend list, so the buttons stay
                        // disabled until a friend arrives. StartWith(0) sets the disabled state
                        // before any count change is seen.
                        batchPostMessageButton.interactable = x;
                        // The thumbnail queries send every friend ID, so this button is tied to
                        // the friend count.
                        batchGetThumbnailButton.interactable = x;
                        // The request-side message test builds the same recipient list as the
                        // batch one, so it shares the same gate.
                        requestPostMessageButton.interactable = x;
                        requestGetThumbnailButton.interactable = x;
                    }); // Editor だと、MainThread じゃないと怒られるので。。。

                // フレンドリストに誰かが登録されたら禁止リストテスト用対象ID自動登録
                _myFriends.ObserveAdd()
                            .ObserveOnMainThread()
                            .Subscribe(x => 
                            {
                                // This check stops a friend who is added again from being listed
                                // twice. The ignore-list fetches below add IDs without this check,
                                // so duplicates can still enter from those.
                                if(!_ignoreTargetIds.Contains(x.Value.id))
                                {
                                    // Only the ID is kept, not the Person. The ignore-list checks
                                    // need only a user ID.
                                    _ignoreTargetIds.Add(x.Value.id);
                                }
                            });
            }

            // ペイメント系のグループ
            {
                // ペイメント管理IDの有無によるボタン反応
                _payment
                    .Select(x => x != null)
                    .ObserveOnMainThread()
                    .Subscribe(x => 
                    {
                        // Both actions read _payment through CheckAndGetPayment, which throws on
                        // null. They only become usable after RequestPostPayment stores a result.
                        batchGetPaymentButton.interactable = x;
                        // The web-view payment button stays disabled until a payment exists, even
                        // though it is not wrapped in ShowLoading.
                        openPaymentViewButton.interactable = x;
                    });
            }

            // ユーザー入力文系のAPIのグループ
            {
                // ユーザーテキスト有無ボタンの反応
                _userTexts
                    .ObserveCountChanged()
                    .StartWith(0)
                    .Select(x => x > 0)
                    .ObserveOnMainThread()
                    .Subscribe(x => 
                    {
                        // Every inspection action except Post needs an existing text ID from
                        // _userTexts. Post is the one that fills it, so its button is left
                        // enabled.
                        batchGetInspectionButton.interactable = x;
                        // Get sends every stored text ID. Put and Delete pick from the same
                        // dictionary.
                        requestGetInspectionButton.interactable = x;
                        requestPutInspectionButton.interactable = x;
                        requestDeleteInspectionButton.interactable = x;
                    });
            }

            // ユーザー禁止リスト系のAPIグループ
            {
                // ユーザー禁止リスト候補有無ボタンの反応
                _ignoreTargetIds
                    .ObserveCountChanged(notifyCurrentCount: false)
                    .StartWith(0)
                    .Select(x => x > 0)
                    .ObserveOnMainThread()
                    .Subscribe(x => 
                    {
                        // With notifyCurrentCount set to false, only StartWith(0) provides the
                        // first value. The buttons start disabled and change with later adds and
                        // removes.
                        batchExistsInIgnorelistButton.interactable = x;
                        // The Exists tests take the last candidate through
                        // CheckAndGetSomeIgnoreTargetId, so any one entry is enough to enable
                        // them.
                        requestExistsInMyIgnorelistButton.interactable = x;
                    });
            }

            // テストシーケンス処理の紐づけ
            testAllAPIsButton.OnClickAsObservable()
                .SelectMany(_ => ShowLoading(testAll)) // 裏で回ってるじゃんけん大会のストリームに、ローデイング画面を被せて、
                .Subscribe();                          // 表向き、ローディング画面を出しながら、ストリームを実行してるように見せている
            
            // Obsoleteなシリーズのメソッドのテストの紐づけ
            testObsoleteAPIsButton.OnClickAsObservable()
                .Subscribe(_ => TestObsoleteAPIs.Test(_logger));

            // 各APIのテストの紐づけ
            // batch
            batchGetProfileButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestBatchGetProfile())).Subscribe();
            // A successful run fills _myFriends, which enables the four friend-dependent buttons
            // and adds ignore candidates through ObserveAdd.
            batchGetFriendsButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestBatchGetFriends())).Subscribe();
            // SelectMany subscribes a new run for each click, so clicks are not queued. Two quick
            // clicks can run two requests at once under the one overlay.
            batchPostMessageButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestBatchPostMessage())).Subscribe();
            // The payment ID sent is the one from the last successful RequestPostPayment, not one
            // entered in the UI.
            batchGetPaymentButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestBatchGetPayment())).Subscribe();
            // Queries all texts posted in this session that have not been removed locally by the
            // delete test.
            batchGetInspectionButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestBatchGetInspection())).Subscribe();
            // Each entry in the result adds its target ID to _ignoreTargetIds. This is one of the
            // two ways, besides friends, that candidates appear.
            batchGetIgnorelistButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestBatchGetIgnorelist())).Subscribe();
            // Checks the candidate added most recently, whether it came from a friend or from an
            // ignore-list entry.
            batchExistsInIgnorelistButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestBatchExistsInIgnorelist())).Subscribe();
            // Requests a thumbnail for every friend ID currently known.
            batchGetThumbnailButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestBatchGetThumbnail())).Subscribe();
            // Has no state precondition. It sends a fixed URL and a fixed pair of key/value
            // entries.
            batchPostMakeRequestButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestBatchPostMakeRequest())).Subscribe();
            // request
            requestGetMyProfileButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestRequestGetMyProfile())).Subscribe();
            // Adds or replaces friends by ID, so repeated clicks do not grow _myFriends with the
            // same person.
            requestGetMyFriendsButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestRequestGetMyFriends())).Subscribe();
            // Has no precondition and stores nothing. Only the logged result shows whether it
            // worked.
            requestPostActivityButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestRequestPostActivity())).Subscribe();
            // Sends to the same recipient set as the batch message test: every ID in _myFriends.
            requestPostMessageButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestRequestPostMessage())).Subscribe();
            // A successful post replaces _payment. Later payment reads and the payment view use
            // this newest payment.
            requestPostPaymentButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestRequestPostPayment())).Subscribe();
            // Uses the request-side GetInspection with the same ID list as the batch version.
            requestGetInspectionButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestRequestGetInspection())).Subscribe();
            // Updates the text that CheckAndGetSomeUserText returns, which is the last entry in
            // _userTexts.
            requestPutInspectionButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestRequestPutInspection())).Subscribe();
            // Adds one text per click, so several clicks give the delete test more than one entry
            // to remove.
            requestPostInspectionButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestRequestPostInspection())).Subscribe();
            // Removes up to three texts both locally and on the server. When this empties
            // _userTexts, the Get, Put and Delete inspection buttons turn off.
            requestDeleteInspectionButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestRequestDeleteInspection())).Subscribe();
            // Adds each returned target to the candidate list, as the batch ignore-list fetch
            // does.
            requestGetMyIgnorelistButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestRequestGetMyIgnorelist())).Subscribe();
            // Uses the same last candidate as the batch Exists test, but calls the variant that
            // takes no user ID.
            requestExistsInMyIgnorelistButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestRequestExistsInMyIgnorelist())).Subscribe();
            // Uses the same friend ID list and Huge size as the batch thumbnail test.
            requestGetThumbnailButton.OnClickAsObservable().SelectMany(_ => ShowLoading(TestRequestGetThumbnail())).Subscribe();

            // Webview Request
            openInviteViewButton.OnClickAsObservable().SelectMany(_ => TestOpenInviteView()).Subscribe();
            // Throws inside Defer, and so only logs an error, if no payment has been stored yet.
            openPaymentViewButton.OnClickAsObservable().SelectMany(_ => TestOpenPaymentView()).Subscribe();

        }
        #endregion

        #region バッチ系API

        /// <summary>
        /// バッチAPIのプロフィール取得のテスト
        /// </summary>
        IObservable<Unit> TestBatchGetProfile()
        {
            // Defer runs the setup, including reading loginInfo and any CheckAndGet precondition,
            // on each subscription rather than when the pipeline is built. A throw in the setup
            // becomes an OnError that the error branch logs.
            return Observable.Defer(() =>{
                // An empty message becomes an empty line in the on-screen log. It separates one
                // test's output from the next.
                _logger.Log("");
                _logger.Log("BatchGetProfile 開始");

                // Read inside Defer, so the ID that counts is the one present when the test is
                // subscribed, not when Awake built the chain.
                string userId = SdkPlugin.loginInfo.userId;
                _logger.LogFormat("ユーザー(ID:{0})のプロフィールを取得", userId);
                // The builder starts with an empty field list. Each Add below names one more field
                // to return.
                var parameters = new PeopleQueryParameterBuilder();
                parameters.fields.Add(Person.Fields.Id);
                parameters.fields.Add(Person.Fields.Nickname);
                parameters.fields.Add(Person.Fields.AboutMe);
                parameters.fields.Add(Person.Fields.Addresses);
                parameters.fields.Add(Person.Fields.Birthday);

                // The fields requested here limit what the response fills in. Values that are not
                // requested, such as addresses, may come back unset.
                return RestApiHelper.Batch.GetProfile(userId, parameters); 
                })
                .Do(result => 
                {
                    // This success handler runs on whatever thread delivers the result. The log
                    // stream moves display work to the main thread.
                    _logger.Log("BatchGetProfile 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Total Results: " + result.totalResults);
                    _logger.Log("Items Per Page: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);

                    // Only the first entry is read. A profile query for one user ID is handled as
                    // a single-entry result.
                    var response = result.GetFirstEntry();
                    _logger.Log("ユーザーID: " + response.id);
                    _logger.Log("ニックネーム: " + response.nickname);
                    _logger.Log("自己紹介: " + response.aboutMe);
                    // Reads formatted from the addresses value returned with the Addresses field
                    // requested above.
                    _logger.Log("都道府県コード: " + response.addresses.formatted);
                    _logger.Log("誕生日: " + response.birthday);

                    // Storing the profile updates the user ID and nickname texts through the
                    // _myProfile subscription. Null values are filtered out there.
                    _myProfile.Value = response;
                }, error => 
                {
                    // After this handler logs the error, CatchIgnore below ends the stream with no
                    // value and no error. In the Concat chain of Awake, this lets the next test
                    // start after a failure.
                    _logger.Error("BatchGetProfile 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// バッチAPIのフレンドリスト取得のテスト
        /// </summary>
        IObservable<Unit> TestBatchGetFriends()
        {
            // Unlike the single-friend tests, this one has no precondition. It is the first test
            // in the chain that fills _myFriends.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("BatchGetFriends 開始");

                    var userId = SdkPlugin.loginInfo.userId;
                    _logger.LogFormat("ユーザー(ID:{0})のフレンドリストを取得", userId);

                    // The page starts at index 1 and holds at most 3 friends, so _myFriends
                    // receives at most 3 entries from this call.
                    var parameters = new PeopleQueryParameterBuilder
                    {
                        count = 3,
                        startIndex = 1
                    };
                    // HasApp is requested only by this friend-list test, and its value is logged
                    // below as HasApp.
                    parameters.fields.Add(Person.Fields.Id);
                    parameters.fields.Add(Person.Fields.Nickname);
                    parameters.fields.Add(Person.Fields.AboutMe);
                    parameters.fields.Add(Person.Fields.HasApp);

                    return RestApiHelper.Batch.GetFriends(userId, parameters);
                })
                .Do(result => 
                {
                    _logger.Log("BatchGetFriends 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Total Results: " + result.totalResults);
                    _logger.Log("Items Per Page: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                    // GetEntry is enumerated here for logging and again below for storing. Both
                    // passes see the same entries.
                    foreach(var response in result.GetEntry())
                    {
                        _logger.Log("ユーザーID: " + response.id);
                        _logger.Log("ニックネーム: " + response.nickname);
                        _logger.Log("自己紹介: " + response.aboutMe);
                        // Logged as the boolean value returned for the HasApp field requested
                        // above.
                        _logger.Log("HasApp: " + response.hasApp);
                    }
                    // Entries are stored with the ID as the key, so fetching the same friend again
                    // replaces the entry and does not add a second one. Each new key raises
                    // ObserveAdd, which also registers the ID as an ignore-list candidate.
                    result.GetEntry().ToList().ForEach(x => _myFriends[x.id] = x);
                }, error => 
                {
                    _logger.Error("BatchGetFriends 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// バッチAPIのフレンド取得のテスト
        /// </summary>
        IObservable<Unit> TestBatchGetFriend()
        {
            // In the Concat chain this runs right after BatchGetFriends, so the friend list it
            // needs is normally already filled.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("BatchGetFriend 開始");

                    // The caller's own ID and the chosen friend ID both go into the request.
                    var userId = SdkPlugin.loginInfo.userId;
                    // The last ID in the friend list is used. The call throws TestException if no
                    // friend list has been loaded yet.
                    var targetId = CheckAndGetSomeFriendId();
                    _logger.LogFormat("ユーザー(ID:{0})のフレンド(ID:{1})を取得", userId, targetId);

                    var parameters = new PeopleQueryParameterBuilder();
                    parameters.fields.Add(Person.Fields.Id);
                    parameters.fields.Add(Person.Fields.Nickname);
                    parameters.fields.Add(Person.Fields.AboutMe);

                    // Only Id, Nickname and AboutMe are requested, so the logged result has no
                    // HasApp value.
                    return RestApiHelper.Batch.GetFriend(userId, targetId, parameters);
                })
                .Do(result => {
                    _logger.Log("BatchGetFriend 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Total Results: " + result.totalResults);
                    _logger.Log("Items Per Page: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                    // A single-friend query is read as one entry, like the profile query.
                    var response = result.GetFirstEntry();
                    _logger.Log("ユーザーID: " + response.id);
                    _logger.Log("ニックネーム: " + response.nickname);
                    _logger.Log("自己紹介: " + response.aboutMe);
                }, error => 
                {
                    _logger.Error("BatchGetFriend 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// バッチAPIのメッセージ送信のテスト
        /// </summary>
        IObservable<Unit> TestBatchPostMessage()
        {
            // The whole message, recipients included, is built fresh on each subscription, so
            // friends added after Awake are included.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("BatchPostMessage 開始");
                
                    // The title and body are fixed sample strings. Only the recipients change
                    // between runs.
                    var message = new Message()
                    {
                        title = "メッセージのタイトル",
                        body = "メッセージの本文"
                    };
                    // Every known friend is made a recipient. The call throws if the friend list
                    // is empty, and the error is logged.
                    foreach(var recipient in CheckAndGetFriendIds())
                    {
                        // Each friend ID becomes one recipient. Example: with friends A, B and C
                        // stored, the message goes to all three in dictionary order.
                        message.recipients.Add(recipient);
                    }
                    message.urls.Add(new Url
                    {
                        type = Url.Type.Canvas,
                        value = "?appParams=" + Uri.EscapeDataString("http://example.com")
                    });
                    // The Touch and Mobile URLs are given as plain absolute URLs with no escaping.
                    message.urls.Add(new Url
                    {
                        type = Url.Type.Touch,
                        value = "http://sp.example.com"
                    });
                    message.urls.Add(new Url
                    {
                        type = Url.Type.Mobile,
                        value = "http://p.example.com"
                    });
                    // The result carries only paging and status fields, which are logged below.
                    // Nothing is stored.
                    return RestApiHelper.Batch.PostMessage(message);
                })
                .Do(result => 
                {
                    _logger.Log("BatchPostMessage 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Total Results: " + result.totalResults);
                    _logger.Log("Items Per Page: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                }, error => 
                {
                    _logger.Error("BatchPostMessage 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// バッチAPIの取引情報取得のテスト
        /// </summary>
        IObservable<Unit> TestBatchGetPayment()
        {
            // In the Concat chain this comes right after RequestPostPayment, which provides the
            // payment it reads.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("BatchGetPayment 開始");
                    // The payment ID comes from the last RequestPostPayment result. The call
                    // throws if no payment has been registered.
                    return RestApiHelper.Batch.GetPayment(SdkPlugin.loginInfo.userId, CheckAndGetPayment().paymentId);
                })
                .Do(result => 
                {
                    _logger.Log("BatchGetPayment 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Total Results: " + result.totalResults);
                    _logger.Log("Items Per Page: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                    // Only the first entry is used. One payment ID is queried.
                    var response = result.GetFirstEntry();
                    _logger.Log("ペイメントID: " + response.paymentId);
                    _logger.Log("ステータス: " + response.status);
                    _logger.Log("メッセージ: " + response.message);
                    _logger.Log("注文日時: " + response.orderedTime);
                    // Each item is logged with a tab indent, so it reads as part of the payment
                    // above it.
                    foreach(var item in response.paymentItems)
                    {
                        _logger.Log("\t単価: " + item.unitPrice);
                        _logger.Log("\t個数: " + item.quantity);
                        _logger.Log("\t説明: " + item.description);
                    }
                }, error => 
                {
                    _logger.Error("BatchGetPayment 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// バッチAPIのユーザー入力文取得のテスト
        /// </summary>
        IObservable<Unit> TestBatchGetInspection()
        {
            // Throws if _userTexts is empty. In the chain, RequestPostInspection runs earlier, so
            // at least one text is present unless that post failed.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("BatchGetInspection 開始");
                    // All known text IDs are queried in a single call.
                    return RestApiHelper.Batch.GetInspection(CheckAndGetUserTexts().Select(x => x.textId));
                })
                .Do(result => 
                {
                    _logger.Log("BatchGetInspection 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Total Results: " + result.totalResults);
                    _logger.Log("Items Per Page: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                    // One entry is logged per returned text, which may be fewer than the IDs sent
                    // if some no longer exist on the server.
                    foreach(var response in result.GetEntry())
                    {
                        _logger.Log("ユーザー入力文ID: " + response.textId);
                        _logger.Log("ゲームID: " + response.appId);
                        _logger.Log("入力したユーザーのID: " + response.authorId);
                        _logger.Log("実行中ゲームの所有者ID: " + response.ownerId);
                        _logger.Log("テキスト内容: " + response.data);
                        _logger.Log("状態: " + response.status);
                    }
                }, error => 
                {
                    _logger.Error("BatchGetInspection 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// バッチAPIのユーザー禁止リスト取得のテスト
        /// </summary>
        IObservable<Unit> TestBatchGetIgnorelist()
        {
            // No precondition. In the chain this runs before the Exists tests, so its results can
            // supply their candidate.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("BatchGetIgnorelist 開始");
                    // Queries the ignore list of the logged-in user by passing loginInfo.userId.
                    return RestApiHelper.Batch.GetIgnorelist(SdkPlugin.loginInfo.userId);
                    
                })
                .Do(result => 
                {
                    _logger.Log("BatchGetIgnorelist 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("totalResults: " + result.totalResults);
                    _logger.Log("itemsPerPage: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                    // Example: two entries whose targets are X and Y add X then Y, so the Exists
                    // tests that follow check Y.
                    foreach(var response in result.GetEntry())
                    {
                        _logger.Log("禁止リスト所持者ユーザーのID: " + response.id);
                        _logger.Log("禁止リスト対象者ユーザーのID: " + response.ignorelistId);
                        // IDs are added here without a duplicate check, so repeated runs can list
                        // the same target more than once.
                        _ignoreTargetIds.Add(response.ignorelistId);
                    }
                }, error => 
                {
                    _logger.Error("BatchGetIgnorelist 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// バッチAPIのユーザー禁止リスト有無確認のテスト
        /// </summary>
        IObservable<Unit> TestBatchExistsInIgnorelist()
        {
            // Both IDs are logged before the call, so the log shows which pair was checked even if
            // the call fails.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("BatchExistsInIgnorelist 開始");
                    var userId = SdkPlugin.loginInfo.userId;
                    // The most recently added candidate is used. It may come from a friend or from
                    // an ignore-list entry.
                    var targetId = CheckAndGetSomeIgnoreTargetId();
                    _logger.LogFormat("ユーザー(ID:{0})の禁止リストにユーザー(ID:{1})が含まれているか", userId, targetId);
                    // The answer is a single boolean entry, read below through GetFirstEntry.
                    return RestApiHelper.Batch.ExistsInIgnorelist(userId, targetId);
                })
                .Do(result => 
                {
                    _logger.Log("BatchExistsInIgnorelist 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("totalResults: " + result.totalResults);
                    _logger.Log("itemsPerPage: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                    // true logs "含まれている" and false logs "含まれていない". The format string carries no
                    // placeholders.
                    _logger.LogFormat("結果: 含まれて" + (result.GetFirstEntry() ? "いる" : "いない") + "");
                }, error => 
                {
                    _logger.Error("BatchExistsInIgnorelist 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// バッチAPIのプロフィール画像URL取得のテスト
        /// </summary>
        IObservable<Unit> TestBatchGetThumbnail()
        {
            // Throws before any request if no friends are stored.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("BatchGetThumbnail 開始");
                    // Every ID in this query asks for the Huge size.
                    var parameters = new ThumbnailQueryParameterBuilder { size = Thumbnail.Size.Huge };
                    // Sends the full friend ID list in one query, so the result may hold several
                    // entries.
                    return RestApiHelper.Batch.GetThumbnail(CheckAndGetFriendIds(), parameters);
                })
                .Do(result => 
                {
                    _logger.Log("BatchGetThumbnail 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    // The status code is written to the log twice.
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("totalResults: " + result.totalResults);
                    _logger.Log("itemsPerPage: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                    // One line pair is logged for each user returned: their ID and thumbnail URL.
                    foreach(var response in result.GetEntry())
                    {
                        _logger.Log("ユーザーのID: " + response.id);
                        _logger.Log("ユーザーのプロフィール画像URL: " + response.url);
                    }
                }, error => 
                {
                    _logger.Error("BatchGetThumbnail 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// バッチAPIのウェブリクエスト問い合わせのテスト
        /// </summary>
        IObservable<Unit> TestBatchPostMakeRequest()
        {
            // No precondition and no stored state. It can run at any point in the chain.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    // The test name is passed as a format argument, which gives the same text as
                    // the other tests' start lines.
                    _logger.LogFormat("{0} 開始", "BatchPostMakeRequest");
                    var url = "http://sandbox-callback.example/sg/sbx-app/payment_callback.php?name=common1";
                    // Dictionary.Add throws on a duplicate key. Here the two keys are distinct
                    // literals.
                    var data = new Dictionary<string, string>();
                    data.Add("key1", "value1");
                    data.Add("key2", "バリュー2");
                    _logger.Log("Callback URL: " + url);
                    // The URL and data are sent as they are. The result holds the remote response,
                    // logged below.
                    return RestApiHelper.Batch.PostMakeRequest(url, data);
                })
                .Do(result => 
                {
                    _logger.LogFormat("{0} 成功", "BatchPostMakeRequest");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("rc: " + result.rc);
                    // The body starts on its own line, after a newline, so multi-line bodies line
                    // up in the log.
                    _logger.Log("body: " + "\n" + result.body);
                    _logger.Log("headers:");
                    // Each response header is logged as one tab-indented "key: value" line.
                    foreach(var kv in result.headers)
                    {
                        _logger.LogFormat("\t{0}: {1}", kv.Key, kv.Value);
                    }
                }, error => 
                {
                    _logger.ErrorFormat("{0} 失敗", "BatchPostMakeRequest");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }
        #endregion

        #region リクエスト系API
        /// <summary>
        /// リクエストAPIのプロフィール取得のテスト
        /// </summary>
        IObservable<Unit> TestRequestGetProfile()
        {
            // Mirrors TestBatchGetProfile through the Request helper, with fewer fields.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("RequestGetProfile 開始");

                    var userId = SdkPlugin.loginInfo.userId;
                    _logger.LogFormat("ユーザー(ID:{0})のプロフィールを取得", userId);

                    var parameters = new PeopleQueryParameterBuilder();
                    parameters.fields.Add(Person.Fields.Id);
                    parameters.fields.Add(Person.Fields.Nickname);
                    parameters.fields.Add(Person.Fields.AboutMe);

                    // Only Id, Nickname and AboutMe are requested, so the Person stored below has
                    // no birthday or address.
                    return RestApiHelper.Request.GetProfile(userId, parameters);
                    
                })
                .Do(result => {
                    _logger.Log("RequestGetProfile 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Total Results: " + result.totalResults);
                    _logger.Log("Items Per Page: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);

                    var response = result.GetFirstEntry();
                    _logger.Log("ユーザーID: " + response.id);
                    _logger.Log("ニックネーム: " + response.nickname);
                    _logger.Log("自己紹介: " + response.aboutMe);
                    // Replaces the profile that BatchGetProfile stored earlier in the chain. The
                    // UI then shows this result.
                    _myProfile.Value = response;

                }, error => 
                {
                    _logger.Error("RequestGetProfile 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// リクエストAPIのフレンドリスト取得のテスト
        /// </summary>
        IObservable<Unit> TestRequestGetFriends()
        {
            // Runs after the batch tests in the chain, so it adds to, or replaces entries in, the
            // friends stored by BatchGetFriends.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("RequestGetFriends 開始");
                    
                    var userId = SdkPlugin.loginInfo.userId;
                    _logger.LogFormat("ユーザー(ID:{0})のフレンドリストを取得", userId);
                    // Same page as the batch version: starting at index 1, at most 3 entries.
                    var parameters = new PeopleQueryParameterBuilder
                    {
                        count = 3,
                        startIndex = 1
                    };
                    parameters.fields.Add(Person.Fields.Id);
                    parameters.fields.Add(Person.Fields.Nickname);
                    parameters.fields.Add(Person.Fields.AboutMe);

                    return RestApiHelper.Request.GetFriends(userId, parameters);
                    
                })
                .Do(result => {
                    _logger.Log("RequestGetFriends 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Total Results: " + result.totalResults);
                    _logger.Log("Items Per Page: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                    foreach(var response in result.GetEntry())
                    {
                        _logger.Log("ユーザーID: " + response.id);
                        _logger.Log("ニックネーム: " + response.nickname);
                        _logger.Log("自己紹介: " + response.aboutMe);
                    }
                    // Replacing by ID keeps one entry per friend. A new ID still raises ObserveAdd
                    // and adds an ignore candidate.
                    result.GetEntry().ToList().ForEach(x => _myFriends[x.id] = x);
                }, error => 
                {
                    _logger.Error("RequestGetFriends 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// リクエストAPIのフレンド取得のテスト
        /// </summary>
        IObservable<Unit> TestRequestGetFriend()
        {
            // Requires a stored friend, which the earlier friend-list tests provide in the chain.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("RequestGetFriend 開始");

                    var userId = SdkPlugin.loginInfo.userId;
                    // Takes the last ID from CheckAndGetFriendIds.
                    var targetId = CheckAndGetSomeFriendId();
                    _logger.LogFormat("ユーザー(ID:{0})のフレンド(ID:{1})を取得", userId, targetId);
                    
                    var parameters = new PeopleQueryParameterBuilder();
                    parameters.fields.Add(Person.Fields.Id);
                    parameters.fields.Add(Person.Fields.Nickname);
                    parameters.fields.Add(Person.Fields.AboutMe);

                    // Passes both the caller's ID and the target friend's ID.
                    return RestApiHelper.Request.GetFriend(userId, targetId, parameters);
                    
                })
                .Do(result => {
                    _logger.Log("RequestGetFriend 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Total Results: " + result.totalResults);
                    _logger.Log("Items Per Page: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                    var response = result.GetFirstEntry();
                    _logger.Log("ユーザーID: " + response.id);
                    _logger.Log("ニックネーム: " + response.nickname);
                    _logger.Log("自己紹介: " + response.aboutMe);
                }, error => 
                {
                    _logger.Error("RequestGetFriend 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// リクエストAPIの自分のプロフィール取得のテスト
        /// </summary>
        IObservable<Unit> TestRequestGetMyProfile()
        {
            // Takes the user from the login implied by the request, not a passed ID.
            // loginInfo.userId is used only for the log line.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("RequestGetProfile 開始");
                    _logger.LogFormat("自分(ID:{0})のプロフィールを取得", SdkPlugin.loginInfo.userId);
                    // The collection initializer adds these five names to the builder's existing
                    // fields list instead of replacing it.
                    return RestApiHelper.Request.GetMyProfile(new PeopleQueryParameterBuilder
                    {
                        fields = { 
                            Person.Fields.Id, 
                            Person.Fields.Nickname,
                            Person.Fields.Age,
                            Person.Fields.Birthday,
                            Person.Fields.AboutMe
                        }
                    });
                    
                })
                .Do(result => {
                    _logger.Log("RequestGetProfile 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Total Results: " + result.totalResults);
                    _logger.Log("Items Per Page: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);

                    // Age and Birthday are requested only here, and the checks below decide how
                    // they are shown.
                    var response = result.GetFirstEntry();
                    _logger.Log("ユーザーID: " + response.id);
                    _logger.Log("ニックネーム: " + response.nickname);

                    // An empty age is shown as private.
                    if(response.age == string.Empty){
                        _logger.Log("年齢: " + "非公開");
                    }
                    else {
                        _logger.Log("年齢: " + response.age);
                    }

                    // A birthday equal to default(DateTime) is shown as private, as if the field
                    // had not been provided.
                    if(response.birthday == default(DateTime)){
                        // default(DateTime) is the same as DateTime.MinValue, which is taken here
                        // to mean no birthday was given.
                        _logger.Log("誕生日: " + "非公開");
                    }
                    else {
                        _logger.Log("誕生日: " + response.birthday);
                    }

                    _logger.Log("自己紹介: " + response.aboutMe);
                    // Replaces _myProfile as well, so the last profile test to succeed decides
                    // what the UI shows.
                    _myProfile.Value = response;

                }, error => 
                {
                    _logger.Error("RequestGetProfile 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// リクエストAPIの自分のフレンドリスト取得のテスト
        /// </summary>
        IObservable<Unit> TestRequestGetMyFriends()
        {
            // Sets no count or startIndex, so the paging is left to the helper and server.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("RequestGetFriends 開始");
                    _logger.LogFormat("自分(ID:{0})のフレンドリストを取得", SdkPlugin.loginInfo.userId);
                    // Like the profile version, the field names are added through a collection
                    // initializer.
                    return RestApiHelper.Request.GetMyFriends(new PeopleQueryParameterBuilder
                    {
                        fields = { 
                            Person.Fields.Id, 
                            Person.Fields.Nickname,
                            Person.Fields.AboutMe
                        }
                    });
                    
                })
                .Do(result => {
                    _logger.Log("RequestGetFriends 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Total Results: " + result.totalResults);
                    _logger.Log("Items Per Page: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                    foreach(var response in result.GetEntry())
                    {
                        _logger.Log("ユーザーID: " + response.id);
                        _logger.Log("ニックネーム: " + response.nickname);
                        _logger.Log("自己紹介: " + response.aboutMe);
                    }
                    // Stores friends by ID, like the other friend-list tests, so the dictionary
                    // grows only with new IDs.
                    result.GetEntry().ToList().ForEach(x => _myFriends[x.id] = x);
                }, error => 
                {
                    _logger.Error("RequestGetFriends 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// リクエストAPIの自分のフレンド取得のテスト
        /// </summary>
        IObservable<Unit> TestRequestGetMyFriend()
        {
            // Needs a stored friend. It is the last single-friend test in the chain.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("RequestGetFriend 開始");
                    
                    // The friend ID comes from the same last-entry rule as the other single-friend
                    // tests.
                    var targetId = CheckAndGetSomeFriendId();
                    _logger.LogFormat("自分(ID:{0})のフレンド(ID:{1})を取得", SdkPlugin.loginInfo.userId, targetId);

                    var parameters = new PeopleQueryParameterBuilder();
                    parameters.fields.Add(Person.Fields.Id);
                    parameters.fields.Add(Person.Fields.Nickname);
                    parameters.fields.Add(Person.Fields.AboutMe);

                    // Only the target ID is passed. The caller comes from the login.
                    return RestApiHelper.Request.GetMyFriend(targetId, parameters);
                    
                })
                .Do(result => {
                    _logger.Log("RequestGetFriend 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Total Results: " + result.totalResults);
                    _logger.Log("Items Per Page: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                    var response = result.GetFirstEntry();
                    _logger.Log("ユーザーID: " + response.id);
                    _logger.Log("ニックネーム: " + response.nickname);
                    _logger.Log("自己紹介: " + response.aboutMe);
                }, error => 
                {
                    _logger.Error("RequestGetFriend 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// リクエストAPIのアクティビティ投稿のテスト
        /// </summary>
        IObservable<Unit> TestRequestPostActivity()
        {
            // No precondition. Posts a fixed activity title and stores nothing.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("RequestPostActivity 開始");
                    // The activity carries only a title.
                    return RestApiHelper.Request.PostActivity(new Activity { title = "○○さんと協力して○○を倒した" });
                    
                })
                .Do(result => {
                    _logger.Log("RequestPostActivity 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Total Results: " + result.totalResults);
                    _logger.Log("Items Per Page: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);

                }, error => 
                {
                    _logger.Error("RequestPostActivity 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// リクエストAPIのメッセージ送信のテスト
        /// </summary>
        IObservable<Unit> TestRequestPostMessage()
        {
            // Same message as the batch test, sent through the Request helper.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("RequestPostMessage 開始");
                    
                    var message = new Message()
                    {
                        title = "メッセージのタイトル",
                        body = "メッセージの本文"
                    };
                    // Throws if no friend is stored. Otherwise every stored friend is a recipient.
                    foreach(var recipient in CheckAndGetFriendIds())
                    {
                        message.recipients.Add(recipient);
                    }
                    message.urls.Add(new Url
                    {
                        type = Url.Type.Canvas,
                        value = "?appParams=" + Uri.EscapeDataString("http://example.com")
                    });
                    message.urls.Add(new Url
                    {
                        type = Url.Type.Touch,
                        value = "http://sp.example.com"
                    });
                    message.urls.Add(new Url
                    {
                        type = Url.Type.Mobile,
                        value = "http://p.example.com"
                    });
                    // Only status and paging fields are logged from the result.
                    return RestApiHelper.Request.PostMessage(message);
                    
                })
                .Do(result => {
                    _logger.Log("RequestPostMessage 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Total Results: " + result.totalResults);
                    _logger.Log("Items Per Page: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                }, error => 
                {
                    _logger.Error("RequestPostMessage 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// リクエストAPIの支払情報登録のテスト
        /// </summary>
        IObservable<Unit> TestRequestPostPayment()
        {
            // Builds a new Payment on each subscription, so each run registers a separate payment.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("RequestPostPayment 開始");
                    // A callback or finish-page URL that is left empty falls back to the value set
                    // in the admin tool.
                    var data = new Payment
                    {
                        callbackUrl = "http://payment-sample.example/payment/handler/", // 決済完了通知先URL、未入力の場合は管理ツールの値を使用
                        finishPageUrl = "http://payment-sample.example/sp/payment/complete/", // 決済終了時戻りページURL、未入力の場合は管理ツールの値を使用
                        message = "セットアイテム。肉、薬草の組み合わせ。",
                    };
                    // Example: this item costs 10 × 1 = 10 and the next 10 × 2 = 20, so the
                    // payment totals 30 in the unit the API uses.
                    var item101 = new PaymentItem
                    {
                        itemId = "ex101", // 課金アイテムID
                        itemName = "肉", // 課金アイテム名
                        unitPrice = 10, // 課金アイテム単価
                        quantity = 1, // 課金アイテム数量
                        imageUrl = "http://example.com/ex101.jpg", // 課金アイテム画像URL
                        description = "肉の説明", // 課金アイテム説明
                    };
                    // Items are appended in order. This one is first in paymentItems.
                    data.paymentItems.Add(item101);
                    var item201 = new PaymentItem
                    {
                        itemId = "ex201", // 課金アイテムID
                        itemName = "薬草", // 課金アイテム名
                        unitPrice = 10, // 課金アイテム単価
                        quantity = 2, // 課金アイテム数量
                        imageUrl = "http://example.com/ex201.jpg", // 課金アイテム画像URL
                        description = "薬草の説明", // 課金アイテム説明
                    };
                    // The second item. paymentItems now holds two entries.
                    data.paymentItems.Add(item201);
                    // The returned entry, not the local data object, is stored below, so its
                    // paymentId comes from the server.
                    return RestApiHelper.Request.PostPayment(data);
                    
                })
                .Do(result => {
                    _logger.Log("RequestPostPayment 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Total Results: " + result.totalResults);
                    _logger.Log("Items Per Page: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                    // The first entry holds the registered payment with its paymentId, status and
                    // order time.
                    var response = result.GetFirstEntry();
                    _logger.Log("ペイメントID: " + response.paymentId);
                    _logger.Log("ステータス: " + response.status);
                    _logger.Log("注文日時: " + response.orderedTime);
                    // Storing the result enables the payment buttons and is the precondition for
                    // GetPayment and OpenPaymentView.
                    _payment.Value = response;
                }, error => 
                {
                    _logger.Error("RequestPostPayment 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// リクエストAPIのユーザー入力文取得のテスト
        /// </summary>
        IObservable<Unit> TestRequestGetInspection()
        {
            // Runs after Post and Put in the chain, so the text it reads may show Put's updated
            // content.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("RequestGetInspection 開始");
                    // Sends every stored text ID in one request.
                    return RestApiHelper.Request.GetInspection(CheckAndGetUserTexts().Select(x => x.textId));
                    
                })
                .Do(result => {
                    _logger.Log("RequestGetInspection 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Total Results: " + result.totalResults);
                    _logger.Log("Items Per Page: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                    foreach(var response in result.GetEntry())
                    {
                        _logger.Log("ユーザー入力文ID: " + response.textId);
                        _logger.Log("ゲームID: " + response.appId);
                        _logger.Log("入力したユーザーのID: " + response.authorId);
                        _logger.Log("実行中ゲームの所有者ID: " + response.ownerId);
                        _logger.Log("テキスト内容: " + response.data);
                        _logger.Log("状態: " + response.status);
                    }
                }, error => 
                {
                    _logger.Error("RequestGetInspection 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// リクエストAPIのユーザー入力文登録のテスト
        /// </summary>
        IObservable<Unit> TestRequestPutInspection()
        {
            // Throws if no text is stored. The chain runs RequestPostInspection first, so there is
            // normally one to update.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("RequestPutInspection 開始");
                    // The GUID suffix makes each update's text unique, so repeated runs can be
                    // told apart.
                    return RestApiHelper.Request.PutInspection(CheckAndGetSomeUserText().textId, "変更されたユーザーテキスト" + Guid.NewGuid());
                    
                })
                .Do(result => {
                    _logger.Log("RequestPutInspection 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Total Results: " + result.totalResults);
                    _logger.Log("Items Per Page: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                    
                }, error => 
                {
                    _logger.Error("RequestPutInspection 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// リクエストAPIのユーザー入力文投稿のテスト
        /// </summary>
        IObservable<Unit> TestRequestPostInspection()
        {
            // No precondition. Each successful run adds one entry to _userTexts.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("RequestPostInspection 開始");
                    // The new text is added to _userTexts below under its returned ID, which
                    // enables the other inspection buttons.
                    return RestApiHelper.Request.PostInspection("ユーザーテキストのテスト " + Guid.NewGuid());
                    
                })
                .Do(result => {
                    _logger.Log("RequestPostInspection 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Total Results: " + result.totalResults);
                    _logger.Log("Items Per Page: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                    var response = result.GetFirstEntry();
                    _logger.Log("ユーザー入力文ID: " + response.textId);
                    _logger.Log("ゲームID: " + response.appId);
                    _logger.Log("入力したユーザーのID: " + response.authorId);
                    _logger.Log("実行中ゲームの所有者ID: " + response.ownerId);
                    _logger.Log("テキスト内容: " + response.data);
                    _logger.Log("状態: " + response.status);
                    // The indexer adds a new key or replaces an existing one. A new key raises the
                    // count change that enables the inspection buttons.
                    _userTexts[response.textId]= response;
                }, error => 
                {
                    _logger.Error("RequestPostInspection 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// リクエストAPIのユーザー入力文削除のテスト
        /// </summary>
        IObservable<Unit> TestRequestDeleteInspection()
        {
            // The last inspection test in the chain. It runs after Get and Put have used the
            // stored texts.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("RequestDeleteInspection 開始");
                    // A list copy made before any removal. Removing from _userTexts next does not
                    // change it, so both Take calls see the same elements.
                    var delTargets = CheckAndGetUserTexts();
                    // 取得した分、全てを削除すると、ユーザーテキスト取得テストが成立しなくなるので、多少多めに取得しておいて３件（多いかも）だけ削除する
                    delTargets.Take(Math.Min(3, delTargets.Count)).Select(x => x.textId).ToList().ForEach(x => _userTexts.Remove(x));
                    // The same Take(3) over the same snapshot list sends the IDs that were removed
                    // locally to the server.
                    return RestApiHelper.Request.DeleteInspection(delTargets.Take(Math.Min(3, delTargets.Count)).Select(x => x.textId));
                    
                })
                .Do(result => {
                    _logger.Log("RequestDeleteInspection 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Total Results: " + result.totalResults);
                    _logger.Log("Items Per Page: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                }, error => 
                {
                    _logger.Error("RequestDeleteInspection 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// リクエストAPIのユーザー禁止リスト取得のテスト
        /// </summary>
        IObservable<Unit> TestRequestGetIgnorelist()
        {
            // No precondition. Queries the logged-in user's ignore list by explicit ID, like the
            // batch version.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("RequestGetIgnorelist 開始");
                    return RestApiHelper.Request.GetIgnorelist(SdkPlugin.loginInfo.userId);
                })
                .Do(result => {
                    _logger.Log("RequestGetIgnorelist 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("totalResults: " + result.totalResults);
                    _logger.Log("itemsPerPage: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                    foreach(var response in result.GetEntry())
                    {
                        _logger.Log("禁止リスト所持者ユーザーのID: " + response.id);
                        _logger.Log("禁止リスト対象者ユーザーのID: " + response.ignorelistId);
                        // Adds without a duplicate check, so running this and the batch fetch can
                        // list the same target twice.
                        _ignoreTargetIds.Add(response.ignorelistId);
                    }
                }, error => 
                {
                    _logger.Error("RequestGetIgnorelist 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// リクエストAPIのユーザー禁止リスト有無確認のテスト
        /// </summary>
        IObservable<Unit> TestRequestExistsInIgnorelist()
        {
            // Runs after RequestGetIgnorelist in the chain, so it checks the candidate added last,
            // possibly from that fetch.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("RequestExistsInIgnorelist 開始");
                    var userId = SdkPlugin.loginInfo.userId;
                    // Throws TestException if no candidate exists. The error is logged and the
                    // chain goes on.
                    var targetId = CheckAndGetSomeIgnoreTargetId();
                    _logger.LogFormat("ユーザー(ID:{0})の禁止リストにユーザー(ID:{1})が含まれているか", userId, targetId);
                    // Passes the user ID and the target ID, like the batch Exists test.
                    return RestApiHelper.Request.ExistsInIgnorelist(userId, targetId);
                })
                .Do(result => {
                    _logger.Log("RequestExistsInIgnorelist 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("totalResults: " + result.totalResults);
                    _logger.Log("itemsPerPage: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                    _logger.LogFormat("結果: 含まれて" + (result.GetFirstEntry() ? "いる" : "いない") + "");
                }, error => 
                {
                    _logger.Error("RequestExistsInIgnorelist 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }




        /// <summary>
        /// リクエストAPIの自分のユーザー禁止リスト取得のテスト
        /// </summary>
        IObservable<Unit> TestRequestGetMyIgnorelist()
        {
            // Takes no user ID, unlike RequestGetIgnorelist, which passes loginInfo.userId.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("RequestGetMyIgnorelist 開始");
                    // The result entries carry the same owner and target fields as the other
                    // ignore-list fetches.
                    return RestApiHelper.Request.GetMyIgnorelist();
                })
                .Do(result => {
                    _logger.Log("RequestGetMyIgnorelist 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("totalResults: " + result.totalResults);
                    _logger.Log("itemsPerPage: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                    foreach(var response in result.GetEntry())
                    {
                        _logger.Log("禁止リスト所持者ユーザーのID: " + response.id);
                        _logger.Log("禁止リスト対象者ユーザーのID: " + response.ignorelistId);
                        // Each target is added as a candidate, so the Exists test that follows
                        // checks the last target here.
                        _ignoreTargetIds.Add(response.ignorelistId);
                    }
                }, error => 
                {
                    _logger.Error("RequestGetMyIgnorelist 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// リクエストAPIの自分のユーザー禁止リスト有無確認のテスト
        /// </summary>
        IObservable<Unit> TestRequestExistsInMyIgnorelist()
        {
            // The last ignore-list test in the chain. It takes the candidate added most recently
            // by any source.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("RequestExistsInMyIgnorelist 開始");
                    // The candidate can come from a friend or from any of the ignore-list fetches.
                    var targetId = CheckAndGetSomeIgnoreTargetId();
                    _logger.LogFormat("自分(ID:{0})の禁止リストにユーザー(ID:{1})が含まれているか", SdkPlugin.loginInfo.userId, targetId);
                    // Only the target is passed. The owner is the logged-in user.
                    return RestApiHelper.Request.ExistsInMyIgnorelist(targetId);
                })
                .Do(result => {
                    _logger.Log("RequestExistsInMyIgnorelist 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("totalResults: " + result.totalResults);
                    _logger.Log("itemsPerPage: " + result.itemsPerPage);
                    _logger.Log("Start Index: " + result.startIndex);
                    _logger.LogFormat("結果: 含まれて" + (result.GetFirstEntry() ? "いる" : "いない") + "");
                }, error => 
                {
                    _logger.Error("RequestExistsInMyIgnorelist 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// リクエストAPIのプロフィール画像URL取得のテスト
        /// </summary>
        IObservable<Unit> TestRequestGetThumbnail()
        {
            // The last test in the Concat chain. Its completion ends the loading overlay of a full
            // run.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.Log("RequestGetThumbnail 開始");
                    var parameters = new ThumbnailQueryParameterBuilder { size = Thumbnail.Size.Huge };
                    // Same friend ID list and size as the batch thumbnail query.
                    return RestApiHelper.Request.GetThumbnail(CheckAndGetFriendIds(), parameters);
                })
                .Do(result => {
                    _logger.Log("RequestGetThumbnail 成功");
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("Http Status Code: " + result.statusCode);
                    _logger.Log("totalResults: " + result.totalResults);
                    _logger.Log("itemsPerPage: " + result.itemsPerPage);
                    foreach(var response in result.GetEntry())
                    {
                        _logger.Log("ユーザーのID: " + response.id);
                        _logger.Log("ユーザーのプロフィール画像URL: " + response.url);
                    }
                }, error => 
                {
                    _logger.Error("RequestGetThumbnail 失敗");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }
        #endregion

        #region WebViewリクエスト系API
        /// <summary>
        /// WebView呼出しAPIの招待画面呼出しのテスト
        /// </summary>
        IObservable<Unit> TestOpenInviteView()
        {
            // Not part of the Concat chain. It runs only from its button.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.LogFormat("{0} 開始", "OpenInviteView");
                    // Opens the invite view and yields a result when the view reports back.
                    return SdkPlugin.OpenInviteViewAsObservable();
                })
                .Do(result => {
                    _logger.LogFormat("{0} 成功", "OpenInviteView");
                    _logger.Log("Event: " + result.kind);
                    _logger.Log("Results: ");
                    // Each value in the result is logged as a user ID, one per line.
                    foreach(var userId in result.values)
                    {
                        _logger.Log("\tUser ID: " + userId);
                    }
                    _logger.Log("Message: " + result.message);
                }, error => 
                {
                    _logger.ErrorFormat("{0} 失敗", "OpenInviteView");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });
        }

        /// <summary>
        /// WebView呼出しAPIの決済画面呼出しのテスト
        /// </summary>
        IObservable<Unit> TestOpenPaymentView()
        {
            // Not part of the Concat chain. It needs a payment stored by RequestPostPayment.
            return Observable.Defer(() => 
                {
                    _logger.Log("");
                    _logger.LogFormat("{0} 開始", "OpenPaymentView");
                    // Passes the stored Payment object returned by the server, not a new one.
                    return SdkPlugin.OpenPaymentViewAsObservable(CheckAndGetPayment());
                })
                .Do(result => {
                    _logger.LogFormat("{0} 成功", "OpenPaymentView");
                    _logger.Log("Event: " + result.kind);
                    _logger.Log("Result: " + result.value);
                    _logger.Log("Message: " + result.message);
                }, error => 
                {
                    _logger.ErrorFormat("{0} 失敗", "OpenPaymentView");
                    DumpError(error);
                })
                .Select(_ => Unit.Default)
                .CatchIgnore((Exception error) => { });

        }

        #endregion

        #region 内部メソッド
        /// <summary>
        /// 例外のダンプ
        /// </summary>
        /// <remarks>
        /// 発生した例外ののステータスコードやエラー情報をログに出力するためのメソッドです。<br/>
        /// 要件は揃えていますが、ロギング周りは独自に実装される場合を考え、参考としてください。<br/>
        /// </remarks>
        /// <param name="error">出力する例外</param>
        void DumpError(Exception error)
        {
            // The HTTP status is logged only when the error is a WebException that carries an
            // HttpWebResponse. All other errors log only the exception itself.
            var webException = error as WebException;
            if(webException != null)
            {
                // Response is cast with as, so a missing response or a non-HTTP response gives
                // null and skips the status line.
                var webResponse = webException.Response as HttpWebResponse;
                if(webResponse != null)
                {
                    // The enum value is cast to int, so a not-found response logs "Http Status
                    // Code: 404" instead of the enum name.
                    _logger.Error("Http Status Code: " + (int)webResponse.StatusCode);
                }
            }
            // Always runs, so every failure logs the exception, with its message, after any status
            // line.
            _logger.Exception(error);
        }

        /// <summary>
        /// フレンドが１名以上登録されているかのチェック
        /// </summary>
        List<string> CheckAndGetFriendIds()
        {
            // An empty dictionary throws instead of returning an empty list, so no caller ever
            // sends an empty recipient or ID list.
            if(_myFriends.Count == 0)
            {
                throw new TestException("フレンドリストが未取得です");
            }
            // Dictionary order decides which ID counts as "last" in CheckAndGetSomeFriendId.
            return _myFriends.Select(x => x.Value.id).ToList();
        }

        /// <summary>
        /// フレンドのIDを１件取得
        /// </summary>
        string CheckAndGetSomeFriendId()
        {
            // A fresh list is built on each call, so later changes to _myFriends do not affect the
            // ID already chosen.
            var friendIds = CheckAndGetFriendIds();
            // The last element is returned. The list is never empty here because
            // CheckAndGetFriendIds throws on an empty list.
            return friendIds[friendIds.Count - 1];
        }

        /// <summary>
        /// Paymentの登録が行われているかのチェック
        /// </summary>
        Payment CheckAndGetPayment()
        {
            // Null means no payment has been posted in this session.
            if(_payment.Value == null)
            {
                throw new TestException("Paymentが未登録です");
            }
            // Returns the same Payment instance that is stored, not a copy.
            return _payment.Value;
        }

        /// <summary>
        /// ユーザーテキストが１件以上登録されているかのチェック
        /// </summary>
        List<UserText> CheckAndGetUserTexts()
        {
            // An empty dictionary throws, so the inspection calls never receive an empty ID list.
            if(_userTexts.Count == 0)
            {
                throw new TestException("UserTextが未登録です");
            }
            // Copies the values into a new list. Callers may then remove entries from _userTexts
            // while still holding this snapshot.
            return _userTexts.Select(x => x.Value).ToList();
        }

        /// <summary>
        /// ユーザーテキストを１件取得
        /// </summary>
        UserText CheckAndGetSomeUserText()
        {
            // Throws through CheckAndGetUserTexts when no text is stored.
            var userTexts = CheckAndGetUserTexts();
            // Returns the last value in dictionary order. The list is not empty, because the call
            // above throws on empty.
            return userTexts[userTexts.Count - 1];
        }

        /// <summary>
        /// 禁止リスト対象候補IDが１件以上登録されているかのチェック
        /// </summary>
        string CheckAndGetSomeIgnoreTargetId()
        {
            // An empty list throws, which is the state both Exists tests and their buttons treat
            // as not ready.
            if(_ignoreTargetIds.Count == 0)
            {
                throw new TestException("禁止リストの候補となるユーザーIDが未取得です");
            }
            // The most recently added candidate is returned. The list is not empty because the
            // check above throws on an empty list.
            return _ignoreTargetIds[_ignoreTargetIds.Count - 1];
        }

        /// <summary>
        /// ローディング画面を表示
        /// </summary>
        void BeginLoading()
        {
            // Called from ShowLoading's Defer, on the thread that subscribes. Button clicks
            // subscribe on the main thread.
            loadingView.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// ローディング画面を非表示
        /// </summary>
        void EndLoading()
        {
            // Called from Finally after ObserveOnMainThread, so the completion that triggers it
            // arrives on the main thread.
            loadingView.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// ローディング画面の表示
        /// </summary>
        /// <remarks>
        /// 与えられた非同期処理の実行を開始した直後にローディング画面を表示し、処理の完了時にローディング画面を非表示にする<br/>
        /// </remarks>
        IObservable<Unit> ShowLoading(IObservable<Unit> task)
        {
            // The overlay is shown when the task is subscribed, not when ShowLoading is called, so
            // each click shows it again. Finally hides it after completion. Because every test
            // swallows its errors, the overlay is hidden on failures too.
            return Observable.Defer(() => 
                {
                    // Runs before the task is subscribed, so the overlay is already visible when
                    // the test's first log line is written.
                    BeginLoading();
                    // Returns the task unchanged. Its own SubscribeOn, as in the full chain, still
                    // decides where its work runs.
                    return task;
                })
                .ObserveOnMainThread()
                .Finally(() => 
                {
                    // Hides the overlay when the task completes or the subscription is disposed.
                    // With two runs at once, the first to finish hides it.
                    EndLoading();
                });
        }
        #endregion

    }
}
