using Xunit;

namespace Tests.Jobs
{
    [Collection("NetManager")]
    public class LoginJobTests
    {
        const string Login = "Launcher/UIRoot/LoginPanel/Content/BuiltIn/";

        [Fact]
        public void RegisterShowsTheMainPanelWithThePlayer()
        {
            using (var session = new GameSession())
            {
                var client = session.NewClient();
                client.WaitFor(Login + "Register");
                client.Type("type " + Login + "Account alice", "type " + Login + "Password pw1", "click " + Login + "Register");
                client.WaitFor("MainPanel/Player/Nick: \"alice\"", "MainPanel/Player/Id: \"100001\"");
                Assert.True(client.Quit());
            }
        }
    }
}
