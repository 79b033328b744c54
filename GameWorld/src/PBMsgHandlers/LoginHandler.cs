/*
 * Forwards login-related network responses to the game world: OnPBMsgRegister binds notice, login
 * and logout responses to static handlers, and each handler ignores the linker and calls the
 * matching GameWorld.Instance method.
 */
using GameCommon;
using GameCommon.Helpers;
using GameCommon.Net;
using GameProtocol.Protocols;
using UISystem;
using UnityEngine;

namespace GameWorld.PBMsgHandlers
{
	/// <summary>
	/// 登录消息处理类
	/// </summary>
	public class LoginHandler
	{
		/// <summary>
		/// 注册登录相关消息
		/// </summary>
		/// <returns></returns>
		[PBMsgRegister]
		static void OnPBMsgRegister()
		{
			PBHelper.Register<TakeNoticeResponse>(OnTakeNoticeResponse);
            PBHelper.Register<LoginResponse>(OnLoginResponse);
			PBHelper.Register<LogoutResponse>(OnLogoutResponse);
		}


		static void OnTakeNoticeResponse(INetLinker linker, TakeNoticeResponse response)
		{
			GameWorld.Instance.OnTakeNotice(response);
        }

		static void OnLoginResponse(INetLinker linker, LoginResponse response)
		{
			GameWorld.Instance.OnLogin(response);
		}

		static void OnLogoutResponse(INetLinker linker, LogoutResponse response)
		{
			Debug.Log("---------->>> OnLogoutResponse");
			// The logout is written to the Unity console before GameWorld handles it.
			GameWorld.Instance.OnLogout(response);
		}
	}
}
