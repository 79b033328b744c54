using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using GameServerStub;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>
    /// Being in the NetManager collection makes xUnit run this class one test at a time with the
    /// other job test classes, never in parallel.
    /// </summary>
    [Collection("NetManager")]
    public class LobbyJobTests
    {
        /// <summary>
        /// These are prefixes of the panels' element paths. Clicks need the full path from
        /// Launcher/UIRoot, while waits match substrings of the screen dump, so shorter paths are
        /// enough there.
        /// </summary>
        const string M = "Launcher/UIRoot/MainPanel/", C = "Launcher/UIRoot/CreateRoomPanel/", E = "Launcher/UIRoot/EnterRoomPanel/",
            R = "Launcher/UIRoot/RoomPanel/", S = "Launcher/UIRoot/SettingPanel/", Box = "Launcher/UIRoot/MessageBoxPanel/Default/Box/",
            Form = GameSession.LoginForm;

        /// <summary>
        /// Opens the create-room panel for the given seat count and waits until its Cost label
        /// reads exactly cost, which also shows the panel has loaded before any further clicks.
        /// </summary>
        static void OpenCreate(Client client, int players, string cost)
        {
            client.Type("click " + M + "CreateRoom", "click " + M + "CreateRoomPopup/Players" + players);
            client.WaitFor(C + "Cost: \"" + cost + "\"");
        }

        /// <summary>
        /// Each character becomes a key name, so '7' clicks Keys/7, and all clicks go out in a
        /// single Type call.
        /// </summary>
        static void Keys(Client client, string digits)
        {
            client.Type(digits.Select(d => "click " + E + "Keys/" + d).ToArray());
        }

        /// <summary>
        /// Keys in a number, expects the refusal, and dismisses it. It then requires the keypad to
        /// be back, the message gone and no Digits/D element shown, which means the entered digits
        /// were cleared.
        /// </summary>
        static void EnterRefused(Client client, string digits, string message)
        {
            Keys(client, digits);
            client.WaitFor(Box + "Message: \"" + message + "\"");
            client.Type("click " + Box + "Right/Enter");
            client.WaitGone(E + "Keys/0", message, E + "Digits/D");
        }

        [Fact]
        public void MainPanelShowsThePlayerAndTheNoticeAndHelpAndHomepageWork()
        {
            using (var session = new GameSession())
            {
                var client = session.NewClient();
                GameSession.SignIn(client, "alice");
                var screen = client.WaitFor(M + "NoticePopup/Text: \"" + StandInServer.NoticeText + "\"");
                Assert.Contains(M + "Player/Id: \"100001\"", screen);
                Assert.Contains(M + "Player/Coins: \"0\"", screen);
                Assert.Contains(M + "Player/Head: image DefaultIcon", screen);
                // A plainly created client shows no Share button; the share test below sees one on
                // an SDK-started client.
                Assert.DoesNotContain(M + "Share:", screen);
                client.Type("click " + M + "NoticePopup/Close", "click " + M + "Help");
                client.WaitGone(M + "HelpPopup/Text", "NoticePopup");
                client.Type("click " + M + "HelpPopup/Close", "click " + M + "Homepage");
                // Homepage only logs an OpenURL line for the session's PayPort, which this wait
                // checks.
                client.WaitFor("OpenURL http://127.0.0.1:" + session.PayPort + "/home");
                client.WaitGone(M + "Logout", "HelpPopup");
            }
        }

        [Fact]
        public void CreateRoomCostFollowsAAAndPlayersTheRoomHasTheChosenRulesAndTheNextStartKeepsThem()
        {
            using (var session = new GameSession())
            {
                var client = session.NewClient("alice");
                GameSession.SignIn(client, "alice");
                // Four seats at the default rounds cost 1. Twenty rounds doubles that to 2, and AA
                // then charges each of the four players: 2 × 4 = 8.
                OpenCreate(client, 4, "1");
                client.Type("click " + C + "Rounds/Twenty");
                client.WaitFor(C + "Cost: \"2\"");
                client.Type("click " + C + "AA");
                client.WaitFor(C + "Cost: \"8\"");
                client.Type("click " + C + "Close");
                // Close returns to the lobby without creating a room.
                client.WaitGone(M + "Logout", "CreateRoomPanel", "RoomPanel");
                // Reopening for three seats shows 6 = 2 × 3, so twenty rounds and AA stayed chosen
                // after Close.
                OpenCreate(client, 3, "6");
                client.Type("click " + C + "Rules/Joker", "click " + C + "Horse", "click " + C + "HorseCards/Ten", "click " + C + "Create");
                // The room shows 0 of 20 rounds played, the joker rule, and the chosen horse card
                // as an image.
                client.WaitFor(R + "Info/Round: \"局数：0/20局\"", R + "Info/Joker", R + "Horse: image Card_410");
                // Leaving a room that has not started takes a confirming Enter on the message box.
                client.Type("click " + R + "Exit", "click " + Box + "Right/Enter");
                client.WaitGone(M + "Logout", R + "Info");
                Assert.True(client.Quit());

                // A fresh client under the same name stands for the next start; since alice
                // already exists, she signs in with register: false.
                client = session.NewClient("alice");
                GameSession.SignIn(client, "alice", register: false);
                // Not AA any more: 10 rounds at 1 for each of the 2 players.
                OpenCreate(client, 2, "2");
                // Toggles print their state in the dump, and the joker rule and the ten horse card
                // come back chosen.
                client.WaitFor(C + "AA: \"Each player pays (AA)\" toggle off", C + "Rules/Joker: \"Jokers\" toggle on", C + "HorseCards/Ten: \"10\" toggle on");
            }
        }

        [Fact]
        public void EnterRoomByNumberRefusesUnknownAndFullRoomsAndTheDismissedGameIsInTheRecords()
        {
            using (var session = new GameSession())
            {
                var bob = session.NewClient("bob");
                GameSession.SignIn(bob, "bob");
                bob.Type("click " + M + "CreateRoom", "click " + M + "CreateRoomPopup/Players2", "click " + C + "Create");
                // The room number is the run of digits after the 房号： prefix of bob's Info/Room
                // label.
                string number = Regex.Match(bob.WaitFor(R + "Info/Room: \"房号："), "房号：(\\d+)").Groups[1].Value;
                // Builds a number that differs only in its sixth digit, where 9 wraps to 0. For
                // example, 482917 gives 48291 + (7 + 1) % 10 = 482918. This needs at least six
                // digits and drops any digits after the sixth.
                string unknown = number.Substring(0, 5) + (number[5] - '0' + 1) % 10;

                var alice = session.NewClient("alice");
                GameSession.SignIn(alice, "alice");
                alice.Type("click " + M + "EnterRoom");
                alice.WaitFor(E + "Keys/0");
                // Types the first two digits plus a stray 7. Delete must then remove only that 7,
                // so D2 still shows the second digit and D3 disappears.
                Keys(alice, unknown.Substring(0, 2) + "7");
                alice.Type("click " + E + "Keys/Delete");
                alice.WaitGone(E + "Digits/D2: \"" + unknown[1] + "\"", E + "Digits/D3");
                // The remaining digits complete the unknown number, which brings the not-found
                // refusal and clears the entry for the real number.
                EnterRefused(alice, unknown.Substring(2), "进入房间失败，房间不存在！");
                Keys(alice, number);
                // Entering the real number brings up the AA-charge prompt before alice gets a
                // seat.
                alice.WaitFor(Box + "Message: \"当前房间为AA制收费，是否进入？\"");
                alice.Type("click " + Box + "Right/Enter");
                alice.WaitFor(R + "Bottom/Name: \"alice\"");

                var carol = session.NewClient("carol");
                GameSession.SignIn(carol, "carol");
                carol.Type("click " + M + "EnterRoom");
                carol.WaitFor(E + "Keys/0");
                // With bob and alice seated, the two-seat room is full, so carol is refused.
                EnterRefused(carol, number, "进入房间失败，当前房间人数已满！");

                alice.Type("click " + R + "Exit");
                // Exit inside this room offers a negotiated leave, and bob must agree before the
                // room is dismissed.
                alice.WaitFor(Box + "Right/Enter: \"协商离开\"");
                alice.Type("click " + Box + "Right/Enter");
                bob.WaitFor(R + "Dismiss/Agree");
                bob.Type("click " + R + "Dismiss/Agree");
                alice.WaitFor(Box + "Message: \"游戏房间被解散了！\"");
                alice.Type("click " + Box + "Right/Enter", "click " + M + "Records");
                const string Rec = "RecordPanel/Scroll/Content/Record1/";
                // The first record lists bob, the creator, as P1 and alice as P2, both with score
                // 0.
                alice.WaitFor(Rec + "Room: \"" + number + "\"", Rec + "Type: \"2人场\"", Rec + "Players/P1/Name: \"bob\"",
                    Rec + "Players/P1/Score: \"0\"", Rec + "Players/P2/Name: \"alice\"", Rec + "Players/P2/Score: \"0\"");
            }
        }

        [Fact]
        public void SettingsChangeVolumesAndSoundOffAndTheNextStartKeepsThem()
        {
            using (var session = new GameSession())
            {
                var client = session.NewClient("alice");
                GameSession.SignIn(client, "alice");
                client.Type("click " + M + "Settings");
                // The defaults are music 0.5, sound 0.8 and sound on.
                client.WaitFor(S + "Music: slider 0.5", S + "Sound: slider 0.8", S + "SoundOff: slider 0");
                // A sound volume of 0.1 or less switches the sound off.
                client.Type("set " + S + "Music 0.2", "set " + S + "Sound 0.05");
                // After the change the sound slider reads 0 and is disabled, and SoundOff flips to
                // 1.
                client.WaitFor(S + "Music: slider 0.2", S + "Sound: slider 0 (disabled)", S + "SoundOff: slider 1");
                // Marks where the log ends, so the check below only sees what the following clicks
                // play.
                int heard = client.Log.Length;
                client.Type("click " + S + "Close", "click " + M + "Help");
                client.WaitGone(M + "HelpPopup/Text", "SettingPanel");
                // With sound off, closing settings and opening Help must not play clip 6.
                Assert.DoesNotContain("[Audio] play 6", client.Log.Substring(heard));
                Assert.True(client.Quit());

                client = session.NewClient("alice");
                GameSession.SignIn(client, "alice", register: false);
                client.Type("click " + M + "Settings");
                // The restarted client keeps the music volume and still has the sound off.
                client.WaitFor(S + "Music: slider 0.2", S + "Sound: slider 0 (disabled)", S + "SoundOff: slider 1");
                // Sound on again brings back an audible volume.
                client.Type("set " + S + "SoundOff 0");
                // The sound volume comes back as 0.5, not the 0.05 set before.
                client.WaitFor(S + "Sound: slider 0.5", S + "SoundOff: slider 0");
            }
        }

        [Fact]
        public void ShareGoesToTheSdkWhichCannotShareAndLogoutForgetsTheSavedLogin()
        {
            using (var session = new GameSession())
            {
                // dave is registered through an ordinary client first, so the SDK client has an
                // account to log in with.
                GameSession.SignIn(session.NewClient("form"), "dave");
                // Starting with "sdk" and "test" gives the login form an SDK/Login button.
                var sdk = session.NewClient("sdk", "test");
                sdk.WaitFor(Form + "SDK/Login");
                sdk.Type("type " + Form + "Account dave", "type " + Form + "Password pw", "click " + Form + "SDK/Login");
                // After this SDK login the lobby shows a Share button.
                sdk.WaitFor(M + "Share: \"Share\"");
                sdk.Type("click " + M + "Share");
                // Both share targets must fail with the same missing-app message and return to the
                // share popup.
                foreach (var target in new[] { "Session", "Timeline" })
                {
                    sdk.Type("click " + M + "SharePopup/" + target);
                    sdk.WaitFor(Box + "Message: \"分享失败，你没有安装微信！\"");
                    sdk.Type("click " + Box + "Right/Enter");
                    sdk.WaitGone(M + "SharePopup/Close", "分享失败");
                }
                sdk.Type("click " + M + "SharePopup/Close", "click " + M + "Logout");
                // Logout asks first, and its Cancel button, labelled 切换账号, is the one that
                // switches the account.
                sdk.WaitFor(Box + "Right/Cancel: \"切换账号\"");
                sdk.Type("click " + Box + "Right/Cancel");
                sdk.WaitGone(Form + "SDK/Login", "切换账号", "SharePopup");
                Assert.True(sdk.Quit());

                var next = session.NewClient("sdk", "test");
                next.WaitFor(Form + "SDK/Login");
                // Waits 3 s so that any automatic login would have had time to happen. The form
                // must still be there, with no main panel and no Waiting.
                Thread.Sleep(3000);
                next.WaitGone(Form + "SDK/Login", "MainPanel", "Waiting");
            }
        }

        [Fact]
        public void AfterTheServerRestartsRetryReconnectsAndLogsInAgainOnTheMainPanel()
        {
            using (var session = new GameSession())
            {
                var client = session.NewClient();
                GameSession.SignIn(client, "alice");
                // Stopping the server makes the client show a topmost retry box.
                session.StopServer();
                client.WaitFor("Topmost/Box/Right/Enter: \"重试\"");
                session.StartServer();
                // Retry is clicked only after the server is back, and the client must reach the
                // lobby again with alice's nick and no Waiting.
                client.Type("click Launcher/UIRoot/MessageBoxPanel/Topmost/Box/Right/Enter");
                client.WaitGone(M + "Player/Nick: \"alice\"", "重试", "Waiting");
                // Records are answered to a logged-in player only.
                client.Type("click " + M + "Records");
                client.WaitFor("RecordPanel/Close");
            }
        }
    }
}
