// 供应商服务器的替身（stand-in），不是真正的服务器：只按 ServerApi 的调用写成，
// 只服务库的各项功能用到的路径。HttpListener 监听 127.0.0.1，状态全在内存中，
// 每个回复都由请求和当前状态算出。本文件：启动与停止、设置、仅供测试的调用、
// 回复规则，以及账户与会话、充值（一律未付费）、广告、版本与客服。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace SolneRo.StandIn
{
    public partial class StandInServer
    {
        #region 设置
        /// <summary>
        /// 开奖间隔秒数
        /// </summary>
        public int DrawSeconds { get; set; } = 60;
        /// <summary>
        /// token 有效秒数，过期后回复 2003
        /// </summary>
        public int TokenLifetimeSeconds { get; set; } = 1800;
        /// <summary>
        /// 开奖后多少秒该期计划才就绪
        /// </summary>
        public int PlansReadySeconds { get; set; } = 0;
        /// <summary>
        /// 客服QQ
        /// </summary>
        public string ServiceQq { get; set; } = "800012345";
        /// <summary>
        /// 最新版本号
        /// </summary>
        public double Version { get; set; } = 1.8;
        #endregion

        public string BaseUrl { get; }

        /// <summary>
        /// 拒绝回复：code 与 msg
        /// </summary>
        class Refusal : Exception
        {
            public string Code { get; }
            public Refusal(string code, string msg) : base(msg) { Code = code; }
        }

        /// <summary>
        /// 带消息的成功回复
        /// </summary>
        class Reply
        {
            public string Msg;
            public object Data;
            public Reply(string msg, object data = null) { Msg = msg; Data = data; }
        }

        class Request
        {
            public string[] Path;
            public Dictionary<string, string> Form = new Dictionary<string, string>();
            public string this[string key] => Form.TryGetValue(key, out string value) ? value : "";
        }

        class Account
        {
            public int Id, Score, Balance, Power;
            public string Name, PasswordMd5, Qq, Token, PreviousToken, OnLineTime = "", LoginTime = "";
            public DateTime OverTime, TokenTime;
            /// <summary>
            /// 该用户管理的群
            /// </summary>
            public Group Group;
        }

        class TimePlan
        {
            public int Id, Days, ScorePrice, BalancePrice;
        }

        static readonly TimePlan[] TimePlans =
        {
            new TimePlan { Id = 1, Days = 7, ScorePrice = 70, BalancePrice = 7 },
            new TimePlan { Id = 2, Days = 30, ScorePrice = 300, BalancePrice = 30 },
        };

        static readonly object[] Powers = { new { name = "普通会员", val = 0 }, new { name = "高级会员", val = 1 } };

        static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            DateFormatString = "yyyy-MM-dd HH:mm:ss",
            Culture = CultureInfo.InvariantCulture,
        };

        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, Func<Request, object>> routes;
        readonly object state = new object();
        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        readonly Dictionary<string, int> rechargeCodes = new Dictionary<string, int>();
        int lastAccountId;

        public StandInServer(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            routes = new Dictionary<string, Func<Request, object>>
            {
                ["reg"] = Register,
                ["login"] = Login,
                ["newChecktokens"] = CheckTokens,
                ["pwd"] = ChangePassword,
                ["retrieveThePassword"] = RetrievePassword,
                ["quitLogin"] = QuitLogin,
                ["membertime"] = r => { Account a = Session(r); return new { over_time = a.OverTime, now_time = DateTime.Now, score = a.Score }; },
                ["returnIntegral"] = r => { Account a = Session(r); return new { score = a.Score, account = a.Balance, over_time = a.OverTime }; },
                ["rechargeCode"] = RechargeCode,
                ["selectScoreEx"] = r => TimePlans.Select(p => new { id = p.Id, bigtitle = p.Days + "天", smalltitle = p.ScorePrice + "积分" }).ToList(),
                ["scoreExDate"] = r => ExchangeTime(r, true),
                ["amountExDate"] = r => ExchangeTime(r, false),
                ["buyRechangeCode"] = r => TimePlans.Select(p => new { title = p.Days + "天", url = BaseUrl + "buy/" + p.Id }).ToList(),
                ["ad"] = r => new { imgpath = BaseUrl + "img/start.png", url = BaseUrl + "soft/" + r.Path.Last(), qq = ServiceQq, qq2 = new[] { ServiceQq } },
                ["softad"] = r => new[] { new { imgpath = BaseUrl + "img/ad.png", img_wz = BaseUrl + "soft/" + r.Path.Last() } },
                ["version"] = r => new { ver = Version, url = BaseUrl + "download/" + r.Path.Last(), update_exp = "新版本 " + Version.ToString(CultureInfo.InvariantCulture) },
                ["customerServiceQQ"] = r => new { title = "客服QQ", qq = ServiceQq },
            };
            AddLotteryRoutes();
            AddGroupRoutes();
        }

        #region 启动与停止
        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Handle(context));
                    }
                    catch (Exception)
                    {
                        // 停止监听时 GetContext 抛出异常，循环随之结束
                    }
                }
            }) { IsBackground = true, Name = "替身服务器" }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }
        #endregion

        #region 仅供测试的调用（没有 HTTP 路径）
        /// <summary>
        /// 添加一个值 days 天的充值码，返回该码
        /// </summary>
        public string AddRechargeCode(int days)
        {
            lock (state)
            {
                string code = Guid.NewGuid().ToString("N");
                rechargeCodes[code] = days;
                return code;
            }
        }

        public void SetScore(string userName, int score)
        {
            lock (state) accounts[userName].Score = score;
        }

        public void SetBalance(string userName, int balance)
        {
            lock (state) accounts[userName].Balance = balance;
        }
        #endregion

        #region 请求与回复
        void Handle(HttpListenerContext context)
        {
            try
            {
                using (HttpListenerResponse response = context.Response)
                {
                    Request request = Read(context.Request);
                    if (!routes.TryGetValue(request.Path[0], out Func<Request, object> route))
                    {
                        response.StatusCode = 404;
                        return;
                    }
                    string text;
                    lock (state) text = Answer(route, request);
                    byte[] body = Encoding.UTF8.GetBytes(text);
                    // 每个请求一个连接：客户端不会再用一个服务器已关闭的空闲连接
                    response.KeepAlive = false;
                    response.ContentType = "application/json; charset=utf-8";
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
            catch (Exception)
            {
                // 客户端已断开
            }
        }

        /// <summary>
        /// 回复 {"code","msg","data"}，data 总是存在
        /// </summary>
        string Answer(Func<Request, object> route, Request request)
        {
            string code = "200", msg = "成功";
            object data = null;
            try
            {
                data = route(request);
                if (data is Reply reply)
                {
                    msg = reply.Msg;
                    data = reply.Data;
                }
            }
            catch (Refusal refusal)
            {
                code = refusal.Code;
                msg = refusal.Message;
                data = null;
            }
            catch (Exception e)
            {
                code = "500";
                msg = e.Message;
                data = null;
            }
            return JsonConvert.SerializeObject(new { code, msg, data }, Json);
        }

        static Request Read(HttpListenerRequest httpRequest)
        {
            var request = new Request { Path = httpRequest.Url.AbsolutePath.Trim('/').Split('/') };
            string body;
            using (var reader = new StreamReader(httpRequest.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            foreach (string pair in body.Split('&'))
            {
                int i = pair.IndexOf('=');
                if (i > 0) request.Form[WebUtility.UrlDecode(pair.Substring(0, i))] = WebUtility.UrlDecode(pair.Substring(i + 1));
            }
            return request;
        }

        static Refusal Refuse(string msg)
        {
            return new Refusal("201", msg);
        }

        static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        #endregion

        #region 账户与会话
        /// <summary>
        /// 校验 username 与 token：当前 token 通过，超过有效期回复 2003，其它回复 2005
        /// </summary>
        Account Session(Request request)
        {
            accounts.TryGetValue(request["username"], out Account account);
            if (account == null || account.Token == null || account.Token != request["token"])
                throw new Refusal("2005", "登录已失效，请重新登录！");
            if ((DateTime.Now - account.TokenTime).TotalSeconds > TokenLifetimeSeconds)
                throw new Refusal("2003", "token已过期！");
            return account;
        }

        static string Md5(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.ASCII.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        static void CheckPassword(string password, string repassword)
        {
            if (password.Length < 6) throw Refuse("密码应大于等于6位！");
            if (password != repassword) throw Refuse("密码与重复密码不相等！");
        }

        /// <summary>
        /// 新账户：没有付费时间，积分与余额为 0
        /// </summary>
        Account AddAccount(string name, string password, string repassword)
        {
            if (name.Length < 4) throw Refuse("用户名要求大于4位。");
            if (accounts.ContainsKey(name)) throw Refuse("用户名已存在！");
            CheckPassword(password, repassword);
            var account = new Account { Id = ++lastAccountId, Name = name, PasswordMd5 = Md5(password), OverTime = DateTime.Now };
            accounts[name] = account;
            return account;
        }

        object Register(Request request)
        {
            if (request["qq"].Length < 5) throw Refuse("QQ号应大于5位！");
            AddAccount(request["username"], request["password"], request["repassword"]).Qq = request["qq"];
            return new Reply("注册成功！");
        }

        object Login(Request request)
        {
            accounts.TryGetValue(request["loginname"], out Account account);
            if (account == null || account.PasswordMd5 != request["password"]) throw Refuse("用户名或密码错误！");
            account.Token = Guid.NewGuid().ToString("N");
            account.PreviousToken = null;
            account.TokenTime = DateTime.Now;
            account.LoginTime = Now();
            var data = new Dictionary<string, object> { ["token"] = account.Token, ["over_time"] = account.OverTime, ["now_time"] = DateTime.Now };
            if (request["soft_id"] == "301")
            {
                data["powerList"] = Powers;
                data["power"] = account.Power;
                data["qun"] = account.Group != null;
            }
            return data;
        }

        /// <summary>
        /// 当前 token（过期与否）或上一个 token 换一个新 token
        /// </summary>
        object CheckTokens(Request request)
        {
            accounts.TryGetValue(request["username"], out Account account);
            string token = request["token"];
            if (account == null || account.Token == null || (token != account.Token && token != account.PreviousToken))
                throw new Refusal("2005", "token无效！");
            account.PreviousToken = account.Token;
            account.Token = Guid.NewGuid().ToString("N");
            account.TokenTime = DateTime.Now;
            return account.Token;
        }

        object ChangePassword(Request request)
        {
            Account account = Session(request);
            if (Md5(request["oldpassword"]) != account.PasswordMd5) throw Refuse("原密码错误！");
            CheckPassword(request["newpassword"], request["repassword"]);
            account.PasswordMd5 = Md5(request["newpassword"]);
            return new Reply("密码修改成功！");
        }

        object RetrievePassword(Request request)
        {
            accounts.TryGetValue(request["username"], out Account account);
            if (account == null || account.Qq != request["qq"]) throw Refuse("用户名与QQ不匹配！");
            CheckPassword(request["password"], request["repassword"]);
            account.PasswordMd5 = Md5(request["password"]);
            return new Reply("密码已重置！");
        }

        object QuitLogin(Request request)
        {
            Account account = Session(request);
            account.Token = account.PreviousToken = null;
            return new Reply("已退出登录！");
        }
        #endregion

        #region 充值与兑换
        static void AddDays(Account account, double days)
        {
            account.OverTime = (account.OverTime > DateTime.Now ? account.OverTime : DateTime.Now).AddDays(days);
        }

        object RechargeCode(Request request)
        {
            Account account = Session(request);
            string code = request["rechangecode"];
            if (!rechargeCodes.TryGetValue(code, out int days)) throw Refuse("充值码无效！");
            rechargeCodes.Remove(code);
            AddDays(account, days);
            return new Reply("充值成功，增加" + days + "天！");
        }

        /// <summary>
        /// 积分（byScore）或余额兑换时间方案
        /// </summary>
        object ExchangeTime(Request request, bool byScore)
        {
            Account account = Session(request);
            TimePlan plan = TimePlans.FirstOrDefault(p => p.Id.ToString() == request["mealid"]) ?? throw Refuse("兑换方案不存在！");
            if (byScore)
            {
                if (account.Score < plan.ScorePrice) throw Refuse("积分不足！");
                account.Score -= plan.ScorePrice;
            }
            else
            {
                if (account.Balance < plan.BalancePrice) throw Refuse("余额不足！");
                account.Balance -= plan.BalancePrice;
            }
            AddDays(account, plan.Days);
            return new Reply("兑换成功，增加" + plan.Days + "天！");
        }
        #endregion
    }
}
