/*
 * Starts and stops one LotteryPlay per LotteryInformation and relays each play's push event
 * through a single shared factory event. Each play's push event goes to Lp_EventPushDataToQQ,
 * which re-raises it on the factory, so subscribers attach once here rather than to every play.
 * LotteryInformation carries the settings for a play and can be compared field by field with a
 * running LotteryPlay.
 */
using SolneRo.Api.HaoYunLai;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolneRo.Api.CaiShen
{
    public class LotteryFactory
    {
        /// <summary>
        /// Holds the plays started by NewLotteryPlay until EndAllLotteryPlay disposes them and
        /// swaps in an empty list.
        /// </summary>
        public List<LotteryPlay> lotteryPlays;

        private static LotteryFactory instance;

        public event Action<nextPlan, List<PlanResult>, LotteryInformation> EventPushDataToQQ;

        /// <summary>
        /// The instance is created lazily on the first call, and every later call returns that same
        /// object.
        /// </summary>
        public static LotteryFactory GetInstance()
        {
            if (instance == null)
            {
                instance = new LotteryFactory();
            }
            return instance;
        }

        private LotteryFactory()
        {
            lotteryPlays = new List<LotteryPlay>();
        }

        /// <summary>
        /// Each entry gets a new play, which is subscribed and started before it is added, so the
        /// play's threads already run when it appears in lotteryPlays.
        /// </summary>
        public void NewLotteryPlay(HaoYunLaiSoftDataApi haoYunLai,List<LotteryInformation> lotIns)
        {
            lotIns.ForEach(lotIn =>
            {
                LotteryPlay lp = new LotteryPlay();
                lp.EventPushDataToQQ += Lp_EventPushDataToQQ;
                lp.LotteryPlayStart(haoYunLai, lotIn.Phasecount, lotIn.Planer, lotIn.Planname, lotIn.LotteryId);
                lotteryPlays.Add(lp);
            });
        }

        private void Lp_EventPushDataToQQ(nextPlan plan, List<PlanResult> planResults, LotteryInformation lotteryInformation)
        {
            EventPushDataToQQ?.Invoke(plan,planResults,lotteryInformation);
        }

        /// <summary>
        /// Disposing ends each play's loop and timer; the list is then replaced rather than
        /// cleared.
        /// </summary>
        public void EndAllLotteryPlay()
        {
            lotteryPlays.ForEach(i => i.Dispose());
            lotteryPlays = new List<LotteryPlay>();
        }


        /// <summary>
        /// Delegates to LotteryInformation.Equals, which reads the fields of a LotteryPlay.
        /// </summary>
        private static bool IsSameLottery(LotteryInformation lotIn, LotteryPlay i)
        {
            if (lotIn.Equals(i))
            {
                return true;
            }
            else return false;
        }
    }

    public class LotteryInformation
    {
        public string Phasecount;
        public string Planer;
        public List<string> Planname;
        public string LotteryId;

        /// <summary>
        /// The comparison is against a LotteryPlay rather than another LotteryInformation: phase
        /// count, planner and lottery id must match exactly, and the plan names must hold the same
        /// strings in any order.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool same = true;
            var other = obj as LotteryPlay;
            same = same && Phasecount == other.Phasecount;
            same = same && Planer == other.Planner;
            same = same && LotteryId == other.lotteryId;
            same = same && SameListString(Planname, other.PlanName);
            return same;
        }

        /// <summary>
        /// Equal counts and containment alone are not enough: ["a","a","b"] and ["a","b","b"] pass
        /// both checks, but the sorted copies differ at index 1, so the method returns false.
        /// </summary>
        private bool SameListString(List<string> list1, List<string> list2)
        {
            if (list1 == null && list2 == null) return true;
            else if (list1 == null || list2 == null) return false;
            else if (list1.Count != list2.Count || !list1.All(list2.Contains)) return false;
            else
            {
                // Sorted copies are compared, so the callers' Planname lists keep their order.
                list1 = list1.OrderBy(i => i).ToList();
                list2 = list2.OrderBy(i => i).ToList();

                var count = list1.Count;
                for (int i = 0; i < count; i++)
                {
                    if (String.Compare(list1[i], list2[i]) != 0)
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }
}
