/*
 * Routes server protocol messages to the UI panels and the current GameRoom, and drives login,
 * logout and reconnect for the client. OnInitialized hooks up the login panel and the music. The
 * first connection triggers the platform SDK auto login. Its callback OnLoginResult builds a
 * LoginRequest for GameServer, the reply reaches OnLogin, and OnLoginSucceed fills the static
 * session fields and then shows MainPanel or enters a room again. Requests can register wait
 * groups of message hashes in waitList; incoming handlers release them through AcquireMessage, and
 * the wait overlay runs only while the list is non-empty. RoomData unpacks a room's mode bit mask
 * into readable flags.
 */
using System.Collections.Generic;
using UnityEngine;
using CoreFoundation;
using CoreFoundation.Helpers;
using GameProtocol;
using UISystem;
using GameWorld.Object;
using Google.Protobuf.Reflection;
using GameCommon.Helpers;
using GameProtocol.Protocols;
using GameWorld.Utilities;
using GameCommon.Net;
using GameWorld.UI.Elements;
using CoreFoundation.Utilities;

namespace GameWorld
{
    /// <summary>
    /// Singleton dispatcher. localPlayer, gameRoom, roomPrice, gameModeMask and LastLoginRequest
    /// are static and shared by every instance. waitList, reconnectCount and isFirstConnected
    /// belong to each instance. WaitingTimeoutID (0) is the connection wait id and shares
    /// waitList's id space with message hashes.
    /// </summary>
    public sealed class GameWorld
    {
        /// <summary>
        /// 连接等待ID
        /// </summary>
        private const int WaitingTimeoutID=0;

        /// <summary>
        /// Token缓存
        /// </summary>
        private string token=string.Empty;
        /// <summary>
        /// 账号缓存
        /// </summary>
        private string account=string.Empty;
        
        /// <summary>
        /// 重连次数
        /// </summary>
        private int reconnectCount=0;
        /// <summary>
        /// 第一次连接
        /// </summary>
        private bool isFirstConnected=true;

        /// <summary>
        /// 等待列表
        /// </summary>
        private List<List<int>> waitList=new List<List<int>>();

        /// <summary>
        /// 音乐控制器
        /// </summary>
        public static AudioManager audioManager;
        /// <summary>
        /// 本地客户端信息
        /// </summary>
        public static LocalPlayer localPlayer=null;
        /// <summary>
        /// 游戏房间
        /// </summary>
        public static GameRoom gameRoom=null;
        /// <summary>
        /// 房间价格
        /// </summary>
        public static int roomPrice=0;
        /// <summary>
        /// 游戏模式
        /// </summary>
        public static int gameModeMask=int.MaxValue;

        /// <summary>
        /// 单例实例
        /// </summary>
        static GameWorld instance=null;
        /// <summary>
        /// 单例实例
        /// </summary>
        public static GameWorld Instance
        {
            get
            {
                // Created lazily without a lock. The public constructor still allows other
                // instances, which would have their own wait list and reconnect counters.
                if(instance==null)
                    instance=new GameWorld();

                return instance;
            }
        }

        /// <summary>
        /// 最后一次登录数据
        /// </summary>
        public static GameProtocol.Protocols.LoginRequest LastLoginRequest { get; set; }

        #region 构造函数
        public GameWorld()
        {

        }
        #endregion

        #region 游戏面板处理
        /// <summary>
        /// 初始化
        /// </summary>
        public void OnInitialized()
        {
            // 排出回滚
            UIManager.ExcludeRollback("LoginPanel");
            UIManager.ExcludeRollback("MainPanel");
            UIManager.ExcludeRollback("RoomPanel");
            // Records whether a pre-placed LoginPanel was found in the scene. If it stays false,
            // the panel is loaded through UIManager at the end of this method.
            bool show=false;

            // 登陆界面
            var loginPanelTransform=UObjectHelper.FindByPath(Launcher.Instance.transform,"UIRoot/LoginPanel");
            // FindByPath may yield null when the scene has no such object, so the whole setup
            // block is skipped and the fallback below runs.
            if(loginPanelTransform!=null)
            {
                // Renamed to the same string that the ExcludeRollback and later UIManager calls
                // use for this panel.
                loginPanelTransform.name="LoginPanel";
                var loginPanel=loginPanelTransform.GetComponent<UI.LoginPanel>();
                if(loginPanel!=null)
                {
                    // Each handler variable is declared null first so its own body can refer to it
                    // and unsubscribe. This makes both Prepared and Initialized one-shot.
                    System.Action prepareHandler=null;
                    prepareHandler=delegate()
                    {
                        // 激活登录面板
                        loginPanel.gameObject.SetActive(true);
                        loginPanel.Prepared-=prepareHandler;
                    };
                    System.Action initializedHandler=null;
                    initializedHandler=delegate()
                    {
                        // On Initialized the panel is shown and the first connection is requested.
                        // OnConnected then still sees isFirstConnected as true and starts the SDK
                        // auto login.
                        loginPanel.Show();
                        loginPanel.Initialized-=initializedHandler;
                        GameServer.Instance.RequestConnect();
                    };
                    loginPanel.Prepared+=prepareHandler;
                    loginPanel.Initialized+=initializedHandler;
                    // Showed stays subscribed, so every later showing of the login panel requests
                    // a connection again if GameServer reports none.
                    loginPanel.Showed+=OnLoginPanelShowed;
                    show=true;

                    // 激活面板实体
                    loginPanel.enabled=true;
                }
            }

            // 音乐控制器
            var audioManagerTransform=UObjectHelper.FindByPath(Launcher.Instance.transform,"AudioManager");
            // Requires an AudioManager object under the Launcher transform. The static
            // audioManager is read by the PanelPostShow handler below.
            audioManager=audioManagerTransform.gameObject.GetComponent<AudioManager>();
            // Added again each time OnInitialized runs. Music stops for RoomPanel and plays for
            // MainPanel or LoginPanel; any other panel leaves it unchanged.
            UIManager.PanelPostShow+=(panel)=>
            {
                if(panel is UI.RoomPanel)//比赛界面屏蔽
                {
                    audioManager.StopMusic();
                }
                else if(panel is UI.MainPanel||panel is UI.LoginPanel)
                {
                    audioManager.PlayMusic();
                }
            };

            // Fallback path: the panel is loaded, hooked to OnLoginPanelShowed and shown. Here the
            // connection request comes from the Showed handler instead of the Initialized one.
            if(!show)
            {
                // 如果没有登录界面，加载并显示
                UIManager.Load("LoginPanel",null,(panel,datas)=>
                {
                    panel.Showed+=OnLoginPanelShowed;
                    panel.Show(); // 显示
                });
            }
        }

        /// <summary>
        /// 登陆界面显示
        /// </summary>
        private void OnLoginPanelShowed()
        {
            // A connection is requested only when GameServer reports no current link.
            if(!GameServer.Instance.IsConnected)
                GameServer.Instance.RequestConnect();
        }
        #endregion

        /// <summary>
        /// 是否是本地玩家
        /// </summary>
        public bool IsLocalPlayer(long id)
        {
            // Before OnLoginSucceed creates localPlayer, no id matches.
            if(localPlayer==null)
                return false;

            return localPlayer.ID==id;
        }

        /// <summary>
        /// 退出游戏
        /// </summary>
        public void Quit()
        {
            // In the editor the server is left running and only CoreUtility.Quit is called.
            if(!UnityEngine.Application.isEditor)
                GameServer.Instance.Stop();

            CoreUtility.Quit();
        }

        #region 请求/响应协议
        /// <summary>
        /// 请求登录
        /// </summary>
        public void RequestLogin()
        {
            // The SDK answers asynchronously by calling OnLoginResult with the command name
            // "login".
            PlatformSDKManager.Command("login",OnLoginResult);
        }

        /// <summary>
        /// 登录返回
        /// </summary>
        public void OnLogin(LoginResponse response)
        {
            // Most handlers in this region call AcquireMessage with their own descriptor first.
            // This closes any wait group holding that message and stops the overlay once no groups
            // remain.
            AcquireMessage(LoginResponse.Descriptor);
            if(response.Result==LoginResponse.Types.Result.Succeed)
            {
                OnLoginSucceed(response);
            }
            else
            {
                var data=new MessageBoxData();

                // An outdated client gets a topmost box with two choices, quit or open the HomeUrl
                // app argument. The server's version is logged when Datas carries it.
                if(response.Result==LoginResponse.Types.Result.ErrorVersion)
                {
                    if(response.Datas.ContainsKey("Version"))
                        Debug.LogFormat("App Version: {0} / {1}",UnityEngine.Application.version,response.Datas["Version"]);

                    data.message="游戏版本过低，请下载最新的游戏客户端！";
                    data.cancelName="退出游戏";
                    data.cancelHandler=delegate(MessageBoxElement element,object[] arg2)
                    {
                        Quit();
                    };
                    data.enterName="更新游戏";
                    data.enterHandler=delegate(MessageBoxElement element,object[] arg2)
                    {
                        // HomeUrl is read from the app arguments when the button is clicked, not
                        // when the box is built.
                        UnityEngine.Application.OpenURL(App.GetAppArg("HomeUrl"));
                    };
                    ShowTopmostMessage(data);
                }
                else
                {
                    // Datas["Register"] tells whether the failed request was a registration. A
                    // missing or unparsable value leaves isRegister false, so the login wording is
                    // used.
                    string value=string.Empty;
                    response.Datas.TryGetValue("Register",out value);
                    bool isRegister=false;
                    bool.TryParse(value,out isRegister);

                    if(!isRegister)
                    {
                        // A result with no case in this switch leaves data.message at its default,
                        // and the box still shows the OK button.
                        switch(response.Result)
                        {
                            case LoginResponse.Types.Result.ErrorInvalid:
                                data.message="登录失败，参数错误！";
                                break;
                            case LoginResponse.Types.Result.ErrorNoExist:
                                data.message="登录失败，账号不存在！";
                                break;
                            case LoginResponse.Types.Result.ErrorTimeout:
                                data.message="登录失败，连接超时！";
                                break;
                            case LoginResponse.Types.Result.ErrorValidate:
                                data.message="登录失败，安全验证失败！";
                                break;
                            case LoginResponse.Types.Result.ErrorNotOpen:
                                data.message="登录失败，当前登录方式暂未开放！";
                                break;
                            case LoginResponse.Types.Result.ErrorDeny:
                                // ErrorDeny prefers the server-supplied DenyLogon text and uses
                                // the fixed message only when that text is missing or empty.
                                string msg=string.Empty;
                                response.Datas.TryGetValue("DenyLogon",out msg);
                                if(!string.IsNullOrEmpty(msg))
                                    data.message=msg;
                                else
                                    data.message="服务器拒绝注册，详情请咨询客户！";
                                break;
                        }
                    }
                    else
                    {
                        switch(response.Result)
                        {
                            case LoginResponse.Types.Result.ErrorInvalid:
                                data.message="注册失败，参数错误！";
                                break;
                            case LoginResponse.Types.Result.ErrorExist:
                                data.message="注册失败，此帐号已被注册！";
                                break;
                            case LoginResponse.Types.Result.ErrorTimeout:
                                data.message="注册失败，连接超时！";
                                break;
                            case LoginResponse.Types.Result.ErrorValidate:
                                data.message="注册失败，安全验证失败！";
                                break;
                            case LoginResponse.Types.Result.ErrorNotOpen:
                                data.message="注册失败，当前登录方式暂未开放！";
                                break;
                            case LoginResponse.Types.Result.ErrorDeny:
                                string msg=string.Empty;
                                response.Datas.TryGetValue("DenyLogon",out msg);
                                if(!string.IsNullOrEmpty(msg))
                                    data.message=msg;
                                else
                                    data.message="服务器拒绝注册，详情请咨询客户！";
                                break;
                        }
                    }
                    // Every non-version failure ends with one OK button. It hides the box and
                    // returns to the login panel, which closes the other panels.
                    data.enterName="确定";
                    data.enterHandler=delegate(MessageBoxElement element,object[] arg2)
                    {
                        element.HideMessage();
                        ReturnToLogin();
                    };
                    ShowTopmostMessage(data);
                }

                
            }
        }

        /// <summary>
        /// 登出返回
        /// </summary>
        public void OnLogout(LogoutResponse response)
        {
            AcquireMessage(LogoutResponse.Descriptor);
            // For the Passive reason the SDK session is logged out and LastLoginRequest is
            // cleared. A later OnConnected therefore sends no automatic login before LoginPanel is
            // shown.
            if(response.Reason==LogoutResponse.Types.Reason.Passive)
            {
                PlatformSDKManager.Command("logout",null);
                LastLoginRequest=null;
                UIManager.Show("LoginPanel",null);
            }
            else
            {
                var data=new MessageBoxData();
                // Other reasons show a topmost notice with an OK button that returns to login. A
                // reason with no case here shows the box without message text.
                switch(response.Reason)
                {
                    case LogoutResponse.Types.Reason.LoginOnOtherDevice:
                        data.message="账号在其他设备上登录.";
                        break;
                    case LogoutResponse.Types.Reason.SeverDisconnect:
                        data.message="和服务器连接断开.";
                        break;
                }
                data.enterName="确定";
                data.enterHandler=delegate(MessageBoxElement element,object[] arg2)
                {
                    element.HideMessage();
                    ReturnToLogin();
                };
                ShowTopmostMessage(data);
            }
        }

        /// <summary>
        /// 查找房间返回
        /// </summary>
        public void OnQueryRoom(QueryRoomResponse response)
        {
            AcquireMessage(QueryRoomResponse.Descriptor);
            var data=new MessageBoxData();
            // On success the mode mask is decoded with RoomData, but only its AA flag decides the
            // path here.
            if(response.Result==QueryRoomResult.Succeed)
            {
                RoomData room=new RoomData(response.RoomId,response.ModeMask);
                // Non-AA rooms are entered at once. AA rooms ask first, and cancel refreshes
                // EnterRoomPanel instead of entering.
                if(!room.IsAA)
                {
                    GameServer.Instance.RequestEnterRoom(response.RoomId);
                }
                else 
                {
                    data.message="当前房间为AA制收费，是否进入？";
                    data.enterName="确定";
                    data.enterHandler=(element,arg2)=>
                    {
                        element.HideMessage();
                        GameServer.Instance.RequestEnterRoom(response.RoomId);
                    };
                    data.cancelName="取消";
                    data.cancelHandler=(element,arg2)=>
                    {
                        element.HideMessage();
                        UIManager.Refresh("EnterRoomPanel");
                    };
                    ShowMessage(data);
                }
            }
            else
            {
                // Query and enter failures use the same texts and both end by refreshing
                // EnterRoomPanel.
                switch(response.Result)
                {
                    case QueryRoomResult.ErrorInRoom:
                        data.message="进入房间失败，已经在房间中！";
                        break;
                    case QueryRoomResult.ErrorInvalid:
                        data.message="进入房间失败，参数错误！";
                        break;
                    case QueryRoomResult.ErrorMoneyNotEnought:
                        data.message="进入房间失败，砖石不足！";
                        break;
                    case QueryRoomResult.ErrorNoPower:
                        data.message="进入房间失败，没有足够的权限！";
                        break;
                    case QueryRoomResult.ErrorPlayerFull:
                        data.message="进入房间失败，当前房间人数已满！";
                        break;
					case QueryRoomResult.ErrorNoExist:
                        data.message="进入房间失败，房间不存在！";
                        break;
                }
                data.enterName="确定";
                data.enterHandler=delegate(MessageBoxElement element, object[] arg2)
                {
                    element.HideMessage();
                    UIManager.Refresh("EnterRoomPanel");
                };
                ShowMessage(data);
            }
        }

        /// <summary>
        /// 进入房间返回
        /// </summary>
        public void OnEnterRoom(EnterRoomResponse response)
        {
            AcquireMessage(EnterRoomResponse.Descriptor);
            // EnterRoomResponse reuses the QueryRoomResult enum for its result.
            if(response.Result==QueryRoomResult.Succeed)
            {
                OnEnterRoomSucceed(response);
            }
            else
            {
                var data=new MessageBoxData();
                switch(response.Result)
                {
                    case QueryRoomResult.ErrorInRoom:
                        data.message="进入房间失败，已经在房间中！";
                        break;
                    case QueryRoomResult.ErrorInvalid:
                        data.message="进入房间失败，参数错误！";
                        break;
                    case QueryRoomResult.ErrorMoneyNotEnought:
                        data.message="进入房间失败，砖石不足！";
                        break;
                    case QueryRoomResult.ErrorNoPower:
                        data.message="进入房间失败，没有足够的权限！";
                        break;
                    case QueryRoomResult.ErrorPlayerFull:
                        data.message="进入房间失败，当前房间人数已满！";
                        break;
                    case QueryRoomResult.ErrorNoExist:
                        data.message="进入房间失败，房间不存在！";
                        break;
                }
                data.enterName="确定";
                data.enterHandler=delegate(MessageBoxElement element, object[] arg2)
                {
                    element.HideMessage();
                    UIManager.Refresh("EnterRoomPanel");
                };
                ShowMessage(data);
            }
        }
		
        /// <summary>
        /// 加入房间消息
        /// </summary>
        public void OnJoinRoom(JoinRoomResponse response)
        {
            AcquireMessage(JoinRoomResponse.Descriptor);
            // Room messages are forwarded to the current GameRoom. With gameRoom null they are
            // dropped after the wait is released.
            gameRoom?.OnJoinRoom(response);
        }

        /// <summary>
        /// 解散房间消息
        /// </summary>
        public void OnDismissRoomMessage(DismissRoomMessage response)
        {
            AcquireMessage(DismissRoomMessage.Descriptor);
            gameRoom?.OnDismissRoomMessage(response);
        }

        /// <summary>
        /// 离开房间返回
        /// </summary>
        public void OnLeaveRoom(LeaveRoomResponse response)
        {
            AcquireMessage(LeaveRoomResponse.Descriptor);
            gameRoom?.OnLeaveRoom(response);
        }

        /// <summary>
        /// 玩家状态广播
        /// </summary>
        public void OnPlayerStateMessage(RoomPlayerStateMessage message)
        {
            AcquireMessage(RoomPlayerStateMessage.Descriptor);
            gameRoom?.OnPlayerStateMessage(message);
        }

        /// <summary>
        /// 游戏允许开始
        /// </summary>
        public void OnBeginRoundMessage(BeginRoundMessage message)
        {
            AcquireMessage(BeginRoundMessage.Descriptor);
            gameRoom?.OnBeginRoundMessage(message);
        }

        /// <summary>
        /// 确认操作通知
        /// </summary>
        public void OnConfirmRoundMessage(ConfirmRoundMessage message)
        {
            AcquireMessage(ConfirmRoundMessage.Descriptor);
            gameRoom?.OnConfirmRoundMessage(message);
        }

        /// <summary>
        /// 确认操作返回
        /// </summary>
        public void OnConfirmRoundResponse(ConfirmRoundResponse message)
        {
            AcquireMessage(ConfirmRoundResponse.Descriptor);
            gameRoom?.OnConfirmRoundResponse(message);
        }

        /// <summary>
        /// 结束局消息
        /// </summary>
        public void OnEndRoundMessage(EndRoundMessage message)
        {
            AcquireMessage(EndRoundMessage.Descriptor);
            gameRoom.OnEndRoundMessage(message);
        }

        /// <summary>
        /// 结束游戏消息
        /// </summary>
        public void OnEndGameMessage(EndGameMessage message)
        {
            AcquireMessage(EndGameMessage.Descriptor);
            gameRoom.OnEndGameMessage(message);
        }

        /// <summary>
        /// 准备局返回
        /// </summary>
        public void OnReadyRoundResponse(ReadyRoundResponse message)
        {
            AcquireMessage(ReadyRoundResponse.Descriptor);
            gameRoom.OnReadyRoundResponse(message);
        }

        /// <summary>
        /// 货币改变通知
        /// </summary>
        public void OnCoinChangeMessage(CoinChangedMessage message)
        {
            // Coin and VIP notices skip AcquireMessage. They update localPlayer when one exists,
            // then send MainPanel the matching refresh command.
            localPlayer?.ChangeMoney(message.Coin);
            UIManager.Command("MainPanel",new UIRequestGroup("CoinChange"),"coinChange");
        }

        /// <summary>
        /// VIP状态变换通知
        /// </summary>
        public void OnVIPChangedMessage(VIPChangedMessage message)
        {
            localPlayer?.ChangeVip(message.Time);
            UIManager.Command("MainPanel",new UIRequestGroup("VipChanged"),"vipChange");
        }

        /// <summary>
        /// 获取战绩返回
        /// </summary>
        public void OnTakeRecord(TakeRecordResponse response)
        {
            // The record panel is shown before the response is passed to its Refresh.
            // AcquireMessage runs last here, so the overlay stops only after both calls return.
            UIManager.Show("RecordPanel",null,null);
            UIManager.Refresh("RecordPanel",response);
            AcquireMessage(TakeRecordResponse.Descriptor);
        }

        /// <summary>
        /// 请求公告返回
        /// </summary>
        public void OnTakeNotice(TakeNoticeResponse response)
        {
            AcquireMessage(TakeNoticeResponse.Descriptor);
            // The whole response is passed to MainPanel as the argument of its notice command.
            UIManager.Command("MainPanel",new UIRequestGroup("Notice"),"notice",response);
        }
        #endregion

        #region 等待显示
        /// <summary>
        /// 显示等待
        /// </summary>
        public void ShowWaiting()
        {
            // 如果等待列表中已经有连接等待了，不再等待
            if(ContainWaiting(WaitingTimeoutID))
                return;

            // The overlay is started only when the list goes from zero groups to one, so nested
            // waits do not restart it.
            if(waitList.Count==0)
                UIManager.Command("MessageBoxPanel",new UIRequestGroup("wait"),"wait");

            //创建新组
            waitList.Add(new List<int>(){WaitingTimeoutID});
        }

        /// <summary>
        /// 隐藏等待
        /// </summary>
        public void HideWaiting()
        {
            // Only the group holding WaitingTimeoutID is removed. The overlay stops only if that
            // left no groups, so pending message waits keep it visible.
            if(RemoveWaiting(WaitingTimeoutID))
            {
                if(waitList.Count==0)
                    UIManager.Command("MessageBoxPanel",new UIRequestGroup("wait"),"stopwait");
            }
        }

        /// <summary>
        /// 等待群消息返回
        /// </summary>
        /// <param name="descriptors">描述器列表，群体PB消息列表</param>
        public void WaitingMessage(params MessageDescriptor[] descriptors)
        {
            // If any descriptor is already awaited, the whole call returns without adding a group,
            // even for the other descriptors.
            for(int i=0;i<descriptors.Length;i++)
            {
                // Messages are keyed by PBHelper.GetHashCode of the descriptor's FullName.
                // AcquireMessage computes the same key, so the two must stay in step.
                int id=PBHelper.GetHashCode(descriptors[i].FullName);
                if(ContainWaiting(id))  //已经在等待此消息，不再重复等待
                    return;
            }

            //新组添加之前，显示等待
            if(waitList.Count==0)
                UIManager.Command("MessageBoxPanel",new UIRequestGroup("wait"),"wait");

            //创建新组，添加若干等待
            var list=new List<int>();
            // All descriptors go into one group, and receiving any one of them removes the whole
            // group. Example: after WaitingMessage(A, B), receiving B clears the group, and a
            // later A finds nothing to remove.
            for(int i=0;i<descriptors.Length;i++)
            {
                int id=PBHelper.GetHashCode(descriptors[i].FullName);
                list.Add(id);
            }
            waitList.Add(list);
        }

        /// <summary>
        /// 获取消息返回
        /// </summary>
        /// <param name="descriptor">消息描述器</param>
        public void AcquireMessage(MessageDescriptor descriptor)
        {
            int id=PBHelper.GetHashCode(descriptor.FullName);
            // A message no group is waiting for removes nothing and leaves the overlay as it is.
            if(RemoveWaiting(id))
            {
                //所有等待组都已移除
                if(waitList.Count==0)
                    UIManager.Command("MessageBoxPanel",new UIRequestGroup("wait"),"stopwait");
            }
        }
        #endregion

        #region 断线重连处理
        /// <summary>
        /// 与服务器建立连接
        /// </summary>
        public void OnConnected()
        {
            // 清理重连计数和等待列表
            reconnectCount=0;
            // Every earlier wait group is forgotten, so later AcquireMessage calls for those
            // responses find nothing. The overlay is stopped unconditionally.
            waitList.Clear();

            // 隐藏等待界面
            UIManager.Command("MessageBoxPanel",new UIRequestGroup("wait"),"stopwait");
            
            // The first successful connection of this instance triggers the SDK auto login, which
            // calls OnLoginResult with "autologin". Any later connection counts as a reconnect.
            if(isFirstConnected)
            {
                // 第一次连接成功
                isFirstConnected=false;
                PlatformSDKManager.Command("autologin",OnLoginResult);
            }
            else if(LastLoginRequest!=null)
            {
                // The cached LastLoginRequest is replayed only while MainPanel or RoomPanel is
                // showing. On other screens no login is sent.
                if(UIManager.IsShow("MainPanel")||UIManager.IsShow("RoomPanel"))
                {
                    // 断线重连成功
                    GameServer.Instance.RequestLogin(LastLoginRequest);
                }
            }
        }

        /// <summary>
        /// 与服务器断开连接
        /// </summary>
        public void OnDisconnected(NetDisconnectReason reason,NetBufferReader reader)
        {
            // Trace: a first Timeout raises reconnectCount to 1 and reconnects silently. If that
            // attempt also times out, the count is 2 and the dialog appears. A ConnectionFailed in
            // between shows the dialog at once and leaves the count unchanged.
            var askToReconnect=true;
            var data=new MessageBoxData();
            // A reason with no case keeps an empty message but still gets the retry and quit
            // dialog.
            switch(reason)
            {
                case NetDisconnectReason.ConnectionFailed:
                case NetDisconnectReason.SendError:
                case NetDisconnectReason.ReceiveError:
                    data.message="连接服务器失败，是否重新连接？";
                    break;
                case NetDisconnectReason.Timeout:
                    askToReconnect=false;
                    // The counter is reset only in OnConnected. The first timeout reconnects
                    // silently; the second and later show the dialog.
                    ++reconnectCount;
                    data.message="连接服务器超时，是否重新连接？";
                    break;
                case NetDisconnectReason.RemoteClosed:
                    data.message="服务器已关闭，是否尝试重新连接？";
                    break;
            }

            // askToReconnect is false only for a timeout, so every other reason goes
            // straight to the retry or quit dialog.
            if(!askToReconnect && reconnectCount==1)
            {
                //连接或传输超时，尝试重连1次
                GameServer.Instance.RequestConnect();
            }
            else
            {
                //最终确认断线，弹出窗口
                data.enterName="重试";
                // Retry hides the box and requests a new connection. If that succeeds, OnConnected
                // resets reconnectCount to 0.
                data.enterHandler=delegate(MessageBoxElement element, object[] arg2)
                {
                    element.HideMessage();
                    GameServer.Instance.RequestConnect();
                };
                data.cancelName="退出";
                // Quit stops the server outside the editor and exits.
                data.cancelHandler=delegate(MessageBoxElement element, object[] arg2)
                {
                    Quit();
                }; 
                ShowTopmostMessage(data);
            }
        }
        #endregion

        #region 消息框接口
        /// <summary>
        /// 显示消息框
        /// </summary>
        /// <param name="data">消息框参数</param>
        public void ShowMessage(MessageBoxData data)
        {
            // Both helpers send the data to MessageBoxPanel and differ only in the "default" or
            // "topmost" channel. The login, logout and disconnect dialogs use topmost.
            UIManager.Command("MessageBoxPanel","default",data);
        }

        /// <summary>
        /// 显示最顶级消息框
        /// </summary>
        /// <param name="data">消息框参数</param>
        public void ShowTopmostMessage(MessageBoxData data)
        {
            UIManager.Command("MessageBoxPanel","topmost",data);
        }
        #endregion

        #region 内部接口
        /// <summary>
        /// 返回登录界面
        /// </summary>
        private void ReturnToLogin()
        {
            // The callback runs once LoginPanel is shown. It drops the connection wait and shuts
            // down every panel except LoginPanel and MessageBoxPanel.
            UIManager.Show("LoginPanel",(panel,data)=>
            {
                // 关闭其他界面
                var excludePanels=new List<string>()
                {
                    "LoginPanel",
                    "MessageBoxPanel"
                };
                // HideWaiting removes only the WaitingTimeoutID group, so message wait groups stay
                // in waitList.
                HideWaiting();
                UIManager.ShutdownAll(excludePanels);
            },null);
        }

        /// <summary>
        /// 登录成功
        /// </summary>
        /// <param name="response">登录返回内容</param>
        private void OnLoginSucceed(LoginResponse response)
        {
            // 分配本地用户
            localPlayer=new LocalPlayer(response);

            // 获取房间价格
            string value;
            // roomPrice keeps its earlier value when RoomPrice is absent. int.Parse throws on a
            // non-numeric string.
            if(response.Datas.TryGetValue("RoomPrice",out value))
                roomPrice=int.Parse(value);

            // 设置游戏模式
            gameModeMask=int.MaxValue;
            // gameModeMask is reset to int.MaxValue before parsing, so a login without
            // GameModeMask does not keep the previous session's mask.
            string strMask;
            // After the message boxes are hidden and the voice login is sent, a RoomID of 0 shows
            // MainPanel. Any other id is entered again, and OnEnterRoom then builds the GameRoom.
            if(response.Datas.TryGetValue("GameModeMask",out strMask))
                gameModeMask=int.Parse(strMask);

            // 隐藏消息框
            UIManager.Command("MessageBoxPanel","hideallmsg");

            // 登录到语音服务器
            VoiceProxy.Login(response.Name,response.Nick,"10000");

            // 重连自动进入房间
            if(localPlayer.RoomID==0)
                UIManager.Show("MainPanel",null);
            else
                GameServer.Instance.RequestEnterRoom(localPlayer.RoomID);
        }

        /// <summary>
        /// 进入房间成功
        /// </summary>
        /// <param name="response">进入房间反馈</param>
        private void OnEnterRoomSucceed(EnterRoomResponse response)
        {
            // The create and enter dialogs are hidden before the room object is built.
            UIManager.Hide("CreateRoomPanel",null,null);
            UIManager.Hide("EnterRoomPanel",null,null);
            // gameRoom is replaced here. Room messages routed by the handlers above go to this new
            // instance from now on.
            gameRoom=new GameRoom(response);
        }

        /// <summary>
        /// 登录SDK回应
        /// </summary>
        private void OnLoginResult(string commandName,string args)
        {
            Debug.LogFormat("OnLoginResult: {0} {1}",commandName,args);
            // The SDK argument string becomes a key/value map. Success requires retCode to be
            // present, numeric and equal to 0.
            var dict=PlatformSDKManager.ContentToMap(args);

            // 默认参数
            int retCode=0;
            string strRetCode=string.Empty;

            // Example: retCode "0" passes, while a missing key, "abc" or "-1" all take the failure
            // branch.
            if(!dict.TryGetValue("retCode",out strRetCode) || !int.TryParse(strRetCode,out retCode) || retCode!=0)
            {
                string retMsg=string.Empty;
                dict.TryGetValue("retMsg",out retMsg);
                // A failed auto login is only logged. An explicit login shows a generic error line
                // with the SDK's retMsg below it when one is given.
                if(commandName=="autologin")
                    Debug.LogFormat("Skip auto login: {0} {1}",strRetCode,retMsg);
                else
                {
                    var data=new MessageBoxData();
                    data.message=$"登录失败，错误消息！";
                    if(!string.IsNullOrEmpty(retMsg))
                        data.message+=$"\r\n\r\n{retMsg}";
                    data.enterName="确定";
                    data.enterHandler=delegate(MessageBoxElement element, object[] arg2)
                    {
                        element.HideMessage();
                    };
                    ShowMessage(data);
                }
                return;
            }

            // account, token and channelid are required, while nick and icon are optional extras
            // placed in Datas. channelid goes through int.Parse, which throws if it is not an
            // integer.
            if(dict.ContainsKey("account") && dict.ContainsKey("token") && dict.ContainsKey("channelid"))
            {
                var request=new LoginRequest();
                request.Account=dict["account"];
                request.Token=dict["token"];
                request.Channel=int.Parse(dict["channelid"]);
                if(dict.ContainsKey("nick"))
                    request.Datas.Add("Nick",dict["nick"]);
                if(dict.ContainsKey("icon"))
                    request.Datas.Add("Icon",dict["icon"]);

                // 请求登录
                GameServer.Instance.RequestLogin(request);
            }
            else
            {
                // Missing fields are only logged for auto login but shown in a message box for an
                // explicit login.
                if(commandName == "autologin")
                {
                    Debug.Log("Skip auto login!");
                }
                else
                {
                    var data=new MessageBoxData();
                    data.message="登录结果必须包含: account、token、channelid！";
                    data.enterName="确定";
                    data.enterHandler=delegate(MessageBoxElement element, object[] arg2)
                    {
                        element.HideMessage();
                    };
                    ShowMessage(data);
                }
            }
        }
        #endregion

        #region 内部方法
        /// <summary>
        /// 等待列表中是否含有某个等待
        /// </summary>
        private bool ContainWaiting(int id)
        {
            // Returns true as soon as any group holds the id.
            for(int i=0;i<waitList.Count;i++)
            {
                var list=waitList[i];
                if(list.Contains(id))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 从等待列表中移除某个等待
        /// </summary>
        private bool RemoveWaiting(int id)
        {
            // Removes only the first group holding the id, along with the other ids in that group.
            // The ContainWaiting checks in ShowWaiting and WaitingMessage keep an id from entering
            // two groups.
            for(int i=0;i<waitList.Count;i++)
            {
                var list=waitList[i];
                if(list.Contains(id))
                {
                    waitList.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }
        #endregion
    }

    /// <summary>
    /// 房间信息
    /// </summary>
    public sealed class RoomData
    {
        public int RoomID { get; private set; }
        public int PeopleCount { get; private set; }
        public int RoundCount { get; private set; }
        public bool IsAA { get; private set; }
        public bool SpecialCard { get; private set; }
        public byte Horse { get; private set; }
        public bool HeadEx { get; private set; }
        public bool Joker { get; private set; }
        public bool MoreColor { get; private set; }

        /// <summary>
        /// The mask layout is: bits 0–3 player count, bits 4–7 round count in tens, bits 8–12 the
        /// AA, SpecialCard, HeadEx, Joker and MoreColor flags, and bits 20–22 the Horse choice.
        /// Other bits are ignored.
        /// </summary>
        public RoomData(int id,int modeMask)
        {
            RoomID = id;
            PeopleCount = modeMask & 0xf;
            // Example: modeMask 0x132 gives PeopleCount 2, RoundCount 3×10 = 30, and IsAA true
            // because bit 8 is set.
            RoundCount = ((modeMask >> 4) & 0xf) * 10;
            IsAA = ((modeMask >> 8) & 0x1) == 1;
            SpecialCard = ((modeMask >> 9) & 0x1) == 1;
            HeadEx = ((modeMask >> 10) & 0x1) == 1;
            Joker = ((modeMask >> 11) & 0x1) == 1;
            MoreColor = ((modeMask >> 12) & 0x1) == 1;

            //有异先特殊牌没有Joker
            if(HeadEx || MoreColor || SpecialCard)
                Joker = false;

            // Bit 20 takes priority over bit 21, and bit 21 over bit 22. Example: horseMask 0b110
            // skips the first test and takes the second value; with no bit set, Horse is 0.
            var horseMask = ((modeMask>>20) & 0x7);
            if ((horseMask & 0x01) == 1)
            {
                Horse = 62;
            }
            else if (((horseMask >> 1) & 0x01) == 1)
            {
                Horse = 53;
            }
            else if (((horseMask >> 2) & 0x01) == 1)
            {
                Horse = 58;
            }
            else
            {
                Horse = 0;
            }
                
        }
    }
}
