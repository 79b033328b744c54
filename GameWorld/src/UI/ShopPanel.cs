/*
 * Runs the shop: it lists products from a TakeProductsResponse, manages the referral code and
 * drives payment. To buy, PayItem picks an item and opens the pay-type chooser, and DoPay sends a
 * PayProductRequest. The server's PayProductResponse then starts DoXPay through XPayHelper, whose
 * callback OnXPay opens the returned pay URL, and a later PayProductResult reports the outcome. A
 * referral code of 0 means none is set, and unless the local player ignores it, both buying steps
 * are blocked. Product labels add the referral bonus rate to each amount.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UISystem;
using GameWorld.UI.Elements;
using GameProtocol.Protocols;
using System.Text.RegularExpressions;
using GameWorld.Utilities;

namespace GameWorld.UI
{
    public class ShopPanel : UIPanel
    {
        [SerializeField]
        private GameObject recommendGo = null;
        [SerializeField]
        private GameObject payTypeGo = null;
        [SerializeField]
        private InputField refCodeInput = null;
        [SerializeField]
        private Text recommendText = null;

        [SerializeField]
        private ShopElement[] items = null;

        /// <summary>
        /// Kept from the last product list so a referral code change can relabel the items without
        /// fetching the products again.
        /// </summary>
        private Google.Protobuf.Collections.RepeatedField<ProductInfo> productCaches = null;
        /// <summary>
        /// 0 means no referral code is set; the value is taken from the product response and
        /// updated when a code change succeeds.
        /// </summary>
        private int refCode = 0;

        /// <summary>
        /// Set by PayItem and read by DoPay, so the pay-type choice applies to the item clicked
        /// last.
        /// </summary>
        private int lastItemId = 0;
        /// <summary>
        /// Stored by DoPay for DoXPay, which runs later when the server's PayProductResponse
        /// arrives.
        /// </summary>
        private int lastPayType = 0;

        //--- Event ---//
        public void HidePanel()
        {
            UIManager.Hide(name);
        }

        public void PayItem(ShopElement element)
        {
            // Without a referral code, and unless the player is exempt, only an explanatory
            // message is shown and the pay-type chooser stays closed.
            if (refCode == 0 && !GameWorld.localPlayer.IgnoreRefCode)
            {
                MessageBoxData msgData = new MessageBoxData();
                msgData.message = $"必须设置了推荐码才能购买商品！\n\n详细请垂询微信客户：demo_service";
                msgData.enterName = "确认";
                GameWorld.Instance.ShowMessage(msgData);

                return;
            }

            lastItemId = element.id;
            ShowPayType();
        }

        public void DoPay(int payType)
        {
            // Checked again here; in this case the message's button also closes the pay-type
            // chooser.
            if (refCode == 0 && !GameWorld.localPlayer.IgnoreRefCode)
            {
                MessageBoxData msgData = new MessageBoxData();
                msgData.message = $"必须设置了推荐码才能购买商品！\n\n详细请垂询微信客户：demo_service";
                msgData.enterName = "确认";
                msgData.enterHandler = (ele, data) => {
                    ele.HideMessage();

                    HidePayType();
                };
                GameWorld.Instance.ShowMessage(msgData);

                return;
            }

            PayProductRequest request = new PayProductRequest();
            request.Id = lastItemId;
            lastPayType = payType;
            // The wait is registered only when the request was sent, and it pairs with the
            // AcquireMessage calls for the same descriptor in OnCommanding and DoXPay. The chooser
            // closes either way.
            if (GameServer.Instance.RequestSend(request))
            {
                GameWorld.Instance.WaitingMessage(PayProductResponse.Descriptor);
            }

            HidePayType();
        }

        public void ShowPayType()
        {
            payTypeGo.SetActive(true);
            var effects = payTypeGo.GetComponentsInChildren<DG.Tweening.Core.ABSAnimationComponent>();
            DoTweenHelper.Show(effects);
        }

        public void HidePayType()
        {
            var effects = payTypeGo.GetComponentsInChildren<DG.Tweening.Core.ABSAnimationComponent>();
            DoTweenHelper.Hide(effects, payTypeGo);
        }

        public void ShowRecommend()
        {
            recommendGo.SetActive(true);
            var effects = recommendGo.GetComponentsInChildren<DG.Tweening.Core.ABSAnimationComponent>();
            DoTweenHelper.Show(effects);
        }

        public void HideRecommend()
        {
            var effects = recommendGo.GetComponentsInChildren<DG.Tweening.Core.ABSAnimationComponent>();
            DoTweenHelper.Hide(effects, recommendGo);
        }

        public void ChangeRefCode()
        {
            string refcode = refCodeInput.text;
            // Empty input only prompts for a code and sends nothing.
            if(string.IsNullOrEmpty(refcode))
            {
                MessageBoxData msgData = new MessageBoxData();
                msgData.message = "请先输入推荐码！";
                msgData.enterName = "确认";
                GameWorld.Instance.ShowMessage(msgData);

                return;
            }

            // Only exactly six digits pass, so "12345" or "12a456" is rejected and the input is
            // cleared when the message is confirmed. A passing code such as "000123" is sent as
            // 123.
            if(!Regex.IsMatch(refcode, @"^\d{6}$"))
            {
                MessageBoxData msgData = new MessageBoxData();
                msgData.message = "请输入6位数字的推荐码！";
                msgData.enterName = "确认";
                msgData.enterHandler = (element, arg2) => {
                    refCodeInput.text = string.Empty;
                    element.HideMessage();
                };
                GameWorld.Instance.ShowMessage(msgData);

                return;
            }

            var request = new ChangeRefCodeRequest();
            request.RefCode = int.Parse(refcode);
            if(GameServer.Instance.RequestSend(request))
            {
                GameWorld.Instance.WaitingMessage(ChangeRefCodeResponse.Descriptor);
            }
        }

        protected override void OnRefreshing()
        {
            base.OnRefreshing();

            // Anything other than a TakeProductsResponse leaves the list as it was.
            TakeProductsResponse response = requestData as TakeProductsResponse;
            if(response == null)
            {
                return;
            }

            productCaches = response.Products;
            refCode = response.RefCode;
            RefreshProducts(response.Products, response.RefCode, response.RefExtraRate);
        }

        protected override void OnRequestHide()
        {
            base.OnRequestHide();

            GameWorld.audioManager.PlayAudio((int)PlayerCommand.FLIPPAI, true);
        }

        protected override void OnRequestShow()
        {
            base.OnRequestShow();

            GameWorld.audioManager.PlayAudio((int)PlayerCommand.FLIPPAI, true);
        }

        /// <summary>
        /// Forwards each value yielded by XPayHelper.Pay so Unity waits on it as if it were yielded
        /// here. The wait for PayProductResponse ends only after that enumerator finishes.
        /// </summary>
        private IEnumerator DoXPay(PayProductResponse ppr)
        {
            var iter = XPayHelper.Pay(
                ppr.Product.Name,
                ppr.OrderId,
                ppr.Product.Price,
                lastPayType,
                    CoreFoundation.App.GetAppArg("NotifyUrl"),
                    CoreFoundation.App.GetAppArg("HomeUrl"),
                OnXPay);
            while(iter.MoveNext())
            {
                yield return iter.Current;
            }

            GameWorld.Instance.AcquireMessage(PayProductResponse.Descriptor);
        }

        private void OnXPay(OrderReturnModel orm)
        {
            if (orm == null)
            {
                return;
            }

            string resultCode = orm.resultCode;
            // Only the code "20000" opens info.payurl with Application.OpenURL; any other code is
            // shown to the player.
            if (resultCode == "20000")
            {
                Application.OpenURL(orm.info.payurl);
            }
            else
            {
                MessageBoxData msgData = new MessageBoxData();
                msgData.enterName = "确认";
                msgData.message = "确认订单失败！ Code: " + resultCode;
                GameWorld.Instance.ShowMessage(msgData);
            }
        }

        protected override void OnCommanding()
        {
            base.OnCommanding();

            if(requestData is PayProductResponse)
            {
                var ppr = requestData as PayProductResponse;
                // An empty order id means the server did not create an order, so no payment is
                // started and the wait ends here.
                if(string.IsNullOrEmpty(ppr.OrderId))
                {
                    GameWorld.Instance.AcquireMessage(PayProductResponse.Descriptor);
                    MessageBoxData msgData = new MessageBoxData();
                    msgData.enterName = "确认";
                    msgData.message = "生成订单失败！";
                    GameWorld.Instance.ShowMessage(msgData);

                    return;
                }

                // With an order id, payment continues in DoXPay, which ends the wait once it
                // finishes.
                StartCoroutine(DoXPay(ppr));
            }
            else if(requestData is PayProductResult)
            {
                var result = requestData as PayProductResult;
                // An empty Result string means success; otherwise the message lists the product,
                // the order id and the Result text as the reason.
                if(string.IsNullOrEmpty(result.Result))
                {
                    MessageBoxData msgData = new MessageBoxData();
                    msgData.enterName = "确认";
                    msgData.message = $"购买{result.Product.Name}成功！";
                    GameWorld.Instance.ShowMessage(msgData);
                }
                else
                {
                    MessageBoxData msgData = new MessageBoxData();
                    msgData.enterName = "确认";
                    msgData.message = $"购买{result.Product.Name}失败！\r\n" +
                                      $"订单号：{result.OrderId}\r\n原因：{result.Result}";
                    GameWorld.Instance.ShowMessage(msgData);
                }

                return;
            }
            else if(requestData is ChangeRefCodeResponse)
            {
                var response = requestData as ChangeRefCodeResponse;
                // On failure the referral panel stays open so the code can be changed.
                if(!response.Result)
                {
                    MessageBoxData msgData = new MessageBoxData();
                    msgData.enterName = "确认";
                    msgData.message = $"设置推荐码失败，请检查推荐码！";
                    GameWorld.Instance.ShowMessage(msgData);

                    return;
                }

                // With cached products, the labels are redrawn at once with the new rate. With
                // none, the product list is requested, and the refresh happens when the response
                // arrives in OnRefreshing.
                if(productCaches != null)
                {
                    refCode = response.RefCode;
                    RefreshProducts(productCaches, response.RefCode, response.RefExtraRate);
                }
                else
                {
                    var request = new TakeProductsRequest();
                    if(GameServer.Instance.RequestSend(request))
                    {
                        GameWorld.Instance.WaitingMessage(TakeProductsResponse.Descriptor);
                    }
                }

                HideRecommend();
            }
        }

        /// <summary>
        /// Linear search by id over items, skipping null slots; returns null when no slot has that
        /// id.
        /// </summary>
        private ShopElement GetItem(int id)
        {
            for(int i = 0; i < items.Length; ++i)
            {
                var item = items[i];
                if(item == null)
                {
                    continue;
                }

                if(item.id == id)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// All slots are hidden first, so afterwards only items matching a product id in this list
        /// show; products without a matching slot are skipped.
        /// </summary>
        private void RefreshProducts(Google.Protobuf.Collections.RepeatedField<GameProtocol.Protocols.ProductInfo> products, int refCode, float refExtraRate)
        {
            for(int i = 0; i < items.Length; ++i)
            {
                var item = items[i];
                if(item == null)
                {
                    continue;
                }

                item.gameObject.SetActive(false);
            }

            if(refCode != 0)
            {
                // A refExtraRate of 0.1 gives a rate of 10, shown after the code as +10% in green.
                float rate = 100f * refExtraRate;
                recommendText.text = $"{refCode} <color=#00ff00>+{rate}%</color>";
            }
            else
            {
                recommendText.text = $"<color=#00ffff><size=32>设置推荐人充值可获得更多！</size></color>";
            }

            for (int i=0; i<products.Count; ++i)
            {
                var product = products[i];
                var item = GetItem(product.Id);
                if (item == null)
                {
                    continue;
                }
                item.gameObject.SetActive(true);

                string title = string.Empty;
                //money
                if(product.Type == ProductType.Silver)
                {
                    // Silver items show the amount plus the bonus rounded up: an amount of 15 at
                    // rate 0.1 gives 1.5, shown as 15+2.
                    if(refCode == 0)
                    {
                        title = product.Amount.ToString();
                    }
                    else
                    {
                        float inc = product.Amount * refExtraRate;
                        title = $"{product.Amount}<color=#00ff00>+{Mathf.CeilToInt(inc)}</color>";
                    }
                }
                else
                {
                    if(refCode == 0)
                    {
                        title = product.Name;
                    }
                    else
                    {
                        //Fumonth
                        if(product.Type == ProductType.Fumonth)
                        {
                            // The Fumonth bonus is the amount times the rate, in days with one
                            // decimal: 30 at 0.1 shows +3.0 days.
                            float inc = product.Amount * refExtraRate;
                            title = $"{product.Name}<color=#00ff00>+{inc.ToString("0.0")}天</color>";
                        }
                        //Month
                        else
                        {
                            // Other types take Amount as months. The bonus is the number of days
                            // from now to the same time that many months ahead, times the rate, so
                            // a month spanning 31 days at 0.1 shows +3.1.
                            var dt = System.DateTime.Now.AddMonths(product.Amount);
                            var ts = dt - System.DateTime.Now;
                            double inc = (ts.TotalHours / 24.0f) * refExtraRate;
                            title = $"{product.Name}<color=#00ff00>+{inc.ToString("0.0")}天</color>";
                        }
                    }
                }
                item.title.text = title;
                // The price is printed as received, after the currency sign.
                item.price.text = $"￥ {product.Price}";
            }
        }
    }
}
