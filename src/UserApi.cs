/*
 * Keeps a logged-in session. Login fetches a token and expiry, then starts two background threads.
 * One renews the token every ten minutes, or every minute after a failed renewal. The other
 * recomputes the remaining time each second against a server-corrected clock. ChangeToken swaps
 * tokens under a lock, and the server API can also trigger it through two callbacks registered
 * once. Account actions call _ServerApi and report failure through the message box and a false
 * return. ExitLogin sets a flag that ends both loops. Subclasses hook in through the virtual
 * login, expiry and time methods.
 */
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using SolneRo.Tools;
using Newtonsoft.Json;

namespace SolneRo
{
    /// <summary>
    /// 用户相关api打包
    /// </summary>
    public class UserApi
    {
        /// <summary>
        /// Failures below are routed here labeled with the method name. retrieveThePassword is the
        /// exception and passes ex.ToString() instead.
        /// </summary>
        private IMsgBox _MsgBox;
        #region 数据
        /// <summary>
        /// 服务器api
        /// </summary>
        internal ServerApi _ServerApi;
        /// <summary>
        /// 用户验证令牌
        /// </summary>
        private string _token;
        /// <summary>
        /// 旧令牌
        /// </summary>
        private string _oldToken;
        /// <summary>
        /// 用户剩余使用时间
        /// </summary>
        private TimeSpan _ReminingTime;
        /// <summary>
        /// 用户到期时间
        /// </summary>
        private DateTime _ExpiryTime;
        /// <summary>
        /// 从服务器获取的时间
        /// </summary>
        private DateTime _NowServerTime;
        /// <summary>
        /// 服务器时间与本地时间之差
        /// </summary>
        internal TimeSpan _ServerTimeAndLocalTimeDifference;
        /// <summary>
        /// 用户账户
        /// </summary>
        private string _UserName;
        #endregion
        #region token 控制相关
        /// <summary>
        /// token 刷新线程
        /// </summary>
        private Thread threadRefToken;
        /// <summary>
        /// 剩余时间更新线程
        /// </summary>
        private Thread threadRefRemainingTime;

        /// <summary>
        /// Guards _token. The Token getter and all of ChangeToken hold it, so a read waits while a
        /// renewal, including its 1.5 s pause, is in progress.
        /// </summary>
        private object obj = new object();
        /// <summary>
        /// Login clears it and ExitLogin sets it. Both loops check it only before sleeping, so
        /// after exit a thread can finish one more sleep and its server call.
        /// </summary>
        private bool threadExit = false;
        private bool serverCallbacksAdded = false;
        /// <summary>
        /// Milliseconds between renewals. It is 600000 (10 min) normally, drops to 60000 after a
        /// failed ChangeToken, and goes back after a success.
        /// </summary>
        private int tokenRefTime = 10 * 60 * 1000;
        /// <summary>
        /// Waits for any renewal in progress before returning _token.
        /// </summary>
        internal string Token
        {
            get
            {
                lock (obj)
                {
                    return _token;
                }
            }
        }
        #endregion

        #region public 属性
        /// <summary>
        /// 用户到期时间
        /// </summary>
        public DateTime DueTime
        {
            get
            {
                // Set from the login response and updated by each UserExpiration call that finds
                // time left.
                return _ExpiryTime;
            }
        }
        /// <summary>
        /// 用户剩余使用时间
        /// </summary>
        public String StrReTime
        {
            get
            {
                // Formats the value RefUserRemainingTime last computed. Before the first tick this
                // is TimeSpan.Zero.
                return TimeTools.RemainingTimeShow(_ReminingTime);
            }
        }
        /// <summary>
        /// 用户是否已到期
        /// </summary>
        public bool IsExpire
        {
            get
            {
                // True once the computed remaining time is negative. Exactly zero, as before the
                // first tick, does not count as expired.
                return _ReminingTime.TotalSeconds < 0;
            }
        }
        /// <summary>
        /// 登录用户帐号
        /// </summary>
        public string UserName
        {
            get
            {
                return _UserName;
            }
        }
        #endregion

        #region 事件
        /// <summary>
        /// 广告下载完成
        /// </summary>
        public event Action<DataClass<StartAdvertising>> CompletionOfAdDownloads;
        /// <summary>
        /// 余额购买取时信息
        /// </summary>
        public event Action<DataClass<RechargeLinkList[]>> EventBuyRechangeCodeLoadComPletion;
        /// <summary>
        /// 充值成功
        /// </summary>
        public event Action EventRechargeSuccess;
        #endregion

        #region token登录
        /// <summary>
        /// Only creates the server API. No network call is made and no thread starts until Login.
        /// </summary>
        public UserApi(string uri, string soft_id, IMsgBox msgBox)
        {
            _MsgBox = msgBox;
            this._ServerApi = new ServerApi(uri, soft_id, msgBox);

        }
        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="userid">登录用户名</param>
        /// <param name="pass">密码</param>
        /// <returns></returns>
        public bool Login(string userid, string pass)
        {
            try
            {
                // Cleared first so that threads stopped by an earlier ExitLogin can run again.
                threadExit = false;
                Login loginData = GetLoginData(userid, pass);

                _token = loginData.token;
                // Both start as the new token. ChangeToken later moves the previous token into
                // _oldToken.
                _oldToken = loginData.token;

                // 回调只添加一次，重复登录不会叠加刷新
                if (!serverCallbacksAdded)
                {
                    serverCallbacksAdded = true;
                    // 添加server回调
                    _ServerApi.TokenErrHandle += () =>
                    {
                        // On a token error, the server API receives the renewed token. If renewal
                        // fails, it gets the unchanged one.
                        ChangeToken(Token);
                        return _token;
                    };
                    _ServerApi.CheckTokenForOldToken += () =>
                    {
                        try
                        {
                            // Renews from the previous token with doubleTokenPost set.
                            return ChangeToken(_oldToken, true);
                        }
                        catch (Exception)
                        {
                            return false;
                        }
                    };
                    // 添加server回调 ---End
                }

                // A new thread is made only if none exists or the last one has ended, so repeated
                // logins do not stack renewal loops. A thread still sleeping after ExitLogin is
                // reused, because threadExit was cleared above.
                if (threadRefToken == null || !threadRefToken.IsAlive)
                {
                    threadRefToken = new Thread(RefToken);
                    threadRefToken.Name = "token刷新线程";
                    threadRefToken.IsBackground = true;
                    threadRefToken.Start();
                }

                // Parsed with the current culture. A value that does not parse throws into the
                // catch, and Login returns false.
                _ExpiryTime = DateTime.Parse(loginData.over_time);

                _NowServerTime = DateTime.Parse(loginData.now_time);

                // This offset is added to local time later. For example, local 12:00:00 and server
                // 11:59:50 give +15 s, so RefUserRemainingTime compares expiry with DateTime.Now +
                // 15 s.
                _ServerTimeAndLocalTimeDifference = DateTime.Now - _NowServerTime + TimeSpan.Parse("00:00:05");

                // Uses the same reuse rule as the renewal thread. This thread updates the
                // remaining time.
                if (threadRefRemainingTime == null || !threadRefRemainingTime.IsAlive)
                {
                    threadRefRemainingTime = new Thread(() =>
                    {
                        RefUserRemainingTime();
                    });
                    threadRefRemainingTime.IsBackground = true;
                    threadRefRemainingTime.Name = "计时线程";
                    threadRefRemainingTime.Start();
                }

                _UserName = userid;

                // Subclass hook, called last and only after every step above has succeeded.
                LoginSuccessful();

                return true;
            }
            catch (Exception ex)
            {
                _MsgBox.Show(ex, "login");
                return false;
            }

        }
        /// <summary>
        /// 获取登录数据
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="pass"></param>
        /// <returns></returns>
        protected virtual Login GetLoginData(string userid, string pass)
        {
            // Overridable so a subclass can get login data another way. Returning null makes Login
            // fail through its catch.
            return _ServerApi.Login(userid, pass);
        }

        /// <summary>
        /// 登录成功后调用
        /// </summary>
        protected virtual void LoginSuccessful()
        {
        }

        /// <summary>
        /// 注册
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="passWord">密码</param>
        /// <param name="repassword">确认密码</param>
        /// <param name="QQ">QQ</param>
        /// <param name="code">验证码</param>
        /// <returns>成功与否</returns>
        public bool register(string userName, string passWord, string repassword, string QQ, string code)
        {
            try
            {
                // The server's msg is shown whatever the result, but only code "200" counts as
                // success.
                DataClass<string> data = _ServerApi.register(userName, passWord, repassword, QQ, code);
                if (data.code == "200")
                {
                    _MsgBox.Show(data.msg);
                    return true;
                }
                _MsgBox.Show(data.msg);
                return false;
            }
            catch (Exception ex)
            {
                _MsgBox.Show(ex, "register");
                return false;
            }
        }
        /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="oldpassword">旧密码</param>
        /// <param name="newpassword">新密码</param>
        /// <param name="repassword">重复密码</param>
        /// <returns>修改成功与否</returns>
        public bool ChangePasswork(string oldpassword, string newpassword, string repassword)
        {
            try
            {
                // Success means the call did not throw. Its return value is not examined.
                _ServerApi.pwd(_UserName, Token, oldpassword, newpassword, repassword);
                return true;
            }
            catch (Exception ex)
            {
                _MsgBox.Show(ex, "changePasswork");
            }
            return false;
        }
        /// <summary>
        /// 找回密码
        /// </summary>
        /// <param name="userName">账户</param>
        /// <param name="QQ">QQ码</param>
        /// <param name="passWord">新密码</param>
        /// <param name="rePassWord">重复密码</param>
        /// <returns></returns>
        public bool retrieveThePassword(string userName, string QQ, string passWord, string rePassWord)
        {
            try
            {
                _ServerApi.retrieveThePassword(userName, QQ, passWord, rePassWord);
                return true;
            }
            catch (Exception ex)
            {
                // Shows the exception's full text rather than the exception with a label.
                _MsgBox.Show(ex.ToString());
            }
            return false;
        }
        /// <summary>
        /// token刷新线程
        /// </summary>
        private void RefToken()
        {
            while (true)
            {
                if (threadExit)
                {
                    return;
                }
                // Sleeps first, so the first renewal comes one interval after Login, not at once.
                Thread.Sleep(tokenRefTime);
                if (ChangeToken(Token))
                {
                    tokenRefTime = 10 * 60 * 1000;
                }
                else
                {
                    tokenRefTime = 60 * 1000;
                }
            }
        }

        /// <summary>
        /// 更换 user token 
        /// </summary>
        /// <returns></returns>
        private bool ChangeToken(string token, bool doubleTokenPost =false)
        {
            // obj is held through the server call and the 1.5 s sleep, so Token readers and other
            // renewals wait for the whole exchange.
            lock (obj)
            {
                try
                {
                    DataClass<string> data = _ServerApi.checktokens(token, _UserName, doubleTokenPost);
                    // Only code "200" swaps tokens: the current token becomes _oldToken and
                    // data.data becomes the new one. Any other code, or an exception, keeps both
                    // tokens and returns false.
                    if (data.code == "200")
                    {
                        Log.writer(DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss")+"本地token已更新");
                        _oldToken = _token;
                        _token = data.data;

                        Thread.Sleep(1500);

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // The failure is only logged, and the caller sees false.
                    Log.writer(ex, token, _oldToken);
                }
                return false;
            }
        }

        /// <summary>
        /// 计算用户剩余时间
        /// </summary>
        /// <param name="loop">循环</param>
        private void RefUserRemainingTime(bool loop = true)
        {
            // With loop false, one pass runs; rechargeCode uses this. Each pass sleeps before it
            // computes.
            int sleep = 1000;
            do
            {
                if (threadExit)
                {
                    return;
                }
                Thread.Sleep(sleep);
                DateTime localTime = DateTime.Now + _ServerTimeAndLocalTimeDifference;
                // Once the corrected clock passes expiry, the server is asked again. If it still
                // reports expiry, checks slow to one per minute. If it reports time left, the new
                // expiry applies and the next pass goes back to one second.
                if (_ExpiryTime < localTime)
                {
                    if (UserExpiration())
                        sleep = 60000;
                }
                else
                    sleep = 1000;
                // This turns negative after expiry, which is what IsExpire tests. For example,
                // expiry 10:00:00 and corrected time 10:00:30 give −30 s.
                _ReminingTime = _ExpiryTime - localTime;
            } while (loop);
        }
        /// <summary>
        /// 用户到期检查
        /// </summary>
        public bool UserExpiration()
        {
            // Returns false only when the server's over_time is later than its now_time. Expiry or
            // any exception returns true, but only expiry calls UserExpiredProcessing.
            try
            {
                UseTimeEnd UseTime = GetUserLeftTime();
                if (UseTime.over_time > UseTime.now_time)
                {
                    _ExpiryTime = UseTime.over_time;
                    _NowServerTime = UseTime.now_time;
                    // Unlike Login, no five-second margin is added here.
                    _ServerTimeAndLocalTimeDifference = DateTime.Now - _NowServerTime;
                    return false;
                }
                UserExpiredProcessing();
            }

            catch (Exception ex)
            {
                Log.writer(ex, "6");
            }
            return true;
        }

        protected virtual UseTimeEnd GetUserLeftTime()
        {
            // Overridable source of the server's expiry and current time for UserExpiration.
            return _ServerApi.membertime(_UserName, Token);
        }

        #endregion
        #region 用户相关api

        /// <summary>
        /// 充值
        /// </summary>
        /// <param name="rechangecode">充值码</param>
        public bool rechargeCode(string rechangecode)
        {
            try
            {
                // Success means the call returned: its msg is shown and EventRechargeSuccess is
                // raised.
                DataClass<string> data = _ServerApi.rechargeCode(Token, _UserName, rechangecode);
                _MsgBox.Show(data.msg);
                EventRechargeSuccess?.Invoke();
                GetUserLeftTime();
                new Thread(() =>
                {
                    // Refreshes the expiry from the server, then runs one remaining-time pass
                    // after a one-second sleep, so StrReTime updates without waiting for the
                    // ticking thread.
                    UserExpiration(); RefUserRemainingTime(false);
                }).Start();
                return true;
            }
            catch (Exception ex)
            {
                _MsgBox.Show(ex, "rechargeCode");
            }
            return false;
        }
        /// <summary>
        /// 积分兑换
        /// </summary>
        /// <param name="days">兑换的天数</param>
        /// <param name="flag">兑换确认</param>
        /// <param name="mealid">方案Id</param>
        /// <returns></returns>
        public bool scoreExDate(string days, string flag, string mealid)
        {
            try
            {
                DataClass<string> data = _ServerApi.scoreExDate(Token, _UserName, days, flag,mealid);
                _MsgBox.Show(data.msg);
                // The expiry refresh runs on its own thread, so this returns right after the
                // message is shown.
                Thread thread = new Thread(() =>
                {
                    UserExpiration();
                });
                thread.Start();
                return true;
            }
            catch (Exception ex)
            {
                _MsgBox.Show(ex, "scoreExDate");
            }
            return false;
        }
        /// <summary>
        /// 余额兑换
        /// </summary>
        /// <param name="days">兑换的天数</param>
        /// <param name="flag">兑换确认</param>
        /// <param name="mealid">方案Id</param>
        public bool amountExDate(string days, string flag, string mealid)
        {
            try
            {
                DataClass<string> data = _ServerApi.amountExDate(Token, _UserName, days, flag,mealid);
                _MsgBox.Show(data.msg);
                Thread thread =new Thread(()=> { UserExpiration(); });
                thread.Start();
                return true;
            }
            catch (Exception ex)
            {
                _MsgBox.Show(ex, "amountExDate");
            }
            return false;
        }
        /// <summary>
        /// 获取用户积分和余额
        /// </summary>
        /// <param name="result">获取的数据</param>
        /// <returns></returns>
        public bool returnIntegral(out DataClass<IntegralAndBalance> result)
        {
            try
            {
                result = _ServerApi.returnIntegral(Token, _UserName);
                return true;
            }
            catch (Exception ex)
            {
                _MsgBox.Show(ex, "returnIntegral");
            }

            // On failure, result is null, so check the return value before using it.
            result = null;
            return false;
        }
        /// <summary>
        /// 下载广告-启动时显示
        /// </summary>
        public void Advertisement()
        {
            // Handlers of CompletionOfAdDownloads run on this worker thread.
            new Thread(()=>{
                try
                {
                    DataClass<StartAdvertising>  data = _ServerApi.Advertisement();
                    CompletionOfAdDownloads?.Invoke(data);
                }
                catch (Exception ex)
                {
                    _MsgBox.Show(ex, "advertisement");
                }
            }).Start();
        }
        /// <summary>
        /// 用户到期主动处理
        /// </summary>
        protected virtual void UserExpiredProcessing()
        {
            
        }
        /// <summary>
        /// 余额购买充值码
        /// </summary>
        public void buyRechangeCode()
        {
            // Runs in the background and delivers the link list through
            // EventBuyRechangeCodeLoadComPletion.
            new Thread(()=> {
                try
                {
                    DataClass<RechargeLinkList[]> data = _ServerApi.BuyRechangeCode();
                    EventBuyRechangeCodeLoadComPletion.Invoke(data);
                }
                catch (Exception ex)
                {
                    _MsgBox.Show(ex, "buyRechangeCode");
                }
            }).Start();
        }
        #endregion
        /// <summary>
        /// 退出当前用户
        /// </summary>
        public virtual void ExitLogin()
        {
            // Only sets the flag. Threads stop at their next check after any current sleep, and
            // the token is not cleared.
            threadExit = true;
        }
    }

}
