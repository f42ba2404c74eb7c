/*
 * Extends UserApi with lottery data. Most fetch methods call one _ServerApi endpoint and pass the
 * result to a matching event. HistoryPlay, GetPlanner, VersionUpdata and quitLogin run on new
 * threads, while GetSoftAd, GetCustomerServiceQQ and GetLotteryId block the caller, so their
 * handlers run on the caller's thread. The constructor creates a LotteryPlay and relays its events
 * outward, and the newest-draw relay also caches the draw for NewPlay and NextPlan. The fetch
 * methods catch their own errors and either log them with a short code or hand them to the
 * injected message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolneRo.Api.HaoYunLai;
using SolneRo.Tools;
using Newtonsoft.Json;

namespace SolneRo
{

    /// <summary>
    /// 软件相关api打包
    /// </summary>
    public class HaoYunLaiSoftDataApi : UserApi
    {
        #region 事件
        /// <summary>
        /// 加载历史方案结果
        /// </summary>
        public event Action<DataClass<historyPlay[]>> EventHistoryPlanLoadCompletion;
        /// <summary>
        /// 加载方案下拉控件
        /// </summary>
        public event Action<PlannerAndPlan> EventPlannerLoadComPletion;
        /// <summary>
        /// 加载方案下拉控件-201新版：一个彩种对应一套下拉集合
        /// </summary>
        public event Action<lotteryAndPlannerData[]> EventPlannerLoadComPletion201;
        /// <summary>
        /// 最新一期数据
        /// </summary>
        public event Action<DataClass<nextPlan>> EventNewLotteryLoadComPletion;
        /// <summary>
        /// 方案结果加载完成
        /// </summary>
        public event Action<DataClass< PlanResult[]>, List<string>> EventPlanResultLoadComPletion;
        /// <summary>
        /// 所有方案数据加载完毕
        /// </summary>
        public event Action<DataClass<PlanResult[]>> EventAllPlanResultLoadComPletion;
        /// <summary>
        /// 更新事件
        /// </summary>
        public event Action<DataClass<VersionNew>> EventVersionUpdata;

        /// <summary>
        /// 广告数据下载完成
        /// </summary>
        public event Action<DataClass<Softad[]>> EventSoftAdLoadComPlention;
        /// <summary>
        /// 软件方案结果试用期过期事件
        /// </summary>
        public event Action<List<string>, string, bool> EventPlanResultUserExpired;
        /// <summary>
        /// 获取QQ完成
        /// </summary>
        public event Action<DataClass<CustomerServiceQQ>> EventCustomerServiceQQLoadComPlention;
        /// <summary>
        /// 彩种id和彩种名称数据
        /// </summary>
        public event Action<List<LotteryId>> EventLotteryIdLoadComPletion;
        #endregion

        #region 字段属性
        /// <summary>
        /// Kept apart from the base class's private copy so this class can report its own errors.
        /// </summary>
        internal IMsgBox msgBox;

        /// <summary>
        /// VersionUpdata compares this with the server's ver. Only a strictly greater server number
        /// raises EventVersionUpdata: 1.76 does, 1.75 does not.
        /// </summary>
        string _version = "1.75";

        /// <summary>
        /// 本地保存的历史记录方案
        /// </summary>
        public string HistoryPlanNum = "";
        /// <summary>
        /// Set in this class only by the LotteryPlay newest-draw relay and cleared by ExitLogin.
        /// NewPlay exposes it.
        /// </summary>
        internal DataClass<nextPlan> _newPlay;
        /// <summary>
        /// Holds next_time from the last relayed draw. It stays default(DateTime) until the first
        /// draw arrives.
        /// </summary>
        internal DateTime _nextPlan;
        public DateTime NextPlan
        {
            get
            {
                return _nextPlan;
            }
        }

        /// <summary>
        /// 开奖剩余时间
        /// </summary>
        public string NextPlanLeftTime
        {
            get
            {
                // Passes lotteryPlay.NextPlayLeftTime through TimeTools.LotteryTime, so 4 min 7 s
                // shows as 04:07.
                return TimeTools.LotteryTime(lotteryPlay.NextPlayLeftTime);
            }
        }

        /// <summary>
        /// Created once in the constructor. Dispose and ExitLogin both dispose it without creating
        /// a new one.
        /// </summary>
        public LotteryPlay lotteryPlay;

        /// <summary>
        /// Lottery id sent with the history and play requests. Changing it affects only requests
        /// made afterwards.
        /// </summary>
        public string lotteryId = "6";

        public DataClass<nextPlan> NewPlay
        {
            get
            {
                return this._newPlay;
            }
        }

        /// <summary>
        /// Filled only by the per-lottery branch of GetPlanner. For the other soft ids it stays
        /// null.
        /// </summary>
        public List<lotteryAndPlannerData> LotteryAndPlannerDatas { get; private set; }
        /// <summary>
        /// Set by GetLotteryId and null until a call succeeds.
        /// </summary>
        public List<LotteryId> LotteryAndId { get; private set; }

        public string Soft_id { get; private set; }

        #endregion

        public HaoYunLaiSoftDataApi(string uri, string soft_id, IMsgBox msgBox) : base(uri, soft_id, msgBox)
        {
            this.msgBox = msgBox;
            lotteryPlay = new LotteryPlay();
            // The draw is cached before it is forwarded, so NewPlay and NextPlan already show it
            // when EventNewLotteryLoadComPletion handlers run. data.data is dereferenced here, so
            // a payload without data throws inside the relay.
            lotteryPlay.EventNewLotteryLoadComPletion += data =>
            {
                _newPlay = data;
                _nextPlan = data.data.next_time;
                EventNewLotteryLoadComPletion?.Invoke(data);
            };
            // The other LotteryPlay events pass through unchanged. With no subscriber, the ?. call
            // does nothing.
            lotteryPlay.EventPlanResultLoadComPletion += (result, planname) => EventPlanResultLoadComPletion?.Invoke(result, planname);
            lotteryPlay.EventAllPlanResultLoadComPletion += result => EventAllPlanResultLoadComPletion?.Invoke(result);
            lotteryPlay.EventPlanResultUserExpired += (planname, msg, isAll) => EventPlanResultUserExpired?.Invoke(planname, msg, isAll);
            this.Soft_id = soft_id;
        }
        public void AddUserDueHandle(Action act)
        {
            // Attaches the handler straight to _ServerApi.UserDueHandle. RemoveUserDueHandle
            // detaches it again.
            _ServerApi.UserDueHandle += act;
        }
        public void RemoveUserDueHandle(Action act)
        {
            _ServerApi.UserDueHandle -= act;
        }



        /// <summary>
        /// 获取历史方案并判断是否挂机期数
        /// </summary>
        public void GetHisToryPlanAndNewPlan(string phasecount, string planner, List<string> planname)
        {
            // The lock only serializes callers of this method. HistoryPlay returns as soon as its
            // thread starts, so the history fetch itself runs outside the lock.
            lock (this)
            {
                try
                {
                    HistoryPlay();
                    lotteryPlay.LotteryPlayStart(this, phasecount, planner, planname, lotteryId);
                }
                catch (Exception ex)
                {
                    // Failures are only logged, under code "2", and are not shown to the user.
                    Log.writer(ex, "2");
                }
            }
        }
        /// <summary>
        /// 历史方案
        /// </summary>
        /// <returns></returns>
        public void HistoryPlay(bool isLottery = false)
        {
            new System.Threading.Thread(() =>
            {
                try
                {
                    DataClass<historyPlay[]> data = _ServerApi.historyPlay(UserName, Token, lotteryId);
                    // The event fires only when the first entry's num differs from the last one
                    // seen, or when isLottery is true. For example, stored "100", server "100" and
                    // isLottery false raise nothing. The | operator evaluates data.data[0] in
                    // every case, so an empty array throws and is logged as "3".
                    if (HistoryPlanNum != data.data[0].num | isLottery)
                    {
                        HistoryPlanNum = data.data[0].num;
                        EventHistoryPlanLoadCompletion?.Invoke(data);
                    }
                }
                catch (Exception ex)
                {
                    Log.writer(ex, "3");
                }
            }).Start();

        }

        /// <summary>
        /// 获取方案下拉控件方案
        /// </summary>
        public void GetPlanner()
        {
            new System.Threading.Thread(() =>
            {
                try
                {
                    // These nine soft ids use the per-lottery format: the event gets a
                    // lotteryAndPlannerData array and the list is cached. Any other id gets one
                    // PlannerAndPlan and nothing is cached.
                    if (Soft_id == "114" || Soft_id == "201" || Soft_id == "301" || Soft_id == "113" || Soft_id == "112" || Soft_id == "111" || Soft_id == "103" || Soft_id == "102" || Soft_id == "101")
                    {//201
                        DataClass<lotteryAndPlannerData[]> data = _ServerApi.getPlanner201();
                        // The event is raised before LotteryAndPlannerDatas is assigned, so a
                        // handler reading that property still sees the earlier value.
                        EventPlannerLoadComPletion201?.Invoke(data.data);
                        LotteryAndPlannerDatas = data.data.ToList();
                    }
                    else
                    {
                        DataClass<PlannerAndPlan> data = _ServerApi.getPlanner();
                        EventPlannerLoadComPletion?.Invoke(data.data);
                    }
                }
                catch (Exception ex)
                {
                    msgBox.Show(ex, "getPlanner");
                }
            }).Start();

        }
        /// <summary>
        /// 版本更新
        /// </summary>
        public void VersionUpdata()
        {
            new System.Threading.Thread(() =>
            {
                try
                {
                    DataClass<VersionNew> data = _ServerApi.version();
                    // The local version is parsed in the invariant culture, so "1.75" reads as
                    // 1.75 under any locale.
                    if (data.data.ver > double.Parse(_version, System.Globalization.CultureInfo.InvariantCulture))
                    {
                        EventVersionUpdata?.Invoke(data);
                    }
                }
                catch (Exception ex)
                {
                    msgBox.Show(ex, "versionUpdata");
                }
            }).Start();

        }
        /// <summary>
        /// 获取广告数据
        /// </summary>
        /// <returns></returns>
        public void GetSoftAd()
        {
            // Runs on the calling thread, unlike HistoryPlay or GetPlanner, so the ad event is
            // raised there too.
            try
            {
                DataClass<Softad[]> data = _ServerApi.softad();
                EventSoftAdLoadComPlention?.Invoke(data);
            }
            catch (Exception ex)
            {
                msgBox.Show(ex, "getSoftAd");

            }
        }
        /// <summary>
        /// 获取客服QQ
        /// </summary>
        public void GetCustomerServiceQQ()
        {
            try
            {
                DataClass<CustomerServiceQQ> data = _ServerApi.GetCustomerServiceQQ();
                EventCustomerServiceQQLoadComPlention?.Invoke(data);
            }
            catch (Exception ex)
            {
                msgBox.Show(ex, "GetCustomerServiceQQ");
            }
        }

        /// <summary>
        /// 获取彩种id和名称
        /// </summary>
        public void GetLotteryId()
        {
            try
            {
                // LotteryAndId is replaced only when the call succeeds. On failure the earlier
                // list stays.
                DataClass<List<LotteryId>> data = _ServerApi.GetLotteryId();
                LotteryAndId = data.data;
                EventLotteryIdLoadComPletion?.Invoke(data.data);
            }
            catch (Exception ex)
            {
                msgBox.Show(ex, "GetLotteryId");
            }
        }
        /// <summary>
        /// 退出登录
        /// </summary>
        public void quitLogin()
        {
            // Runs in the background with the current name and token and does not wait for the
            // server. Failures are only logged.
            new System.Threading.Thread(() =>
            {
                try
                {
                    _ServerApi.QuitLogin(UserName, Token);
                }
                catch (Exception ex)
                {
                    Log.writer(ex, "4");
                }
            }).Start();
        }

        /// <summary>
        /// Disposes only lotteryPlay. The base class's renewal and timing threads keep running
        /// until ExitLogin sets their exit flag.
        /// </summary>
        public void Dispose()
        {
            this.lotteryPlay.Dispose();
        }

        public override void ExitLogin()
        {
            // Clearing HistoryPlanNum makes the next HistoryPlay raise its event whatever num the
            // server returns. The cached draw is cleared before lotteryPlay is disposed and the
            // base threads are told to stop.
            this.HistoryPlanNum = "";
            _newPlay = null;
            this.lotteryPlay.Dispose();
            base.ExitLogin();
        }
    }
}
