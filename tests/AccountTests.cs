/*
 * Checks the account features of the client API classes end to end against a running server: users
 * are registered or logged in through UserApi, HaoYunLaiSoftDataApi or CaiShenSoftDataApi, and
 * each case asserts both the boolean a call returns and the text last handed to its MsgBox. Most
 * cases share the Shared server and keep apart by taking fresh names from NewUserName, while the
 * token cases start their own server through Start with a shorter token lifetime. Score, balance
 * and recharge codes are set directly on the server object, not through the client. Values the
 * library updates after a call returns are polled with WaitUntil rather than asserted at once.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SolneRo.Api;
using Xunit;
using static SolneRo.Tests.StandIns;

namespace SolneRo.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Factory handed to LoggedIn, always with soft id 101.
        /// </summary>
        static UserApi NewUserApi(string url, IMsgBox box) => new UserApi(url, "101", box);

        [Fact]
        public void RegisterShowsTheServersMessageAndRefusesATakenName()
        {
            var box = new MsgBox();
            var api = new UserApi(Shared.BaseUrl, "101", box);
            string name = NewUserName();
            Assert.True(api.register(name, "secret1", "secret1", "123456", ""));
            Assert.Equal("注册成功！", box.Last);
            // Registering the same name a second time must fail, and the box must then hold the
            // refusal, not the earlier success text.
            Assert.False(api.register(name, "secret1", "secret1", "123456", ""));
            Assert.Equal("用户名已存在！", box.Last);
        }

        /// <summary>
        /// Each row breaks a single rule (abc has three characters, short has five, secret1 differs
        /// from secret2, 1234 has four digits), so the expected text identifies which check
        /// rejected it.
        /// </summary>
        [Theory]
        [InlineData("abc", "secret1", "secret1", "123456", "用户名要求大于4位。")]
        [InlineData("abcd", "short", "short", "123456", "密码应大于等于6位！")]
        [InlineData("abcd", "secret1", "secret2", "123456", "密码与重复密码不相等！")]
        [InlineData("abcd", "secret1", "secret1", "1234", "QQ号应大于5位！")]
        public void RegisterChecksFailWithTheirMessage(string name, string password, string repassword, string qq, string message)
        {
            var box = new MsgBox();
            Assert.False(new UserApi(Shared.BaseUrl, "101", box).register(name, password, repassword, qq, ""));
            Assert.Equal(message, box.Last);
        }

        [Fact]
        public void LoginSetsTheUserAndRefusesABadPassword()
        {
            var box = new MsgBox();
            var api = new UserApi(Shared.BaseUrl, "101", box);
            string name = NewUserName();
            // Taken before registering, because a new account's due time is its registration
            // moment; the lower bound below starts 2 seconds earlier so a due time reported with
            // coarser precision still passes.
            DateTime registered = DateTime.Now;
            Assert.True(api.register(name, "secret1", "secret1", "123456", ""));

            Assert.False(api.Login(name, "secret2"));
            Assert.Equal("用户名或密码错误！", box.Last);
            // The expected text is the name-length rule, not the wrong-password text, so a
            // three-character name is rejected by the name check rather than by the password
            // lookup.
            Assert.False(api.Login("abc", "secret1"));
            Assert.Equal("用户名要求大于4位。", box.Last);

            Assert.True(api.Login(name, "secret1"));
            Assert.Equal(name, api.UserName);
            Assert.InRange(api.DueTime, registered.AddSeconds(-2), DateTime.Now);
            // The account has no paid time yet, so the remaining time already reads as expired
            // right after login.
            Assert.Equal("已到期！", api.StrReTime);
        }

        [Fact]
        public void MembershipTimeEndsInExpiredForANewAccount()
        {
            var api = LoggedIn(Shared, NewUserApi, new MsgBox());
            // IsExpire is polled rather than asserted, and StrReTime and UserExpiration are
            // checked only once it holds.
            WaitUntil(() => api.IsExpire);
            Assert.Equal("已到期！", api.StrReTime);
            Assert.True(api.UserExpiration());
        }

        [Fact]
        public void OutOfDateTokenIsRefreshedAndAReplacedSessionEndsInTheUserDueHandler()
        {
            // 刷新后库还要持有新 token 1.5 秒，有效期须长于此
            var server = Start(s => s.TokenLifetimeSeconds = 3);
            string name = NewUserName();
            var api = LoggedIn(server, (url, b) => new HaoYunLaiSoftDataApi(url, "101", b), new MsgBox(), name: name);
            // 3.5 seconds exceeds the 3-second lifetime, so returnIntegral starts with an
            // out-of-date token and must still succeed with code 200 after refreshing it.
            Thread.Sleep(3500);
            Assert.True(api.returnIntegral(out DataClass<IntegralAndBalance> result));
            Assert.Equal("200", result.code);

            bool due = false;
            // A second login for the same name replaces the session, so the first api's token no
            // longer matches; its next call must fail and run the handler added here.
            api.AddUserDueHandle(() => due = true);
            Assert.True(new UserApi(server.BaseUrl, "101", new MsgBox()).Login(name, "secret1"));
            Assert.False(api.returnIntegral(out result));
            Assert.True(due);
        }

        [Fact]
        public void ATokenStillOutOfDateAfterItsRefreshFailsWithTheServersMessage()
        {
            // 有效期短于库持有新 token 的 1.5 秒：刷新得到的 token 用时已过期，不再无休止地刷新
            var server = Start(s => s.TokenLifetimeSeconds = 1);
            var box = new MsgBox();
            var api = LoggedIn(server, NewUserApi, box);
            // 等计时线程对已到期用户的那次查询结束
            Thread.Sleep(4000);
            // Run as a task bounded by 15 seconds, so a call that kept refreshing fails the
            // assertion on the next line instead of hanging the run.
            var call = Task.Run(() => api.returnIntegral(out _));
            Assert.True(call.Wait(15000));
            Assert.False(call.Result);
            // The server's own refusal text must reach the box once the refreshed token is also
            // out of date.
            Assert.Equal("token已过期！", box.Last);
        }

        [Fact]
        public void ChangedPasswordLogsInAndAWrongOldPasswordFails()
        {
            var box = new MsgBox();
            var api = LoggedIn(Shared, NewUserApi, box);
            // wrong12 is long enough to pass the length rule, so the failure can only come from
            // the old-password check.
            Assert.False(api.ChangePasswork("wrong12", "secret2", "secret2"));
            Assert.Equal("原密码错误！", box.Last);
            Assert.True(api.ChangePasswork("secret1", "secret2", "secret2"));
            // A separate UserApi logging in with the new password shows the change is stored on
            // the server, not only in the client.
            Assert.True(new UserApi(Shared.BaseUrl, "101", box).Login(api.UserName, "secret2"));
        }

        [Fact]
        public void RecoveredPasswordLogsInAndAWrongQqFails()
        {
            var box = new MsgBox();
            var api = LoggedIn(Shared, NewUserApi, box);
            // Only the QQ 123456, which the next line accepts, matches this user; 654321 must be
            // refused.
            Assert.False(api.retrieveThePassword(api.UserName, "654321", "secret3", "secret3"));
            Assert.Equal("用户名与QQ不匹配！", box.Last);
            Assert.True(api.retrieveThePassword(api.UserName, "123456", "secret3", "secret3"));
            Assert.True(new UserApi(Shared.BaseUrl, "101", box).Login(api.UserName, "secret3"));
        }

        [Fact]
        public void RechargeCodeAddsItsDaysOnceAndAnUnknownCodeFails()
        {
            var box = new MsgBox();
            var api = LoggedIn(Shared, NewUserApi, box);
            bool recharged = false;
            api.EventRechargeSuccess += () => recharged = true;
            // The code is created on the server object and is worth 3 days.
            string code = Shared.AddRechargeCode(3);

            Assert.True(api.rechargeCode(code));
            Assert.True(recharged);
            // 3 days from now leaves 2 days 23 hours and some minutes, hence the 2.9-day bound and
            // the pattern below; both are polled because DueTime and StrReTime change after the
            // call returns.
            WaitUntil(() => api.DueTime > DateTime.Now.AddDays(2.9));
            WaitUntil(() => Regex.IsMatch(api.StrReTime, @"^2天23小时\d+分钟$"));
            Assert.False(api.IsExpire);

            // The same code fails a second time: a code is used up on its first success.
            Assert.False(api.rechargeCode(code));
            Assert.Equal("充值码无效！", box.Last);
        }

        [Fact]
        public void ScoreAndBalanceBuyTimePlansOnlyWhenTheyCoverThePrice()
        {
            var box = new MsgBox();
            var api = LoggedIn(Shared, (url, b) => new CaiShenSoftDataApi(url, "301", b), box);
            // The offers list 7 days for 70 points first and 30 days second; the exchange calls
            // take the plan id from this list.
            var plans = api.SelectScoreEx();
            Assert.Equal(new[] { "7天", "30天" }, plans.ConvertAll(p => p.bigtitle));
            Assert.Equal("70积分", plans[0].smalltitle);

            // 100 points cannot buy the 30-day plan but covers the 70-point 7-day plan, leaving
            // 30, as the score check at the end confirms.
            Shared.SetScore(api.UserName, 100);
            Assert.False(api.scoreExDate("30", "1", plans[1].id.ToString()));
            Assert.Equal("积分不足！", box.Last);
            Assert.True(api.scoreExDate("7", "1", plans[0].id.ToString()));
            WaitUntil(() => api.DueTime > DateTime.Now.AddDays(6.9));

            // A balance of 10 fails for the 30-day plan but covers the 7-day plan, leaving 3, as
            // checked at the end.
            Shared.SetBalance(api.UserName, 10);
            Assert.False(api.amountExDate("30", "1", plans[1].id.ToString()));
            Assert.Equal("余额不足！", box.Last);
            Assert.True(api.amountExDate("7", "1", plans[0].id.ToString()));
            // The second purchase adds to the first: 7 + 7 = 14 days, hence the 13.9-day bound.
            WaitUntil(() => api.DueTime > DateTime.Now.AddDays(13.9));

            Assert.True(api.returnIntegral(out DataClass<IntegralAndBalance> result));
            Assert.Equal(30, result.data.score);
            Assert.Equal(3, result.data.account);
        }

        [Fact]
        public void ReturnIntegralGivesScoreAndBalance()
        {
            var api = LoggedIn(Shared, NewUserApi, new MsgBox());
            Shared.SetScore(api.UserName, 42);
            Shared.SetBalance(api.UserName, 5);
            Assert.True(api.returnIntegral(out DataClass<IntegralAndBalance> result));
            Assert.Equal(42, result.data.score);
            Assert.Equal(5, result.data.account);
            // The over_time in this reply equals the DueTime the client already holds.
            Assert.Equal(api.DueTime, result.data.over_time);
        }

        [Fact]
        public void PurchaseLinksArriveInTheirEvent()
        {
            // No login is made here; the link list arrives only through the event, so the handler
            // stores it and the test polls until it is set.
            var api = new UserApi(Shared.BaseUrl, "101", new MsgBox());
            RechargeLinkList[] links = null;
            api.EventBuyRechangeCodeLoadComPletion += data => links = data.data;
            api.buyRechangeCode();
            WaitUntil(() => links != null);
            Assert.Equal(new[] { "7天", "30天" }, Array.ConvertAll(links, l => l.title));
            // Purchase links start with the server's own base URL.
            Assert.StartsWith(Shared.BaseUrl, links[0].url);
        }

        [Fact]
        public void Soft301LoginSetsPowersGroupFlagAndScore()
        {
            var box = new MsgBox();
            var api = new CaiShenSoftDataApi(Shared.BaseUrl, "301", box);
            string name = NewUserName();
            Assert.True(api.register(name, "secret1", "secret1", "123456", ""));
            // Score is set before login, so api.Score can only show 55 if the client reads it from
            // the server at or after login.
            Shared.SetScore(name, 55);
            Assert.True(api.Login(name, "secret1"));
            Assert.Equal(new[] { "普通会员", "高级会员" }, api.PowerList.ConvertAll(p => p.name));
            Assert.Equal(0, api.Power);
            // A new account manages no group, so the group flag is false.
            Assert.False(api.qun);
            Assert.Equal(55, api.Score);
        }
    }
}
