/*
 * Extends the base data API with group-admin features: it logs in through Login301 to keep the
 * user's power list, power value and group flag, reads the member score from membertime301, and
 * wraps the server's group calls. After a successful login it starts a background fetch of the
 * admin group data, then refreshes the remaining time synchronously before handing over to the
 * base class. Several group actions run on background threads, report the outcome through msgBox,
 * and re-fetch the admin group so adminQun and EventAdminQunUpdate stay current. Score changes
 * raise EventScoreRef, and member lists are delivered through EventGroupItemsLoadComPletion.
 */
using System;
using System.Collections.Generic;

namespace SolneRo.Api
{
    /// <summary>
    /// 彩神接口
    /// </summary>
	public class CaiShenSoftDataApi:HaoYunLaiSoftDataApi
	{
        /// <summary>
        /// 权限列表,默认
        /// </summary>
		public List<Power> PowerList;
        /// <summary>
        /// 用户类型
        /// </summary>
		public bool qun;
        /// <summary>
        /// Backing field for Score; assign through Score so that EventScoreRef fires.
        /// </summary>
        private int _score;
        /// <summary>
        /// Raised on the worker thread started by FoundQunList with the list the server returned;
        /// it is not raised when the request throws.
        /// </summary>
        public event Action<List<FoundQunList>> EventGroupItemsLoadComPletion;

        /// <summary>
        /// 用户积分
        /// </summary>
        public int Score {
            get {
                return _score;
            }
            // Every assignment raises EventScoreRef, even when the value is unchanged, and
            // handlers run on whatever thread assigned it (GetUserLeftTime from LoginSuccessful or
            // exchangeQun).
            set {
                _score = value;
                if (null != EventScoreRef)
                    EventScoreRef();
            }
        }

        public event Action EventScoreRef;

        /// <summary>
        /// 管理员的密友查询
        /// </summary>
        public event Action EventAdminQunUpdate;
        /// <summary>
        /// 服务器查询到的用户权限
        /// </summary>
        public Nullable<int> Power=new Nullable<int>();
        /// <summary>
        /// 管理员群管理信息
        /// </summary>
        PostAdminQun adminQun=null;
        /// <summary>
        /// 密友信息查询失败与否？
        /// </summary>
        public bool hasPostAdminQun =true;
        /// <summary>
        /// 最近一次的密友查询失败信息
        /// </summary>
        public string NowPostAdminQunMesg = "";

        /// <summary>
        /// 获取群管理信息
        /// </summary>
        public PostAdminQun GetAdminQun {
            // Reading this property can block: when nothing is cached it fetches synchronously on
            // the caller's thread through GetPostAdminQun, which swallows its own errors, and it
            // also updates NoQun as a side effect.
            get {
                if (adminQun == null) {
                    GetPostAdminQun();
                }
                // A failed fetch leaves adminQun null, so NoQun becomes true and the caller
                // receives null.
                if(adminQun==null)
                {
                    NoQun = true;
                }
                else
                {
                    NoQun = false;
                }
                return adminQun;
            }
        }

        /// <summary>
        /// 用户是否加入群
        /// </summary>
        public bool NoQun=true;

        public CaiShenSoftDataApi(String uri, String soft_id, IMsgBox msgBox) : base(uri,soft_id, msgBox) { }

        /// <summary>
        /// Login301 validates and posts the login; its exceptions propagate to the caller.
        /// PowerList, Power and qun are kept only on this instance, and only code, times and token
        /// are copied into the base Login result.
        /// </summary>
        protected override Login GetLoginData(string userid, string pass)
        {
            Login301 temp = _ServerApi.Login301(userid, pass);
            PowerList = temp.powerList;
            Power = temp.power;
            qun = temp.qun;

            Login temp2 = new Login()
            {
                code = temp.code,
                now_time = temp.now_time,
                over_time = temp.over_time,
                token = temp.token,
            };
            return temp2;
        }
        /// <summary>
        /// 成功登录
        /// </summary>
        protected override void LoginSuccessful()
        {
            // PostAdminQun returns at once and finishes on its own thread, so group data may
            // arrive after base.LoginSuccessful. GetUserLeftTime runs synchronously and sets Score
            // first; its return value is not used here.
            PostAdminQun();
            GetUserLeftTime();
            base.LoginSuccessful();
        }

        /// <summary>
        /// 获取用户使用剩余时间
        /// </summary>
        /// <returns>用户剩余时间关于本系统时间</returns>
        protected override UseTimeEnd GetUserLeftTime()
        {
            // The score comes back with the time reply; assigning it raises EventScoreRef before
            // the times are returned.
            var json = _ServerApi.membertime301(UserName, Token);
            Score = json.score;
            return new UseTimeEnd()
            {
                now_time=json.now_time,
                over_time=json.over_time,
            };
        }

        /// <summary>
        /// 管理人的密友，查询群内成员的情况！
        /// </summary>
        public void PostAdminQun() {

            // Returns immediately; the result arrives later through adminQun, hasPostAdminQun and
            // EventAdminQunUpdate, set on the worker thread.
            new System.Threading.Thread(() => {
                GetPostAdminQun();
            }).Start();
            
        }
        /// <summary>
        /// 管理人的密友，查询群内成员的情况！
        /// </summary>
        private void GetPostAdminQun()
        {
            // On success it replaces adminQun, raises EventAdminQunUpdate and then sets
            // hasPostAdminQun. Any exception, including one thrown by a handler, sets
            // hasPostAdminQun false and stores the full exception text. A failed request keeps the
            // previous adminQun; a handler that throws leaves the new adminQun in place while
            // hasPostAdminQun reads false.
            try
            {
                adminQun = _ServerApi.PostAdminQun(UserName, Token);
                if (null != EventAdminQunUpdate)
                {
                    EventAdminQunUpdate();
                }
                hasPostAdminQun = true;
            }
            catch (Exception e)
            {
                hasPostAdminQun = false;
                NowPostAdminQunMesg = e.ToString();
            }
        }
        /// <summary>
        /// 查询群内所有成员
        /// </summary>
		public void FoundQunList()
        {
            // Nothing is cached: the list goes only to event subscribers, and a failure is shown
            // through msgBox.
            System.Threading.Thread t = new System.Threading.Thread(() =>
            {
                try
                {
                    List<FoundQunList> data = _ServerApi.foundQunList(UserName, Token);

                    if (null != EventGroupItemsLoadComPletion)
                    {
                        EventGroupItemsLoadComPletion(data);
                    }
                }
                catch (Exception ex)
                {
                    msgBox.Show(ex.ToString());
                }
            });
            t.IsBackground = true;
            t.Start();
        }

		/// <summary>
		/// 批量移除群用户
		/// </summary>
		/// <param name="user_id">User_id.</param>
		public void BatchDelete(string user_id)
		{
            // The group data is re-fetched on this same worker before the server message is shown,
            // so subscribers to EventAdminQunUpdate see the change first. user_id is passed on to
            // the server as a single string.
            System.Threading.Thread t = new System.Threading.Thread(() =>
            {
                try
                {
                    DataClass<Object> data=_ServerApi.batchDelete(UserName, Token, user_id);
                    GetPostAdminQun();
                    msgBox.Show(data.msg);

                }
                catch (Exception ex)
                {
                    msgBox.Show(ex.ToString());
                }
            });
            t.IsBackground = true;
            t.Start();
        }

		/// <summary>
		/// 批量开关群用户
		/// </summary>
		/// <param name="user_id">User_id.</param>
		/// <param name="flag">Flag.</param>
		public void managementOnline(string user_id, string flag)
		{
            // Same sequence as BatchDelete: server call, synchronous group refresh on the worker,
            // then the server's message.
            System.Threading.Thread t = new System.Threading.Thread(() =>
            {
                try
                {
                    DataClass<Object> data = _ServerApi.managementOnline(UserName, Token, user_id, flag);
                    GetPostAdminQun();
                    msgBox.Show(data.msg);

                }
                catch (Exception ex)
                {
                    msgBox.Show(ex.ToString());
                }
            });
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// 批量开关群用户
        /// </summary>
        /// <param name="userId1"></param>
        /// <param name="userId2"></param>
        /// <param name="flag1">默认是 管理1 上线  </param>
        /// <param name="flag2">默认是 管理2 下线</param>
        public void managementOnline(string userId1,string userId2,string flag1="1",string flag2="0")
        {
            // A call with exactly two string arguments binds to the (user_id, flag) overload
            // above, because C# prefers the candidate that needs no default values; at least three
            // arguments are needed to reach this one. Empty ids are skipped: userId1 "12" with
            // userId2 "" sends one request with flag "1". If the first request throws, the second
            // is not sent.
            System.Threading.Thread t = new System.Threading.Thread(() =>
            {
                try
                {
                    if (!string.IsNullOrEmpty (userId1)) 
                    {
                        _ServerApi.managementOnline(UserName, Token, userId1, flag1);
                    }
                    if(!string.IsNullOrEmpty(userId2))
                    {
                        _ServerApi.managementOnline(UserName, Token, userId2, flag2);
                    }
                    GetPostAdminQun();
                    // A fixed success text is shown here, not the server's msg.
                    msgBox.Show("修改成功！");

                }
                catch (Exception ex)
                {
                    msgBox.Show(ex.ToString());
                }
            });
            t.IsBackground = true;
            t.Start();
        }

		/// <summary>
		/// 兑换群
		/// </summary>
		/// <returns>The qun.</returns>
		/// <param name="mealid">Mealid.</param>
		public bool exchangeQun (string mealid)
		{
			// Runs on the caller's thread. After the server accepts, it starts a background group
			// refresh, refreshes the time synchronously and sets NoQun false without waiting for
			// the refresh. If GetUserLeftTime throws, the method returns false even though the
			// exchange request already succeeded.
			try
			{
				DataClass<Object> data = _ServerApi.exchangeQun(UserName, Token, mealid);
				msgBox.Show(data.msg);
                PostAdminQun();
				GetUserLeftTime();
                NoQun = false;
                return true;
			}
			catch (Exception ex) 
			{
				msgBox.Show(ex.ToString());
                return false;
			}
		}

		/// <summary>
		/// Synchronous; both server messages and errors go only to msgBox, so the caller gets no
		/// success indication.
		/// </summary>
		public void newReg(string regUsername, string password, string repassword, string expire_time, string power)
		{
			try
			{
				DataClass<Object> data = _ServerApi.newReg(UserName, Token, regUsername, password, repassword, expire_time, power);
				msgBox.Show(data.msg);
			}
			catch (Exception ex) 
			{
				msgBox.Show(ex.ToString());
			}
		}

		/// <summary>
		/// 修改群公告
		/// </summary>
		/// <returns><c>true</c>, if proclamation was updated, <c>false</c> otherwise.</returns>
		/// <param name="notice">Notice.</param>
		public bool  updateProclamation (string notice)
		{
			try {
				// The cached notice is patched locally instead of re-fetched, so GetAdminQun
				// reflects it with no network call; EventAdminQunUpdate is not raised.
				DataClass<Object> data = _ServerApi.updateProclamation (UserName, Token, notice);
                if (adminQun != null) adminQun.statistics.qun_notice = notice;
				msgBox.Show (data.msg);
                return true;
			} catch (Exception ex) {
				msgBox.Show (ex.ToString ());
                return false;
			}
		}

		/// <summary>
		/// 晒计划结果
		/// </summary>
		/// <returns>The plan result.</returns>
		/// <param name="data">Data.</param>
		public List<sharePlanResult> SharePlanResult(string data )
		{
			// Starts as an empty list, so a failed request returns an empty list rather than null.
			var res=new List<sharePlanResult>();
			try
			{
				res=_ServerApi.sharePlanResult (UserName, Token, data);
			}
			catch (Exception ex) 
			{
				msgBox.Show(ex.ToString());
			}
			return res;
		}

		/// <summary>
		/// 修改权限
		/// </summary>
		/// <returns>The permissions.</returns>
		/// <param name="user_id">User identifier.</param>
		/// <param name="power">Power.</param>
		/// <param name="time">Time.</param>
		public void EditPermissions(string user_id, string power, string time)
		{
			try
			{
				DataClass<Object> data = _ServerApi.editPermissions(UserName, Token, user_id, power, time);
				msgBox.Show(data.msg);
				// The group refresh runs in the background, so this method returns before adminQun
				// reflects the new permissions.
				PostAdminQun();
			}
			catch (Exception ex) 
			{
				msgBox.Show(ex.ToString());
			}
		}

		/// <summary>
		/// Unlike SharePlanResult, a failure here returns null, so callers must check for it.
		/// </summary>
		public List<selectScoreEx> SelectScoreEx ()
		{
			try {
				return _ServerApi.SelectScoreEx ();
			} catch (Exception ex) {
				msgBox.Show (ex.ToString ());
			}
            return null;
		}
	}
}
