// 供应商服务器的替身（stand-in）：彩种、开奖、规划师与计划结果。
// 各彩种从每天零点起每 DrawSeconds 秒开奖一期；开奖号码与计划内容都由种子确定的 Random 算出。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;

namespace SolneRo.StandIn
{
    public partial class StandInServer
    {
        static readonly Dictionary<string, string> Lotteries = new Dictionary<string, string> { ["6"] = "分分彩", ["7"] = "全球彩" };

        static readonly string[] Planners = { "张老师", "王老师" };

        static readonly string[] PlanTitles = { "前三直选", "后三直选" };

        /// <summary>
        /// 首页与晒计划结果所用的彩种与期数
        /// </summary>
        const string DefaultLottery = "6";
        const int DefaultPhasecount = 3;

        class Draw
        {
            public string Num, Number;
            public DateTime Time;
        }

        void AddLotteryRoutes()
        {
            routes["getLotteryId"] = r => Lotteries.Select(l => new { Lottery_id = l.Key, Lottery_name = l.Value }).ToList();
            routes["newPlay"] = r =>
            {
                Session(r);
                Draw draw = DrawAt(Lottery(r["choose_id"]), DateTime.Now);
                return new { num = draw.Num, number = draw.Number, date_time = draw.Time, next_time = NextDraw(r["choose_id"], draw).Time };
            };
            routes["historyPlay"] = r =>
            {
                Session(r);
                var history = new List<object>();
                for (Draw draw = DrawAt(Lottery(r["choose_id"]), DateTime.Now); history.Count < 10; draw = DrawAt(r["choose_id"], draw.Time.AddTicks(-1)))
                    history.Add(new { num = draw.Num, number = draw.Number });
                return history;
            };
            routes["homepage"] = r =>
            {
                Session(r);
                Draw draw = DrawAt(Lottery(r["stu"]), DateTime.Now);
                return new
                {
                    num = draw.Num,
                    number = draw.Number,
                    date_time = draw.Time,
                    expert = Planners,
                    plan = PlanText(Planners[0], PlanTitles[0], DefaultPhasecount, r["stu"]),
                    now_time = DateTime.Now,
                    now_coupling = Lotteries.Keys.Select(id => new { lid = int.Parse(id), now_coupling = DrawAt(id, DateTime.Now).Number.Split(',').Sum(int.Parse) }).ToList(),
                };
            };
            routes["getPlanner"] = r => PlannerData();
            routes["newGetPlanner"] = r => Lotteries.Keys.Select(id => new { lotteryId = id, lotteryData = PlannerData() }).ToList();
            routes["getPlanResult"] = PlanResult;
            routes["newPlayProving"] = r => (int)(ReadyDraw(Lottery(r["choose_id"])).Time - new DateTime(2000, 1, 1)).TotalSeconds;
            routes["sharePlanResult"] = r =>
            {
                Session(r);
                return Planners.Where(p => r["where"] == "" || p == r["where"]).SelectMany(p => PlanTitles.Select(t => new
                {
                    soft_id = r["soft_id"],
                    planer = p,
                    planname = t,
                    phasecount = DefaultPhasecount.ToString(),
                    plan = PlanText(p, t, DefaultPhasecount, DefaultLottery),
                })).ToList();
            };
        }

        /// <summary>
        /// 规划师与方案（方案名与投注内容）
        /// </summary>
        static object PlannerData()
        {
            return new { planer = Planners, planname = PlanTitles.Select(t => new { title = t, content = new[] { t.Substring(0, 2) } }).ToList() };
        }

        static string Lottery(string id)
        {
            if (!Lotteries.ContainsKey(id)) throw Refuse("彩种不存在！");
            return id;
        }

        static int Seed(params string[] parts)
        {
            int seed = 17;
            foreach (char c in string.Join("|", parts)) seed = unchecked(seed * 31 + c);
            return seed;
        }

        /// <summary>
        /// time 之时（含）最近开奖的一期：期号为日期加当天序号
        /// </summary>
        Draw DrawAt(string lotteryId, DateTime time)
        {
            long index = (long)((time - time.Date).TotalSeconds / DrawSeconds);
            DateTime drawTime = time.Date.AddSeconds(index * DrawSeconds);
            string num = drawTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + (index + 1).ToString("D5");
            var random = new Random(Seed(lotteryId, num));
            return new Draw { Num = num, Time = drawTime, Number = string.Join(",", Enumerable.Range(0, 5).Select(i => random.Next(10))) };
        }

        Draw NextDraw(string lotteryId, Draw draw)
        {
            return DrawAt(lotteryId, draw.Time.AddSeconds(DrawSeconds));
        }

        /// <summary>
        /// 计划已就绪的最近一期：开奖 PlansReadySeconds 秒之后
        /// </summary>
        Draw ReadyDraw(string lotteryId)
        {
            return DrawAt(lotteryId, DateTime.Now.AddSeconds(-PlansReadySeconds));
        }

        /// <summary>
        /// 计划内容：覆盖的期号、号码，以及计划生成的时间
        /// </summary>
        string PlanText(string planner, string title, int phasecount, string lotteryId)
        {
            Draw ready = ReadyDraw(lotteryId);
            Draw first = NextDraw(lotteryId, ready);
            Draw last = DrawAt(lotteryId, ready.Time.AddSeconds((double)phasecount * DrawSeconds));
            var random = new Random(Seed(lotteryId, planner, title, phasecount.ToString(), first.Num, last.Num));
            string digits = string.Concat(Enumerable.Range(0, 5).Select(i => random.Next(10)));
            DateTime made = ready.Time.AddSeconds(PlansReadySeconds);
            return first.Num + "-" + last.Num + "期 " + digits + " " + made.ToString("yyyy/M/d H:mm:ss", CultureInfo.InvariantCulture);
        }

        object PlanResult(Request request)
        {
            Account account = Session(request);
            string lotteryId = Lottery(request["choose_id"]);
            if (account.OverTime <= DateTime.Now) throw new Refusal("2001", "您的使用时间已到期，请充值后查看计划！");
            if (!Planners.Contains(request["planer"])) throw Refuse("规划师不存在！");
            List<string> titles = null;
            try
            {
                titles = JsonConvert.DeserializeObject<List<string>>(request["planname"]);
            }
            catch (JsonException)
            {
            }
            if (titles == null || titles.Any(t => !PlanTitles.Contains(t))) throw Refuse("方案不存在！");
            if (!int.TryParse(request["phasecount"], out int phasecount) || phasecount < 1) throw Refuse("期数错误！");
            return titles.Select(t => new { planname = t, plan = PlanText(request["planer"], t, phasecount, lotteryId) }).ToList();
        }
    }
}
