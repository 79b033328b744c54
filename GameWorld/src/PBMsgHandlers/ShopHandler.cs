/*
 * Routes shop, coin and VIP messages from the network to the game world or to the ShopPanel UI.
 * Coin and VIP changes go straight to GameWorld.Instance, while referral-code, product-list and
 * payment messages are pushed to ShopPanel through UIManager. Before touching the UI, the
 * referral-code, product-list and payment-result handlers call GameWorld.Instance.AcquireMessage
 * with the message's descriptor; the payment response handler does not.
 */
using GameCommon.Helpers;
using GameCommon.Net;
using GameProtocol.Protocols;
using UISystem;

namespace GameWorld.PBMsgHandlers
{
	/// <summary>
	/// 商店相关消息处理
	/// </summary>
	public class ShopHandler
	{
		/// <summary>
		/// 注册相应消息
		/// </summary>
		/// <returns></returns>
		[PBMsgRegister]
		static void OnPBMsgRegister()
		{
			PBHelper.Register<ChangeRefCodeResponse>(OnChangeRefCodeResponse);
			PBHelper.Register<CoinChangedMessage>(OnCoinChangeMessage);
			PBHelper.Register<VIPChangedMessage>(OnVIPChangedMessage);

			PBHelper.Register<TakeProductsResponse>(OnTakeProductsResponse);
			PBHelper.Register<PayProductResponse>(OnPayProductResponse);
			PBHelper.Register<PayProductResult>(OnPayProductResult);
		}
		
		static void OnChangeRefCodeResponse(INetLinker linker, ChangeRefCodeResponse message)
		{
			GameWorld.Instance.AcquireMessage(ChangeRefCodeResponse.Descriptor);
            UIManager.Command(
                "ShopPanel",
                new UIRequestGroup("refCodeResponse"), 
                message);
		}
		
		static void OnCoinChangeMessage(INetLinker linker, CoinChangedMessage message)
		{
			GameWorld.Instance.OnCoinChangeMessage(message);
		}
		
		static void OnVIPChangedMessage(INetLinker linker, VIPChangedMessage message)
		{
			GameWorld.Instance.OnVIPChangedMessage(message);
		}
		
		static void OnTakeProductsResponse(INetLinker linker, TakeProductsResponse message)
		{
			GameWorld.Instance.AcquireMessage(TakeProductsResponse.Descriptor);
			// The panel is shown first and then refreshed with the received product list.
			UIManager.Show("ShopPanel");
			UIManager.Refresh("ShopPanel", message);
		}
		
		static void OnPayProductResponse(INetLinker linker, PayProductResponse message)
		{
            UIManager.Command(
                "ShopPanel",
                new UIRequestGroup("PayResponse"),
                message);
        }

		static void OnPayProductResult(INetLinker linker, PayProductResult message)
		{
			GameWorld.Instance.AcquireMessage(PayProductResult.Descriptor);
			// Payment results use the same "PayResponse" request group as PayProductResponse, so
			// ShopPanel receives both message types through one command.
			UIManager.Command(
                "ShopPanel",
                new UIRequestGroup("PayResponse"),
                message);
		}
	}
}
