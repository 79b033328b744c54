using System.Threading.Tasks;
using GameCommon.Net;
using GameServerStub;
using Xunit;

namespace Tests.Jobs
{
    [Collection("NetManager")]
    public class LoginJobTests
    {
        const string Form = GameSession.LoginForm, Box = "Launcher/UIRoot/MessageBoxPanel/";

        [Fact]
        public void StartShowsTheLoginScreenAndRetryConnectsOnceTheServerIsUp()
        {
            // Without a server the first connection fails, so the form and the reconnect question
            // show together.
            using (var session = new GameSession(withServer: false))
            {
                var client = session.NewClient();
                client.WaitFor(Form + "BuiltIn/Register", "连接服务器失败，是否重新连接？");
                session.StartServer();
                // Retry succeeds once the server runs: the form stays, while the question and the
                // Waiting overlay go away.
                client.Type("click " + Box + "Topmost/Box/Right/Enter");
                client.WaitGone(Form + "BuiltIn/Register", "重新连接", "Waiting");
                GameSession.SignIn(client, "alice");
            }
        }

        [Fact]
        public void RegisterShowsThePlayerAndTwiceSaysAlreadyRegistered()
        {
            using (var session = new GameSession())
            {
                // SignIn returns the lobby screen, where the account registered here shows id
                // 100001.
                Assert.Contains("MainPanel/Player/Id: \"100001\"", GameSession.SignIn(session.NewClient("a"), "alice"));
                var again = session.NewClient("b");
                again.WaitFor(Form + "BuiltIn/Register");
                again.Type("type " + Form + "Account alice", "type " + Form + "Password pw", "click " + Form + "BuiltIn/Register");
                // Registering the same account a second time is refused in the topmost box.
                again.WaitFor(Box + "Topmost/Box/Message: \"注册失败，此帐号已被注册！\"");
            }
        }

        [Fact]
        public void LoginChecksAccountPasswordAndAgreement()
        {
            using (var session = new GameSession())
            {
                GameSession.SignIn(session.NewClient("a"), "alice");
                var client = session.NewClient("b");
                client.WaitFor(Form + "BuiltIn/Login");
                // The refusals come in this order: empty account, wrong password, then the
                // agreement unticked. The second argument names the box layer each message appears
                // in.
                Step(client, "Default", "请输入帐号！", "click " + Form + "BuiltIn/Login");
                Step(client, "Topmost", "登录失败，安全验证失败！", "type " + Form + "Account alice", "type " + Form + "Password bad", "click " + Form + "BuiltIn/Login");
                Step(client, "Default", "请先同意用户使用协议！", "click " + Form + "Agreement", "click " + Form + "BuiltIn/Login");
                // Ticks the agreement again so the final login can pass.
                client.Type("click " + Form + "Agreement");
                GameSession.SignIn(client, "alice", register: false);
            }
        }

        /// <summary>
        /// Types the lines, expects message in the Default or Topmost box, closes it with Enter,
        /// and waits until the form's Agreement shows again with the message gone.
        /// </summary>
        static void Step(Client client, string box, string message, params string[] lines)
        {
            client.Type(lines);
            client.WaitFor(Box + box + "/Box/Message: \"" + message + "\"");
            client.Type("click " + Box + box + "/Box/Right/Enter");
            client.WaitGone(Form + "Agreement", message);
        }

        [Fact]
        public void SdkLoginIsSavedAndTheNextStartLogsInByItself()
        {
            using (var session = new GameSession())
            {
                // Registers alice with password pw1 through a normal client, so the SDK client has
                // an account.
                GameSession.SignIn(session.NewClient("a"), "alice", "pw1");
                var sdk = session.NewClient("sdk", "test");
                sdk.WaitFor(Form + "SDK/Login");
                sdk.Type("type " + Form + "Account alice", "type " + Form + "Password pw1", "click " + Form + "SDK/Login");
                sdk.WaitFor("MainPanel/Player/Nick: \"alice\"");
                Assert.True(sdk.Quit());
                // A new SDK client with the same arguments reaches the lobby without any typing,
                // so the login was kept across the quit.
                session.NewClient("sdk", "test").WaitFor("MainPanel/Player/Nick: \"alice\"");
            }
        }

        [Fact]
        public void NoticeOpensAndCloses()
        {
            using (var session = new GameSession())
            {
                var client = session.NewClient();
                client.WaitFor(Form + "Notice");
                client.Type("click " + Form + "Notice");
                // The Notice button opens a LoginPanel notice; closing it removes everything under
                // LoginPanel/Notice/ while the form's Notice button stays.
                client.WaitFor("LoginPanel/Notice/Text");
                client.Type("click Launcher/UIRoot/LoginPanel/Notice/Close");
                client.WaitGone(Form + "Notice", "LoginPanel/Notice/");
            }
        }

        [Fact]
        public void QuitShutsTheAppDownAndClosesTheConnection()
        {
            using (var session = new GameSession())
            {
                var connected = new TaskCompletionSource<bool>();
                var bye = new TaskCompletionSource<string>();
                var server = NetManager.CreateServer(StandInServer.AppIdentifier);
                // TrySetResult keeps only the first result if an event fires more than once.
                server.Connected += linker => connected.TrySetResult(true);
                server.Disconnected += (linker, reason, reader) => bye.TrySetResult(reason + " " + reader.ReadString());
                var client = session.NewClient();
                // Allows up to 20 s for the client to connect before quitting it.
                Assert.True(connected.Task.Wait(20000));
                Assert.True(client.Quit());
                Assert.True(bye.Task.Wait(5000));
                // The reason must be RemoteClosed, followed by the string read from the disconnect
                // reader.
                Assert.Equal("RemoteClosed Client Closed.", bye.Task.Result);
            }
        }
    }
}
