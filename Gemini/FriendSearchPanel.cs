/*
 * Lets the player look up other players by numeric ID or at random on the friend tab, and send
 * them friend requests. Initialize wires the UI to the FriendModel. Typed text flows into inputId,
 * and the search button is enabled only while IsProperInput accepts that text. Search and random
 * results are added to searchedFriends, whose add events drive GenerateFriend to build an icon
 * with an offer button. ChangeScreen swaps the pre-search view for the result list, and
 * OnChangeTab resets the screen and the input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GeServerAgent;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Entity.ViewModel.Friend;
using GeServerAgent.Model.Service;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
namespace Gemini {
    public class FriendSearchPanel : FriendComponentBase {
        /// <summary>
        /// 検索前画面を表示する役割
        /// </summary>
        [SerializeField]
        private GameObject BeforeObject;
        /// <summary>
        /// <see cref="FriendIcon"/>型のプレハブ
        /// </summary>
        [SerializeField]
        private FriendIcon BasePrefab;
        /// <summary>
        /// ID表示
        /// </summary>
        [SerializeField]
        private Text MyId;
        /// <summary>
        /// ID入力
        /// </summary>
        [SerializeField]
        private InputField InputField;
        /// <summary>
        /// ランダムボタン
        /// </summary>
        [SerializeField]
        private Button RandomButton;
        /// <summary>
        /// idをコピーするボタン
        /// </summary>
        [SerializeField]
        private Button CopyButton;
        /// <summary>
        /// <see cref="ButtonHolderMediumNarrow"/>型のコンポーネント
        /// ボタンの配置に使う
        /// </summary>
        [SerializeField]
        private ButtonHolderMediumNarrow buttonHolder;
        //検索ボタンに使う
        private Button _searchButton;
        /// <summary>
        /// Passed to AddIcon so that result icons are built for the search tab.
        /// </summary>
        protected override FriendTabType tabType
        { get; } = FriendTabType.Search;
        /// <summary>
        /// フレンド一覧に含まれていないプレイヤーIDを検索して表示
        /// </summary>
        public override void Initialize(SceneModel model, FriendModel friendModel)
        {
            // The deployed holder returns the search button; it must be assigned before the
            // handlers below touch _searchButton.
            _searchButton = buttonHolder.Deploy(this);
            MyId.text = friendModel.myId.ToString();
            InputField.OnValueChangedAsObservable()
                .Subscribe(inputId
                    =>
                {
                    // The click handler reads the ID from the model rather than from the field, so
                    // each edit is copied there first.
                    friendModel.inputId.Value = inputId;
                    var input = IsProperInput(inputId);
                        // A valid ID enables the button and turns its text orange; anything else
                        // disables it and turns the text blue.
                        _searchButton.interactable = input != null;
                        buttonHolder.ChangeIntaractableButtonTextColor(input!=null
                            ? ButtonColor.Orange
                            : ButtonColor.Blue);
                    }).AddTo(this);
            // Pushes model changes back into the field, which is how OnChangeTab empties the
            // visible input by resetting inputId.
            friendModel.inputId.Subscribe(input => InputField.text = input);
            _searchButton.OnClick(async _ =>
                {
                    // Validated again on click because the model value can differ from what
                    // enabled the button.
                    var input = IsProperInput(friendModel.inputId.Value);
                    if (input == null)
                    {
                        return;
                    }
                    // Own ID is rejected locally, before any server call.
                    if (input == friendModel.myId)
                    {
                        model.View.ShowMessageDialog("確認", "自分のIDは検索できません");
                        return;
                    }
                    try
                    {
                        // input is non-null past the check above, so the cast yields the parsed
                        // ID.
                        var found = await FriendService.Instance.Search((ulong)input);
                        if (found == null)
                        {
                            model.View.ShowMessageDialog("確認", $"ID{input.Value}のユーザーは見つかりませんでした");
                            return;
                        }
                        // Reset runs on the previous results before the single match is added; the
                        // Add fires the ObserveAdd subscription below, which builds the icon.
                        Reset(friendModel.searchedFriends);
                        friendModel.searchedFriends.Add(found);
                        ChangeScreen(true);
                    }
                    catch (Exception e)
                    {
                        SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                    }
                });

            // Random search adds every returned player, one Add per entity, then switches to the
            // result view and sorts.
            RandomButton.OnClick(async _ =>
                {
                    try
                    {
                        // Reset runs before the request here, so old results are handled even if
                        // the request then throws.
                        Reset(friendModel.searchedFriends);
                        var found = await FriendService.Instance.SearchAtRandom();
                        found.ForEach(f => { friendModel.searchedFriends.Add(f); });
                        ChangeScreen(true);
                        Sort();
                    }
                    catch (Exception e)
                    {
                        SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                    }
                });

            // Every element added to searchedFriends, from either search path, produces exactly
            // one icon through GenerateFriend.
            friendModel.searchedFriends
                .ObserveAdd()
                .Subscribe(friend =>
                {
                    GenerateFriend(model, friendModel, friend.Value);
                })
                .AddTo(this);
            
            // Copies the ID text as displayed in MyId, which Initialize set from friendModel.myId.
            CopyButton.OnClick(a => {
                OnAndroidClipBoardCopy(MyId.text, model.View);
            });
        }

        /// <summary>
        /// タブが変更された際に行うメソッド
        /// 画面を初期化して、条件付き検索に遷移する。
        /// </summary>
        /// <param name="friendModel"></param>
        /// <returns></returns>
        public override Task OnChangeTab(FriendModel friendModel)
        {
            // Returns to the pre-search view and clears the input; the inputId subscription then
            // empties the field and disables the search button.
            ChangeScreen(false);
            friendModel.inputId.Value = string.Empty;
            return Task.CompletedTask;
        }

        /// <summary>
        /// 検索後用画面のOnかOffを切り替えるためのメソッド
        /// </summary>
        /// <param name="searched">検索による結果の有無</param>
        public void ChangeScreen(bool searched)
        {
            // The pre-search object and the result list are always shown mutually exclusively.
            BeforeObject.SetActive(!searched);
            _friendList.gameObject.SetActive(searched);
        }

        /// <summary>
        /// 検索した結果のプレイヤーを表示
        /// </summary>
        /// <param name="model">シーンモデル</param>
        /// <param name="friendModel">フレンドモデル</param>
        /// <param name="friend">表示対象のフレンドエンティティ</param>
        private void GenerateFriend(SceneModel model,FriendModel friendModel, FriendEntity friend)
        {
            var icon = _friendList.AddIcon(friend, tabType, Deployer);
            icon.IconButton.OnClick( _ => { IconButtonOnClick(friend); });
            icon.OfferButton.OnClick(async _ =>
            {
                try
                {
                    // The friend count is fetched from the server on each tap and compared with
                    // the limit; with a limit of 50 and 50 current friends the request is refused.
                    var limitFriendCount = ServerProvider.Model.LimitInfo.LimitInfo.FriendCountLimit;
                    if ((await FriendService.Instance.GetFriends()).Count() >= limitFriendCount)
                    {
                        model.View.ShowMessageDialog("確認", "フレンド上限を超える申請はできません。");
                        return;
                    }

                    // Request reports failure through the returned string; null or empty means the
                    // request was accepted.
                    var error = await FriendService.Instance.Request(friend.FriendId);
                    if (string.IsNullOrEmpty(error))
                    {
                        model.View.ShowMessageDialog("確認", friend.Name + "さんにフレンド申請しました！");
                        // On success the player moves from the search results to the
                        // pending-request list, and their icon is removed by the ID string.
                        friendModel.applicatingFriends.Add(friend);
                        friendModel.searchedFriends.Remove(friend);
                        _friendList.Remove(friend.FriendId.ToString());
                        // nullエラー回避のために配置
                        _friendList.ScrollToTop();
                        friendModel.RefreshListForApplication();
                    }
                    else
                    {
                        model.View.ShowMessageDialog(
                            "失敗", friend.Name + "さんへのフレンド申請が失敗しました。\n" + error);
                    }
                }
                catch (Exception e)
                {
                    SingletonMonoBehaviour<ExceptionHandler>.Instance.Handle(e);
                }
            });
            // nullエラー回避のために配置
            _friendList.ScrollToTop();
            // Applies the sort type stored under this class's name, so results follow the user's
            // chosen order for this panel.
            _friendList.ApplySort(_listFilter.GetCurrentSortType(GetType().Name));
        }

        /// <summary>
        /// 入力されたIDが受け付けられるものであるか判定
        /// </summary>
        /// <param name="input">入力されたID</param>
        /// <returns>受け付けられるID、受け付けられない場合はnull</returns>
        public ulong? IsProperInput(string input)
        {
            // TryParse rejects empty text, non-digits, negatives and values too large for ulong.
            if (!ulong.TryParse(input, out var inputId))
            {
                // 数値でないIDが入力された
                return null;
            }
            
            // Only ten-digit IDs pass: "999999999" is below the lower bound and "10000000000"
            // above the upper, while "1000000000" is accepted.
            const ulong fromPlayerId = 1000000000;
            const ulong toPlayerId = 9999999999;
            if (inputId < fromPlayerId || inputId > toPlayerId)
            {
                // 入力されたIDが規定の桁数の範囲外
                return null;
            }

            return inputId;
        }
        /// <summary>
        /// Copies text to the Android clipboard through JNI, posting the work to the Android UI
        /// thread; the Java references are disposed inside that runnable once used. The
        /// confirmation dialog is shown right after posting, not after the copy runs.
        /// </summary>
        private void OnAndroidClipBoardCopy(string text, SceneViewModel model)
        {
            var unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                var clipboard = activity.Call<AndroidJavaObject>("getSystemService", "clipboard");
                var clip = new AndroidJavaClass("android.content.ClipData").CallStatic<AndroidJavaObject>("newPlainText", "clip text", text);
 
                clipboard.Call("setPrimaryClip", clip);
 
                unityClass.Dispose();
                unityClass = null;
                activity.Dispose();
                activity = null;
            }));
            model.ShowMessageDialog("プレイヤーIDのコピー","IDをコピーしました");
        }
    }
}
