/*
 * Runs a fixed sequence of Torvatra Batch API and Request API calls on a background thread and
 * prints each response's fields to a UniRx Logger. Test stores the logger in a static field and
 * queues the steps on the thread pool. Each step goes through ExecIgnoreException, so a failing
 * step is logged and the next one still runs. Steps pass results forward through static fields: a
 * friend list, the last posted payment and the latest user text. The call order inside Test
 * therefore decides what data the later steps have to work with.
 */
using System;
using System.Collections.Generic;
using TORVATRA.Unity;
using TORVATRA.Unity.Api;
using UniRx;
using UniRx.Diagnostics;

/// <summary>
/// サンプル内で呼んでないAPIをテストする用
/// </summary>
public static class TestObsoleteAPIs
{
    /// <summary>
    /// Test assigns this before any step runs. Log, LogError and ExecIgnoreException all write
    /// through it, so they depend on Test having set it first.
    /// </summary>
    private static Logger _logger;
    /// <summary>
    /// Holds the persons from the last successful friend fetch. TestBatchApiPostMessage adds their
    /// ids as recipients. It stays null until a fetch succeeds.
    /// </summary>
    private static IEnumerable<TorvatraPerson> _friends;
    /// <summary>
    /// Holds the latest user text returned by the post or update step. The update, fetch and delete
    /// steps read its TextId, so they depend on a post having succeeded earlier.
    /// </summary>
    private static TorvatraUserText _userText;
    /// <summary>
    /// Holds the last payment returned by TestRequestApiPostPayment. TestBatchApiRequestPayment
    /// reads its PaymentId.
    /// </summary>
    private static TorvatraPayment _payment;

    private static void Log(string message)
    {
        _logger.Log(message);
    }

    private static void LogError(string message)
    {
        _logger.Error(message);
    }

    /// <summary>
    /// Returns as soon as the work is scheduled. Observable.Start runs the steps later on a thread
    /// pool thread, and the subscription callbacks report either completion or an error.
    /// </summary>
    public static void Test(Logger logger)
    {
        // Assigned before the background work starts, because every step logs through the static
        // field.
        _logger = logger;
        // Order in this list matters. Posting a user text comes before updating, fetching and
        // deleting it, posting a payment comes before fetching it, and the Batch friend fetch
        // comes before the Batch message post.
        Observable.Start( () => {
            // 確認用テストコード
            ExecIgnoreException(TestBatchApiCheckIgnoredUser);
            ExecIgnoreException(TestRequestApiCheckIgnoredUser);
            // On success this step fills _friends for TestBatchApiPostMessage further down.
            ExecIgnoreException(TestBatchApiRequestFriends);
            ExecIgnoreException(TestBatchApiRequestIgnorelist);
            ExecIgnoreException(TestRequestApiRequestIgnorelist);
            ExecIgnoreException(TestBatchApiRequestPerson);
            ExecIgnoreException(TestRequestApiRequestProfile);
            ExecIgnoreException(TestBatchApiRequestThumbnail);
            ExecIgnoreException(TestRequestApiRequestThumbnail);
            ExecIgnoreException(TestRequestApiPostActivity);
            ExecIgnoreException(TestRequestApiPostMakeRequest);
            ExecIgnoreException(TestBatchApiPostMessage);
            ExecIgnoreException(TestRequestApiPostMessage);
            // Sets _payment, which the next step reads.
            ExecIgnoreException(TestRequestApiPostPayment);
            ExecIgnoreException(TestBatchApiRequestPayment);
            // Sets _userText for the four steps after it, and the update step then replaces it
            // with the entry the server returns.
            ExecIgnoreException(TestRequestApiPostUserText);
            ExecIgnoreException(TestRequestApiUpdateUserText);
            ExecIgnoreException(TestBatchApiRequestUserText);
            ExecIgnoreException(TestRequestApiRequestUserText);
            // Deletion comes after both fetches, so they still look up a text that exists.
            ExecIgnoreException(TestRequestApiDeleteUserText);
        }, Scheduler.ThreadPool)
        .Subscribe(
                _ => {
                    // onNext fires once the action returns. Because each step catches its own
                    // exceptions, this line is reached even when individual steps failed.
                    logger.Log("========================================");
                    logger.Log("終了");
                },
                ex => {
                    // Only exceptions that escape ExecIgnoreException arrive here.
                    logger.Exception(ex);
                }
                );
    }

    /// <summary>
    /// Runs one step and sends any exception to the logger instead of letting it end the sequence.
    /// A step that fails partway leaves any static field it would have set unchanged.
    /// </summary>
    private static void ExecIgnoreException(Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            _logger.Exception(ex);
        }
    }

    /// <summary>
    /// Asks the Batch API whether a hard-coded user id is on the ignore list of
    /// Torvatra.Settings.UserId. A non-empty Ignorelist counts as listed.
    /// </summary>
    private static void TestBatchApiCheckIgnoredUser()
    {
        Log("========================================");
        Log("禁止リストチェック");
        var response = Torvatra.BatchApi.CheckIgnoredUserBy(Torvatra.Settings.UserId, "10000022").Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        if (response.IsSuccess)
        {
            if (response.Ignorelist.Count > 0)
            {
                Log("禁止リストに入っている");
            }
            else
            {
                Log("禁止リストに入ってない");
            }
        }
        else
        {
            // A failure is reported by throwing, so ExecIgnoreException logs the error message as
            // an exception. Most steps below follow this pattern.
            throw new Exception(response.ErrorMessage);
        }
    }

    /// <summary>
    /// Request API counterpart of the check above. It passes only the target id, with no owner id.
    /// </summary>
    private static void TestRequestApiCheckIgnoredUser()
    {
        Log("========================================");
        Log("禁止リストチェック");
        var response = Torvatra.RequestApi.CheckIgnoredUser("10000022").Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        if (response.IsSuccess)
        {
            if (response.Ignorelist.Count > 0)
            {
                Log("禁止リストに入っている");
            }
            else
            {
                Log("禁止リストに入ってない");
            }
        }
        else
        {
            throw new Exception(response.ErrorMessage);
        }
    }

    /// <summary>
    /// Deletes the text last stored in _userText and logs whatever entries the response carries.
    /// </summary>
    private static void TestRequestApiDeleteUserText()
    {
        Log("========================================");
        Log("ユーザーテキスト削除");
        var response = Torvatra.RequestApi.DeleteUserText(_userText.TextId).Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        if (response.IsSuccess)
        {
            foreach (var userText in response.UserTexts)
            {
                Log("-------------");
                Log("テキストID: " + userText.TextId);
                Log("アプリID: " + userText.AppId);
                Log("Author ID: " + userText.AuthorId);
                Log("Owner ID: " + userText.OwnerId);
                Log("データ: " + userText.Data);
                Log("ステータス: " + userText.Status);
                Log("作成日時: " + userText.CreatedTime);
                Log("更新日時: " + userText.ModifiedTime);
            }
        }
        else
        {
            throw new Exception(response.ErrorMessage);
        }
    }

    /// <summary>
    /// Fetches friends for the logged-in user id from SdkPlugin.loginInfo. On success it logs the
    /// paging counts and each person, then keeps the list in _friends.
    /// </summary>
    private static void TestBatchApiRequestFriends()
    {
        Log("========================================");
        Log("フレンド取得");
        var response = Torvatra.BatchApi.RequestFriends(SdkPlugin.loginInfo.userId).Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        if (response.IsSuccess)
        {
            Log("フレンド数: " + response.TotalResults);
            Log("ItemsPerPage: " + response.ItemsPerPage);
            foreach (var person in response.Persons)
            {
                Log("------------");
                Log("ユーザーId: " + person.Id);
                Log("表示名: " + person.DisplayName);
                Log("ニックネーム: " + person.Nickname);
            }
            // Stored only on success, so after a failure _friends keeps any earlier value, or null
            // if no fetch has succeeded yet.
            _friends = response.Persons;
        }
        else
        {
            throw new Exception(response.ErrorMessage);
        }
    }

    /// <summary>
    /// Request API variant of the friend fetch. It also writes _friends on success.
    /// </summary>
    private static void TestRequestApiRequestFriends()
    {
        Log("========================================");
        Log("フレンド取得");
        var response = Torvatra.RequestApi.RequestFriends().Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        if (response.IsSuccess)
        {
            Log("フレンド数: " + response.TotalResults);
            Log("ItemsPerPage: " + response.ItemsPerPage);
            foreach (var person in response.Persons)
            {
                Log("------------");
                Log("ユーザーId: " + person.Id);
                Log("表示名: " + person.DisplayName);
                Log("ニックネーム: " + person.Nickname);
            }
            _friends = response.Persons;
        }
        else
        {
            throw new Exception(response.ErrorMessage);
        }
    }

    /// <summary>
    /// Fetches the ignore list for the logged-in user. Both numeric arguments are fixed here.
    /// </summary>
    private static void TestBatchApiRequestIgnorelist()
    {
        Log("========================================");
        Log("禁止リスト取得");
        var response = Torvatra.BatchApi.RequestIgnorelist(SdkPlugin.loginInfo.userId, 0, 20).Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        // The counts are logged before IsSuccess is checked, so they also appear for a failed
        // response.
        Log("アイテム数: " + response.TotalResults);
        Log("ItemsPerPage: " + response.ItemsPerPage);
        if (response.IsSuccess)
        {
            foreach (var item in response.Ignorelist)
            {
                Log("------------");
                Log("所有者Id: " + item.OwnerId);
                Log("対象Id: " + item.TargetId);
            }
        }
        else
        {
            throw new Exception(response.ErrorMessage);
        }
    }

    /// <summary>
    /// Same fetch through RequestApi, without the owner id.
    /// </summary>
    private static void TestRequestApiRequestIgnorelist()
    {
        Log("========================================");
        Log("禁止リスト取得");
        var response = Torvatra.RequestApi.RequestIgnorelist(0, 20).Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        Log("アイテム数: " + response.TotalResults);
        Log("ItemsPerPage: " + response.ItemsPerPage);
        if (response.IsSuccess)
        {
            foreach (var item in response.Ignorelist)
            {
                Log("------------");
                Log("所有者Id: " + item.OwnerId);
                Log("対象Id: " + item.TargetId);
            }
        }
        else
        {
            throw new Exception(response.ErrorMessage);
        }
    }

    /// <summary>
    /// Reads back the payment created by TestRequestApiPostPayment using its PaymentId, then logs
    /// each payment together with its nested items.
    /// </summary>
    private static void TestBatchApiRequestPayment()
    {
        Log("========================================");
        Log("ペイメント取得");
        var response = Torvatra.BatchApi.RequestPayment(SdkPlugin.loginInfo.userId, _payment.PaymentId).Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        if (response.IsSuccess)
        {
            foreach (var payment in response.Payments)
            {
                Log("------------");
                Log("アプリID: " + payment.AppId);
                Log("ペイメントID: " + payment.PaymentId);
                Log("ステータス: " + payment.Status);
                Log("メッセージ: " + payment.Message);
                Log("注文日時: " + payment.OrderedTime);
                Log("決済日時: " + payment.ExecutedTime);
                foreach (var item in payment.PaymentItems)
                {
                    Log("\t-------------");
                    Log("\tアイテム名: " + item.ItemName);
                    Log("\t単価: " + item.UnitPrice);
                    Log("\t個数: " + item.Quantity);
                    Log("\t説明: " + item.Description);
                }
            }
        }
        else
        {
            throw new Exception(response.ErrorMessage);
        }
    }

    private static void TestBatchApiRequestPerson()
    {
        Log("========================================");
        Log("プロフィール取得");
        var response = Torvatra.BatchApi.RequestPerson(SdkPlugin.loginInfo.userId).Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        if (response.IsSuccess)
        {
            // Takes the first person without checking the count. An empty list throws an
            // out-of-range exception, which the step wrapper logs.
            var person = response.Persons[0];
            Log("ユーザーId: " + person.Id);
            Log("表示名: " + person.DisplayName);
            Log("ニックネーム: " + person.Nickname);
            Log("自己紹介: " + person.AboutMe);
        }
        else
        {
            throw new Exception(response.ErrorMessage);
        }
    }

    /// <summary>
    /// RequestApi profile fetch, logged the same way as the person fetch above.
    /// </summary>
    private static void TestRequestApiRequestProfile()
    {
        Log("========================================");
        Log("プロフィール取得");
        var response = Torvatra.RequestApi.RequestProfile().Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        if (response.IsSuccess)
        {
            var person = response.Persons[0];
            Log("ユーザーId: " + person.Id);
            Log("表示名: " + person.DisplayName);
            Log("ニックネーム: " + person.Nickname);
            Log("自己紹介: " + person.AboutMe);
        }
        else
        {
            throw new Exception(response.ErrorMessage);
        }
    }

    /// <summary>
    /// Requests Normal-size thumbnails for the logged-in user and logs the id and URL of each one.
    /// The Request variant below passes the same three arguments.
    /// </summary>
    private static void TestBatchApiRequestThumbnail()
    {
        Log("========================================");
        Log("サムネイル取得");
        var response = Torvatra.BatchApi.RequestThumbnail(
            SdkPlugin.loginInfo.userId,
            ThumbnailSize.Normal,
            false
            ).Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        if (response.IsSuccess)
        {
            foreach (var thumbnail in response.Thumbnails)
            {
                Log("-----------------------------");
                Log("サムネイルID: " + thumbnail.Id);
                Log("サムネイルURL: " + thumbnail.Url);
            }
        }
        else
        {
            throw new Exception(response.ErrorMessage);
        }
    }

    private static void TestRequestApiRequestThumbnail()
    {
        Log("========================================");
        Log("サムネイル取得");
        var response = Torvatra.RequestApi.RequestThumbnail(
            SdkPlugin.loginInfo.userId,
            ThumbnailSize.Normal,
            false
            ).Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        if (response.IsSuccess)
        {
            foreach (var thumbnail in response.Thumbnails)
            {
                Log("-----------------------------");
                Log("サムネイルID: " + thumbnail.Id);
                Log("サムネイルURL: " + thumbnail.Url);
            }
        }
        else
        {
            throw new Exception(response.ErrorMessage);
        }
    }

    /// <summary>
    /// Runs after the update step, so it looks up the id that the update returned.
    /// </summary>
    private static void TestBatchApiRequestUserText()
    {
        Log("========================================");
        Log("ユーザーテキスト取得");
        var response = Torvatra.BatchApi.RequestUserText(_userText.TextId).Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        if (response.IsSuccess)
        {
            foreach (var userText in response.UserTexts)
            {
                Log("-------------");
                Log("テキストID: " + userText.TextId);
                Log("アプリID: " + userText.AppId);
                Log("Author ID: " + userText.AuthorId);
                Log("Owner ID: " + userText.OwnerId);
                Log("データ: " + userText.Data);
                Log("ステータス: " + userText.Status);
                Log("作成日時: " + userText.CreatedTime);
                Log("更新日時: " + userText.ModifiedTime);
            }
        }
        else
        {
            throw new Exception(response.ErrorMessage);
        }
    }

    private static void TestRequestApiRequestUserText()
    {
        Log("========================================");
        Log("ユーザーテキスト取得");
        var response = Torvatra.RequestApi.RequestUserText(_userText.TextId).Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        if (response.IsSuccess)
        {
            foreach (var userText in response.UserTexts)
            {
                Log("-------------");
                Log("テキストID: " + userText.TextId);
                Log("アプリID: " + userText.AppId);
                Log("Author ID: " + userText.AuthorId);
                Log("Owner ID: " + userText.OwnerId);
                Log("データ: " + userText.Data);
                Log("ステータス: " + userText.Status);
                Log("作成日時: " + userText.CreatedTime);
                Log("更新日時: " + userText.ModifiedTime);
            }
        }
        else
        {
            throw new Exception(response.ErrorMessage);
        }
    }

    /// <summary>
    /// Posts an activity with only a title. A failed response is written with LogError instead of
    /// being thrown, so no exception trace appears.
    /// </summary>
    private static void TestRequestApiPostActivity()
    {
        Log("========================================");
        Log("アクティビティ送信");
        var response = Torvatra.RequestApi.PostActivity(
            "タイトル",
            null, null, null
            ).Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        if (!response.IsSuccess) LogError(response.ErrorMessage);
    }

    /// <summary>
    /// Sends two key-value pairs through makeRequest with a callback URL, then logs the returned
    /// Code and Data.
    /// </summary>
    private static void TestRequestApiPostMakeRequest()
    {
        Log("========================================");
        Log("makeRequest送信");
        var serverCallbackUrl = "http://callback.example/sg/sbx-app/payment_callback.php?name=common1";
        // Dictionary.Add throws ArgumentException on a duplicate key, so each key here must stay
        // distinct.
        var sendData = new Dictionary<string, string>();
        sendData.Add("key1", "value1");
        sendData.Add("key2", "バリュー２");

        var response = Torvatra.RequestApi.PostMakeRequest(serverCallbackUrl, sendData).Execute();
        Log("レスポンスコード : " + response.ResponseCode);
        if (response.IsSuccess)
        {
            Log("CallBackURL : " + serverCallbackUrl);
            Log("OSAPIサーバー レスポンスコード : " + response.Code);
            Log("postData : " + response.Data);
        }
        else
        {
            throw new Exception(response.ErrorMessage);
        }
    }

    /// <summary>
    /// Builds the recipient list from the current user plus any friends saved earlier, then posts a
    /// message with three link variants.
    /// </summary>
    private static void TestBatchApiPostMessage()
    {
        Log("========================================");
        Log("メッセージ送信");
        var userTo = new List<string>();
        userTo.Add(SdkPlugin.loginInfo.userId);
        // _friends is null when no friend fetch has succeeded, which leaves the current user as
        // the only recipient.
        if (_friends != null)
        {
            foreach (var friend in _friends)
            {
                userTo.Add(friend.Id);
            }
        }
        // The Canvas entry carries a query string whose appParams value is escaped with
        // NetUtility.EscapeUriString. The Touch and Mobile entries are plain URLs.
        var urls = new List<TorvatraUrl>()
        {
            new TorvatraUrl(UrlType.Canvas, "?appParams=" + NetUtility.EscapeUriString("http://example.com")),
            new TorvatraUrl(UrlType.Touch, "http://sp.example.com"),
            new TorvatraUrl(UrlType.Mobile, "http://p.example.com"),
        };
        var response = Torvatra.BatchApi.PostMessage(
            "テストタイトル",
            "本文",
            userTo,
            urls
            ).Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        // Unlike most steps, a failure here is logged as an error line and the step returns
        // normally.
        if (!response.IsSuccess) LogError(response.ErrorMessage);
    }

    /// <summary>
    /// Request API version that sends only to the current user. It throws on failure, unlike the
    /// Batch version above.
    /// </summary>
    private static void TestRequestApiPostMessage()
    {
        Log("========================================");
        Log("メッセージ送信");
        var userTo = new List<string>();
        userTo.Add(SdkPlugin.loginInfo.userId);
        var urls = new List<TorvatraUrl>()
        {
            new TorvatraUrl(UrlType.Canvas, "?appParams=" + NetUtility.EscapeUriString("http://example.com")),
            new TorvatraUrl(UrlType.Touch, "http://sp.example.com"),
            new TorvatraUrl(UrlType.Mobile, "http://p.example.com"),
        };
        var response = Torvatra.RequestApi.PostMessage(
            "テストタイトル",
            "本文",
            userTo,
            urls
            ).Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        if (!response.IsSuccess) throw new Exception(response.ErrorMessage);
    }

    /// <summary>
    /// Builds a payment of two items and posts it. On success every returned payment is logged, and
    /// the last one is kept in _payment.
    /// </summary>
    private static void TestRequestApiPostPayment()
    {
        Log("========================================");
        Log("ペイメント送信");
        var payment = new TorvatraPayment();
        payment.CallbackUrl = "http://example.com/callback";
        payment.FinishPageUrl = "http://example.com/finish";
        payment.Message = "テストペイメント";
        var item1 = new TorvatraPaymentItem();
        item1.ItemId = "ex101";
        item1.ItemName = "アイテム1";
        item1.UnitPrice = 10;
        item1.Quantity = 1;
        item1.ImageUrl = "http://example.com/ex101.jpg";
        item1.Description = "アイテム1説明";
        payment.PaymentItems.Add(item1);
        var item2 = new TorvatraPaymentItem();
        item2.ItemId = "ex202";
        item2.ItemName = "アイテム2";
        // Unit price times quantity gives line amounts of 10 × 1 = 10 for the first item and 10 ×
        // 2 = 20 for this one.
        item2.UnitPrice = 10;
        item2.Quantity = 2;
        item2.ImageUrl = "http://example.com/ex202.jpg";
        item2.Description = "アイテム2説明";
        payment.PaymentItems.Add(item2);
        var response = Torvatra.RequestApi.PostPayment(payment).Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        if (response.IsSuccess)
        {
            foreach (var p in response.Payments)
            {
                // Assigned on every pass of the loop, so when several payments come back the last
                // one is kept.
                _payment = p;
                Log("------------");
                Log("アプリID: " + p.AppId);
                Log("ペイメントID: " + p.PaymentId);
                Log("ステータス: " + p.Status);
                Log("メッセージ: " + p.Message);
                Log("注文日時: " + p.OrderedTime);
                Log("決済日時: " + p.ExecutedTime);
                foreach (var item in p.PaymentItems)
                {
                    Log("\t-------------");
                    Log("\tアイテム名: " + item.ItemName);
                    Log("\t単価: " + item.UnitPrice);
                    Log("\t個数: " + item.Quantity);
                    Log("\t説明: " + item.Description);
                }
            }
        }
        else
        {
            throw new Exception(response.ErrorMessage);
        }
    }

    /// <summary>
    /// Creates a user text and keeps the last returned entry in _userText for the steps after it.
    /// </summary>
    private static void TestRequestApiPostUserText()
    {
        Log("========================================");
        Log("ユーザーテキスト送信");
        var response = Torvatra.RequestApi.PostUserText(
            "テキスト"
                ).Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        if (response.IsSuccess)
        {
            foreach (var userText in response.UserTexts)
            {
                // Overwritten on each pass, so with several returned texts only the last one is
                // used later.
                _userText = userText;
                Log("-------------");
                Log("テキストID: " + userText.TextId);
                Log("アプリID: " + userText.AppId);
                Log("Author ID: " + userText.AuthorId);
                Log("Owner ID: " + userText.OwnerId);
                Log("データ: " + userText.Data);
                Log("ステータス: " + userText.Status);
                Log("作成日時: " + userText.CreatedTime);
                Log("更新日時: " + userText.ModifiedTime);
            }
        }
        else
        {
            throw new Exception(response.ErrorMessage);
        }
    }

    /// <summary>
    /// Replaces the stored text's data, then overwrites _userText with the returned entry so the
    /// later fetch and delete steps use the server's copy.
    /// </summary>
    private static void TestRequestApiUpdateUserText()
    {
        Log("========================================");
        Log("ユーザーテキスト更新");
        string updateText = "本文 " + default(DateTime);
        var response = Torvatra.RequestApi.UpdateUserText(_userText.TextId, updateText).Execute();
        Log("レスポンスコード: " + response.ResponseCode);
        if (response.IsSuccess)
        {
            foreach (var userText in response.UserTexts)
            {
                _userText = userText;
                Log("-------------");
                Log("テキストID: " + userText.TextId);
                Log("アプリID: " + userText.AppId);
                Log("Author ID: " + userText.AuthorId);
                Log("Owner ID: " + userText.OwnerId);
                Log("データ: " + userText.Data);
                Log("ステータス: " + userText.Status);
                Log("作成日時: " + userText.CreatedTime);
                Log("更新日時: " + userText.ModifiedTime);
            }
        }
        else
        {
            throw new Exception(response.ErrorMessage);
        }
    }
}
