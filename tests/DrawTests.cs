using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SolneRo.Api;
using SolneRo.Api.CaiShen;
using SolneRo.StandIn;
using Xunit;
using static SolneRo.Tests.StandIns;

namespace SolneRo.Tests
{
    public class DrawTests
    {
        /// <summary>
        /// Requested plan names. Assert.Equal compares sequences in order, so results must list the
        /// plans in this order.
        /// </summary>
        static readonly List<string> BothPlans = new List<string> { "前三直选", "后三直选" };

        /// <summary>
        /// 已登录的用户；days 大于 0 时等到充值的时间到账
        /// </summary>
        static HaoYunLaiSoftDataApi Follower(StandInServer server, int days, MsgBox box = null)
        {
            var api = LoggedIn(server, (url, b) => new HaoYunLaiSoftDataApi(url, "101", b), box ?? new MsgBox(), days);
            // Runs only when a recharge was made. A user created with days = 0 stays without time,
            // which the expired-event test depends on.
            if (days > 0) WaitUntil(() => api.DueTime > DateTime.Now.AddHours(1) && !api.IsExpire);
            return api;
        }

        /// <summary>
        /// 计划内容末尾的生成时间
        /// </summary>
        static DateTime MadeAt(string plan)
        {
            // Only a timestamp at the very end of the plan text matches, because of the $ anchor.
            // If there is none, Value is empty and DateTime.Parse throws, which fails the calling
            // assertion.
            return DateTime.Parse(Regex.Match(plan, @"\d{4}/\d{1,2}/\d{1,2} \d{1,2}:\d{2}:\d{2}$").Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void HistoryIsRaisedForANewPeriodAndWhenForced()
        {
            var api = Follower(Shared, 0);
            var raised = new BlockingCollection<historyPlay[]>();
            api.EventHistoryPlanLoadCompletion += data => raised.Add(data.data);
            // The first call must raise EventHistoryPlanLoadCompletion. Take waits up to 20
            // seconds for it.
            api.HistoryPlay();
            historyPlay[] history = Take(raised);
            Assert.Equal(10, history.Length);
            Assert.Equal(api.HistoryPlanNum, history[0].num);
            // Ordinal descending order of num puts the newest period first, and that period must
            // equal HistoryPlanNum. The distinct count of 10 rules out repeated periods.
            Assert.Equal(history.Select(h => h.num).OrderByDescending(n => n, StringComparer.Ordinal), history.Select(h => h.num));
            Assert.Equal(10, history.Select(h => h.num).Distinct().Count());
            // Passing true forces another raise even though no new period has arrived, so the
            // newest entry is unchanged.
            api.HistoryPlay(true);
            Assert.Equal(history[0].num, Take(raised)[0].num);
        }

        [Fact]
        public void FollowingDrawsGivesEachNewDrawItsPlanResults()
        {
            // A one-day recharge, so plan results are delivered instead of the expired event.
            var api = Follower(Shared, 1);
            var draws = new BlockingCollection<nextPlan>();
            var results = new BlockingCollection<PlanResult[]>();
            api.EventNewLotteryLoadComPletion += data => draws.Add(data.data);
            api.EventAllPlanResultLoadComPletion += data => results.Add(data.data);
            // The arguments line up with Phasecount, Planer and Planname of LotteryInformation, as
            // the factory test uses them.
            api.GetHisToryPlanAndNewPlan("3", "张老师", BothPlans);

            nextPlan first = Take(draws);
            Assert.Equal(BothPlans, Take(results).Select(r => r.planname));
            nextPlan second = Take(draws);
            // Period numbers compare ordinally, so the second draw must be a later period than the
            // first.
            Assert.True(string.CompareOrdinal(second.num, first.num) > 0);
            Assert.True(api.NextPlan >= second.next_time);
            Assert.NotNull(api.NewPlay);
            Assert.Matches(@"^(\d\d:\d\d|获取中……)$", api.NextPlanLeftTime);
            PlanResult[] forSecond = Take(results);
            // Each result raised after the second draw must have been generated at or after that
            // draw's time. This shows the results belong to the new period and are not left over
            // from the previous one.
            Assert.All(forSecond, r => Assert.True(MadeAt(r.plan) >= second.date_time));
            api.ExitLogin();
        }

        [Fact]
        public void PlanResultsEndInTheExpiredEventWithoutTime()
        {
            var api = Follower(Shared, 0);
            // The event may fire once per plan. TrySetResult keeps the first message and ignores
            // later ones instead of throwing.
            var expired = new TaskCompletionSource<string>();
            nextPlan draw = null;
            api.EventNewLotteryLoadComPletion += data => draw = data.data;
            api.EventPlanResultUserExpired += (planname, msg, isAll) => expired.TrySetResult(msg);
            api.GetHisToryPlanAndNewPlan("3", "张老师", BothPlans);
            // Wait returns false after 20 seconds rather than throwing, so this assert turns a
            // missing event into a failure.
            Assert.True(expired.Task.Wait(20000));
            Assert.Equal("您的使用时间已到期，请充值后查看计划！", expired.Task.Result);
            // The draw event is still raised for a user without time.
            Assert.NotNull(draw);
            api.ExitLogin();
        }

        [Fact]
        public void StalePlanResultsAreRetriedUntilTheDrawsPlansAreReady()
        {
            // A dedicated server with a longer draw interval and a plan-readiness delay. This
            // leaves Shared's timing untouched.
            var server = Start(s => { s.DrawSeconds = 14; s.PlansReadySeconds = 11; });
            var api = Follower(server, 1);
            var draws = new BlockingCollection<nextPlan>();
            var results = new BlockingCollection<PlanResult[]>();
            api.EventNewLotteryLoadComPletion += data => draws.Add(data.data);
            api.EventAllPlanResultLoadComPletion += data => results.Add(data.data);
            // 从一期刚开奖时开始：下一期开奖后的第一次完整结果一定早于该期计划就绪
            WaitUntil(() => (DateTime.Now - DateTime.Today).TotalSeconds % server.DrawSeconds < 1);
            api.GetHisToryPlanAndNewPlan("3", "张老师", BothPlans);

            // The first draw and its results are discarded, and only the draw after them is
            // checked.
            Take(draws);
            Take(results);
            nextPlan second = Take(draws);
            // 30 seconds instead of the default 20 leaves room for a whole 14-second period of
            // retries.
            PlanResult[] forSecond = Take(results, 30);
            Assert.All(forSecond, r => Assert.True(MadeAt(r.plan) >= second.date_time));
            api.ExitLogin();
        }

        [Fact]
        public void ChangingThePlanShownRaisesThatPlansResult()
        {
            var box = new MsgBox();
            // The box is kept so the planner error at the end can be awaited.
            var api = Follower(Shared, 1, box);
            var results = new BlockingCollection<PlanResult[]>();
            var shown = new BlockingCollection<Tuple<PlanResult[], List<string>>>();
            api.EventAllPlanResultLoadComPletion += data => results.Add(data.data);
            api.EventPlanResultLoadComPletion += (data, planname) => shown.Add(Tuple.Create(data.data, planname));
            api.GetHisToryPlanAndNewPlan("3", "张老师", BothPlans);
            // Waiting for the first full result ensures the calls below change a follow that is
            // already running.
            Take(results);

            var chosen = new List<string> { "后三直选" };
            api.lotteryPlay.GetPlanResult("5", "王老师", chosen);
            var result = Take(shown);
            // Same checks reference identity: the list passed in comes back in the event, not a
            // copy.
            Assert.Same(chosen, result.Item2);
            Assert.Equal("后三直选", result.Item1.Single().planname);
            Assert.Equal("王老师", api.lotteryPlay.Planner);

            // An unknown planner produces a message instead of an event. WaitFor also removes the
            // message from the box.
            api.lotteryPlay.GetPlanResult("5", "李老师", chosen);
            box.WaitFor("规划师不存在！");
            api.ExitLogin();
        }

        [Fact]
        public void FactoryFollowsSeveralLotteriesAndPushesEachOnesResults()
        {
            var api = Follower(Shared, 1);
            // Pushes can come from several follow threads. Indexing by LotteryId overwrites
            // repeats, so Count counts distinct lotteries, not pushes.
            var pushed = new ConcurrentDictionary<string, List<PlanResult>>();
            Action<nextPlan, List<PlanResult>, LotteryInformation> push = (draw, results, information) => pushed[information.LotteryId] = results;
            LotteryFactory factory = LotteryFactory.GetInstance();
            factory.EventPushDataToQQ += push;
            factory.NewLotteryPlay(api, new List<LotteryInformation>
            {
                new LotteryInformation { LotteryId = "6", Phasecount = "3", Planer = "张老师", Planname = BothPlans },
                new LotteryInformation { LotteryId = "7", Phasecount = "3", Planer = "张老师", Planname = BothPlans },
            });
            WaitUntil(() => pushed.Count == 2);
            factory.EndAllLotteryPlay();
            // The handler is removed after ending so that later pushes do not write into this
            // test's dictionary.
            factory.EventPushDataToQQ -= push;
            Assert.Empty(factory.lotteryPlays);
            // Different plan texts show each push carries its own lottery's results.
            Assert.NotEqual(pushed["6"][0].plan, pushed["7"][0].plan);
            api.ExitLogin();
        }

        [Fact]
        public void LoggingOutEndsTheTokenAndThreadsAndANewLoginFollowsDrawsAgain()
        {
            var api = Follower(Shared, 1);
            // 没有跟随开奖时也能退出
            api.ExitLogin();
            // Logs in again on the same API object with the password LoggedIn registers.
            Assert.True(api.Login(api.UserName, "secret1"));
            var draws = new BlockingCollection<nextPlan>();
            api.EventNewLotteryLoadComPletion += data => draws.Add(data.data);
            api.GetHisToryPlanAndNewPlan("3", "张老师", BothPlans);
            Take(draws);

            bool due = false;
            // The handler should run during the logout below. It is checked only after
            // returnIntegral stops working.
            api.AddUserDueHandle(() => due = true);
            api.quitLogin();
            api.ExitLogin();
            Assert.True(api.lotteryPlay.ThreadEnd);
            // The out value is discarded. The test waits for returnIntegral to return false, which
            // shows the logged-out token no longer works.
            WaitUntil(() => !api.returnIntegral(out _));
            Assert.True(due);

            // Drains draws from the first session so the next Take sees a draw from the new login.
            while (draws.TryTake(out _)) { }
            Assert.True(api.Login(api.UserName, "secret1"));
            api.GetHisToryPlanAndNewPlan("3", "张老师", BothPlans);
            // ThreadEnd is false right after the call, so following again restarts the thread.
            Assert.False(api.lotteryPlay.ThreadEnd);
            Take(draws);
            api.ExitLogin();
        }

        [Fact]
        public void SharedPlanResultsAreTheCurrentOnesForAllOrOnePlanner()
        {
            var api = LoggedIn(Shared, (url, b) => new CaiShenSoftDataApi(url, "301", b), new MsgBox());
            // An empty planner name returns every planner's results, 4 on this server. A single
            // planner returns the two plans in BothPlans.
            Assert.Equal(4, api.SharePlanResult("").Count);
            List<sharePlanResult> shared = api.SharePlanResult("王老师");
            Assert.Equal(BothPlans, shared.Select(r => r.planname));
            Assert.All(shared, r => Assert.Equal("王老师", r.planer));
            Assert.Equal("301", shared[0].soft_id);
            // Generated within the last draw interval plus one second, so this is the current
            // period's plan.
            Assert.True(MadeAt(shared[0].plan) > DateTime.Now.AddSeconds(-Shared.DrawSeconds - 1));
        }
    }
}
