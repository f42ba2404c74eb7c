/*
 * Runs one lottery's polling cycle on a background thread, while a one-second timer tracks the
 * time left to the next draw. Once that time runs out, the loop fetches the next draw, and on a
 * new draw number it raises the new-draw event and loads plan results on another thread. A result
 * with a plan timestamp older than the current draw is stale and goes to
 * PlanResultUpdateExceptionHandling, which refetches it and delivers it through the same success
 * path once it is fresh. OldPlanResult caches the latest results: full loads replace it and
 * single-plan loads patch it. LotteryPlayStart has to run first because it supplies the API object
 * that the loop and the timer use.
 */
using SolneRo;
using SolneRo.Api.CaiShen;
using SolneRo.Api.InterfaceExceptionRefresh;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace SolneRo.Api.HaoYunLai
{
    public class LotteryPlay : IDisposable
    {
        /// <summary>
        /// Lock object for the _newPlay exchange in NewPlay and for cache patching in
        /// UpdateOldPlanResult.
        /// </summary>
        private object obj = new object();
        /// <summary>
        /// When true, the next poll waits longer; it is set again on each new draw and cleared
        /// after one pause.
        /// </summary>
        private bool randomTime = true;
        private List<PlanResult> OldPlanResult = new List<PlanResult>();
        public string lotteryId { get; set; }

        public event Action<DataClass<nextPlan>> EventNewLotteryLoadComPletion;

        public event Action<DataClass<PlanResult[]>> EventAllPlanResultLoadComPletion;

        public event Action<DataClass<PlanResult[]>, List<string>> EventPlanResultLoadComPletion;

        public event Action<List<string>, string, bool> EventPlanResultUserExpired;

        public event Action<nextPlan, List<PlanResult>, LotteryInformation> EventPushDataToQQ;

        private HaoYunLaiSoftDataApi HaoYunLai;

        private TimeSpan _nextPlanLeftTime;

        private DateTime _nextPlan;

        public bool StopPlay { get; set; } = false;

        public bool ThreadEnd { get; private set; } = false;

        private DataClass<nextPlan> _newPlay;

        public TimeSpan NextPlayLeftTime { get => _nextPlanLeftTime; }

        /// <summary>
        /// Last value returned by newPlayProving, starting at 0.
        /// </summary>
        private int _lastPlanTime = 0;

        public LotteryPlay()
        {
        }

        public List<String> PlanName { get; set; }

        public String Phasecount { get; set; }

        public String Planner { get; set; }

        public List<lotteryAndPlannerData> LotteryAndPlannerDatas { get; private set; }

        /// <summary>
        /// _nextPlanLeftTime starts at zero, so the first loop pass polls right after its random
        /// pause, without waiting for the timer.
        /// </summary>
        public void LotteryPlayStart(HaoYunLaiSoftDataApi haoYunLai, string phasecount, string planer, List<String> planname, string lotteryId)
        {
            HaoYunLai = haoYunLai;
            ThreadEnd = false;
            Phasecount = phasecount;
            Planner = planer;
            PlanName = planname;
            this.lotteryId = lotteryId;
            Thread th = new Thread(() =>
            {
                StartNewPlay();
            })
            {
                IsBackground = true,
                Name = "开奖线程"
            };
            th.Start();

            timer = new System.Timers.Timer();
            timer.Elapsed += Timer_Elapsed;
            timer.Interval = 1000;
            timer.Start();
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Remaining time to the next draw, measured on server time by shifting the local clock
            // by the stored server-local offset. StartNewPlay polls only once this reaches zero or
            // below.
            _nextPlanLeftTime = _nextPlan - (DateTime.Now - HaoYunLai._ServerTimeAndLocalTimeDifference);
        }

        private void StartNewPlay(bool isNewLottery = false)
        {
            do
            {
                if (!StopPlay)
                    if (_nextPlanLeftTime.TotalSeconds <= 0 && !HaoYunLai.IsExpire)
                    {
                        // Random.Next excludes its upper bound, so the first pause after a new
                        // draw lasts 1000–3999 ms and later pauses last 1000–1999 ms.
                        Thread.Sleep(randomTime ? new Random().Next(1000, 1000 * 4) : new Random().Next(1000 , 1000 * 2));
                        randomTime = false;
                        NewPlay(isNewLottery);
                    }
                Thread.Sleep(1500);
            } while (!ThreadEnd);
        }

        private System.Timers.Timer timer;

        /// <summary>
        /// next_time is stored on every call, so the timer turns the remaining time positive and
        /// polling stops until the next draw. Only a new draw number triggers events and a result
        /// load. Exceptions are logged, and the loop keeps going.
        /// </summary>
        public void NewPlay(bool isNewLottery)
        {
            try
            {
                bool isNewLot = false;
                DataClass<nextPlan> result = HaoYunLai._ServerApi.newPlay(HaoYunLai.UserName, HaoYunLai.Token, lotteryId);
                _nextPlan = result.data.next_time;

                lock (obj)
                {
                    // On the first call _newPlay is null, so the first draw always counts as new.
                    if ((_newPlay == null || _newPlay.data.num != result.data.num) || isNewLottery)
                    {
                        randomTime = true;
                        isNewLot = true;
                    }
                    _newPlay = result;
                }
                if (isNewLot)
                {
                    EventNewLotteryLoadComPletion?.Invoke(result);

                    // Five arguments select the private overload with isStartLottery true, which
                    // waits in newPlanProving before fetching.
                    GetPlanResult(Phasecount, Planner, PlanName, true, true);
                }
            }
            catch (Exception e)
            {
                Log.writer(e, "1");
            }
        }

        /// <summary>
        /// Phase count and planner are always stored, but PlanName is replaced only on a full load;
        /// this overload never runs the proving wait.
        /// </summary>
        public void GetPlanResult(string phasecount, string planer, List<string> planname, bool isAll = false)
        {
            Phasecount = phasecount;
            Planner = planer;
            if (isAll) PlanName = planname;
            GetPlanResult(phasecount, planer, planname, isAll, false);
        }

        /// <summary>
        /// Each call runs on its own thread, and an empty name list does nothing. Error code 2001
        /// reports expiry with the names and the isAll flag; other failures go to the message box.
        /// </summary>
        private void GetPlanResult(string phasecount, string planer, List<string> planname, bool isAll = false, bool isStartLottery = false)
        {

            new Thread(() =>
            {
                try
                {
                    if (planname.Count == 0)
                    {
                        return;
                    }
                    if (isAll & isStartLottery) newPlanProving();

                    getPlanResult(phasecount, planer, planname, isAll);

                }
                catch (ApiException e)
                {
                    if (e.Code == 2001)
                        EventPlanResultUserExpired?.Invoke(planname, e.Msg, isAll);
                    else HaoYunLai.msgBox.Show(e, "getPlanResult");
                }
                catch (Exception e)
                {
                    HaoYunLai.msgBox.Show(e, "getPlanResult");
                }

            }).Start();

        }

        /// <summary>
        /// Polls once a second until the server value differs from the last one seen. The count
        /// check stops the loop at the latest on the eleventh request, when ++count reaches 11.
        /// </summary>
        private void newPlanProving()
        {
            bool isContinue = true;
            int count = 0;
            do
            {
                DataClass<int> result = HaoYunLai._ServerApi.newPlayProving("2", lotteryId);

                if (result.data != _lastPlanTime)
                {
                    _lastPlanTime = result.data;
                    isContinue = false;
                }
                Thread.Sleep(1000);

                Debug.WriteLine("计划询问----------------------------------");
                if (++count > 10) isContinue = false;
            } while (isContinue);
        }

        /// <summary>
        /// The handler captures the current draw's date_time, the request arguments and the cache.
        /// When a refetch is accepted, its callback passes the result to SuccessPlanAction, as a
        /// direct result would.
        /// </summary>
        private void PlanResultExceptionHandling(string phasecount, string planer, List<string> planname, bool isAll, string plannameStr)
        {
            PlanResultUpdateExceptionHandling<DataClass<PlanResult[]>> exceptionHandling = new PlanResultUpdateExceptionHandling<DataClass<PlanResult[]>>(
                                 HaoYunLai._ServerApi, HaoYunLai.UserName, HaoYunLai.Token
                                 , phasecount.Trim(), planer, plannameStr, lotteryId, isAll, OldPlanResult,
                                 _newPlay.data.date_time, (result) =>
                                 {
                                     SuccessPlanAction(planer, planname, isAll, result);
                                 }
                                 );

            ThreadAccess threadAccess = new ThreadAccess(exceptionHandling, 30, 1000);
            threadAccess.Start();
        }

        /// <summary>
        /// A full load replaces the cache and raises both the full-load event and the push event.
        /// The push event gets the current draw, a copy of the results, and a LotteryInformation
        /// built from the current fields with the given planner. A partial load patches the cache
        /// and raises the partial event with the names.
        /// </summary>
        private void SuccessPlanAction(string planer, List<string> planname, bool isAll, DataClass<PlanResult[]> result)
        {
            if (isAll)
            {
                OldPlanResult = result.data.ToList();
                EventAllPlanResultLoadComPletion?.Invoke(result);

                EventPushDataToQQ?.Invoke(_newPlay.data, result.data.ToList(), new LotteryInformation
                {
                    LotteryId = lotteryId,
                    Phasecount = Phasecount,
                    Planer = planer,
                    Planname = PlanName
                });
            }
            else
            {
                UpdateOldPlanResult(result);
                EventPlanResultLoadComPletion?.Invoke(result, planname);
            }
        }

        /// <summary>
        /// The names go to the server as a JSON array string. The result is delivered here only
        /// when RepeatedJudgment finds it current; otherwise the retry path delivers it later.
        /// </summary>
        private void getPlanResult(string phasecount, string planer, List<string> planname, bool isAll)
        {
            string plannameStr = JsonConvert.SerializeObject(planname);
            DataClass<PlanResult[]> result = HaoYunLai._ServerApi.getPlanResult(HaoYunLai.UserName, HaoYunLai.Token, phasecount.Trim(), planer, plannameStr, lotteryId);

            bool isUpdate = RepeatedJudgment(phasecount, planer, planname, isAll, result, plannameStr);

            if (!isUpdate)
            {
                SuccessPlanAction(planer, planname, isAll, result);
            }
        }

        private bool RepeatedJudgment(string phasecount, string planer, List<string> planname, bool isAll, DataClass<PlanResult[]> result, string plannameStr)
        {
            bool isRepeated = false;
            if (isAll)
            {
                // The first full load seeds the cache and is accepted without any date check.
                if (OldPlanResult.Count == 0)
                {
                    OldPlanResult = result.data.ToList();

                }
                else
                {
                    result.data.ToList().ForEach(i =>
                    {
                        // The pattern matches a four-digit year, two more numbers joined by "/" or
                        // "-", optional whitespace and three colon-separated numbers. Slashes are
                        // turned into dashes before parsing, and a plan with no match is not
                        // flagged.
                        Match matchDate = Regex.Match(i.plan, @"(\d{4}([/-]\d{1,2}){2})\s*(\d{1,2}(:\d{1,2}){2})");
                        if (DateTime.TryParse(matchDate.Value.Replace("/", "-"), out DateTime dt))
                        {
                            if (_newPlay.data.date_time > dt)
                            {
                                isRepeated = true;
                            }
                        }
                    });
                    if (isRepeated) PlanResultExceptionHandling(phasecount, planer, planname, isAll, plannameStr);
                }
            }
            else
            {
                // Partial results patch the cache here and are never marked as repeated.
                UpdateOldPlanResult(result);
            }

            return isRepeated;
        }

        /// <summary>
        /// A single-plan result updates the cached entry that has the same name, or is appended if
        /// there is none. Only the first element of a partial result is matched against the cache.
        /// </summary>
        private void UpdateOldPlanResult(DataClass<PlanResult[]> result)
        {
            lock (obj)
            {
                // An empty result.data makes First throw; on the GetPlanResult thread that
                // exception is caught and shown.
                if (OldPlanResult.Exists(c => c.planname == result.data.First().planname))
                    OldPlanResult.First(c => c.planname == result.data.First().planname).plan = result.data.First().plan;
                else OldPlanResult.AddRange(result.data);
            }
        }

        /// <summary>
        /// The loop ends after its current sleep or in-flight NewPlay. Result threads that have
        /// already started run to completion.
        /// </summary>
        public void Dispose()
        {
            ThreadEnd = true;
            timer?.Stop();
            timer?.Dispose();
        }
    }


    /// <summary>
    /// Repeats a getPlanResult request and accepts it only when no plan timestamp is earlier than
    /// PlayTime. UpdateSuccess hands the stored Result to the callback, so it has to follow a true
    /// UpdateJudgment; otherwise the callback gets null.
    /// </summary>
    internal class PlanResultUpdateExceptionHandling<T>
        : IDataUnupdatedExceptionHandling where T : DataClass<PlanResult[]>
    {
        private ServerApi ServerApi;
        private string UserName;
        private string Token;
        private string Phasecount, Planer, PlannameStr, LotteryId;
        private List<PlanResult> OldPlanResult;
        private bool IsAll;
        private Action<T> SuccessAction;
        private T Result;
        private DateTime PlayTime;

        public PlanResultUpdateExceptionHandling(ServerApi serverApi, string userName, string token, string phasecount,
            string planer, string plannameStr, string lotteryId, bool isAll, List<PlanResult> oldPlanResult, DateTime playTime, Action<T> successAction)
        {
            ServerApi = serverApi;
            UserName = userName;
            Token = token;
            Phasecount = phasecount;
            Planer = planer;
            PlannameStr = plannameStr;
            LotteryId = lotteryId;
            OldPlanResult = oldPlanResult;
            IsAll = isAll;
            PlayTime = playTime;
            SuccessAction = successAction;
        }

        public object GetData()
        {
            return ServerApi.getPlanResult(UserName, Token, Phasecount, Planer, PlannameStr, LotteryId);
        }

        public bool UpdateJudgment(object data)
        {
            // Data that is not a T, including null, is rejected.
            if (data is T)
            {
                var result = data as T;
                return Judgment(result);
            }
            else return false;
        }

        private bool Judgment(T result)
        {
            bool isTrue = true;
            // For example, if one of two plans is stamped a minute before PlayTime, isTrue becomes
            // false and Result keeps its previous value.
            result.data.ToList().ForEach(i =>
            {
                Match matchDate = Regex.Match(i.plan, @"(\d{4}([/-]\d{1,2}){2})\s*(\d{1,2}(:\d{1,2}){2})");
                // As in RepeatedJudgment, a plan with no parseable timestamp counts as current.
                if (DateTime.TryParse(matchDate.Value.Replace("/", "-"), out DateTime dt) && PlayTime > dt)
                {
                    isTrue = false;
                }
            });

            if (isTrue)
            {
                Result = result;
            }

            return isTrue;
        }
        public void UpdateSuccess()
        {
            SuccessAction.Invoke(Result);
        }
    }
}
