/*
 * Drives a GameSession client through the shop by typed clicks and waits on screen text. The tests
 * cover the product list, referral code checks, unpaid and failed orders, and paid purchases.
 * OpenShop signs a new client in and opens the shop, and can also set a referral code. Buy and
 * CloseBox repeat the purchase and message-box steps, while StandInServer is read and changed
 * between steps to decide how each order is answered.
 */
using GameServerStub;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>
    /// Shares the NetManager collection, which disables parallel runs, so these tests do not run
    /// alongside the NetManager tests.
    /// </summary>
    [Collection("NetManager")]
    public class ShopJobTests
    {
        /// <summary>
        /// Path prefixes of the shop panel and of the default message box; every click and wait
        /// below builds on one of them.
        /// </summary>
        const string Shop = "Launcher/UIRoot/ShopPanel/", Box = "Launcher/UIRoot/MessageBoxPanel/Default/Box/";
        /// <summary>
        /// The box text the tests expect whenever an order reaches StandInServer while that order
        /// is not marked paid.
        /// </summary>
        const string Unpaid = "确认订单失败！ Code: 40000";

        // Registers, opens the shop from the main panel and, given a code, sets it in the referral popup.
        static Client OpenShop(GameSession session, string name, string code = null)
        {
            var client = session.NewClient(name);
            GameSession.SignIn(client, name);
            client.Type("click Launcher/UIRoot/MainPanel/Shop");
            // Waiting for the first product title ensures the product list has arrived before any
            // referral step or purchase.
            client.WaitFor(Shop + "Items/Item1/Title: \"60\"");
            if (code != null)
            {
                client.Type("click " + Shop + "Referral", "type " + Shop + "ReferralPopup/Code " + code, "click " + Shop + "ReferralPopup/OK");
                // Once the code is accepted, the label shows it followed by +10%; a refused code
                // would leave this wait unmet.
                client.WaitFor(Shop + "Referral: \"" + code + " +10%\"");
            }
            return client;
        }

        static void Buy(Client client, int item)
        {
            // Picks the product and then pay type 1 in the popup that follows; waiting for the
            // result is left to the caller.
            client.Type("click " + Shop + "Items/Item" + item, "click " + Shop + "PayTypePopup/Type1");
        }

        static void CloseBox(Client client, string message)
        {
            // Presses Enter on the message box, then blocks in WaitGone, so the next typed step
            // starts only after the box is dealt with.
            client.Type("click " + Box + "Right/Enter");
            client.WaitGone(Shop + "Close", message);
        }

        [Fact]
        public void ShopListsTheServersProductsWithPricesAndTheReferralPrompt()
        {
            using (var session = new GameSession())
            {
                var screen = OpenShop(session, "ann").WaitFor(Shop + "Items/Item1/Price: \"￥ 6\"", Shop + "Items/Item2/Title: \"320\"",
                    Shop + "Items/Item2/Price: \"￥ 30\"", Shop + "Items/Item3/Title: \"Month card\"", Shop + "Referral: \"设置推荐人充值可获得更多！\"");
                // The screen text returned by WaitFor has no fourth item, so exactly three
                // products are listed.
                Assert.DoesNotContain("Items/Item4", screen);
            }
        }

        [Fact]
        public void ReferralCodeIsNeededBadOnesAreRefusedAndAGoodOneIsKeptWithTheBonus()
        {
            using (var session = new GameSession())
            {
                var client = OpenShop(session, "ben");
                // Buying before any referral code is set is refused with a message box.
                client.Type("click " + Shop + "Items/Item1");
                client.WaitFor(Box + "Message: \"必须设置了推荐码才能购买商品！");
                CloseBox(client, "必须设置了推荐码");
                // A five-digit code fails the six-digit check.
                client.Type("click " + Shop + "Referral", "type " + Shop + "ReferralPopup/Code 12345", "click " + Shop + "ReferralPopup/OK");
                client.WaitFor("请输入6位数字的推荐码！");
                CloseBox(client, "请输入6位数字的推荐码！");
                // The code 000123 has six digits but is still refused, and the label keeps its
                // prompt.
                client.Type("type " + Shop + "ReferralPopup/Code 000123", "click " + Shop + "ReferralPopup/OK");
                client.WaitFor("设置推荐码失败，请检查推荐码！", Shop + "Referral: \"设置推荐人充值可获得更多！\"");
                CloseBox(client, "设置推荐码失败");
                client.Type("type " + Shop + "ReferralPopup/Code 123456", "click " + Shop + "ReferralPopup/OK");
                // The accepted code adds 10% to each title: 60 shows as 60+6 and 320 shows as
                // 320+32.
                client.WaitFor(Shop + "Referral: \"123456 +10%\"", "Item1/Title: \"60+6\"", "Item2/Title: \"320+32\"", "Item3/Title: \"Month card+3.0天\"");
                client.Type("click " + Shop + "Close");
                client.WaitGone("MainPanel/Shop", Shop);
                // Reopening the shop after closing it shows that the code and the bonus were kept.
                client.Type("click Launcher/UIRoot/MainPanel/Shop");
                client.WaitFor(Shop + "Referral: \"123456 +10%\"", "Item1/Title: \"60+6\"");
            }
        }

        [Fact]
        public void OrderPostedToThePaymentStandInIsAnsweredUnpaidAndGrantsNothing()
        {
            using (var session = new GameSession())
            {
                var client = OpenShop(session, "cid", "123456");
                Buy(client, 3);
                var screen = client.WaitFor(Box + "Message: \"" + Unpaid + "\"", "MainPanel/Player/Coins: \"0\"");
                // The 会员到期 text and OpenURL are both absent while LastOrderId is set, so the order
                // reached StandInServer without granting anything.
                Assert.DoesNotContain("会员到期", screen);
                Assert.DoesNotContain("OpenURL", screen);
                Assert.NotNull(StandInServer.LastOrderId);
            }
        }

        [Fact]
        public void NoOrderFromTheServerShowsOrderCouldNotBeMadeAndEndsTheWait()
        {
            using (var session = new GameSession())
            {
                var client = OpenShop(session, "dot", "123456");
                // Each of the first MaxUnpaidOrders purchases is answered unpaid, and its box is
                // closed.
                for (int i = 0; i < StandInServer.MaxUnpaidOrders; i++)
                {
                    Buy(client, 1);
                    client.WaitFor(Unpaid);
                    CloseBox(client, Unpaid);
                }
                // One more purchase past that count gets the order-creation failure box instead of
                // the unpaid one.
                Buy(client, 1);
                client.WaitFor(Box + "Message: \"生成订单失败！\"");
                client.WaitGone(Box + "Message: \"生成订单失败！\"", "MessageBoxPanel/Waiting");
            }
        }

        [Theory]
        [InlineData(1, "60 silver", "MainPanel/Player/Coins: \"66\"")]
        [InlineData(3, "Month card", "会员到期：32天23小时")]
        public void PaidOrderShowsSuccessAndTheMainPanelShowsTheChange(int item, string product, string mainPanel)
        {
            using (var session = new GameSession())
            {
                var client = OpenShop(session, "eve", "123456");
                Buy(client, item);
                client.WaitFor(Unpaid);
                CloseBox(client, Unpaid);
                // The order is first answered unpaid; MarkPaid on its id must succeed before the
                // success box and the main-panel change are awaited.
                Assert.True(StandInServer.MarkPaid(StandInServer.LastOrderId));
                client.WaitFor(Box + "Message: \"购买" + product + "成功！\"", mainPanel);
            }
        }
    }
}
