/*
 * Maps server endpoints to methods. Most build an ApiParam with the caller's values plus soft_id
 * and POST it through ApiCall; a few GET a path that ends in softId. Calls that send username and
 * token fall under ApiCall's token-refresh and expiry handling. Some methods return the whole
 * DataClass reply and others unwrap .data, so a 2005 reply accepted by CheckTokenForOldToken gives
 * null to the former and throws NullReferenceException in the latter. The static MD5 helper hashes
 * the login password.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace SolneRo
{
	internal class ServerApi : ApiCall
	{
		string softId;

		public ServerApi(string serverUrl, string softId,IMsgBox msgBox):base(serverUrl, msgBox)
		{
			this.softId = softId;
		}

		/// <summary>
		/// 登录
		/// userid：用户名
		/// pass：密码
		/// </summary>
		public Login Login(string userid, string pass)
		{
			// Validates before any request: usernames shorter than 4 characters and passwords
			// shorter than 6 are rejected with KnownApiException. The password is sent only as its
			// MD5 hex string.
			if (userid.Length < 4) throw new KnownApiException("用户名要求大于4位。");
			if (pass.Length < 6) throw new KnownApiException("密码应大于等于6位！");
			string passMD5 = MD5(pass);
			ApiParam param = new ApiParam();
			param.AddParse("loginname", userid);
			param.AddParse("password", passMD5);
			param.AddParse("phone", "2");
			param.AddParse("soft_id", softId);
			return Post<DataClass<Login>>("login", param).data;
		}

		/// <summary>
		/// Same endpoint, checks and parameters as Login; only the result type differs, carrying
		/// the power and group fields.
		/// </summary>
		public Login301 Login301(string userid,string pass)
		{
			if (userid.Length < 4) throw new KnownApiException("用户名要求大于4位。");
			if(pass.Length<6)throw new KnownApiException("密码应大于等于6位！");
			string passMD5 = MD5(pass);
			ApiParam param = new ApiParam ();
			param.AddParse ("loginname", userid);
			param.AddParse ("password", passMD5);
			param.AddParse ("phone", "2");
			param.AddParse ("soft_id", softId);
			return Post<DataClass<Login301> >("login",param).data;
		}

        /// <summary>
        /// 对文本进行MD5哈希计算
        /// </summary>
        /// <param name="text">要计算的文本</param>
        /// <returns>32位长度小写MD5计算结果</returns>
        public static string MD5(string text)
        {
            // ASCII encoding turns each non-ASCII character into '?' before hashing. Each of the
            // 16 hash bytes is written as two lowercase hex digits, giving 32 characters.
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] data = md5.ComputeHash(Encoding.ASCII.GetBytes(text));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                sb.AppendFormat("{0:x2}", data[i]);
            }
            return sb.ToString();
        }

		/// <summary>
		/// 用户注册
		/// </summary>
		public DataClass<string> register(string userName, string passWord, string repassword, string QQ, string code)
		{
			// Length checks run first, then the equality check, then the QQ length; the first
			// failure throws, and no request is sent. Both password fields are posted as entered.
			if (userName.Length < 4) throw new KnownApiException ("用户名要求大于4位。");
			if(passWord.Length<6)throw new KnownApiException("密码应大于等于6位！");
			if(repassword != passWord) throw new KnownApiException("密码与重复密码不相等！");
			if (QQ.Length < 5) throw new KnownApiException ("QQ号应大于5位！");
			ApiParam param = new ApiParam();
			param.AddParse("username", userName);
			param.AddParse("password", passWord);
			param.AddParse("repassword", repassword);
			param.AddParse("qq", QQ);
			param.AddParse("code", code);
			param.AddParse("soft_id", softId);
			return Post<DataClass<String>>("reg", param);
		}

		/// <summary>
		/// 修改密码
		/// </summary>
		public DataClass<string> pwd(string userName, string token, string oldpassword, string newpassword, string repassword)
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token", token);
			param.AddParse ("oldpassword", oldpassword);
			param.AddParse ("newpassword", newpassword);
			param.AddParse ("repassword", repassword);
			param.AddParse("soft_id", softId);
			return Post<DataClass<string> > ("pwd",param);
		}

		/// <summary>
		/// 找回密码
		/// </summary>
		public DataClass<object> retrieveThePassword(string userName, string QQ, string passWord, string rePassWord)
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("qq", QQ);
			param.AddParse ("password", passWord);
			param.AddParse ("repassword", rePassWord);
			param.AddParse("soft_id", softId);
			return Post<DataClass<object> >("retrieveThePassword", param);
		}

		/// <summary>
		/// 查询用户名的token是否正确
		/// </summary>
		public DataClass<string> checktokens(string token, string userName, bool doubleTokenPost = false){
			ApiParam param = new ApiParam ();
			param.AddParse ("token", token);
			param.AddParse ("phone", "2");
			param.AddParse("soft_id", softId);
			param.AddParse ("username", userName);
			return Post<DataClass<string>> ("newChecktokens", param, doubleTokenPost);
		}

		/// <summary>
		/// 用户到期时间
		/// </summary>
		public UseTimeEnd membertime(string userName, string token)
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token", token);
			param.AddParse("soft_id", softId);
			return Post<DataClass<UseTimeEnd> > ("membertime",param).data;
		}

		/// <summary>
		/// Same endpoint and parameters as membertime; only the reply type differs, and it also
		/// carries the score.
		/// </summary>
		public UseTimeEnd301 membertime301(string userName,string token)
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token", token);
			param.AddParse("soft_id", softId);
			return Post<DataClass<UseTimeEnd301> >("membertime",param).data;
		}

		/// <summary>
		/// 积分兑换时间
		/// </summary>
		public DataClass<string> scoreExDate(string token, string userName, string days, string flag, string mealid)
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token", token);
			param.AddParse ("days", days);
			param.AddParse ("flag", flag);
			param.AddParse ("mealid", mealid);
			param.AddParse("soft_id", softId);
			return Post<DataClass<string>>("scoreExDate", param);
		}

		/// <summary>
		/// 充值码兑换
		/// </summary>
		public DataClass<string> amountExDate(string token, string userName, string days, string flag, string mealid)
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token", token);
			param.AddParse ("days", days);
			param.AddParse ("flag", flag);
			param.AddParse ("mealid", mealid);
			param.AddParse("soft_id", softId);
			return Post<DataClass<string> > ("amountExDate",param);
		}

		/// <summary>
		/// 充值码充值
		/// </summary>
		public DataClass<string> rechargeCode(string token, string userName, string rechangecode)
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token", token);
			param.AddParse ("rechangecode", rechangecode);
			param.AddParse("soft_id", softId);
			return Post<DataClass<string> > ("rechargeCode",param);
		}

		/// <summary>
		/// 积分返佣全球彩及分分彩
		/// </summary>
		public DataClass<IntegralAndBalance> returnIntegral(string token, string userName)
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token", token);
			param.AddParse("soft_id", softId);
			return Post<DataClass<IntegralAndBalance> > ("returnIntegral",param);
		}

		/// <summary>
		/// 软件启动广告
		/// </summary>
		public DataClass<StartAdvertising> Advertisement()
		{
			// Fetched by GET with softId in the path; no token is involved, so no refresh handling
			// applies.
			return Get<DataClass<StartAdvertising>>("ad/2/" + softId);
		}

		/// <summary>
		/// 购买/续费充值码连接
		/// </summary>
		public DataClass<RechargeLinkList[]> BuyRechangeCode()
		{
			// Sends only soft_id, so it works without a login.
			ApiParam param = new ApiParam ();
			param.AddParse("soft_id", softId);
			return Post<DataClass<RechargeLinkList[]>>("buyRechangeCode", param);
		}

		/// <summary>
		/// 软件自动推送广告
		/// </summary>
		public DataClass<Softad[]> softad()
		{
			return Get<DataClass<Softad[]>>("softad/2/"+softId);
		}

		/// <summary>
		/// 软件更新
		/// <br>获取当前最新版本信息</br>
		/// </summary>
		public DataClass<VersionNew> version()
		{
			// Plain GET keyed by softId; the reply code is not checked.
			return Get<DataClass<VersionNew> >("version/2/"+softId);
		}

		/// <summary>
		/// 主界面
		/// </summary>
		public DataClass<MainFromData> mainFrom(string token, string userName, string city)
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token", token);
			// The city argument is sent under the key stu, as in the history and chart calls
			// below.
			param.AddParse ("stu", city);
			param.AddParse("soft_id", softId);
			return Post<DataClass<MainFromData> >("homepage",param);
		}

		/// <summary>
		/// 开将历史查询接口
		/// </summary>
		public DataClass<HistoricalLottery[]> historyticket(string token, string userName, string city, string days)
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token", token);
			param.AddParse ("stu", city);
			// The days argument goes out under the key date.
			param.AddParse ("date", days);
			param.AddParse("soft_id", softId);
			return Post<DataClass<HistoricalLottery[]>>("historyticket",param);
		}

		/// <summary>
		/// 历史计划数据查询接口
		/// </summary>
		public DataClass<HistoryPlan> HistoryPlan(string token, string userName, string city, string days)
		{
			ApiParam param = new ApiParam();
			param.AddParse("username", userName);
			param.AddParse("token", token);
			param.AddParse("stu", city);
			param.AddParse("date", days);
			param.AddParse("soft_id", softId);
			return Post<DataClass<HistoryPlan>>("historyplan", param);
		}

		/// <summary>
		/// 奖金差查询接口
		/// </summary>
		public DataChart chart(string token, string userName, string city)
		{
			ApiParam param = new ApiParam();
			param.AddParse("username", userName);
			param.AddParse("token", token);
			param.AddParse("stu", city);
			param.AddParse("soft_id", softId);
			// Deserialized directly into DataChart rather than wrapped in DataClass.
			return Post<DataChart>("chart", param);
		}

		/// <summary>
		/// 奖金差玩法获取接口
		/// </summary>
		public MaxCoupling maxCoupling(string token, string userName, string city, string coupling, string page)
		{
			ApiParam param = new ApiParam();
			param.AddParse("username", userName);
			param.AddParse("token", token);
			// Here the city argument is sent as lid instead of stu.
			param.AddParse("lid", city);
			param.AddParse("coupling", coupling);
			param.AddParse("page", page);
			param.AddParse("soft_id", softId);
			return Post<MaxCoupling>("maxCoupling", param);
		}

		/// <summary>
		/// 多玩法标识商猜返傭标识
		/// </summary>
		public DataClass<int> newPlayProving(string flag, string lotteryId)
		{
			// Sends no username or token; lotteryId travels as choose_id.
			ApiParam param = new ApiParam();
			param.AddParse("flag", flag);
			param.AddParse("choose_id", lotteryId);
			param.AddParse("soft_id", softId);
			return Post<DataClass<int>>("newPlayProving", param);
		}

		/// <summary>
		/// 退出登录
		/// </summary>
		internal object QuitLogin(string userName, string token)
		{
			// Returns the whole reply typed as object; callers needing fields must cast.
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token", token);
			param.AddParse("soft_id", softId);
			param.AddParse("phone", "2");
			return Post<DataClass<Object> >("quitLogin",param);
		}

		/// <summary>
		///新历史记录列表
		/// </summary>
		public DataClass<historyPlay[]> historyPlay(string userName, string token, string lotteryId)
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token", token);
			param.AddParse("soft_id", softId);
			param.AddParse("choose_id", lotteryId);
			return Post<DataClass<historyPlay[]> >("historyPlay",param);
		}

		/// <summary>
		///计划期数接口
		/// </summary>
		public DataClass<PlannerAndPlan> getPlanner()
		{
			// Takes no lottery id; getPlanner201 returns all lotteries with their ids.
			ApiParam param = new ApiParam ();
			param.AddParse("soft_id", softId);
			return Post<DataClass<PlannerAndPlan> >("getPlanner",param);
		}

		/// <summary>
		/// 计划期数（201修订版）
		/// 取消彩种id参数、返回值头部增加该彩种编号
		/// </summary>
		public DataClass<lotteryAndPlannerData[]> getPlanner201()
		{
			ApiParam param = new ApiParam();
			param.AddParse("soft_id", softId);
			return Post<DataClass<lotteryAndPlannerData[]>>("newGetPlanner", param);
		}
		/// <summary>
		/// 新多玩法查询玩法及离现在最近的一期
		/// </summary>
		public DataClass<nextPlan> newPlay(string userName, string token, string lotteryId)
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token", token);
			param.AddParse("soft_id", softId);
			param.AddParse ("choose_id", lotteryId);
			return Post<DataClass<nextPlan> >("newPlay",param);
		}

		/// <summary>
		/// 查询计划结果
		/// 用户名
		/// token
		/// 期数
		/// 规划师
		/// 计划名称
		/// 彩种
		/// </summary>
		/// <returns>data array</returns>
		public DataClass<PlanResult[]> getPlanResult(string userName,string token,string phasecount,string planer,string planname,string lotteryId)
		{
			// Only planname is checked for null, and the check runs before any request; the other
			// arguments are sent unchecked.
			if(planname==null) throw new ArgumentNullException("planname");
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token",token);
			param.AddParse ("phasecount",phasecount);
			param.AddParse ("planer",planer);
			param.AddParse ("planname",planname);
			param.AddParse("soft_id", softId);
			param.AddParse("choose_id", lotteryId);
			return Post<DataClass<PlanResult[]>>("getPlanResult",param);
		}

		/// <summary>
		/// 客服qq
		/// </summary>
		/// <returns>qq</returns>
		public DataClass<CustomerServiceQQ> GetCustomerServiceQQ()
		{
			// Fetched by GET without softId in the path.
			return Get<DataClass<CustomerServiceQQ> >("customerServiceQQ");
		}

		public DataClass<List<LotteryId>> GetLotteryId()
		{
			return Get<DataClass<List<LotteryId>>>("getLotteryId/" + softId);
		}


        /// <summary>
        /// 管理人的密友，查询群内成员的情况！
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="token">校验token</param>
        /// <returns>群信息数据</returns>
        public PostAdminQun PostAdminQun(string userName,string token)
        {
			// The .data of the reply is returned directly; CaiShenSoftDataApi caches it as
			// adminQun.
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token", token);
			param.AddParse("soft_id", softId);
			return Post<DataClass<PostAdminQun>>("postAdminQun",param).data;
        }

        /// <summary>
        /// 查询群内所有成员
        /// </summary>
		public List<FoundQunList> foundQunList (string userName, string token)
		{
            // Unwraps .data, so a missing list arrives as null for the caller.
            ApiParam param = new ApiParam ();
            param.AddParse ("username", userName);
            param.AddParse ("token",token);
			param.AddParse("soft_id", softId);
			return Post<DataClass<List<FoundQunList>> >("foundQunList",param).data;
		}

		/// <summary>
		/// 批量移除群用户
		/// </summary>
		/// <param name="user_id">User_id.</param>
		public DataClass<Object> batchDelete(string userName, string token, string user_id)
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token", token);
			param.AddParse("soft_id", softId);
			// user_id is sent as one string; the server parses it.
			param.AddParse ("user_id", user_id);
			return Post<DataClass<Object> >("batchDelete",param);
		}

		/// <summary>
		/// 批量开关群用户
		/// </summary>
		/// <returns>The online.</returns>
		/// <param name="user_id">User_id.</param>
		/// <param name="Flag">Flag.</param>
		public DataClass<Object> managementOnline(string userName,string token, string user_id, string Flag)
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token", token);
			param.AddParse("soft_id", softId);
			param.AddParse ("user_id", user_id);
			// The flag value is passed through unchanged under the key flag.
			param.AddParse ("flag", Flag);
			return Post<DataClass<Object> >("managementOnline",param);
		}

		/// <summary>
		/// 兑换群
		/// </summary>
		/// <returns>The qun.</returns>
		/// <param name="mealid">Mealid.</param>
		public DataClass<Object> exchangeQun(string userName, string token, string mealid)
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token", token);
			param.AddParse("soft_id", softId);
			param.AddParse ("mealid", mealid);
			// Reply returned whole so the caller can show its msg.
			return Post<DataClass<Object> >("exchangeQun",param);
		}

		public DataClass<Object> newReg(string userName, string token, string regUsername, string password, string repassword, string expire_time, string power)
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("username",userName);
			param.AddParse ("token", token);
			param.AddParse("soft_id", softId);
			// regUsername is the new account; username and token identify the admin making the
			// request.
			param.AddParse ("regUsername", regUsername);
			param.AddParse ("password", password);
			param.AddParse ("repassword", repassword);
			param.AddParse ("expire_time", expire_time);
			param.AddParse ("power", power);
			return Post<DataClass<Object> > ("newReg",param);
		}

		/// <summary>
		/// 修改群公告
		/// </summary>
		/// <returns>The proclamation.</returns>
		/// <param name="userName">User name.</param>
		/// <param name="token">Token.</param>
		/// <param name="notice">Notice.</param>
		internal DataClass<Object> updateProclamation(string userName, string token, string notice)
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token", token);
			param.AddParse("soft_id", softId);
			// Notice text is URL-encoded by ApiParam, so any characters can be sent.
			param.AddParse ("notice", notice);
			return Post<DataClass<Object> >("updateProclamation",param);
		}

		/// <summary>
		/// 晒计划结果
		/// </summary>
		/// <returns>The plan result.</returns>
		/// <param name="userName">User name.</param>
		/// <param name="token">Token.</param>
		/// <param name="data">Data.</param>
		internal List<sharePlanResult> sharePlanResult(string userName, string token, string data )
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token", token);
			param.AddParse("soft_id", softId);
			// The data argument is sent under the key where.
			param.AddParse ("where", data);
			return Post<DataClass<List<sharePlanResult>> >("sharePlanResult",param).data;
		}

		/// <summary>
		/// 修改权限
		/// </summary>
		/// <returns>The permissions.</returns>
		/// <param name="userName">User name.</param>
		/// <param name="token">Token.</param>
		/// <param name="power">Power.</param>
		///  <param name="time">时长</param>
		internal DataClass<Object> editPermissions(string userName, string token, string user_id, string  power, string time)
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("username", userName);
			param.AddParse ("token", token);
			param.AddParse("soft_id", softId);
			param.AddParse ("user_id", user_id);
			param.AddParse ("power", power);
			// The time argument is sent under the key time.
			param.AddParse ("time", time);
			return Post<DataClass<Object> >("editPermissions",param);
		}
		/// <summary>
		/// Sends only soft_id and unwraps .data from the reply.
		/// </summary>
		internal List<selectScoreEx> SelectScoreEx ()
		{
			ApiParam param = new ApiParam ();
			param.AddParse ("soft_id", softId);
			return Post<DataClass<List<selectScoreEx>> >("selectScoreEx",param).data;
		}

		public T Get<T>(FunctionAddress funct)
		{
			return default(T);
		}

		public T Post<T>(ApiParam param, FunctionAddress funct)
		{
			param.AddParse("soft_id", "3");
			return default(T);
		}

		private static void AddPostData(Dictionary<string, string> postData, ApiParam param)
		{
			foreach (var item in postData ?? new Dictionary<string, string>())
			{
				param.AddParse(item.Key, item.Value);
			}
			param.AddParse("soft_id", "3");
		}
	}
}
