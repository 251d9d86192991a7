/*
 * Exercises the client's item, money, shop, gacha, present and mission code against the server
 * each test's ServerSession holds, and checks both the client services' values and the server's
 * player data. Every test opens its session with using, so that server lasts only for the test,
 * and Dispose runs Clear afterwards. Gacha tests build the page through GachaPage, which fills the
 * prefab caches its panels deploy from, and then pick a gacha with Open. After a button click,
 * Shown runs frames and finds the dialog that came up, and Until is handed the condition that
 * marks the effect. Shop tests build their product list through ShopList in the same way, and the
 * EngineLoop collection keeps these tests from running in parallel with the others in it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.Define;
using GeServerAgent.Model.Service;
using Gemini.Gacha;
using Gemini.Office;
using Gemini.Resource.Cache;
using Gemini.Shop;
using Newtonsoft.Json.Linq;
using TORVATRA.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Gemini.Tests.ScenePieces;
using static Gemini.Tests.ServerSession;

namespace Gemini.Tests
{
    /// <summary>Items, money, the shop, gachas, presents and missions against the game server stand-in.</summary>
    [Collection("EngineLoop")]
    public class ItemServiceTests : System.IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so Clear runs once
        /// after every test; it comes from one of the statically imported helper classes.
        /// </summary>
        public void Dispose() => Clear();

        [Fact]
        public void DrawTakesThePaymentAndHandsOutWhatWasDrawn()
        {
            using var session = new ServerSession().Initialize();
            // Gacha 1 is the one GemPanel shows further down; its payments include a single draw
            // at 300 gems and a ten-draw at 3,000, which the checks below rely on.
            var gacha = Run(GachaService.Instance.LoadCurrentGacha()).Gachas.First(g => g.GachaId == 1);
            // The player starts with 1,500 gems, as the later tests also assume, so this reads
            // 1,500 here.
            var gems = MoneyService.Instance.GetMoneyEntity().TotalGems;
            // A drawn prize may be a unit or a stack of enhancement stones, so both counts are
            // taken before the draw and each check adds only the kind that was drawn.
            var units = session.Server.PlayerData["units"].Count;
            var stones = ItemService.Instance.GetItem(ItemType.EnhanceItem, 2).Quantity + ItemService.Instance.GetItem(ItemType.EnhanceItem, 3).Quantity;
            // DrawGachaAsync needs only a bare GachaPageModel on a new GameObject; no binder or
            // scene is built for this test.
            var page = new GameObject("GachaPage").AddComponent<GachaPageModel>();

            // The payment with DrawCount 1 costs 300, which leaves 1,200 of the 1,500 gems.
            var result = Run(page.DrawGachaAsync(gacha.GachaPayment.First(p => p.DrawCount == 1), 1));

            Assert.Equal(gems - 300, MoneyService.Instance.GetMoneyEntity().TotalGems);
            var drawn = Assert.Single(result.ResultItems);
            // A drawn unit adds one entry to the server's units array, while drawn stones add
            // their Quantity, with null counted as 0, to stones 2 and 3 combined. For example, a
            // draw of 4 stones leaves the unit count unchanged and raises the stone sum by 4.
            Assert.Equal(units + (drawn.UnitId.HasValue ? 1 : 0), session.Server.PlayerData["units"].Count);
            Assert.Equal(stones + (drawn.Quantity ?? 0), ItemService.Instance.GetItem(ItemType.EnhanceItem, 2).Quantity + ItemService.Instance.GetItem(ItemType.EnhanceItem, 3).Quantity);

            // 1,200 gems are left: the ten-draw (3,000) is refused and nothing is taken.
            Assert.Throws<ApiError>(() => Run(page.DrawGachaAsync(gacha.GachaPayment.First(p => p.DrawCount == 10 && p.Price == 3000), 1)));
            // The total is read again after the refused call to show that the failed ten-draw took
            // nothing.
            Assert.Equal(gems - 300, MoneyService.Instance.GetMoneyEntity().TotalGems);
        }

        [Fact]
        public void TheStepUpButtonDrawsTheStepAndMovesThePageOnToTheNext()
        {
            using var session = new ServerSession().Initialize();
            var page = GachaPage(Scene());
            // Gacha 4 is the step-up gacha; Open returns only once the page has taken the
            // requested view.
            Open<StepUpPanel>(page, 4);
            var buttons = Field<GachaTypeButtonPanel>(page, "_gachaTypeButtonPanel");
            // The step-up button's root has to be active before its button can be used.
            Assert.True(Field<GameObject>(buttons, "stepUpGachaRoot").activeSelf);

            // The click opens the confirmation dialog, and pressing that dialog's ok button sends
            // the draw.
            buttons.StepUpGachaButton.onClick.Invoke();
            Field<Button>(Shown<GachaConfirmationDialogPanel>(page.SceneModel), "okButton").onClick.Invoke();
            // The page opens this gacha on its second step, so the counter reaching 3 marks the
            // draw as done.
            Until(() => page.PageModel.CurrentGachaViewEntity.GachaStepUpEntity.CurrentStep == 3);

            // The second step's ten draws took 1,500 gems and gave ten prizes; the third step's payment is offered next.
            Assert.Equal(0, MoneyService.Instance.GetMoneyEntity().TotalGems);
            // The result dialog's _param carries the draw result, and the panel with a non-null
            // _param is the one on show.
            Assert.Equal(10, Field<GachaResultDialog.ShowParameterType>(Shown<GachaResultDialogPanel>(page.SceneModel), "_param").DrawResult.ResultItems.Count);
            // Once the step has moved on, the view offers a single payment, 43, which belongs to
            // step three.
            Assert.Equal(43, Assert.Single(page.PageModel.CurrentGachaViewEntity.GachaPayment).PaymentId);
        }

        [Fact]
        public void TheChoosePickupDrawButtonDrawsWithTheChosenUnitInThePool()
        {
            using var session = new ServerSession().Initialize();
            // Gacha 6's pick-up is set to unit 1004; ids are stored as strings, the way the
            // server's data holds them.
            session.Server.PlayerData["gacha_pickups"] = new JArray(new JObject { ["gacha_id"] = "6", ["unit_id"] = "1004" });
            // Only the pick-ups are left in the gacha: the one chosen shuts out the other.
            session.Server.Masters["gacha_content"] = string.Join("\n", session.Server.Masters["gacha_content"].Split('\n').Where(l => !l.StartsWith("6,") || l.EndsWith(",1")));
            var page = GachaPage(Scene());
            Open<ChoosePickupPanel>(page, 6);
            var units = session.Server.PlayerData["units"].Count;

            // The gem single-draw button serves the choose-pickup gacha as well.
            Field<GachaTypeButtonPanel>(page, "_gachaTypeButtonPanel").GemSingleGachaButton.onClick.Invoke();
            Field<Button>(Shown<GachaConfirmationDialogPanel>(page.SceneModel), "okButton").onClick.Invoke();
            // The result dialog existing, whether active or not, marks the draw as finished.
            Until(() => page.SceneModel.GetComponentInChildren<GachaResultDialog>(true) != null);

            Assert.Equal(units + 1, session.Server.PlayerData["units"].Count);
            // The server appends the drawn unit last, so the last entry must be the chosen 1004.
            Assert.Equal("1004", (string)session.Server.PlayerData["units"].Last["unit_id"]);
            // One single draw costs 300 of the starting 1,500 gems.
            Assert.Equal(1500 - 300, MoneyService.Instance.GetMoneyEntity().TotalGems);
        }

        [Fact]
        public void ADrawOnAGachaClosedSinceThePageOpenedShowsTheExpiredMessageAndTakesNothing()
        {
            using var session = new ServerSession().Initialize();
            var page = GachaPage(Scene());
            Open<GemPanel>(page, 1);
            var messages = new List<SceneViewModel.CommonDialogArgs>();
            // Common dialogs are collected instead of shown, so the message text can be checked.
            page.SceneModel.View.OnCommonDialog.Subscribe(messages.Add);
            // The gachas close on the server while the page shows them.
            session.Server.Masters["gacha"] = session.Server.Masters["gacha"].Replace("2099-12-31 23:59:59", "2021-01-01 00:00:00");

            Field<GachaTypeButtonPanel>(page, "_gachaTypeButtonPanel").GemSingleGachaButton.onClick.Invoke();
            Field<Button>(Shown<GachaConfirmationDialogPanel>(page.SceneModel), "okButton").onClick.Invoke();
            // The server refuses the draw, and the page answers with a common dialog.
            Until(() => messages.Count > 0);

            // The page turns the refusal into this fixed expired message rather than a generic
            // error.
            Assert.Equal("アイテムの使用期限が過ぎています。", Assert.Single(messages).text);
            // The gem total is still the starting 1,500, and no result dialog exists, not even an
            // inactive one.
            Assert.Equal(1500, MoneyService.Instance.GetMoneyEntity().TotalGems);
            Assert.Empty(page.SceneModel.GetComponentsInChildren<GachaResultDialog>(true));
        }

        [Fact]
        public void TheFriendPointPanelsDrawButtonDrawsForTheFriendPoints()
        {
            using var session = new ServerSession().Initialize();
            var page = GachaPage(Scene());
            // Gacha 2 is the friend-point gacha, which draws through the BoxGachaButtons root.
            var panel = Open<FriendPointPanel>(page, 2);

            // DrawButtons builds the three buttons: index 0 is the single draw, 1 the ten-draw and
            // 2 the any-number draw.
            var buttons = Field<BoxGachaButton[]>(Field<BoxGachaButtons>(panel, "boxGachaRoot"), "buttons");
            buttons[0].DrawButton.onClick.Invoke();
            Field<Button>(Shown<GachaConfirmationDialogPanel>(page.SceneModel), "okButton").onClick.Invoke();
            // The panel's shown friend points reaching 250 marks the first single draw as done.
            Until(() => Field<Text>(panel, "playerFp").text == "250");

            // The any-number button offers the two draws that 250 points buy, for 200, and the server takes that.
            buttons[2].DrawButton.onClick.Invoke();
            var confirmation = Shown<GachaConfirmationDialogPanel>(page.SceneModel);
            // AfterAmount is what would be left after paying: 250 − 200 = 50.
            Assert.Equal(50, Field<GachaConfirmationDialog.ShowParameterType>(confirmation, "_param").AfterAmount);
            Field<Button>(confirmation, "okButton").onClick.Invoke();
            Until(() => Field<Text>(panel, "playerFp").text == "50");
            // The server's own value is checked too, so the 50 shown is not just a display change.
            Assert.Equal(50, (long)session.Server.Player["friend_point"]);
        }

        [Fact]
        public void ATicketsDrawButtonDrawsForOneTicket()
        {
            using var session = new ServerSession().Initialize();
            var page = GachaPage(Scene());
            // Gacha 3 is the ticket gacha, and its panel holds a ticket list.
            var list = Open<TicketPanel>(page, 3).GetComponentInChildren<GachaTicketList>();

            // The icon keyed "31" is one ticket gacha of the list, and its single-draw button is
            // pressed here.
            Field<Button>(list.FindIcon("31"), "singleGachaButton").onClick.Invoke();
            Field<Button>(Shown<GachaConfirmationDialogPanel>(page.SceneModel), "okButton").onClick.Invoke();
            // Ticket 4's held count reaching 1 marks the draw as done, with one ticket taken.
            Until(() => ItemService.Instance.GetItem(ItemType.Ticket, 4).Quantity == 1);

            // The server keeps item counts as strings, so the count is compared with "1".
            Assert.Equal("1", (string)session.Server.PlayerData["items"].First(i => (string)i["item_id"] == "4")["count"]);
        }

        [Fact]
        public void TheBoxGachasDrawButtonDrawsFromTheBoxForItsItems()
        {
            using var session = new ServerSession().Initialize();
            var page = GachaPage(Scene());
            // Gacha 5 is the box gacha, paid with exchangeable item 206, whose count the panel's
            // point text shows.
            var panel = Open<BoxGachaPanel>(page, 5);
            var medals = ItemService.Instance.GetItem(ItemType.Exchangeable, 206).Quantity;

            Field<BoxGachaButton[]>(Field<BoxGachaButtons>(panel, "boxGachaRoot"), "buttons")[0].DrawButton.onClick.Invoke();
            Field<Button>(Shown<GachaConfirmationDialogPanel>(page.SceneModel), "okButton").onClick.Invoke();
            // A single box draw costs 10 of item 206, so the text showing medals − 10 marks it as
            // done.
            Until(() => Field<Text>(panel, "point").text == (medals - 10).ToString());

            // The server logs each box draw with its acquired quantity; the one draw here brings 3
            // in all.
            Assert.Equal(3, session.Server.PlayerData["gacha_box_draws"].Sum(d => (int)d["acquired_quantity"]));
        }

        /// <summary>
        /// The gacha page as its binder brings it up on entering: a panel for each open gacha, the
        /// banner list and the shared draw buttons, deployed from the page's prefab cache as the
        /// prefabs hold them, in a scene with its cameras and asset loader (the art is not here).
        /// </summary>
        static GachaPageBinder GachaPage(SceneModel scene)
        {
            // The page model is made first, under the scene, while the binder is only made near
            // the end, under the scene's parent.
            var model = Layer<GachaPageModel>(scene);
            // The page was left on its first tab, the limited gachas', which it opens on: their
            // step-up's state is loaded before the page shows it.
            model.TabType.Value = GachaTabType2.Limited;
            model.Initialize(scene);
            // A filled camera model is put in the scene's camera field before any panel deploys.
            Set(scene, "camera", Fill(scene.gameObject.AddComponent<SceneCameraModel>()));
            Cached<Gemini.Resource.AssetBundleLoader>();
            // These calls prepare the prefab caches that the page's dialogs, lists and icons
            // deploy from.
            Dialogs(scene);
            Lists();
            IconCaches();
            var common = Cached<CommonComponentPrefabCache>();
            Fill(common.ItemIconPrefab);
            Fill(Field<LineOrnament>(common, "lineOrnamentPrefab"));
            Drawn(Fill(common.ShortMediumButton), "button");
            var prefabs = Cached<GachaPagePrefabCache>();
            // Each non-public instance field of the page's prefab cache that holds a deployable
            // component is filled, so a panel prefab added to that cache is covered without
            // changing this loop.
            foreach (var prefab in typeof(GachaPagePrefabCache).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Select(f => f.GetValue(prefabs)).OfType<DeployableComponentBase>())
            {
                // A dialog's prefab holds its panel's; a gacha's panel its banner pager's, its icons' and its draw buttons.
                foreach (var held in Fill(prefab).GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.Name.EndsWith("Prefab")).Select(f => f.GetValue(prefab)).OfType<Component>()) Fill(held);
                // Each main panel's scroll pager needs a Toggle on its toggle prefab, as the
                // prefab holds it.
                if (prefab is MainPanelBase) Field<GameObject>(Field<ScrollPager>(prefab, "scrollPagerPrefab"), "togglePrefab").AddComponent<Toggle>();
                // The friend-point and box panels both use a BoxGachaButtons root, whose three
                // buttons DrawButtons builds.
                if (prefab is FriendPointPanel || prefab is BoxGachaPanel) DrawButtons(Field<BoxGachaButtons>(prefab, "boxGachaRoot"));
            }
            // The ticket list's icon prefab and its button holder are filled, and both of its draw
            // buttons get images.
            var ticket = Fill(Field<GachaTicketIconPanel>(Field<GachaTicketList>(prefabs, "gachaTicketListPrefab"), "gachaTicketIconPrefab"));
            Fill(Field<ButtonHolderShortMedium>(ticket, "lineupButtonHolder"));
            Drawn(ticket, "singleGachaButton", "multiGachaButton");
            // Each of these five named buttons on the shared draw-button panel gets its image.
            Drawn(Field<GachaTypeButtonPanel>(prefabs, "gachaTypeButtonPanelPrefab"), "gemGachaButton", "gemContinuityGachaButton", "torvatraPointGachaButton", "torvatraPointContinuityGachaButton", "stepUpGachaButton");
            // The binder is made under the scene's parent, beside the scene rather than inside it.
            var page = FillAll(Layer<GachaPageBinder>(scene.transform.parent));
            Fill(Field<GachaBannerIconPanel>(Field<GachaBannerList>(page, "gachaBannerListPrefab"), "gachaBannerIconPanelPrefab"));
            // The left panel gets two toggles, Limited and Gem, in that order.
            Set(page, "leftPanelGachaTypeToggle", new List<Toggle> { Make("Limited").AddComponent<Toggle>(), Make("Gem").AddComponent<Toggle>() });
            // Bind ties the binder to the scene before PageInit starts. PageInit(true) then has
            // its frames run, so the caller gets a page that is already up.
            page.Bind(scene);
            ServerSession.RunFrames(page.PageInit(true));
            return page;
        }

        /// <summary>The single, ten and any-number draw buttons of a box or friend-point gacha, as the prefab holds them.</summary>
        static void DrawButtons(BoxGachaButtons root)
        {
            // Three buttons are made under the root, each with three label texts and three count
            // texts, and set as its buttons array, index 0 first.
            Set(root, "buttons", Enumerable.Range(0, 3).Select(_ =>
            {
                var button = Fill(Layer<BoxGachaButton>(root));
                Set(button, "buttonTexts", Enumerable.Range(0, 3).Select(__ => Layer<Text>(button)).ToArray());
                Set(button, "buttonCountTexts", Enumerable.Range(0, 3).Select(__ => Layer<Text>(button)).ToArray());
                return button;
            }).ToArray());
        }

        /// <summary>Gives each of the named buttons its image, as the prefab holds it.</summary>
        static void Drawn(Component holder, params string[] buttons)
        {
            // The image is added to each button's own object and set as that button's image.
            foreach (var button in buttons.Select(name => Field<Button>(holder, name))) button.image = button.gameObject.AddComponent<Image>();
        }

        /// <summary>Shows a gacha on the page, as a request for its view does, and gives its panel.</summary>
        static T Open<T>(GachaPageBinder page, long gachaId) where T : MainPanelBase
        {
            // Setting the requested view id asks the page to show that gacha, and the page clears
            // the id back to null once it has done so.
            page.PageModel.gachaViewId.Value = gachaId;
            // A panel may wait for its gacha's state by the game's clock (as the boot injects it): frames of game time pass.
            for (var until = System.DateTime.UtcNow.AddSeconds(5); page.PageModel.gachaViewId.Value != null && System.DateTime.UtcNow < until; Thread.Sleep(1)) EngineLoop.RunFrame();
            // If five seconds pass without the id being cleared, the test fails here rather than
            // on a missing panel.
            Assert.Null(page.PageModel.gachaViewId.Value);
            // The active panel is cast to the type asked for, so a gacha id whose panel is of
            // another type throws here.
            return (T)Field<MainPanelBase>(page, "_activeMainPanel");
        }

        [Fact]
        public void RecoveryDialogUsesAsManyItemsAsChosen()
        {
            using var session = new ServerSession().Initialize();
            // At 5 stamina there is room for all five recovery items to be used.
            session.Server.Player["stamina"] = 5;
            var scene = Scene();
            Fill(Cache<CommonComponentPrefabCache>().ItemIconPrefab);
            Atlases();
            var prefab = Fill(Layer<RecoveryItemCountPanel>());
            var messages = new List<SceneViewModel.CommonDialogArgs>();
            scene.View.OnCommonDialog.Subscribe(dialog =>
            {
                // The count panel's dialog is instantiated onto the prefab itself, so the test can
                // press its buttons. Every other dialog is recorded and confirmed at once.
                if (dialog.prefab == prefab.gameObject) dialog.onInstantiate(prefab.gameObject, dialog.ok, dialog.cancel);
                else { messages.Add(dialog); dialog.ok(); }
            });
            var used = false;

            // The task ShowAsync returns finishes only after the panel's ok button, so the buttons
            // are pressed before its frames are run.
            var shown = RecoveryItemCountPanel.ShowAsync(scene, RecoveryItemType.ST, ItemService.Instance.GetItem(ItemType.Recovery, 1), prefab, () => used = true);
            // The max button chooses every item held, which is five here.
            Field<Button>(prefab, "maxButton").onClick.Invoke();
            Field<Button>(prefab, "okButton").onClick.Invoke();
            ServerSession.RunFrames(shown);

            Assert.True(used);
            // The only other dialog shown is the result panel.
            Assert.Equal(Field<RecoveryResultPanel>(prefab, "recoveryResultPrefab").gameObject, Assert.Single(messages).prefab);
            // All five items are used, and stamina rises by 250, from 5 to 255, as the player data
            // service's core reads it.
            Assert.Equal(0, ItemService.Instance.GetItem(ItemType.Recovery, 1).Quantity);
            Assert.Equal(255, GeServerAgent.Model.Service.Internal.PlayerDataService.Instance.Core.GetInt("stamina"));
        }

        [Fact]
        public void RecoveryItemIsKeptWhileStaminaIsFull()
        {
            using var session = new ServerSession().Initialize();
            // At 60 the player's stamina counts as full, so using an item is refused.
            session.Server.Player["stamina"] = 60;

            // The refusal comes back as IsFullST rather than as a thrown error.
            Assert.Equal(ItemUsageState.IsFullST, Run(ItemService.Instance.UseRecoveryItem(ItemType.Recovery, 1, 1)));
            // All 5 items are still held after the refusal.
            Assert.Equal(5, ItemService.Instance.GetItem(ItemType.Recovery, 1).Quantity);
        }

        [Fact]
        public void PlatformPaymentStaysUnpaid()
        {
            using var session = new ServerSession().Initialize();
            // The SDK plugin is initialized before a platform purchase is started.
            SdkPlugin.Initialize();
            // The first payment that has an ItemPrice is chosen, whichever gacha it belongs to.
            var payment = Run(GachaService.Instance.LoadCurrentGacha()).Gachas.SelectMany(g => g.GachaPayment).First(p => p.ItemPrice != null);
            var page = new GameObject("GachaPage").AddComponent<GachaPageModel>();
            page.SceneModel = Scene();
            var paid = false;
            page.OnPlatformPointPaymentSuccess.Subscribe(_ => paid = true);
            var panel = new GameObject("Limited").AddComponent<LimitedPanel>();
            // The panel only needs to carry the payment the button handler reads from it.
            Set(panel, "_payment", payment);

            // Frames run until the button handler's task has finished.
            ServerSession.RunFrames(page.OnClickPlatFormGachaDrawButton(GachaButtonType.TorvatraPoint, panel));

            Assert.False(paid);
            // The payment was registered with the game server and waits there, unsettled.
            Assert.True(Run(GachaService.Instance.CheckWaitingPayment(payment)));
            // While the payment waits unsettled, drawing with it is refused.
            Assert.Throws<ApiError>(() => Run(page.DrawGachaAsync(payment, 10)));
        }

        [Fact]
        public void ExchangeFromTheShopListSpendsTheRequiredItemsForTheCountChosen()
        {
            using var session = new ServerSession().Initialize();
            var scene = Scene();
            var list = ShopList(scene);
            // The page model receives both the selection event and the payment-completion event of
            // the exchange.
            var page = Make("ShopPage").AddComponent<ShopPageModel>();
            var selected = 0L;
            page.OnSelectExchange.Subscribe(id => selected = id);
            // Exchange good 6 of list 1 is added as the only icon. It costs 20 of item 206 and
            // gives ticket 4.
            list.AddIcon(Run(ShopService.Instance.LoadExchangeItems(1)).First(i => i.Id == 6), page);
            // The player may not hold ticket 4 yet, so a null item counts as 0.
            var tickets = ItemService.Instance.GetItem(ItemType.Ticket, 4)?.Quantity ?? 0;

            ((ShopItemIcon)Field<ListBody>(list, "_listBody").Find("6")).OnClick();
            var choose = Shown<ExchangeConfirmDialogPanel>(scene);
            // One press of plus brings the count to the two that are paid for below.
            Field<Button>(choose, "plusButton").onClick.Invoke();
            Field<Button>(choose, "okButton").onClick.Invoke();
            var confirm = Shown<ShopConfirmDialogPanel>(scene);
            // The confirm press is handed to FirstOf together with OnPaymentComp, the event that
            // completing the purchase raises.
            FirstOf(page.OnPaymentComp, () => Field<Button>(confirm, "okButton").onClick.Invoke());

            // The selection event reported exchange list 1.
            Assert.Equal(1L, selected);
            // 120 medals less 2 × 20 leaves 80.
            Assert.Equal(120 - 2 * 20, ItemService.Instance.GetItem(ItemType.Exchangeable, 206).Quantity);
            // The count of two brings two more of ticket 4.
            Assert.Equal(tickets + 2, ItemService.Instance.GetItem(ItemType.Ticket, 4).Quantity);
            // Three may be bought in all.
            Assert.Throws<ApiError>(() => Run(ShopService.Instance.Exchange(6, 2)));
        }

        [Fact]
        public void GemPurchaseTheServerRefusesTakesNothing()
        {
            using var session = new ServerSession().Initialize();
            var scene = Scene();
            var errors = new List<SceneViewModel.ExceptionDialogArgs>();
            scene.View.OnShowExceptionDialog.Subscribe(errors.Add);
            var list = ShopList(scene);
            // Shop good 2 costs gems and gives stone 3, which the checks below rely on.
            list.AddIcon(Run(ShopService.Instance.LoadShopItems()).First(i => i.Id == 2), Make("ShopPage").AddComponent<ShopPageModel>());
            // The purse was spent elsewhere after the list was shown.
            session.Server.Player["gems"] = 10;
            session.Server.Player["paid_gems"] = 0;
            var stones = ItemService.Instance.GetItem(ItemType.EnhanceItem, 3).Quantity;

            ((ShopItemIcon)Field<ListBody>(list, "_listBody").Find("2")).OnClick();
            Field<Button>(Shown<GemAndExpantionShopDialogPanel>(scene), "okButton").onClick.Invoke();
            // Frames run while a background task waits up to three seconds for an error dialog. If
            // none comes, the wait simply ends and the Single check below fails.
            ServerSession.RunFrames(Task.Run(() => SpinWait.SpinUntil(() => errors.Count > 0, 3000)));

            Assert.Single(errors);
            Assert.Equal(stones, ItemService.Instance.GetItem(ItemType.EnhanceItem, 3).Quantity);
            // The server still holds its 10 gems, and the stone count is unchanged.
            Assert.Equal(10L, (long)session.Server.Player["gems"]);
        }

        [Fact]
        public void AnUnlimitedGoodIsExchangedForTheCountChosen()
        {
            using var session = new ServerSession().Initialize();
            var scene = Scene();
            var list = ShopList(scene);
            var page = Make("ShopPage").AddComponent<ShopPageModel>();
            list.AddIcon(Run(ShopService.Instance.LoadExchangeItems(1)).First(i => i.Id == 7), page);

            ((ShopItemIcon)Field<ListBody>(list, "_listBody").Find("7")).OnClick();
            // The dialog is fetched again for each press, and the max press comes before ok reads
            // the count.
            Field<Button>(Shown<ExchangeConfirmDialogPanel>(scene), "maxButton").onClick.Invoke();
            Field<Button>(Shown<ExchangeConfirmDialogPanel>(scene), "okButton").onClick.Invoke();
            FirstOf(page.OnPaymentComp, () => Field<Button>(Shown<ShopConfirmDialogPanel>(scene), "okButton").onClick.Invoke());

            // With no limit, the most is what the medals held pay for: 120 at 5 each.
            Assert.Equal(0, ItemService.Instance.GetItem(ItemType.Exchangeable, 206).Quantity);
            // 120 ÷ 5 = 24 dishes of item 202.
            Assert.Equal(24, ItemService.Instance.GetItem(ItemType.Dish, 202).Quantity);
        }

        [Fact]
        public void AnExpansionBoughtFromTheShopWidensTheUnitBox()
        {
            using var session = new ServerSession().Initialize();
            var scene = Scene();
            var list = ShopList(scene);
            var page = Make("ShopPage").AddComponent<ShopPageModel>();
            list.AddIcon(Run(ShopService.Instance.LoadShopItems()).First(i => i.Id == 3), page);
            // The unit limit is read from the client's limit info before the purchase.
            var limit = LimitInfoService.Instance.LimitInfo.UnitCountLimit;

            ((ShopItemIcon)Field<ListBody>(list, "_listBody").Find("3")).OnClick();
            // Good 3 goes through the gem-and-expansion dialog, with no count dialog in between.
            FirstOf(page.OnPaymentComp, () => Field<Button>(Shown<GemAndExpantionShopDialogPanel>(scene), "okButton").onClick.Invoke());

            // The expansion adds 5 to the limit and costs 50 of the starting 1,500 gems.
            Assert.Equal(limit + 5, LimitInfoService.Instance.LimitInfo.UnitCountLimit);
            Assert.Equal(1500 - 50, MoneyService.Instance.GetMoneyEntity().TotalGems);
        }

        [Fact]
        public void AnInAppPurchaseFromTheShopListStaysUnpaid()
        {
            using var session = new ServerSession().Initialize();
            SdkPlugin.Initialize();
            var scene = Scene();
            var errors = new List<SceneViewModel.ExceptionDialogArgs>();
            scene.View.OnShowExceptionDialog.Subscribe(errors.Add);
            var list = ShopList(scene);
            var page = Make("ShopPage").AddComponent<ShopPageModel>();
            var paid = false;
            page.OnPaymentComp.Subscribe(_ => paid = true);
            var product = Run(ShopService.Instance.LoadShopItems()).First(i => i.Id == 5);
            list.AddIcon(product, page);

            ((ShopItemIcon)Field<ListBody>(list, "_listBody").Find("5")).OnClick();
            // The click blocks the view while the purchase is under way, and the block clearing
            // marks its end.
            Assert.True(scene.View.Block);
            Until(() => !scene.View.Block);

            Assert.False(paid);
            Assert.Empty(errors);
            // Paid gems are still 300, so the unsettled purchase credited nothing.
            Assert.Equal(300L, (long)session.Server.Player["paid_gems"]);
            // The purchase was ordered and registered with the game server, where it waits unsettled.
            Assert.True(Run(GachaService.Instance.CheckWaitingPayment(new GeServerAgent.Model.Entity.ViewModel.Gacha.GachaPaymentEntity { ItemPrice = product })));
        }

        /// <summary>The shop's product list, deployed with the prefab caches its icons and dialogs come from.</summary>
        static ShopItemList ShopList(SceneModel scene)
        {
            // The common icon and button prefabs are filled, and the button gets its image, as the
            // prefab holds it.
            var icons = Cache<CommonComponentPrefabCache>();
            Fill(icons.ItemIconPrefab);
            var button = Field<Button>(Fill(icons.MediumWideButton), "button");
            button.image = button.gameObject.AddComponent<Image>();
            Atlases();
            // As the boot does: the shop's own product images are loaded by the image manager's worker.
            if (Field<object>(Gemini.Resource.ImageManager.Instance, "_lazyWorker") == null) Gemini.Resource.ImageManager.Instance.Bind();
            // The list body, the dialog frame and its dimmer are filled so that the shop's dialogs
            // can deploy.
            Fill(Field<ListBody>(Cache<ListPrefabCache>(), "listBodyPrefab"));
            Fill(Field<DialogDimmerButton>(Cache<DialogPrefabCache>(), "dialogFrameDimmerButtonPrefab"));
            Fill(Field<DialogFrame>(DialogPrefabCache.Instance, "dialogFramePrefab"));
            // Dialogs appear on a page dialog layer added under the scene.
            DialogPrefabCache.Instance.SetPageDialogViewLayer(Layer<ViewLayer>(scene).gameObject.AddComponent<PageDialogViewLayer>());
            var dialogs = Cache<ShopPagePrefabCache>();
            // Each of the four shop dialogs is filled together with its panel; the exchange
            // panel's material icon is filled as well.
            Fill(Field<GemAndExpantionShopDialogPanel>(Fill(Field<GemAndExpantionShopDialog>(dialogs, "gemAndExpantionShopDialogPrefab")), "gemAndExpantionShopDialogPanelPrefab"));
            Fill(Field<ExchangeConfirmMaterialIcon>(Fill(Field<ExchangeConfirmDialogPanel>(Fill(Field<ExchangeConfirmDialog>(dialogs, "exchangeConfirmDialogPrefab")), "exchangeConfirmDialogPanelPrefab")), "materialIcon"));
            Fill(Field<ShopConfirmDialogPanel>(Fill(Field<ShopConfirmDialog>(dialogs, "shopConfirmDialogPrefab")), "shopConfirmDialogPanelPrefab"));
            Fill(Field<ShopResultDialogPanel>(Fill(Field<ShopResultDialog>(dialogs, "shopResultDialogPrefab")), "shopResultDialogPanelPrefab"));
            Cache<FrameWindowPrefabCache>();
            // The list is made as a panel of the scene, and its icon prefab, that icon's button
            // holder and its material icon are filled before deploy.
            var list = Panel<ShopItemList>(scene);
            var icon = Fill(Field<ShopItemIcon>(list, "shopItemIcon"));
            Fill(Field<ButtonHolderMediumWide>(icon, "buttonHolder"));
            Fill(Field<ExchangeMaterialIcon>(icon, "exchangeMaterialIcon"));
            // OnDeploy runs with no parent and a default layout, and its frames finish before the
            // list is returned.
            ServerSession.RunFrames(list.OnDeploy(null, new ListLayoutOption()));
            return list;
        }

        /// <summary>The dialog panel of the kind shown (the one given its parameters), after the frames it takes to deploy.</summary>
        static T Shown<T>(SceneModel scene) where T : Component
        {
            // 200 ms of frames give a dialog time to deploy; a dialog that takes longer is not
            // found.
            ServerSession.RunFrames(Task.Delay(200));
            // Inactive components count too, and Single throws on none or on more than one, so a
            // leftover dialog that still holds its _param fails the test.
            return scene.GetComponentsInChildren<T>(true).Single(p => Field<object>(p, "_param") != null);
        }

        [Fact]
        public void TheOfficesItemsTabListsTheItemsHeldAndAGainedOneIsNewUntilClicked()
        {
            using var session = new ServerSession().Initialize();
            // Exchanging good 7 once gains a dish 202, which becomes the new item this test
            // follows.
            Run(ShopService.Instance.Exchange(7, 1));
            // The office page with its models and binders, its tab menu and the caches its lists,
            // icons and detail panels come from.
            var scene = Scene();
            // The office page model, a friend model and an item model are layered onto the scene,
            // and the item layer and binder are then built over them.
            var office = Layer<OfficePageModel>(scene);
            Layer<FriendModel>(scene);
            Layer<ItemModel>(scene);
            IconCaches();
            Fill(TabMenus().ItemIconPrefab);
            Fill(Field<UnitDetailPanel>(CommonComponentPrefabCache.Instance, "unitDetailPanelPrefab"));
            FrameWindows();
            Fill(Field<ItemList>(Lists(), "itemListPrefab"));
            var items = Fill(Layer<ItemViewLayer>(scene.transform.parent));
            Fill(Field<ItemDetailPanel>(Fill(Field<ItemMainPanel>(items, "pagePanel")), "detailPanel"));
            items.Bind(scene);
            var page = Fill(Layer<OfficePageBinder>(scene.transform.parent));
            page.Bind(scene);
            // The page's setup is then awaited through the unit detail panel it creates.
            Loaded(scene, SceneFlag.DearEvent);
            Until(() => Field<UnitDetailPanel>(page, "_unitDetailPanel") != null);
            // The gained dish makes the tab menu report a new item.
            Assert.True(office.TabMenu.CheckHasAnyNewItem());

            // The item tab is found by its enum value, used as an index.
            var tab = Field<TabMenuPanel>(page, "_tabMenuPanel").TabPanels[(int)OfficeTabType.Item];
            Field<Button>(tab, "tabOffButton").onClick.Invoke();
            Until(() => items.GetComponentInChildren<HorizontalTabMenu>() != null);
            // Tab 1 is the growth items tab.
            Field<Button>(items.GetComponentInChildren<HorizontalTabMenu>().Tabs[1], "button").onClick.Invoke();
            // The first tab's list is put away once the second's is made.
            Until(() => items.GetComponentsInChildren<ItemList>(true).Any(list => !list.gameObject.activeSelf));
            // Without includeInactive, GetComponentInChildren returns only the active list, which
            // is the second tab's.
            var growth = items.GetComponentInChildren<ItemList>();
            // The growth items held: stones 2 and 3, dishes 201 and 202, gifts 203 and 204, medal 206.
            Assert.Equal(7, growth.Count);
            // Clicking dish 202 opens its detail panel and clears its new mark.
            Field<Button>(growth.FindIcon("202"), "iconButton").onClick.Invoke();
            var main = Field<ItemMainPanel>(items, "_pagePanel");
            Until(() => Field<ItemDetailPanel>(main, "_detailPanel") != null);

            // The detail panel shows the clicked item's name from the master data.
            Assert.Equal("Hearty Stew", Field<Text>(Field<ItemDetailPanel>(main, "_detailPanel"), "itemName").text);
            // No other item was new, so the flag drops to false.
            Assert.False(office.TabMenu.HasAnyNewItem.Value);
        }

        [Fact]
        public void ReceiveButtonOpensThePresentsOfThePageButTheExpiredOnes()
        {
            using var session = new ServerSession().Initialize();
            var scene = Scene();
            var lists = Cache<ListPrefabCache>();
            Fill(Field<ListBody>(lists, "listBodyPrefab"));
            Fill(Field<PresentEntityList>(lists, "presentEntityListPrefab"));
            Fill(Field<PresentEntityIcon>(Field<PresentEntityList>(lists, "presentEntityListPrefab"), "presentIcon"));
            Fill(Field<ListFilterComponent>(lists, "listFilterComponentPrefab"));
            Cache<FrameWindowPrefabCache>();
            Fill(Cache<CommonComponentPrefabCache>().ItemIconPrefab);
            Atlases();
            var messages = new List<SceneViewModel.CommonDialogArgs>();
            scene.View.OnCommonDialog.Subscribe(messages.Add);
            var notice = false;
            // The home model's gacha notice is recorded, and receiving must raise it.
            Layer<HomeModel>(scene).OnGachaNotice.Subscribe(n => notice = n);
            var panel = Panel<PresentMainPanel>(scene);
            ServerSession.RunFrames(panel.OnDeploy(null, null));
            // The panel is initialized and switched to the all tab, page 1, so receiving acts on
            // that page's presents.
            ServerSession.RunFrames(panel.Initialize());
            panel.ChangeActive((int)PresentTabType.All, 1);
            var gems = MoneyService.Instance.GetMoneyEntity().FreeGems;

            ServerSession.RunFrames(panel.ClickReceiveButton(false));

            // The page's presents bring 100 free gems.
            Assert.Equal(gems + 100, MoneyService.Instance.GetMoneyEntity().FreeGems);
            Assert.True(notice);
            // The expired present brings one message and stays unopened, both in the panel's list
            // and on the server.
            Assert.Contains("expired", Assert.Single(messages).text);
            Assert.Equal("Old reward", Assert.Single(Field<PresentEntityList>(panel, "_presentList").Entities).PresentTitle);
            Assert.Equal("Old reward", Assert.Single(Run(PresentService.Instance.UnOpendList())).PresentTitle);
        }

        [Fact]
        public void CookingTakesTheRewardsOfTheCookMissionsAchieved()
        {
            using var session = new ServerSession().Initialize();
            var points = ItemService.Instance.GetItem(ItemType.FriendPoint, 0).Quantity;
            var panel = new GameObject("Creations").AddComponent<CreationsPanel>();
            panel.SceneModel = Scene();

            // ConfirmMissionAchivements is private, so it is called by reflection and its task is
            // run to the end.
            ServerSession.RunFrames((Task)typeof(CreationsPanel).GetMethod("ConfirmMissionAchivements", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { RecipeType.Cook }));

            // Mission 7 is now received, while mission 2 stays finished and untouched. Together
            // the rewards give 300 friend points.
            Assert.Equal(MissionState.Received, MissionService.Instance.FindMission(7).State);
            Assert.Equal(MissionState.Finished, MissionService.Instance.FindMission(2).State);
            Assert.Equal(300, ItemService.Instance.GetItem(ItemType.FriendPoint, 0).Quantity - points);
        }

        [Fact]
        public void SerialCodeSendsItsRewardsToThePresentsOnce()
        {
            using var session = new ServerSession().Initialize();
            var model = Scene();
            var dialogs = new List<SceneViewModel.CommonDialogArgs>();
            model.View.OnCommonDialog.Subscribe(dialogs.Add);
            var panel = new GameObject("SerialCode").AddComponent<SerialCodeInputDialogPanel>();
            // Four input fields all hold "code", so that clearing them can be seen.
            var inputs = Enumerable.Range(0, 4).Select(i => new GameObject("Input" + i).AddComponent<InputField>()).ToList();
            inputs.ForEach(i => i.text = "code");
            Set(panel, "inputList", inputs);
            // The success dialog prefab is filled and set on the panel.
            Set(panel, "serialCodeSuccessDialog", Fill(Layer<SerialCodeSuccessDialog>()));
            var presents = Run(PresentService.Instance.UnOpendList()).Count;

            // The code is passed in full, separately from the fields, which are only cleared.
            ServerSession.RunFrames(panel.Authenticate(model, "WELCOME2026"));

            // Success shows a single dialog, built from a prefab.
            Assert.NotNull(Assert.Single(dialogs).prefab);
            Assert.All(inputs, i => Assert.Equal("", i.text));
            // The code's rewards arrive as two unopened presents.
            Assert.Equal(presents + 2, Run(PresentService.Instance.UnOpendList()).Count);

            // A second use is refused with the already-used text and adds no present.
            ServerSession.RunFrames(panel.Authenticate(model, "WELCOME2026"));

            Assert.Equal(Config.SerialCodeDialogConfig.AlreadyUsedDescription, dialogs.Last().text);
            Assert.Equal(presents + 2, Run(PresentService.Instance.UnOpendList()).Count);
        }

        [Fact]
        public void MissionListOffersTheRewardOfAFinishedMission()
        {
            using var session = new ServerSession().Initialize();
            var finished = Fill(Layer<MissionPanel>());
            var started = Fill(Layer<MissionPanel>());

            // Mission 2 is finished with its reward not yet taken, while mission 1 is only
            // started.
            finished.Initialize(Scene(), MissionService.Instance.FindMission(2), m => { }, null);
            started.Initialize(Scene(), MissionService.Instance.FindMission(1), m => { }, null);

            // Only the finished mission offers the reward button; the started one shows its
            // challenge icon instead.
            Assert.True(Field<Button>(finished, "rewardButton").gameObject.activeSelf);
            Assert.False(Field<Button>(started, "rewardButton").gameObject.activeSelf);
            Assert.True(Field<Image>(started, "challengeIcon").gameObject.activeSelf);
        }

        [Fact]
        public void MissionRewardIsTakenOnceAndLockedMissionsAreNotFound()
        {
            using var session = new ServerSession().Initialize();
            var stones = ItemService.Instance.GetItem(ItemType.EnhanceItem, 2).Quantity;

            // TakeReward returns Receiving when the reward is taken.
            Assert.Equal(ItemReceiveState.Receiving, Run(MissionService.Instance.TakeReward(2)));

            // Mission 2's reward is 5 of stone 2.
            Assert.Equal(stones + 5, ItemService.Instance.GetItem(ItemType.EnhanceItem, 2).Quantity);
            Assert.Equal(MissionState.Received, MissionService.Instance.FindMission(2).State);
            // The server refuses a second take.
            Assert.Throws<ApiError>(() => Run(MissionService.Instance.TakeReward(2)));
            // Mission 6 is locked, so FindMission gives null, yet its required level of 20 is
            // still known.
            Assert.Null(MissionService.Instance.FindMission(6));
            Assert.Equal(20, MissionService.Instance.GetRequiredPlayerLevel(6));
        }
    }
}
