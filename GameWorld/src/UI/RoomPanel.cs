/*
 * Drives the in-room screen of a four-seat card game in which each player splits 13 cards into a
 * 3-card head, a 5-card middle and a 5-card last row. OnRefreshing builds the room from the
 * request data, and server events then arrive through OnCommanding as a command string plus a
 * payload. The RoomState field moves from dealing (PutCard) through waiting to the reveal
 * (Compare), where the BeginEqualCard coroutine reveals rows, plays shoot animations and fills the
 * summaries. Seats are found by player id or by seat id inside seatList, whose order InitSeat
 * fixes and GetRealSeat relies on. Voice chat goes out as "#length#url" chat text and comes back
 * through OnChatMessage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Core;
using Google.Protobuf.Collections;
using CoreFoundation;
using CoreFoundation.Inputs;
using CoreFoundation.Utilities;
using UISystem;
using GameProtocol;
using GameProtocol.Protocols;
using GameCommon.Common;
using GameWorld.Object;
using GameWorld.UI.Animation;
using GameWorld.UI.Elements;
using GameWorld.Utilities;

namespace GameWorld.UI
{
	/// <summary>
	/// The panel keeps a static reference to its latest prepared instance, so DefaultIcon and
	/// GetPlayerInfo only work after OnPrepared has run.
	/// </summary>
	public sealed class RoomPanel : UIPanel
	{
		/// <summary>
		/// Room phases, in the order the handlers move through them: preparing, arranging cards,
		/// waiting for the reveal, revealing, and finished after the last round.
		/// </summary>
		public enum RoomState
		{
			Parper,
			PutCard,
			WaittingCompare,
			Compare,
			End
		}

		#region fields
		[SerializeField]
		private Texture2D defaultIcon = null;
		[SerializeField]
		private Text roomNumberText = null;
		[SerializeField]
		private Text roomRoundText = null;
		[SerializeField]
		private Text ModeJokerText = null;
		[SerializeField]
		private Text ModeMoreColorText = null;
		[SerializeField]
		private Text ModeHeadExText = null;
		[SerializeField]
		private Text ModeSpecialText = null;
		[SerializeField]
		private Image horseCardImage = null;
		[SerializeField]
		private VoiceComponent voice = null;
		[SerializeField]
		private PlayerInfoElement leftSeat = null;
		[SerializeField]
		private PlayerInfoElement topSeat = null;
		[SerializeField]
		private PlayerInfoElement rightSeat = null;
		[SerializeField]
		private PlayerInfoElement bottomSeat = null;
		[SerializeField]
		private PlayerInfoPopupElement playerInfoPopup = null;
		[SerializeField]
		private BeginAnimation beginAnim = null;
		[SerializeField]
		private ShootAniamtion shootAnim = null;
		[SerializeField]
		private AllGrandSlamAnimation allGrandSlamAnim = null;
		[SerializeField]
		private LeaveRoomMsgElement msgElement = null;
		[SerializeField]
		private GameObject invitationBtnGo = null;
		[SerializeField]
		private Button invitationBtn = null;
		[SerializeField]
		private ABSAnimationComponent beginEqualAnim = null;
		[SerializeField]
		private PutCardElement putCardElement;
		[SerializeField]
		private SummaryElement summaryElement = null;
		[SerializeField]
		private SummaryReportElement summaryReportElement = null;

		/// <summary>
		/// Seats in server-relative order, built by InitSeat: bottom (the local player) first, then
		/// left/top/right as the player count allows. GetRealSeat indexes into it, so the order
		/// must match.
		/// </summary>
		private List<PlayerInfoElement> seatList;
		private Canvas canvas;
		private RoomData roomData = null;
		private int curRound = 0;//当前局数序号
		/// <summary>
		/// Reveal queues that ParseCard fills for one round and BeginEqualCard plays back in order.
		/// The first three hold the normal rows and the last holds players with a special whole
		/// hand.
		/// </summary>
		private List<EqualResultItemElement> headEqualList = new List<EqualResultItemElement>();
		private List<EqualResultItemElement> midEqualList = new List<EqualResultItemElement>();
		private List<EqualResultItemElement> lastEqualList = new List<EqualResultItemElement>();
		private List<EqualResultElement> specialEqualList = new List<EqualResultElement>();
		/// <summary>
		/// Delay between individual reveals, set by BeginEqualCard: 0.8 s when animated and 0 when
		/// the reveal is instant.
		/// </summary>
		private float waitTime = 2f;
		/// <summary>
		/// Current phase. It decides the exit dialog text, whether a repeated begin-round message
		/// replays the deal, and whether an end-round message animates or is ignored.
		/// </summary>
		private RoomState state = RoomState.Parper;
		private bool recordingVoice = false;
		/// <summary>
		/// Holds the end-round message while its reveal coroutine runs, and is cleared at the end
		/// of that coroutine.
		/// </summary>
		private EndRoundMessage endRoundMessage;
		/// <summary>
		/// Handle of the running reveal coroutine. A non-null value tells OnEndRoundMessage that a
		/// reveal is still in progress.
		/// </summary>
		private Coroutine equalCardCoroutine;
		/// <summary>
		/// Set in OnPrepared and read by the static accessors below.
		/// </summary>
		private static RoomPanel instance = null;
		public static Texture2D DefaultIcon { get { return instance.defaultIcon; } }

		private static string[] quickMsgs = new string[]{
			"来啊，互相伤害啊！",
			"快点吧，我等得花儿都谢了！",
			"你拿铁丝上网呢吧？网速这么慢！",
			"我A尖一对冲，你自己看着办！",
			"城市套路深，我要回农村！",
			"这把双兔兔，看我怎么收拾你！",
			"大爷，放过我吧，轮车开的累死了！",
			"君子报仇下局不晚，这局暂且放过你！",
			"你丫的牌配得实在太帅了！",
			"我有一百种办法赢你，而你却无可奈何！",
			"青山不改，绿水长流，明日再战！",
			"不要走，决战到天亮！"
		};
		#endregion

		#region ui events
		/// <summary>
		/// Static lookup by player id. It uses the long overload of GetSeatElement, so it only
		/// finds seats that are active and hold that player.
		/// </summary>
		public static RoomPlayerInfo GetPlayerInfo(long playerId)
		{
			PlayerInfoElement element = instance.GetSeatElement(playerId);
			if(element == null)
			{
				return null;
			}
			return element.PlayerInfo;
		}

		public void OnSettingButtonClicked()
		{
			UIManager.Show("SettingPanel");
		}

		public void OnExitButtonClicked()
		{
      // Both branches confirm through RequestLeaveRoom. Only the wording changes: in Parper or End
      // the exit is direct, while during play the text describes a negotiated exit that needs more
      // than half of the players to agree.
      GameWorld.audioManager.PlayAudio((int)PlayerCommand.FLIPPAI, true);

			MessageBoxData boxData = new MessageBoxData();
			if (state == RoomState.Parper || state == RoomState.End)
			{
				boxData.message = "是否确定退出房间？";
        boxData.enterName = "确定";
			}
			else
			{
				boxData.message = "您在申请协商退出，如果超过半数玩家同意，游戏将结束。";
        boxData.enterName = "协商离开";
			}
      boxData.enterHandler = (element, arg2) => {
        element.HideMessage();
        GameServer.Instance.RequestLeaveRoom();
      };
			boxData.cancelName = "取消";
			boxData.cancelHandler = (element, arg2) => {
				element.HideMessage();
			};
			GameWorld.Instance.ShowMessage(boxData);
		}

		public void OnChatButtonClicked()
		{
			UIManager.Show("ChatPanel");
		}

		public void OnVoiceButtonClicked()
		{
		}

    /// <summary>
    /// Builds the invite text from the room rules and hands it to the platform SDK's
    /// "inviteFriends" command. A false return is treated as the sharing app being unavailable.
    /// </summary>
    public void OnInviteFriendsClicked()
		{
      if (roomData == null)
        return;
			string peopleCount = string.Empty;
			// Every count other than 2 or 3 is labelled as four players.
			if (roomData.PeopleCount == 2)
			{
				peopleCount = "二";
			}
			else if(roomData.PeopleCount == 3)
			{
				peopleCount = "三";
			}
			else
			{
				peopleCount = "四";
			}
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("房号【{0}】 ", roomData.RoomID);
			if (roomData.IsAA)
			{
				sb.Append("AA，");
			}
			sb.AppendFormat("{0}局\n",roomData.RoundCount);
			if (roomData.Horse != 0)
			{
				sb.Append("带马牌，");
			}
			if (roomData.Joker)
			{
				sb.Append("带大小王，");
			}
			if (roomData.MoreColor)
			{
				sb.Append("多一色，");
			}
			if (roomData.SpecialCard)
			{
				sb.Append("带特殊牌，");
			}
			if (roomData.HeadEx)
			{
				sb.Append("头道金花顺子，");
			}
			// The plain-mode tag is added only when none of the five rule flags above is set, so
			// the description never lists both.
			if (!roomData.HeadEx && !roomData.SpecialCard && !roomData.MoreColor && !roomData.Joker && roomData.Horse == 0)
			{
				sb.Append("普通玩法，");
			}
			sb.Append("就等你的加入！");

			Dictionary<string,string> argMap = new Dictionary<string, string>();
			// The link comes from the HomeUrl app argument and the title embeds the player-count
			// word chosen above.
			argMap.Add("url",App.GetAppArg("HomeUrl"));
			argMap.Add("title",string.Format("江南十三水【{0}人场】", peopleCount));
			argMap.Add("desc",sb.ToString());
			
			bool result = PlatformSDKManager.Command("inviteFriends", argMap, null);
			if (!result)
			{
				MessageBoxData msgData = new MessageBoxData();
				msgData.message = "邀请失败，你没有安装微信！";
				msgData.enterName = "确认";
				msgData.enterHandler = (element, arg2) => {
					element.HideMessage();
				};
				GameWorld.Instance.ShowMessage(msgData);
			}
		}

		public void OnShareGameResultClicked()
		{
			StartCoroutine(CaptureScreen());
		}

		/// <summary>
		/// Saves the current screen to a fixed PNG in the temporary cache and passes its path to
		/// the platform "shareGameResult" command.
		/// </summary>
		public IEnumerator CaptureScreen()
		{
			string ssname = "Screenshot.png";	
			string sspath = Path.Combine(Application.temporaryCachePath, ssname);

			// An older screenshot of the same name is removed first, so the shared file is always
			// this capture.
			if (File.Exists(sspath))
			{
				File.Delete(sspath);
				Debug.Log(ssname + " deleted first!");
			}

			// ReadPixels copies from the current render target, so the coroutine waits until the
			// frame has finished rendering before it reads the screen.
			yield return new WaitForEndOfFrame();

			// Full-screen RGB24 texture without mipmaps. It is destroyed right after encoding
			// because only the PNG bytes are kept.
			Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			texture.Apply();
			yield return 0;

			byte[] bytes = texture.EncodeToPNG();
			Destroy(texture);
			File.WriteAllBytes(sspath, bytes);
			Debug.Log("Screenshot saved: " + sspath);

			Dictionary<string,string> argMap = new Dictionary<string, string>();
			argMap.Add("path",sspath);
	
			bool result = PlatformSDKManager.Command("shareGameResult", argMap, null);
			if (!result)
			{
				MessageBoxData msgData = new MessageBoxData();
				msgData.message = "分享失败，你没有安装微信！";
				msgData.enterName = "确认";
				msgData.enterHandler = (element, arg2) => {
					element.HideMessage();
				};
				GameWorld.Instance.ShowMessage(msgData);
			}
		}
		#endregion

		#region protected methods
		/// <summary>
		/// Runs once when the panel is prepared. It registers the voice SDK callbacks, sets a
		/// 50-pixel sliding threshold used by OnVoiceSliding, publishes the static instance and
		/// shows the invite button only when a ChannelName app argument exists.
		/// </summary>
		protected override bool OnPrepared()
		{
			VoiceProxy.MsgCompleteCallback = OnVoiceCompleted;
			VoiceProxy.AudioIMInfoCallback = OnVoiceCallBack;

			InputManager.SlidingMinPixel = 50;
			InputManager.Sliding += OnVoiceSliding;

			//生成实例
			instance = this;
			canvas = gameObject.GetComponent<Canvas>();
			// No channel name means there is no platform to invite through, so the invite button
			// stays hidden.
			if(string.IsNullOrEmpty(App.GetAppArg("ChannelName")))
			{
				invitationBtnGo.SetActive(false);
			}
			else
			{
				invitationBtnGo.SetActive(true);
			}

			return base.OnPrepared();
		}

		//1.如果是创建房间进入的，显示房间号，局数
		//2.如果是加入房间进入的，显示房间号，局数，同时显示已经在这个房间的玩家
		protected override void OnRefreshing()
		{
			base.OnRefreshing();

			//获取房间数据
			roomData = requestDataArray[0] as RoomData;
			// The request data is positional: [0] room settings, [1] the local player's server
			// seat id, and [2] the enter-room response with the players and states already
			// present.
			int localPlayerSeatId = Convert.ToInt32(requestDataArray[1]);
			EnterRoomResponse response = requestDataArray[2] as EnterRoomResponse;
			//填充房间信息区域
			roomNumberText.text = string.Format("房号：{0}", roomData.RoomID);
			// Every room opens at round 0 of RoundCount. OnBeginRoundMessage then shows Index+1.
			roomRoundText.text = string.Format("局数：{0}/{1}局", 0, roomData.RoundCount);
			ModeSpecialText.gameObject.SetActive(roomData.SpecialCard);
			ModeJokerText.gameObject.SetActive(roomData.Joker);
			ModeHeadExText.gameObject.SetActive(roomData.HeadEx);
			ModeMoreColorText.gameObject.SetActive(roomData.MoreColor);

			RectTransform contentTrans = roomNumberText.transform.parent as RectTransform;
			// The mode labels were just switched on or off, so the layout is rebuilt now.
			// Otherwise sizeDelta below would still hold the old height and the horse card would
			// sit in the wrong place.
			LayoutRebuilder.ForceRebuildLayoutImmediate(contentTrans);

			if (roomData.Horse == 0)
			{
				horseCardImage.gameObject.SetActive(false);
			}
			else
			{
				// Horse packs the suit in the high nibble and the value in the low nibble. The
				// card asset name is (suit+1) followed by a two-digit value, so 0x2A gives suit 2,
				// value 10 and the name "310".
				int horseType = (roomData.Horse >> 4) & 0x0F;
				int horseValue = roomData.Horse & 0x0F;
				string cardName = (horseType + 1).ToString() + horseValue.ToString("00");
				Sprite cardImage = CardAssets.LoadCard(cardName);  
				horseCardImage.sprite = cardImage;
				Vector3 pos = horseCardImage.transform.localPosition;
				// Places the horse card 20 units below the bottom of the rebuilt info block.
				pos.y = -(contentTrans.sizeDelta.y+20);
				horseCardImage.transform.localPosition = pos;
				horseCardImage.gameObject.SetActive(true);
			}

			//填充玩家数据
			InitSeat(roomData.PeopleCount);
			for (int i = 0; i < response.Players.Count; i++)
			{
				RoomPlayerInfo info = response.Players[i];
				//加载玩家头像
				Texture2D texture = null;
				// Avatars download synchronously: the loop polls the request until it is done. On
				// any error the seat is filled with a null texture.
				if (!string.IsNullOrEmpty(info.Icon))
				{
					WWW www = new WWW(info.Icon);
					while (!www.isDone)
					{
						Thread.Sleep(10);
					}
					texture = string.IsNullOrEmpty(www.error) ? www.texture : null;
					www.Dispose();
				}
				//填充数据
				PlayerInfoElement element = GetRealSeat(localPlayerSeatId, info.SeatId);
				if (element == null) continue;
				element.FillData(info, texture);
			}

			// States are keyed by player id, so they can only be applied after FillData has
			// attached a player to each seat.
			foreach (var item in response.States)
			{
				PlayerInfoElement element = GetSeatElement(item.Key);
				if (element == null) continue;
				element.ChangeState(item.Value);
			}

			putCardElement.HideElement(false);
			summaryElement.HideElement();
			summaryElement.IsInitPlayer = false;
			summaryReportElement.HideElement();
			summaryReportElement.IsInitPlayer = false;
			msgElement.HideElement();
			beginAnim.HideElement();
      if (playerInfoPopup != null)
        playerInfoPopup.HideElement();
			invitationBtn.gameObject.SetActive(true);
			// Stopping every coroutine here ends any deal, reveal or screenshot coroutine left
			// over from a previous room, and state is reset to the preparing phase.
			StopAllCoroutines();
			state = RoomState.Parper;
		}

		/// <summary>
		/// Dispatches server events. requestDataArray[0] is the command name and [1] onward is its
		/// payload. Unknown commands are ignored.
		/// </summary>
		protected override void OnCommanding()
		{
			string command = requestDataArray[0] as string;
			Debug.LogFormat("OnCommmanding: {0}", command);
			switch(command)
			{
				case "JoinRoom":
					{
						// Same placement as in OnRefreshing: [1] is the local seat id and [2] the
						// joining player, whose avatar downloads synchronously.
						int localPlayerSeatId = Convert.ToInt32(requestDataArray[1]);
						RoomPlayerInfo info = requestDataArray[2] as RoomPlayerInfo;
						//加载玩家头像
						Texture2D texture = null;
						if (!string.IsNullOrEmpty(info.Icon))
						{
							WWW www = new WWW(info.Icon);
							while (!www.isDone)
							{
								Thread.Sleep(10);
							}
							texture = string.IsNullOrEmpty(www.error) ? www.texture : null;
							www.Dispose();
						}
						//填充数据
						PlayerInfoElement element = GetRealSeat(localPlayerSeatId, info.SeatId);
						if (element == null) break;
						element.FillData(info, texture);
					}
					break;
				case "LeaveRoom":
					OnLeaveRoom(requestDataArray[1] as LeaveRoomResponse);
					break;
				case "playerState":
					{
						RoomPlayerStateMessage response = requestDataArray[1] as RoomPlayerStateMessage;
						foreach (var item in response.PlayerStates)
						{
							PlayerInfoElement element = GetSeatElement(item.Key);
							if (element == null) continue;
							element.ChangeState(item.Value);
						}
					}
					break;
				case "beginRound":
					// Inviting stops once the first round starts.
					invitationBtn.gameObject.SetActive(false);
					OnBeginRoundMessage(requestDataArray[1] as BeginRoundMessage);
					break;
				case "confirmMsg":
					OnConfirmRoundMessage(requestDataArray[1] as ConfirmRoundMessage);
					break;
				case "confirmRsp":
					OnConfirmRoundResponse(requestDataArray[1] as ConfirmRoundResponse);
					break;
				case "endRound":
					OnEndRoundMessage(requestDataArray[1] as EndRoundMessage);
					break;
				case "readyRound":
					OnReadyRoundResponse(requestDataArray[1] as ReadyRoundResponse);
					break;
				case "dismissRoomMessage":
					OnDismissRoomMessage(requestDataArray[1] as DismissRoomMessage);
					break;
				case "endGame":
					OnEndGameMessage(requestDataArray[1] as EndGameMessage);
					break;
				case "chat":
					OnChatMessage(requestDataArray[1] as ChatContentMessage);
					break;
			}
		}

		protected override void OnHiding()
		{
			base.OnHiding();

			// Chat history is cleared and the chat panel closed, so the next room starts with an
			// empty chat.
			UIManager.Command("ChatPanel", "clear");
			UIManager.Hide("ChatPanel");
		}

		protected override void OnShowing()
		{
			base.OnShowing();

			// Repeats the horse-card offset from OnRefreshing on every show, so the card follows
			// the current height of the info block.
			if (horseCardImage.gameObject.activeSelf)
			{
				RectTransform contentTrans = roomNumberText.transform.parent as RectTransform;
				LayoutRebuilder.ForceRebuildLayoutImmediate(contentTrans);
				Vector3 pos = horseCardImage.transform.localPosition;
				pos.y = -(contentTrans.sizeDelta.y + 20);
				horseCardImage.transform.localPosition = pos;
			}
		}
		#endregion

		#region private methods
		private void CleanPlayerInfoData(int localPlayerSeatId, int seatId)
		{
            PlayerInfoElement element = GetRealSeat(localPlayerSeatId, seatId);
			if (element == null) return;

            element.ShowEmpty();
		}

		/// <summary>
		/// Maps a server seat to a screen seat relative to the local player. For example, with 4
		/// seats, local seat 1 and seat 2: (1 - 2 + 4) % 4 = 3, which gives seatList[3], the right
		/// seat. The local player's own seat always maps to index 0, the bottom seat.
		/// </summary>
		private PlayerInfoElement GetRealSeat(int localPlayerSeatId, int seatId)
		{
            int count = seatList.Count;
            int realSeat = (localPlayerSeatId - seatId + count) % count;

            if (realSeat >= count)
            {
                return null;
            }
            return seatList[realSeat];
		}

		/// <summary>
		/// Rebuilds seatList for the player count: bottom plus top for 2, bottom/left/right for 3,
		/// and all four for 4. Unused seats are hidden. Any other count leaves only the bottom
		/// seat.
		/// </summary>
		private void InitSeat(int playerCount)
		{
			seatList = new List<PlayerInfoElement>();
			seatList.Add(bottomSeat);
			switch (playerCount)
			{
				case 2:
					seatList.Add(topSeat);
					leftSeat.HideElement();
					rightSeat.HideElement();
					break;
				case 3:
					seatList.Add(leftSeat);
					seatList.Add(rightSeat);
					topSeat.HideElement();
					break;
				case 4:
					seatList.Add(leftSeat);
					seatList.Add(topSeat);
					seatList.Add(rightSeat);
					break;
				default:
					break;
			}

			// Every used seat starts empty, and clicking its head opens the info popup when one is
			// assigned.
			for (int i = 0; i < seatList.Count; i++)
			{
				seatList[i].ShowEmpty();
				seatList[i].onHeadClickHandler = (elem) => {
					if(playerInfoPopup != null)
						playerInfoPopup.ShowElement(elem);
				};
			}
		}

		/// <summary>
		/// Starts a round. Message.Index is zero-based, so Index 0 is shown as round 1.
		/// </summary>
		private void OnBeginRoundMessage(BeginRoundMessage message)
		{
			curRound = message.Index + 1;
			roomRoundText.text = string.Format("局数：{0}/{1}局", curRound, roomData.RoundCount);

			bool confirmed;
			// The local player is already marked as confirmed, which means the client reconnected
			// after arranging. It skips the deal and just restores each player's confirmation flag
			// and score.
			if (message.Confirms.TryGetValue(GameWorld.localPlayer.ID, out confirmed) && confirmed)
			{
				state = RoomState.WaittingCompare;

				//牌已经确认过啦,再次连接进来
				var iter = message.Confirms.GetEnumerator();
				while (iter.MoveNext())
				{
					PlayerInfoElement elem = GetSeatElement(iter.Current.Key);
					elem.ShowPutComplete(iter.Current.Value);
          elem.UpdateSource(message.Scores[iter.Current.Key]);
				}

				return;
			}

			//检查手牌是否突然发生改变
			if (state == RoomState.PutCard)
			{
				var sameHand = putCardElement.IsSameHand(message.CardData.Mask1, message.CardData.Mask2);
				if (sameHand)
				{
					//牌没有变化则过滤发牌动画
					return;
				}
			}

			state = RoomState.PutCard;

      GameWorld.audioManager.PlayAudio(1, true);
			// The hand is filled only after the opening animation finishes, and SendCard then
			// shows the arranging UI.
			beginAnim.Play(() => {
				if(putCardElement != null)
					putCardElement.FillData(message.CardData, canvas);
				StartCoroutine(SendCard(message.Scores));
			});
		}

		/// <summary>
		/// Plays the per-seat dealing effect and refreshes every seat's score from the map keyed by
		/// player id, then waits 1.5 s before showing the card-arranging element.
		/// </summary>
		private IEnumerator SendCard(MapField<long, int> scores)
		{
			for (int i = 0; i < seatList.Count; i++)
			{
				PlayerInfoElement elem = seatList[i];
				elem.SendCard(null);
        elem.UpdateSource(scores[elem.PlayerInfo.PlayerId]);
			}
			yield return new WaitForSeconds(1.5f);
			if(putCardElement != null)
				putCardElement.ShowElement();
		}

		/// <summary>
		/// Other players' confirmation flags are shown here. The local player is skipped because
		/// OnConfirmRoundResponse handles its own confirmation.
		/// </summary>
		private void OnConfirmRoundMessage(ConfirmRoundMessage message)
		{
			foreach (var key in message.Confirms.Keys)
			{
				if (GameWorld.Instance.IsLocalPlayer(key))
				{
					continue;
				}
				PlayerInfoElement element = GetSeatElement(key);
				if (element == null)
				{
					continue;
				}
				element.ShowPutComplete(message.Confirms[key]);
			}
		}

		private void OnConfirmRoundResponse(ConfirmRoundResponse message)
		{
			// Rejected arrangements get a dialog whose enter button name is empty, leaving only
			// the confirm (cancel) button. The state stays PutCard so the player can rearrange.
			if (message.Result == ConfirmRoundResponse.Types.Result.Head2FootError)
			{
				MessageBoxData boxData = new MessageBoxData();
				boxData.message = "头道必须小于中道，中道必须小于尾道！";
				boxData.enterName = string.Empty;
				boxData.cancelName = "确认";
				GameWorld.Instance.ShowMessage(boxData);
			}
			else if (message.Result == ConfirmRoundResponse.Types.Result.SpecialError)
			{
				MessageBoxData boxData = new MessageBoxData();
				boxData.message = "特殊牌确认失败，你的牌不是特殊牌！";
				boxData.enterName = string.Empty;
				boxData.cancelName = "确认";
				GameWorld.Instance.ShowMessage(boxData);
			}
			else if (message.Result == ConfirmRoundResponse.Types.Result.Succeed)
			{
				if (putCardElement != null)
					putCardElement.HideElement(true);
				// On success the local bottom seat is marked complete and the panel waits for the
				// server's end-round message.
				bottomSeat.ShowPutComplete(true);
				state = RoomState.WaittingCompare;
			}
		}

		/// <summary>
		/// Expands one player's result for the reveal. The packed clearing value is decoded against
		/// the player count and the 13 cards are taken from the two masks. The cards are then
		/// queued either as three rows or as one special hand.
		/// </summary>
		private void ParseCard(PlayerInfoElement elem, PlayerCardData data, long clearingInfo)
		{
			ClearingInfo clrInfo = ClearingInfo.Form(clearingInfo, roomData.PeopleCount);
			Debug.Log(clrInfo.allGrandSlam);
			List<byte> cardList = CardHelper.ExtractCardList(data.Mask1, data.Mask2);
			elem.ShowEqual(clrInfo.grandSlamDict, clrInfo.allGrandSlam);
			EqualResultElement result = elem.ResultElement;
			if (clrInfo.fullType == FullCardType.Unknown)
			{
				result.ShowElement();
				// Normal hands are split by position: cards 0–2 form the head, 3–7 the middle and
				// 8–12 the last row. The card list must therefore hold at least 13 cards.
				List<byte> headCards = cardList.GetRange(0, 3);
				EqualResultItemElement item = result.HeadItem;
				item.FillData(headCards, clrInfo.headType, clrInfo.headWeight, elem.PlayerInfo.Male);
				headEqualList.Add(item);

				List<byte> midCards = cardList.GetRange(3, 5);
				item = result.MidItem;
				item.FillData(midCards, clrInfo.middleType, clrInfo.middleWeight, elem.PlayerInfo.Male);
				midEqualList.Add(item);

				List<byte> footCards = cardList.GetRange(8, 5);
				item = result.LastItem;
				item.FillData(footCards, clrInfo.footType, clrInfo.footWeight, elem.PlayerInfo.Male);
				lastEqualList.Add(item);
			}
			else
			{
				result.ShowSpecialElement(clrInfo.fullType, cardList, elem.PlayerInfo.Male);
				specialEqualList.Add(result);
			}
		}

		private void OnEndRoundMessage(EndRoundMessage message)
		{
			// An end-round message that arrives while a reveal is already running is dropped.
			if (state == RoomState.Compare)
			{
				return;
			}
			invitationBtn.gameObject.SetActive(false);

			bool showAnim = true;
			// The reveal is animated only after a normal wait. After a reconnect or any other
			// state it runs instantly with no delay.
			if (state != RoomState.WaittingCompare)
			{
				showAnim = false;
			}
			state = RoomState.Compare;

			endRoundMessage = message;
			// The four reveal lists are rebuilt from scratch for each round. ParseCard appends to
			// them, so stale items would otherwise be shown again.
			headEqualList.Clear();
			midEqualList.Clear();
			lastEqualList.Clear();
			specialEqualList.Clear();

			var iter = message.CardDatas.GetEnumerator();
			while (iter.MoveNext())
			{
				PlayerInfoElement elem = GetSeatElement(iter.Current.Key);
				// Round scores are stored before sorting because BeginEqualCard later orders seats
				// by RoundSource.
				elem.UpdateRoundSource(message.RoundScores[iter.Current.Key]);
				ParseCard(elem, iter.Current.Value, message.ClearingInfos[iter.Current.Key]);
			}

			// Each row queue is sorted by ascending weight, so the weakest row is revealed first
			// and the strongest last.
			headEqualList.Sort((x, y) =>
			{
				return x.Weight.CompareTo(y.Weight);
			});
			midEqualList.Sort((x, y) =>
			{
				return x.Weight.CompareTo(y.Weight);
			});
			lastEqualList.Sort((x, y) =>
			{
				return x.Weight.CompareTo(y.Weight);
			});

			// StopAllCoroutines ends every coroutine on this panel, not only the previous reveal,
			// before the new reveal starts.
			if(equalCardCoroutine != null)
			{
				StopAllCoroutines();
			}

			equalCardCoroutine = StartCoroutine(BeginEqualCard(message, showAnim));
		}

		/// <summary>
		/// Plays the reveal for one round, then fills the round summary. At the final round it
		/// switches to End and chains into the full report.
		/// </summary>
		IEnumerator BeginEqualCard(EndRoundMessage message, bool showAnim)
		{
			if (showAnim)
			{
        GameWorld.audioManager.PlayAudio(18, GameWorld.localPlayer.Male ? 1 : 0);
        if (beginEqualAnim != null)
        {
          beginEqualAnim.gameObject.SetActive(true);
          beginEqualAnim.tween.Restart(true);
        }
        waitTime = 0.8f;
        yield return new WaitForSeconds(1.5f);
			}
			else
			{
				waitTime = 0.0f;
				// WaitForSeconds(0) still yields at least one frame per item, so an instant reveal
				// spreads over a few frames.
				showAnim = false;
			}
			Debug.Log("===BeginEqualCard====");
			// Rows are revealed row by row across all players (every head, then every middle, then
			// every last row), and special hands come after them.
			for (int i = 0; i < headEqualList.Count; i++)
			{
				headEqualList[i].ShowElement(showAnim);
				yield return new WaitForSeconds(waitTime);
			}

			for (int i = 0; i < midEqualList.Count; i++)
			{
				midEqualList[i].ShowElement(showAnim);
				yield return new WaitForSeconds(waitTime);
			}

			for (int i = 0; i < lastEqualList.Count; i++)
			{
				lastEqualList[i].ShowElement(showAnim);
				yield return new WaitForSeconds(waitTime);
			}

			for (int i = 0; i < specialEqualList.Count; i++)
			{
				specialEqualList[i].ShowSpecialCard(showAnim);
				yield return new WaitForSeconds(waitTime);
			}
			// A copy of the seats sorted by round score, highest first, so the order of seatList
			// is not changed.
			List<PlayerInfoElement> tempSeatList = new List<PlayerInfoElement>(seatList);
			tempSeatList.Sort((a,b)=> {
				return b.RoundSource.CompareTo(a.RoundSource);
			});
			if (showAnim)
			{
				bool allGrandSlam = false;
				int beginIndex = tempSeatList.Count - 1;
				// Walks from the lowest round score upward, and each player fires at every
				// opponent its grand-slam map marks as true.
				for (int i = beginIndex; i >= 0; i--)
				{
					var elem = tempSeatList[i];
					if (elem.AllGrandSlam)
					{
						allGrandSlam = true;
					}
					Debug.LogFormat("AllGrandSlam: {0}", elem.AllGrandSlam);
					var iter = elem.GrandSlamDict.GetEnumerator();
					while (iter.MoveNext())
					{
						if (!iter.Current.Value)
						{
							continue;
						}

						// A map entry for the player's own seat is skipped.
						if(iter.Current.Key == elem.PlayerInfo.SeatId)
						{
							continue;
						}

						PlayerInfoElement target = GetSeatElement(iter.Current.Key);
						ShootAniamtion.DicType dicType;

						// Chooses the shot direction from the shooter's and target's screen seats.
						// Any pairing not listed falls back to Bottom_Top.
						if (elem.SeatType == SeatEnum.Bottom)
						{
							if (target.SeatType == SeatEnum.Left)
							{
								dicType = ShootAniamtion.DicType.Bottom_Left;
							}
							else if (target.SeatType == SeatEnum.Right)
							{
								dicType = ShootAniamtion.DicType.Bottom_Right;
							}
							else
							{
								dicType = ShootAniamtion.DicType.Bottom_Top;
							}
						}
						else if (elem.SeatType == SeatEnum.Right)
						{
							if (target.SeatType == SeatEnum.Left)
							{
								dicType = ShootAniamtion.DicType.Right_Left;
							}
							else if (target.SeatType == SeatEnum.Top)
							{
								dicType = ShootAniamtion.DicType.Right_Top;
							}
							else
							{
								dicType = ShootAniamtion.DicType.Right_Bottom;
							}
						}
						else if (elem.SeatType == SeatEnum.Left)
						{
							if (target.SeatType == SeatEnum.Bottom)
							{
								dicType = ShootAniamtion.DicType.Left_Bottom;
							}
							else if (target.SeatType == SeatEnum.Right)
							{
								dicType = ShootAniamtion.DicType.Left_TRight;
							}
							else
							{
								dicType = ShootAniamtion.DicType.Left_Top;
							}
						}
						else if (elem.SeatType == SeatEnum.Top)
						{
							if (target.SeatType == SeatEnum.Bottom)
							{
								dicType = ShootAniamtion.DicType.Top_Bottom;
							}
							else if (target.SeatType == SeatEnum.Left)
							{
								dicType = ShootAniamtion.DicType.Top_Left;
							}
							else
							{
								dicType = ShootAniamtion.DicType.Top_Right;
							}
						}
						else
						{
							dicType = ShootAniamtion.DicType.Bottom_Top;
						}
						StartCoroutine(shootAnim.PlayerAnimation(elem.ResultElement.gameObject.transform.position, target.ResultElement.gameObject.transform.position, dicType, elem.PlayerInfo.Male ? 1 : 0));
						// Each shot gets 1.5 s before the next one starts, so the shots play one
						// after another.
						yield return new WaitForSeconds(1.5f);
					}
				}
				// If any player hit everyone, a 3.5 s full-screen animation plays. Otherwise there
				// is a short 0.9 s pause before the summary.
				if (allGrandSlam)
				{
					GameWorld.audioManager.PlayAudio(20, false);
					allGrandSlamAnim.Play();
					yield return new WaitForSeconds(3.5f);
					allGrandSlamAnim.Stop();
					yield return 0;
				}
				else
				{
					yield return new WaitForSeconds(0.9f);
				}
			}

			int roundNumber = message.Index + 1;
			List<RoomPlayerInfo> players = new List<RoomPlayerInfo>();
			for (int i = 0; i < tempSeatList.Count; i++)
			{
				players.Add(tempSeatList[i].PlayerInfo);
			}
			summaryElement.InitPlayers(seatList);
			// Index+1 reaching RoundCount marks the last round. The report is filled only in the
			// summary's completion callback, so it appears after the round summary.
			if (roundNumber >= roomData.RoundCount)
			{
				state = RoomState.End;
				summaryReportElement.InitPlayers(seatList);
				summaryElement.FillData(roundNumber, message.RoundScores, (() => {
					summaryReportElement.FillData(roomData.RoomID, message.TotalScores, message.RoundTime, false);
				}));
			}
			else
			{
				summaryElement.FillData(roundNumber, message.RoundScores, null);
			}

			// Total scores are pushed only to active seats. The seat's player id must exist in
			// TotalScores.
			for (int i = 0; i < seatList.Count; i++)
			{
				PlayerInfoElement elem = seatList[i];
				if (!elem.ActiveSelf)
				{
					continue;
				}
				elem.UpdateSource(message.TotalScores[elem.PlayerInfo.PlayerId]);
			}
			// Clearing the handle marks the reveal as finished for the next OnEndRoundMessage.
			endRoundMessage = null;
			equalCardCoroutine = null;
		}

		/// <summary>
		/// Shows each player's ready flag. When the local player becomes ready, the round summary
		/// closes and every seat resets for the next deal.
		/// </summary>
		private void OnReadyRoundResponse(ReadyRoundResponse message)
		{
			foreach (var key in message.ReadyStates.Keys)
			{
				if (GameWorld.Instance.IsLocalPlayer(key))
				{
					if (message.ReadyStates[key])
					{
						summaryElement.HideElement();
						for (int i = 0; i < seatList.Count; i++)
						{
							seatList[i].Reset();
						}
					}
				}
				PlayerInfoElement element = GetSeatElement(key);
				element.ShowReady(message.ReadyStates[key]);
			}
		}

		/// <summary>
		/// Finds a seat by player id. Hidden seats are skipped even if they still hold player data.
		/// </summary>
		private PlayerInfoElement GetSeatElement(long id)
		{			
			for (int i = 0; i < seatList.Count; i++)
			{
				PlayerInfoElement seat = seatList[i];
				if (!seat.ActiveSelf)
				{
					continue;
				}

				if (seat.PlayerInfo == null || seat.PlayerInfo.PlayerId != id)
				{
					continue;
				}
				return seat;
			}

			return null;
		}

		/// <summary>
		/// Finds a seat by server seat id, including hidden seats. The overload is chosen by the
		/// argument type, long for player ids and int for seat ids.
		/// </summary>
		private PlayerInfoElement GetSeatElement(int id)
		{
			for (int i = 0; i < seatList.Count; i++)
			{
				PlayerInfoElement seat = seatList[i];
				if (seat.PlayerInfo == null)
				{
					continue;
				}
				if (seat.PlayerInfo.SeatId != id)
				{
					continue;
				}
				return seat;
			}

			return null;
		}

		/// <summary>
		/// Handles the leave result. Timeout and Dismissed show a dialog whose confirm returns to
		/// the main panel and clears the room. Left returns early without a dialog.
		/// </summary>
		private void OnLeaveRoom(LeaveRoomResponse response)
		{
			MessageBoxData boxData = new MessageBoxData();

			switch (response.Result)
			{
				case LeaveRoomResponse.Types.Result.Timeout:
					boxData.message = "房间长时间未开始游戏，已被系统自动解散！";
					boxData.enterName = "确定";
					boxData.enterHandler = (element, obj) =>
					{
						element.HideMessage();
						UIManager.Switch("MainPanel", "RoomPanel");
						GameWorld.gameRoom = null;
					};
					break;
				case LeaveRoomResponse.Types.Result.Left:
					{
						LocalPlayer player = GameWorld.localPlayer;
						// When the local player left, the panel switches at once. When someone
						// else left, only that seat is emptied.
						if (response.PlayerId == player.ID)
						{
							UIManager.Switch("MainPanel", "RoomPanel");
							GameWorld.gameRoom = null;
						}
						else
						{
							PlayerInfoElement elem = GetSeatElement(response.PlayerId);
							if (elem == null)
							{
								return;
							}
							elem.ShowEmpty();
						}
					}
					return;
				case LeaveRoomResponse.Types.Result.Dismissed:
					boxData.message = "房主解散了房间";
					boxData.enterName = "确定";
					boxData.enterHandler = (element, obj) =>
					{
						element.HideMessage();
						UIManager.Switch("MainPanel", "RoomPanel");
						GameWorld.gameRoom = null;
					};
					break;
			}
			GameWorld.Instance.ShowMessage(boxData);
		}

		/// <summary>
		/// Shows or updates the dismiss vote dialog. A failed vote closes the dialog and shows a
		/// notice instead.
		/// </summary>
		private void OnDismissRoomMessage(DismissRoomMessage response)
		{
			if (response.DismissFailed)
			{
				msgElement.HideElement();
				MessageBoxData boxData = new MessageBoxData();
				boxData.message = "未超过半数玩家同意退出，游戏继续！";
				boxData.enterName = "确定";
				boxData.cancelName = string.Empty;
				GameWorld.Instance.ShowMessage(boxData);
				return;
			}
			PlayerInfoElement elem = GetSeatElement(response.PlayerId);
			string subMsg = string.Format("玩家【{0}】 申请解散房间，请问是否同意？\r\n（超过5分钟未做选择，则默认同意）\r\n", elem.PlayerInfo.Nick);
			bool localWaiting = false;
			string stateMsg = string.Empty;
			var iter = response.States.GetEnumerator();
			// stateMsg grows by one line per player. The first pass opens the dialog, and later
			// passes rewrite its text, so after the last pass it lists every player.
			while (iter.MoveNext())
			{
				PlayerInfoElement info = GetSeatElement(iter.Current.Key);
				if (GameWorld.Instance.IsLocalPlayer(iter.Current.Key))
				{
					// The vote buttons stay enabled only while the local player's own state is
					// still waiting.
					localWaiting = iter.Current.Value == DismissRoomState.Waitting;
				}
				switch (iter.Current.Value)
				{
					case DismissRoomState.Confirmed:
						stateMsg += string.Format("[{0}] 同意了请求.\r\n", info.PlayerInfo.Nick);
						break;
					case DismissRoomState.Cancel:
						stateMsg += string.Format("[{0}] 拒绝了请求.\r\n", info.PlayerInfo.Nick);
						break;
					case DismissRoomState.Waitting:
						stateMsg += string.Format("[{0}] 等待选择.\r\n", info.PlayerInfo.Nick);
						break;
				}
				if (!msgElement.Active)
				{
					msgElement.FillData(subMsg, stateMsg, response.ExpirationTime, true, (box) =>
					{
						DismissRoomConfirm agreeMsg = new DismissRoomConfirm()
						{
							Agree = true
						};
						// The buttons are disabled only if the vote was actually sent, so a failed
						// send can be retried.
						if (GameServer.Instance.RequestSend<DismissRoomConfirm>(agreeMsg))
						{
							box.ChangeBtnInteractable(false);
						}
					}, (box) =>
					{
						DismissRoomConfirm cancelMsg = new DismissRoomConfirm()
						{
							Agree = false
						};
						if (GameServer.Instance.RequestSend<DismissRoomConfirm>(cancelMsg))
						{
							box.ChangeBtnInteractable(false);
						}
					});
				}
				else
				{
					msgElement.UpdateSubMessage(stateMsg);
					msgElement.ChangeBtnInteractable(localWaiting);
				}
			}
		}

		/// <summary>
		/// Only a dismissal is handled here. A normal last round reaches the report through
		/// BeginEqualCard instead.
		/// </summary>
		private void OnEndGameMessage(EndGameMessage endGameMessage)
		{
			Debug.LogFormat("IsDismiss : "+ endGameMessage.IsDismiss.ToString());

			if (endGameMessage.IsDismiss)
			{
				//隐藏请求申请解散房间界面
				msgElement.HideElement();

				//隐藏显示总结面板
				if (!summaryReportElement.IsInitPlayer)
				{
					List<RoomPlayerInfo> players = new List<RoomPlayerInfo>();
					for (int i = 0; i < seatList.Count; i++)
					{
						players.Add(seatList[i].PlayerInfo);
					}
					summaryReportElement.InitPlayers(seatList);
				}

				MessageBoxData boxData = new MessageBoxData();
				boxData.message = "游戏房间被解散了！";
				boxData.enterName = "确定";
				boxData.enterHandler = (element, obj) =>
				{
					element.HideMessage();
					summaryReportElement.FillData(roomData.RoomID, endGameMessage.TotalScores, endGameMessage.RoundTime, true);
				};

				GameWorld.Instance.ShowMessage(boxData);
			}
		}
		#region Voice
		/// <summary>
		/// Holding the voice button starts recording, and releasing it in OnVoiceUp stops it. The
		/// recordingVoice flag lets a slide cancel stop only one recording.
		/// </summary>
		public void OnVoiceDown()
		{
			recordingVoice = true;
			voice.Play();
			VoiceProxy.StartVoiceRecord("default");
		}

		public void OnVoiceUp()
		{
			voice.Stop();
			if (recordingVoice)
			{
				recordingVoice = false;
				VoiceProxy.StopVoiceRecord("default");
			}
		}

		public void OnVoiceSliding(List<InputData> inputDatas)
		{
			if (!recordingVoice)
			{
				return;
			}
			// Only the first input is checked: moving it more than 50 pixels upward from where it
			// started cancels the recording instead of sending it.
			if ((inputDatas[0].Current - inputDatas[0].Start).y > 50)
			{
				recordingVoice = false;
				voice.Cancel();
				VoiceProxy.CancelVoiceRecord();
			}
		}

		private void OnVoiceCompleted(string context, string length, string url, string custom)
		{
			Debug.LogFormat("OnVoiceCompleted: {0} {1} {2} {3}", context, length, url, custom);
			ChatContentRequest chatContent = new ChatContentRequest();
			// The finished recording is sent as chat text "#length#url", which OnChatMessage
			// parses on every client.
			chatContent.Content = string.Format("#{0}#{1}", length, url);
			GameServer.Instance.RequestSend<ChatContentRequest>(chatContent);
		}

		private void OnVoiceCallBack(int code, string ret_msg)
		{
			Debug.LogFormat("OnVoiceCallBack: {0} {1}", ret_msg, code);
			switch (code)
			{
				case 4:
					break;
				case 3:
					break;
				case 0:
					break;
				case 1:
					break;
				case 6:
					break;
				case 23301:
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Decodes chat content by its first character: '#' is a voice clip, '@' a quick phrase id,
		/// and anything else is plain text shown for 3 s.
		/// </summary>
		private void OnChatMessage(ChatContentMessage message)
		{
			if(message == null || string.IsNullOrEmpty(message.Content))
			{
				return;
			}
			PlayerInfoElement playerInfo = GetSeatElement(message.PlayerId);
			string content = message.Content;
			if (content.StartsWith("#"))
			{
				//播放声音
				int index = content.IndexOf('#', 1);
				if (index < 0)
				{
					return;
				}
				string lengthStr = content.Substring(1, index - 1);
				string url = content.Substring(index + 1);
				float voiceLength;
				if (!float.TryParse(lengthStr, out voiceLength))
				{
					return;
				}
				VoiceProxy.StartPlayVoiceByUrl(url);
				playerInfo.ShowVoice(voiceLength);
			}else if (content.StartsWith("@"))
			{
				//播放常用语声音
				string idStr = content.Substring(1);
				int id;
				// "@4" gives id 4, which plays audio 24 in the sender's voice gender and shows
				// quickMsgs[3]. Ids outside 1 to the array length are dropped.
				if (!int.TryParse(idStr, out id) || id < 1 || id > quickMsgs.Length)
				{
					return;
				}
        GameWorld.audioManager.PlayAudio(20 + id, playerInfo.PlayerInfo.Male? 1 : 0);
				playerInfo.ShowWord(quickMsgs[id - 1],3f);
			}
			else
			{
				//播放文字
				playerInfo.ShowWord(content,3f);
			}
		}
		#endregion
		#endregion
	}
}
