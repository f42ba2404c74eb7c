// 示例：一个新用户的头几步。用法：mono Example.exe [服务器地址] [软件id] [跟随开奖秒数]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SolneRo;

namespace Example
{
    /// <summary>
    /// 在控制台上显示库的消息
    /// </summary>
    class ConsoleMsgBox : IMsgBox
    {
        /// <summary>
        /// Every message goes to standard output behind a fixed prefix, and the result is true
        /// whatever the text.
        /// </summary>
        public bool Show(string msg)
        {
            Console.WriteLine("[消息] " + msg);
            return true;
        }

        /// <summary>
        /// Only the exception's Message is kept, joined after the api name and printed through the
        /// string overload, so stack traces are never printed.
        /// </summary>
        public bool Show(Exception msg, string api)
        {
            return Show(api + "：" + msg.Message);
        }

        /// <summary>
        /// There is nothing to clear: this box keeps no fields.
        /// </summary>
        public void Reset()
        {
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            // Arguments are positional, so a later one can only be given together with every
            // earlier one; a third argument that is not an integer makes int.Parse throw before
            // any request is sent.
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/";
            string softId = args.Length > 1 ? args[1] : "101";
            int seconds = args.Length > 2 ? int.Parse(args[2]) : 30;
            var api = new HaoYunLaiSoftDataApi(url, softId, new ConsoleMsgBox());

            // The name comes from the clock, e.g. demo153012 at 15:30:12, so runs in different
            // seconds register different names, while two runs within the same second produce the
            // same name.
            string name = "demo" + DateTime.Now.ToString("HHmmss");
            // Login is attempted only after register returns true, by short-circuit; if either
            // returns false, Main ends here.
            if (!api.register(name, "secret1", "secret1", "123456", "") || !api.Login(name, "secret1")) return;
            Console.WriteLine("用户 " + api.UserName + "，到期 " + api.DueTime + "，剩余 " + api.StrReTime);

            api.GetLotteryId();
            Console.WriteLine("彩种：" + string.Join("，", api.LotteryAndId.Select(l => l.Lottery_id + " " + l.Lottery_name)));

            PlannerAndPlan planners = null;
            // Either handler below fills planners and then sets this event, and Main blocks on the
            // event until one of them has run.
            var loaded = new ManualResetEventSlim();
            api.EventPlannerLoadComPletion += data => { planners = data; loaded.Set(); };
            // This variant delivers one entry per lottery and keeps only the entry whose lotteryId
            // equals the api's lotteryId; First throws if no entry matches, and Set is then
            // skipped.
            api.EventPlannerLoadComPletion201 += data => { planners = data.First(d => d.lotteryId == api.lotteryId).lotteryData; loaded.Set(); };
            api.GetPlanner();
            // Waits at most 10 seconds; on timeout Main returns before the planner and plan names
            // are printed and before logout is reached.
            if (!loaded.Wait(10000)) return;
            Console.WriteLine("规划师：" + string.Join("，", planners.planer) + "；方案：" + string.Join("，", planners.planname.Select(p => p.title)));

            // The same event is reused for the history load; without Reset the earlier Set would
            // let the next Wait return at once.
            loaded.Reset();
            api.EventHistoryPlanLoadCompletion += data =>
            {
                Console.WriteLine("开奖历史：" + string.Join("；", data.data.Take(3).Select(h => h.num + " " + h.number)) + "……");
                loaded.Set();
            };
            api.HistoryPlay();
            // Unlike the planner wait, the result is ignored: after 10 seconds the example goes on
            // whether or not history arrived.
            loaded.Wait(10000);

            api.EventNewLotteryLoadComPletion += data => Console.WriteLine("新一期 " + data.data.num + "：" + data.data.number + "，下一期 " + data.data.next_time);
            api.EventAllPlanResultLoadComPletion += data =>
            {
                foreach (PlanResult result in data.data) Console.WriteLine("计划 " + result.planname + "：" + result.plan);
            };
            api.EventPlanResultUserExpired += (planname, msg, isAll) => Console.WriteLine("计划结果（" + string.Join("，", planname) + "）：" + msg);
            // Asks for the first planner with every plan title; planer[0] throws if the planner
            // list is empty.
            api.GetHisToryPlanAndNewPlan("3", planners.planer[0], planners.planname.Select(p => p.title).ToList());
            // Prints every 5 seconds, so the loop runs ceil(seconds / 5) times: 30 gives 6 lines,
            // 32 gives 7, and 0 or less gives none.
            for (int i = 0; i < seconds; i += 5)
            {
                Thread.Sleep(5000);
                Console.WriteLine("距下一期开奖：" + api.NextPlanLeftTime + "，剩余时间：" + api.StrReTime);
            }

            api.quitLogin();
            api.ExitLogin();
            Console.WriteLine("已退出登录。");
        }
    }
}
