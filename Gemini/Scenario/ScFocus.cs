/*
 * Focuses the tutorial on one UI button at a time. Each overridden Invoke method asks a screen's
 * tutorial model, by method name, to hand over a button, a medal set or a canvas through a
 * callback. That callback lifts the target above the scenario mask and adds an animated arrow
 * image. RecieveButton does the shared work: it reparents a button under FocusImageRoot, can block
 * taps on the other canvases, and builds a one-shot restore action that runs on click or on
 * dispose. MakeFocusImage places and rotates each arrow from the targetType and isParentImageRoot
 * fields, which the Invoke methods set before their request, and PlayImageAnimation keeps the
 * latest arrow animation in imageAnimationStream.
 */
using System;
using System.Collections;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gemini.Scenario
{
    /// <summary>
    /// 指定したUIにシナリオ中フォーカスをする
    /// </summary>
    [ScenarioEditor.ScenarioCommand(Category = "Other", DisplayName = "Focus UIImage Setting", SimpleDescription = "対象のUIにフォーカスを行う設定")]
    public class ScFocus : ScUIActionCommandBase
    {
        /// <summary>
        /// Each value is the z rotation in degrees that MakeFocusImage gives the arrow, in
        /// 45-degree steps. Down is 0, so it is also the value targetType has before SetTargetType
        /// is called.
        /// </summary>
        public enum TargetPositionType
        {
            Down      = 0,
            RightDown = 45,
            Right     = 90,
            RightUp   = 135,
            Up        = 180,
            LeftUp    = 225,
            Left      = 270,
            LeftDown  = 315
        }
 
        //親画像を別のキャンバスに張り付けている場合で動的に作成したいかどうか
        bool isParentImageRoot = false;

        /// <summary>
        /// Holds the subscription of the most recent arrow animation, and disposing it is what ends
        /// the endless FocusImagesAnimationCoroutine. PlayImageAnimation overwrites it, and the
        /// party and medal cleanups dispose it.
        /// </summary>
        private System.IDisposable imageAnimationStream;
        
        // ボタンの上にフォーカス画像を出す位置
        TargetPositionType targetType;

        public ScFocus() : base() { }

        /// <summary>
        /// Passes the scene type, command and value to the base command; the command string is
        /// later compared with "medals" by the arrow animation.
        /// </summary>
        public ScFocus(string sceneType, string command, string value) : base(sceneType, command, value) { }

        // ボタンのフォーカスだけで終了するため
        public override void OnExecute(ScenarioMainModel model, float delta)
        {
            // 次のコマンドへ
            toNextState?.Invoke();
        }

        //---------------------------------------
        //--ボタンのフォーカス処理セクション
        //---------------------------------------
        protected override void InvokeHomeGachaButton(HomeModel homeModel)
        {
            // The footer gacha button can only be requested once the home screen exists. So
            // toNextState is replaced below by a polling lambda that OnExecute calls. The real
            // request, invokeGachaHomeButton, runs at most once, because every place that calls it
            // nulls it right after.
            SetMaskAlpha(0.6f);
            isParentImageRoot = true;
            void callBackHomeGachaButton (Button btn) => CallBackHomeGachaButton (btn);
            // This subscription is shared by the dispose action, the request lambda and the poll,
            // so whichever finishes first releases it and the others see null.
            IDisposable deployHomeButtonStream = null;
            SetDispose(() =>
            {
                deployHomeButtonStream?.Dispose();
                deployHomeButtonStream = null;
        
            });

            // Drops the deploy subscription, points the arrow down and requests the button. It
            // then advances and clears toNextState, so later OnExecute calls stop polling.
            System.Action invokeGachaHomeButton = () =>
            {
                deployHomeButtonStream?.Dispose();
                deployHomeButtonStream = null;

                SetTargetType(TargetPositionType.Down);

                //ホーム画面のガチャボタンの取得
                homeModel.TutorialModel.Invoke(new HomeInvokeMethodInfo() { MethodName = "SendFooterGachaButtonToScenario", ObjectType = (System.Action<Button>)callBackHomeGachaButton});
                ToNextState();
                toNextState = null;
            };

            // On each call, a null homeModel is looked up and the call returns, so the lookup is
            // retried on the next call. On the home scene the request fires directly. Otherwise
            // one subscription waits for the home buttons to be deployed; for example, starting
            // from the gacha scene, the first call subscribes and the request fires when the
            // deploy event arrives.
            toNextState = () =>
            {
                // ボタンの取得のためにホーム画面に移動する可能性があるため毎回参照し直す
                if (homeModel == null)
                {
                    homeModel = FindModel<HomeModel>();
                    return;
                }
                
                if (model.SceneModel.Loader.CurrentScene == SceneFlag.Home)
                {
                    // その後はガチャボタンを教える。
                    invokeGachaHomeButton?.Invoke();
                    invokeGachaHomeButton = null;
                }

                // The null check keeps repeated OnExecute calls from stacking subscriptions.
                if (deployHomeButtonStream == null)
                {
                    deployHomeButtonStream =
                        homeModel.TutorialModel.OnDeployedHomeButtonBinder.Subscribe(_ =>
                        {
                            // Fires the request on the first deploy event; nulling it keeps later
                            // events and the direct path from requesting a second time.
                            invokeGachaHomeButton?.Invoke();
                            invokeGachaHomeButton = null;
                        });
                }
            };
        }

        /// <summary>
        /// Receives the footer gacha button, registers it with SetButtonClickBanList, and focuses
        /// it with an arrow and a click handler. It adds no finish work of its own, so a click or
        /// dispose only undoes the lift.
        /// </summary>
        void CallBackHomeGachaButton(Button btn)
        {
            //ガチャUI情報の取得
            var homeModel = FindModel<HomeModel>();
            
            homeModel.TutorialModel.SetButtonClickBanList(btn);
            // ボタンにフォーカスする
            RecieveButton(btn, () => { }, true, true);
        }

        /// <summary>
        /// ホーム画面のゲーム内ミッションボタンにフォーカスするコマンドの実装
        /// </summary>
        /// <param name="homeModel"></param>
        protected override void InvokeHomePanelMissionButton(HomeModel homeModel)
        {
            // Only prepares state for the callback: a 0.6 mask, arrows under the focus root, and
            // the Left direction (270 degrees).
            isParentImageRoot = true;
            SetMaskAlpha(0.6f);
            SetTargetType(TargetPositionType.Left);
            
            void callBackHomePanelMissionButton(Button btn) => CallBackHomePanelMissionButton(btn);
            
            homeModel.TutorialModel.Invoke(new HomeInvokeMethodInfo { MethodName = "SendHomePanelMissionButtonToScenario", ObjectType = (System.Action<Button>)callBackHomePanelMissionButton });
        }

        /// <summary>
        /// Moving the button out of its parent would close its slot in the parent's layout, so a
        /// same-sized placeholder holds its sibling index while it is focused. Example: a button at
        /// index 2 of 5 is lifted, and the placeholder takes index 2. On restore, RecieveButton
        /// appends the button last (index 5 of 6). Removing the placeholder moves it to 4, and
        /// SetSiblingIndex puts it back at 2.
        /// </summary>
        private void CallBackHomePanelMissionButton(Button btn)
        {
            SetMaskAlpha(0.6f);

            var homeModel = FindModel<HomeModel>();
            
            homeModel.TutorialModel.SetButtonClickBanList(btn);
            // The ban entry is undone by the command's dispose actions.
            SetDispose(() =>
            {
                homeModel.TutorialModel.RemoveButtonClickList(btn);
            });

            var btnTrans = btn.transform as RectTransform;
            // 差し替え対象は縮小されている親フレームの子 (サイズが特殊で間のデザインが入るため)
            var originalParent = btnTrans.parent;
            var sibling    = btnTrans.GetSiblingIndex();
            var placeholder = new GameObject("dummyObj");
            var placeholderRect = placeholder.AddComponent<RectTransform>();
            placeholderRect.sizeDelta = btnTrans.sizeDelta;
            placeholderRect.SetParent(originalParent);
            placeholderRect.SetSiblingIndex(sibling);
            // ボタンにフォーカスする
            // フォーカスした先は変形版にあるので、終了処理は独自
            RecieveButton(btn, () =>
            {
                if (placeholder != null)
                {
                    // Destroy only takes effect later in the frame, so detaching first takes the
                    // placeholder out of the layout at once, and the index restored next is not
                    // shifted by it.
                    placeholderRect.SetParent(null);
                    GameObject.Destroy(placeholder);
                }

                btnTrans.SetSiblingIndex(sibling);
            }, false);
        }
        
        /// <summary>
        /// ホーム画面フッターのゲーム内ユニットボタンを押せと教えるコマンド実装
        /// </summary>
        /// <param name="homeModel"></param>
        protected override void InvokeHomeFooterUnitButton(HomeModel homeModel)
        {
            // Sets only the reparent flag and the Down direction; the mask alpha is left as an
            // earlier command set it.
            isParentImageRoot = true;

            void callBackHomeFooterUnitButton(Button btn) => CallBackHomeFooterUnitButton(btn);

            SetTargetType(TargetPositionType.Down);

            // フッターボタンを渡してもらう
            homeModel.TutorialModel.Invoke(new HomeInvokeMethodInfo() { MethodName = "SendFooterUnitButtonToScenario", ObjectType = (System.Action<Button>)callBackHomeFooterUnitButton });
        }

        /// <summary>
        /// フッタユニットボタンに引っかかれと教える
        /// </summary>
        /// <param name="btn">ユニットボタン</param>
        private void CallBackHomeFooterUnitButton(Button btn)
        {
            // isClick is false below, so the button stays lifted and focused until the command's
            // dispose actions run. Those actions remove the ban entry and put the button back in
            // its parent.
            var homeModel = FindModel<HomeModel>();
            
            homeModel.TutorialModel.SetButtonClickBanList(btn);
            SetDispose(() =>
            {
                homeModel.TutorialModel.RemoveButtonClickList(btn);
            });

            // ボタンにフォーカスする
            RecieveButton(btn, () => { } ,false);
        }
        
        /// <summary>
        /// ガチャ画面フッタガチャボタンに引っかかれと教えるコマンドの実装
        /// </summary>
        /// <param name="gachaModel"></param>
        protected override void InvokeGemMulGachaButton(GachaPageModel gachaModel)
        {
            // Prepares the arrow direction and flag, then asks the gacha page for the gem
            // multi-gacha button.
            isParentImageRoot = true;

            void callBackGemMulGachaButton(Button btn) => CallBackGemMulGachaButton(btn);

            SetTargetType(TargetPositionType.Down);

            // ガチャ画面のコールバックボタンの取得
            gachaModel.Tutorial.Invoke(new GachaInvokeMethodInfo() { MethodName = "SendGemMultiGachaButtonToScenario", ObjectType = (System.Action<Button>)callBackGemMulGachaButton });
        }
        
        /// <summary>
        /// Adds a same-sized placeholder as the last child of the button's original parent, with
        /// worldPositionStays false, while the button is focused. With the default arguments the
        /// button gets an arrow and a click handler. A click or dispose reparents it as the last
        /// child, then this finish action detaches and destroys the placeholder.
        /// </summary>
        private void CallBackGemMulGachaButton(Button btn)
        {
            GachaPageModel gachaModel = FindModel<GachaPageModel>();
            RectTransform gachaCostRect = btn.transform as RectTransform;
            
            // RectTransformからrect取得
            var buttonRect = gachaCostRect.rect;
            // ダミーの親として元の親を拝借
            var originalParent = gachaCostRect.parent;

            var placeholder = new GameObject("dummyButton");
            var placeholderRect = placeholder.AddComponent<RectTransform>();
            
            // ダミーに情報埋め込み
            placeholderRect.sizeDelta = gachaCostRect.sizeDelta;
            placeholderRect.rect.Set(buttonRect.x, buttonRect.y, buttonRect.width, buttonRect.height);
            placeholderRect.SetParent(originalParent, false);

            gachaModel.Tutorial.SetButtonClickBanList(btn);

            RecieveButton(btn, () =>
            {
                if (placeholder != null)
                {
                    placeholder.transform.SetParent(null);
                    GameObject.Destroy(placeholder);
                }
            } );
        }

        /// <summary>
        /// ガチャ確認画面フッタガチャ実行ボタンを教えろといってくるコード実装
        /// </summary>
        /// <param name="gachaModel"></param>
        protected override void InvokeConfirmationOkButton(GachaPageModel gachaModel)
        {
            // Prepares the Down arrow and the flag, then asks for the OK button of the gacha
            // confirmation dialog.
            isParentImageRoot = true;

            void callBackConfirmationDialogOkButton(Button btn) => CallBackConfirmationDialogOkButton(btn);

            SetTargetType(TargetPositionType.Down);

            // ガチャ画面のコールバックボタンの取得
            gachaModel.Tutorial.Invoke(new GachaInvokeMethodInfo() { MethodName = "SendGachaConfirmationDialogPanelOkButtonToScenario", ObjectType = (System.Action<Button>)callBackConfirmationDialogOkButton });
        }

        /// <summary>
        /// The finish action runs when the OK button is clicked, or on dispose if that comes first.
        /// It clears the mask and sets IsTutorialGacha to true; the dispose action it registers
        /// sets the flag back to false.
        /// </summary>
        private void CallBackConfirmationDialogOkButton(Button btn)
        {
            var gachaModel = FindModel<GachaPageModel>();
            
            gachaModel.Tutorial.SetButtonClickBanList(btn);
            //フォーカスするボタンはガチャ実行ボタン
            RecieveButton(btn, () =>
            {
                // MaskColorを戻す
                SetMaskAlpha(0f);
                gachaModel.Tutorial.IsTutorialGacha = true;
                SetDispose(() => { gachaModel.Tutorial.IsTutorialGacha = false; });
            });
        }
        
        /// <summary>
        /// ガチャ演出が終わると押せるボタンを教えるコード実装
        /// </summary>
        /// <param name="gachaModel"></param>
        protected override void InvokeGachaResultCloseButton(GachaPageModel gachaModel)
        {
            // The mask stays clear while waiting for the result screen, and
            // CallBackGachaCloseButton raises it to 0.6 when the close button is handed over.
            isParentImageRoot = true;

            // MaskColorを戻す
            SetMaskAlpha(0f);

            void callBackGachaCloseButton(Button btn) => CallBackGachaCloseButton(btn);

            SetTargetType(TargetPositionType.Down);

            // ガチャ画面のコールバックボタンの取得
            gachaModel.Tutorial.Invoke(new GachaInvokeMethodInfo() { MethodName = "SendCloseButtonToScenario", ObjectType = (System.Action<Button>)callBackGachaCloseButton });
        }

        /// <summary>
        /// ガチャ閉じるボタンを教える
        /// </summary>
        /// <param name="btn">閉じるボタン</param>
        private void CallBackGachaCloseButton(Button btn)
        {
            // MaskColorを取り直す
            SetMaskAlpha(0.6f);

            // isFoucus is false below, so no arrow and no tap blockers are made and the button is
            // only lifted above the mask. A click puts it back into its parent, or deactivates it
            // if it had none.
            var gachaModel = FindModel<GachaPageModel>();

            gachaModel.Tutorial.SetButtonClickBanList(btn);
            
            //フォーカスするボタンはリザルト画面のcancelボタン

            // ボタンにフォーカスする
            RecieveButton(btn, () => { }, true, false);
        }
        /// <summary>
        /// ヘッダーのホームボタンを教えるコード実装
        /// </summary>
        protected override void InvokeHeaderHomeButton()
        {
            // This override has no model parameter, so the HomeModel is looked up here. The arrow
            // uses the Up direction (180 degrees).
            HomeModel homeModel = FindModel<HomeModel>();
            isParentImageRoot = true;

            void callBackGachaHeaderHomeButton(Button btn) => CallBackGachaHeaderHomeButton(btn);

            SetTargetType(TargetPositionType.Up);

            // ガチャ画面のコールバックボタンの取得
            homeModel.TutorialModel.Invoke(new HomeInvokeMethodInfo() { MethodName = "SendHeaderHomeButtonToScenario", ObjectType = (System.Action<Button>)callBackGachaHeaderHomeButton });
        }

        private void CallBackGachaHeaderHomeButton(Button btn)
        {
            SetMaskAlpha(0.6f);

            HomeModel homeModel = FindModel<HomeModel>();
            
            homeModel.TutorialModel.SetButtonClickBanList(btn);

            // ホームボタンはガチャ画面が離れた後に表示されるので
            // 画面遷移が終わってから表示を再開する。
            IDisposable homeSceneStream = null;
            // One-shot: the first deploy event activates the canvas, and the subscription disposes
            // itself. The dispose action below also releases it if the command ends before that
            // event.
            homeSceneStream = homeModel.TutorialModel.OnDeployedHomeButtonBinder.Subscribe(_ =>
            {
                //チュートリアル画面のマスクが下にも関わらず
                //フォーカスしている画像が上に行くので一瞬隠れるけど、
                //チュートリアル画面のマスクの上にあるのは
                //チュートリアル画面のマスクが下だから仕方ない

                ActivateCanvase();
                homeSceneStream?.Dispose();
                homeSceneStream = null;
                
            });
            
            SetDispose(() =>
            {
                homeSceneStream?.Dispose();
                homeSceneStream = null;
            });

            // ボタンにフォーカスする
            RecieveButton(btn, () => { SetMaskAlpha(0f); });
        }


        /// <summary>
        /// ユニット画面強化ボタン1
        /// </summary>
        /// <param name="partyModel"></param>
        protected override void InvokePartyEnhanceButton1(Gemini.Party.PartyPageModel partyModel)
        {
            // MaskColorを直接変更
            var maskColor = Color.black;
            // Unlike the other paths, the mask material is set directly here: the front texture is
            // cleared and the color set to black at alpha 0.4.
            maskColor.a = 0.4f;

            model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetFrontTexture(null);
            model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetColor(maskColor, false);

            // Replaces any earlier dispose actions with an empty delegate, so the callback's
            // cleanup can be added with += and removed again on click.
            onDispose = () =>
            {
            };


            // ゲームないユニット画面のボタンを取得して判別して行う
            void callback (Button btn)
            {
                // ボタンは一つのみ
                var btnTrans = btn.transform as RectTransform;

                //押す
                var touchPos = new Vector2(0, 100);
                // The button is not reparented in this path. One arrow is made with the current
                // targetType and isParentImageRoot values, offset (0,100) before MakeFocusImage
                // scales it by the up vector.
                var images = new Image[] { MakeFocusImage(btnTrans, 0, touchPos) };

                Action onDisposeButton = null;

                //ボタンに登録されているストリーム用複合ストリーム
                var buttonStream = new UniRx.CompositeDisposable();

                // Clears the mask alpha, ends the click subscription and the arrow animation, and
                // destroys the arrow. maskColor is a captured local, so setting its alpha here
                // changes the same variable set above.
                onDisposeButton = () =>
                            {
                                //角を落としてマスクを元に戻す
                                maskColor.a = 0;
                                model.ScenarioMainBackGroundPanel.CrossFadeMaterial.SetColor(maskColor, false);

                                buttonStream?.Dispose();
                                buttonStream = null;

                                imageAnimationStream?.Dispose();
                                imageAnimationStream = null;
                                if (images[0] != null)
                                {
                                    GameObject.Destroy(images[0].gameObject);
                                }
                            };
                // ボタンが削除されたら、フォーカスも消す
                onDispose += onDisposeButton;

                // ObserveOnClickはここでは使えないかもしれないが
                // 複合体に登録されているストリームを削除するストリームを生成する用途にしか使用していないため
                btn.OnClickNoSe(_ => {
                    // Removing the cleanup from onDispose before invoking it keeps dispose from
                    // running it a second time, and nulling it makes later clicks do nothing.
                    onDispose -= onDisposeButton;
                    onDisposeButton?.Invoke();
                    onDisposeButton = null;
                }, 0.5f, buttonStream);

                // アニメーション登録
                PlayImageAnimation(images);
            }

            // Requests the unit enhance button; the local callback above does all the focus work.
            partyModel.Invoke(new PartyPageInvokeMethodBase() { MethodName = "SendUnitEnhanceButtonToScenario", ObjectType = (System.Action<Button>)callback });
        }

        /// <summary>
        /// ユニット画面強化ボタン2
        /// </summary>
        /// <param name="partyModel"></param>
        protected override void InvokePartyEnhanceButton2(Gemini.Party.PartyPageModel partyModel)
        {
        }
     
        //---------------------------------------
        //--他 ボタンのフォーカス処理セクション
        //---------------------------------------
        
        /// <summary>
        /// バーストボタンを教えるコードの実装
        /// </summary>
        /// <param name="battleModel"></param>
        protected override void InvokeBattleMedals(BattleModel battleModel)
        {
            // The medal buttons stay in place in this path. Instead, the medal board canvas is
            // moved above the mask and an arrow is made for each medal. The destroy actions and
            // the canvas restore are gathered into delegates that the dispose action runs.
            SetMaskAlpha(0.6f);
            System.Action onDestroyImage = () => { };
            battleModel.Tutorial.CanClickMedals = false;
            
            //sc_setmedalの制御
            var scSetMedal = commandLoader.ScSetMedalTable.FirstOrDefault();
            // Applies the first queued set-medal entry, if there is one: it is removed from the
            // table by key, each of its settings is passed to UpdateMedal, and its list is
            // emptied.
            if(commandLoader.ScSetMedalTable.Contains(scSetMedal))
            {
                commandLoader.ScSetMedalTable.Remove(scSetMedal.Key);
                var updateMedal = new ScenarioUpdateMedal();
                
                foreach (var setMedal in scSetMedal.Value)
                {
                    updateMedal.UpdateMedal(battleModel, setMedal.TargetSlot, setMedal.MedalType, setMedal.BurstValue, setMedal.IsEnemy);
                }
            
                updateMedal = null;
                scSetMedal.Value.Clear();
            }

            // 演出本編よりも後に生成されて、上書きされてボタンが押せなくなる問題を回避
            void callBackBattleMedals (BattleMedalButton[] medals)
            {
                // One arrow per medal, named by its index, all kept in one array so a single
                // animation drives them.
                var images = new Image[medals.Length];
                
                for(var i = 0; i < medals.Length; i++)
                {
                    var index = i;
                    var btnTrans = medals[index].Button.transform as RectTransform;

                    var touchPos = new Vector2(0, 100);
                    var makeImage = MakeFocusImage(btnTrans, index, touchPos);
                    var disposeScale = Vector3.one * 0.5f;
                    // images has one slot per medal, so a single medal gets an arrow at scale 0.7,
                    // and two or more get 0.5 each; for example, 3 medals give three half-size
                    // arrows.
                    if(images.Count() <= 1)
                    {
                        disposeScale = Vector3.one * 0.7f;
                    }
                    makeImage.transform.localScale = disposeScale;

                    images[index] = makeImage;

                    var img = makeImage.gameObject;
                    // terminate event registration.
                    onDestroyImage += () =>
                    {
                        if (img != null)
                        {
                            GameObject.Destroy(img);
                        }
                    };
                }

                // With n arrows the animation offsets each one by 1/n of a cycle, for example 0,
                // 1/3 and 2/3 for three medals.
                PlayImageAnimation(images);
            }

            // button information is present.
            battleModel.Tutorial.Invoke(new BattleTutorialModel.BattleInvokeMethodInfo() { MethodName = "SendBattleMedalsToScenario", ObjectType = (System.Action<BattleMedalButton[]>)callBackBattleMedals });

            // back to the original position.
            System.Action restorationCanvas = null;
            // Receives the medal board canvas. It is moved under FocusImageRoot on the UIScenario
            // layer and sorted in the ScenarioCanvas layer at order 10, and its original parent
            // and anchored position are captured for restorationCanvas.
            System.Action<Canvas> callBackCanvas = canvas =>
            {
                // キャンバスを直接ScenarioMainMenuのフォーカスに移動してフォーカスを見れるように修正
                var parent = canvas.gameObject.transform.parent;
                canvas.gameObject.transform.SetParent(model.ScenarioMainMessageWindowPanel.FocusImageRoot);
                canvas.gameObject.layer = LayerNameTypeEx.GetLayer(LayerNameType.UIScenario);
                var canvasRect = canvas.transform as RectTransform;
                var anchoedPos = canvasRect.anchoredPosition;
                var originalAnchoedPos = anchoedPos;
                // Only y is zeroed; the original anchoredPosition is kept in originalAnchoedPos
                // and written back on restore.
                anchoedPos.y = 0;
                canvasRect.anchoredPosition = anchoedPos;
                canvas.overrideSorting = true;
                canvas.sortingLayerName = SortingLayerNameType.ScenarioCanvas.GetSortingLayerName();
                canvas.sortingOrder = 10;

                //元に戻す場合
                restorationCanvas = () => { // FixDPIScaleは子にアタッチしてねCanvasを移し替えた場合、FixDPIScaleが効かなくなる
                    // Restores the parent, layer and position; the sorting goes back to fixed
                    // values, the MainCanvas layer with order 0 and no override, not to captured
                    // ones.
                    canvas.gameObject.transform.SetParent(parent);
                    canvas.sortingLayerName = SortingLayerNameType.MainCanvas.GetSortingLayerName();
                    canvas.sortingOrder = 0;
                    canvas.overrideSorting = false;
                    canvas.gameObject.layer = LayerNameTypeEx.GetLayer(LayerNameType.UI);
                    canvasRect.anchoredPosition = originalAnchoedPos;
                };
            };
            // Requests the medal board canvas; restorationCanvas stays null until this callback
            // has run, so dispose skips the restore before then.
            battleModel.Tutorial.Invoke(new BattleTutorialModel.BattleInvokeMethodInfo() { MethodName = "SendMedalBoardCanvasToScenario", ObjectType = (System.Action<Canvas>)callBackCanvas });

            // Assigns onDispose outright instead of adding to it. It stops the animation, destroys
            // every medal arrow and puts the canvas back. Each delegate is nulled, so a second
            // dispose does nothing.
            onDispose = () => {
                imageAnimationStream?.Dispose();
                imageAnimationStream = null;
                onDestroyImage?.Invoke();
                onDestroyImage = null;
                restorationCanvas?.Invoke();
                restorationCanvas = null;
                callBackCanvas = null;

                imageAnimationStream?.Dispose();
                imageAnimationStream = null;
            };
        }

        /// <summary>
        /// Adds an Image to obj, and a null sprite falls back to one made from an empty texture.
        /// The pivot is set to the bottom centre, so the arrow's base sits on its anchored position
        /// and rotation turns it around that point.
        /// </summary>
        Image MakeImage(GameObject obj, Sprite sp)
        {
            var image = obj.AddComponent<Image>();

            image.sprite = (sp == null) ? Sprite.Create(new Texture2D(0, 0), new Rect(), new Vector2(0, 0)) : sp;
            
            image.rectTransform.pivot = new Vector2(0.5f, 0);
            
            return image;
        }

        Image MakeFocusImage(Transform targetTransform,int index, Vector2 currentPos)
        {
            // Builds one arrow on the UIOption layer. It is first parented to the target with
            // local values reset, so it starts at the target's local origin. When
            // isParentImageRoot is set, it is moved under FocusImageRoot keeping that world
            // position, so it is no longer drawn by the target's canvas.
            var focusImageObject = new GameObject {name = $"CloneFocusImage_{index}", layer = LayerNameTypeEx.GetLayer(LayerNameType.UIOption)};

            var clonefocusRect = focusImageObject.AddComponent<RectTransform>();
            clonefocusRect.SetParent(targetTransform, false);

            // 親の画像が別キャンバスに張り付いてる場合の対処
            if (isParentImageRoot)
            {
                // 生涯のリボーンインストしてる親の下に
                clonefocusRect.SetParent(model.ScenarioMainMessageWindowPanel.FocusImageRoot,true);
            }
           
            focusImageObject.AddComponent<CanvasRenderer>();
            var img = MakeImage(focusImageObject, model.TutorialFocusArrow);

            // SetNativeSize sizes the arrow to its sprite, and turning off raycastTarget lets taps
            // pass through the arrow.
            img.SetNativeSize();
            img.raycastTarget = false;
            
            // 画像の回転度の変更
            clonefocusRect.localRotation = Quaternion.Euler(0,0, (float)targetType);
            // The offset is scaled per axis by the rect's up vector after rotation, so it follows
            // the arrow's direction. With unrotated parents, Down gives up (0,1) and turns
            // (100,100) into (0,100); Left (270 degrees) gives up of about (1,0), turning it into
            // about (100,0).
            var imgPos = clonefocusRect.anchoredPosition;
            currentPos.x *= clonefocusRect.up.x;
            currentPos.y *= clonefocusRect.up.y;
            imgPos += currentPos;
            clonefocusRect.anchoredPosition = imgPos;

            return img;
        }

        /// <summary>
        /// Runs the coroutine as a UniRx micro-coroutine and keeps the subscription in
        /// imageAnimationStream, the handle that stops it.
        /// </summary>
        private void PlayImageAnimation(Image[] images)
        {
            imageAnimationStream = Observable.FromMicroCoroutine(_ => FocusImagesAnimationCoroutine(images))
                .Subscribe(_ =>
            {
            });
        }

        private IEnumerator FocusImagesAnimationCoroutine(Image[] images)
        {
            // Moves every arrow along its own up axis on a cosine wave. The offset is 100 × 0.2 ×
            // cos(2π(timer − index/length)), so each arrow swings up to 20 units either side of
            // the base. The timer advances by 0.9 × the scenario delta each frame and wraps at 1.
            float timer = 0.0f;
            float twoPi = 2.0f * Mathf.PI;
            float animSpeed = 0.9f;
            float movePower = 0.2f;
            var moveValue = new Vector3(100, 100, 0);
            // All images share the first image's starting local position as their base.
            var basePos = images.FirstOrDefault().rectTransform.localPosition;

            while (true)
            {
                int index = 0;
                var length = images.Length;
                // アニメーションスピードは一括
                foreach (var focusImage in images)
                {
                    // 指数を一つ加える
                    var diff = timer - (float)index / (float)length;
                    index++;

                    var xPosition = moveValue.x * (Mathf.Cos(twoPi * diff) * movePower);
                    var yPosition = moveValue.y * (Mathf.Cos(twoPi * diff) * movePower);

                    // アニメーション
                    if (focusImage == null) continue;
                    // Destroyed arrows are skipped, but the loop keeps running until the
                    // subscription is disposed.
                    if (focusImage.gameObject == null) continue;
                    var rect = focusImage.rectTransform;
                    var imgUp = rect.up;

                    // メダル用に、アニメーション固定
                    if (command != "medals")
                    {
                        rect.SetLocalX(basePos.x + (xPosition * imgUp.x));
                    }

                    rect.SetLocalY(basePos.y + (yPosition * imgUp.y));
                }

                // 次の計算
                timer = timer + TimeNode.Scenario.Delta * animSpeed;

                // Subtracting instead of resetting keeps the leftover time, for example 1.05
                // becomes 0.05, so the wave stays continuous.
                if (timer >= 1.0f)
                {
                    timer = timer - 1.0f;
                }

                yield return null;
            }
        }

        /// <summary>
        /// ボタンが選択可能な教え方
        /// </summary>
        /// <param name="btn">実際に押させるボタン</param>
        /// <param name="act">教えた後の終了処理</param> 
        /// <param name="isClick">押させるか押させないか</param>
        /// <param name="isFoucus">フォーカスするか素通りにするか</param>
        private void RecieveButton(Button btn, System.Action act,bool isClick = true,bool isFoucus = true)
        {
            // Lifts btn under FocusImageRoot on the UIScenario layer and builds onAct, the single
            // restore action. Both the click handler and the dispose action invoke onAct and then
            // null it, so whichever comes first restores and the other does nothing. act is
            // appended after the built-in restore, so finish actions run with the button already
            // back in its parent.
            var buttonTransform = btn.transform as RectTransform;
            var targetImage = btn.targetGraphic;
            
            targetImage.raycastTarget = false;

            // バレないように親を下にさげて
            // キャンバスにアタッチしてあるFixDpiScaleを回避します
            var btnParent = buttonTransform.parent;

            buttonTransform.SetParent(model.ScenarioMainMessageWindowPanel.FocusImageRoot);
            buttonTransform.gameObject.layer = LayerNameTypeEx.GetLayer(LayerNameType.UIScenario);

            // 生成する座標の計算
            var touchPos = new Vector2(100, 100);

            Action onAct = null;
            //ボタンに登録されているストリーム用複合ストリーム
            var btnStream = new UniRx.CompositeDisposable();

            //フォーカスするならボタンを押せるようにする
            if(isFoucus)
            {
                // The (100,100) offset is reduced by MakeFocusImage to the direction's axis, and
                // the arrow is shown at 0.7 scale.
                var img = MakeFocusImage(buttonTransform, 0, touchPos);
                var imgScale = Vector3.one * 0.7f;
                img.transform.localScale = imgScale;

                var images = new Image[] { img };
                var focusImageObject = img.gameObject;

                // 戻しに行く
                var mainCanvas = GameObject.Find("1-MainCanvas");

                // A transparent Image stretched over the main canvas, with raycastTarget on,
                // catches taps there even at alpha 0, so only the lifted button can be pressed.
                // Copies are placed on the middle, front and DPI-fix canvases, which are found by
                // these exact object names.
                GameObject mainCanvasBlocker = new GameObject("MainCanvasBlocker");
                mainCanvasBlocker.layer = LayerNameTypeEx.GetLayer(LayerNameType.UI);
                // RectTransfrom
                RectTransform maincanvasBlockerRect = mainCanvasBlocker.AddComponent<RectTransform>();
                maincanvasBlockerRect.SetParent(mainCanvas.transform);
                mainCanvasBlocker.AddComponent<CanvasRenderer>();
                maincanvasBlockerRect.anchorMin = Vector2.zero;
                maincanvasBlockerRect.anchorMax = Vector2.one;
                Graphic graphic = mainCanvasBlocker.AddComponent<Image>();
                graphic.raycastTarget = true;

                graphic.color = new Color(1, 1, 1, 0);


                var middleCanvas = GameObject.Find("2-MiddleCanvas");
                GameObject middleCanvasBlocker = GameObject.Instantiate(mainCanvasBlocker);
                middleCanvasBlocker.name = "MiddleCanvasBlocker";
                RectTransform middleCanvasBlockerRect = middleCanvasBlocker.transform as RectTransform;
                middleCanvasBlockerRect.SetParent(middleCanvas.transform);

                var frontCanvas = GameObject.Find("3-FrontCanvas");
                GameObject frontCanvasBlocker = GameObject.Instantiate(mainCanvasBlocker);
                frontCanvasBlocker.name = "FrontCanvasBlocker";
                RectTransform frontCanvasBlockerRect = frontCanvasBlocker.transform as RectTransform;
                frontCanvasBlockerRect.SetParent(frontCanvas.transform);

                var dpiFixCanvas = GameObject.Find("5-DpiFixCanvas");
                GameObject dpiFixCanvasBlocker = GameObject.Instantiate(mainCanvasBlocker);
                dpiFixCanvasBlocker.name = "dpiFixCanvasBlocker";
                RectTransform dpiFixCanvasBlockerRect = dpiFixCanvasBlocker.transform as RectTransform;
                dpiFixCanvasBlockerRect.SetParent(dpiFixCanvas.transform);

                //ボタンが押されたら、戻さない登録をてめえ
                onAct = () =>
                {
                    // Reparenting appends the button as the last child of its old parent. The null
                    // checks skip blockers or arrows already destroyed, for example with their
                    // canvas.
                    buttonTransform.SetParent(btnParent);
                    buttonTransform.gameObject.layer = LayerNameTypeEx.GetLayer(LayerNameType.UI);

                    if (mainCanvasBlocker != null)
                    {
                        GameObject.Destroy(mainCanvasBlocker);
                    }
                    if (middleCanvasBlocker != null)
                    {
                        GameObject.Destroy(middleCanvasBlocker);
                    }
                    if (frontCanvasBlocker != null)
                    {
                        GameObject.Destroy(frontCanvasBlocker);
                    }
                    if (focusImageObject != null)
                    {
                        GameObject.Destroy(focusImageObject);
                    }
                    if (dpiFixCanvasBlocker != null)
                    {
                        GameObject.Destroy(dpiFixCanvasBlocker);
                    }
                };
                
                // アニメーション登録
                PlayImageAnimation(images);
            }
            else
            {
                // 画像生成なし用
                // キャンバスを戻すのみの登録をてめえ
                onAct = () =>
                {
                    // Without an arrow only the placement is reverted; a button whose parent was
                    // null at the start is deactivated instead.
                    if(btnParent != null) // 親があるなら
                    {
                        buttonTransform.SetParent(btnParent);
                        buttonTransform.gameObject.layer = LayerNameTypeEx.GetLayer(LayerNameType.UI);
                    }
                    else // 親がないなら自滅
                    {
                        if (buttonTransform != null && buttonTransform.gameObject != null)
                        {
                            buttonTransform.gameObject.SetActive(false);
                        }
                    }
                };
            }
            
            if (act != null)
            {
                onAct += act;
            }

            SetDispose(() =>
            {
                onAct?.Invoke();
                onAct = null;
            });

            // With isClick false there is no click handler, so restoring waits for the dispose
            // action. The handler disposes btnStream, the composite given to OnClickNoSe, which
            // ends its own subscription before restoring.
            if (isClick)
            {
                btn.OnClickNoSe(_ => {
                    btnStream?.Dispose();
                    btnStream = null;

                    onAct?.Invoke();
                    onAct = null;
                }, 0.5f, btnStream);
            }
        }

        /// <summary>
        /// Affects only arrows made afterwards, so the button-request methods call it before their
        /// request.
        /// </summary>
        private void SetTargetType(TargetPositionType target)
        {
            this.targetType = target;
        }
    }
}
