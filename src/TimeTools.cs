/*
 * Turns TimeSpans into display strings. RemainingTimeShow shows account time left and LotteryTime
 * shows a draw countdown.
 */
using System;

namespace SolneRo.Tools
{
    class TimeTools
    {
        /// <summary>
        /// 剩余时间展示
        /// </summary>
        /// <param name="timeSpan">时间段对象</param>
        /// <returns></returns>
        public static string RemainingTimeShow(TimeSpan timeSpan)
        {
            // Uses 360-day years and 30-day months. For example, 400 days gives 1 year, 1 month
            // and 10 days.
            int Year = timeSpan.Days / 360;
            int Month = (timeSpan.Days % 360) / 30;
            int Day = (timeSpan.Days % 360) % 30;


            DateTime tt = DateTime.Now;
            tt = tt.Add(timeSpan);

            // The span is added to the local clock first. If it ends in 2030 or later, a fixed
            // label is returned however large the span is. Otherwise only the largest units are
            // shown, three at a time.
            if (tt.Year >= 2030)
                return "永久";
            else if (Year > 0)
                return Year + "年" + Month + "月" + Day + "天";
            else if (Month > 0)
                return Month + "月" + Day + "天" + timeSpan.Hours + "小时";
            else if (Day > 0)
                return Day + "天" + timeSpan.Hours + "小时" + timeSpan.Minutes + "分钟";
            else if (timeSpan.Hours > 0)
                return timeSpan.Hours + "小时" + timeSpan.Minutes + "分钟";
            else if (timeSpan.Minutes > 0 || timeSpan.Seconds > 0)
                return timeSpan.Minutes + "分钟" + timeSpan.Seconds + "秒";
            else
            {
                // Reached for spans under one second and for negative spans, since every component
                // is then zero or negative.
                return "已到期！";
            }
        }
        /// <summary>
        /// 开奖时间计时
        /// </summary>
        /// <param name="time">计时时间</param>
        /// <returns></returns>
        public static string LotteryTime(TimeSpan time)
        {

            string str;
            // Fields are zero-padded: 1 h 2 m 3 s gives 01:02:03 and 2 m 5 s gives 02:05. Hours is
            // the 0–23 component, so whole days are not shown. A span with no positive hours,
            // minutes or seconds gets a waiting label.
            if (time.Hours > 0)
            {
                str = time.Hours.ToString().PadLeft(2, '0') + ":" + time.Minutes.ToString().PadLeft(2, '0') + ":" + time.Seconds.ToString().PadLeft(2, '0');
            }
            else if (time.Minutes > 0)
            {
                str = time.Minutes.ToString().PadLeft(2, '0') + ":" + time.Seconds.ToString().PadLeft(2, '0');
            }
            else if (time.Seconds > 0)
            {
                str = time.Minutes.ToString().PadLeft(2, '0') + ":" + time.Seconds.ToString().PadLeft(2, '0');
            }
            else str = "获取中……";

            return str;
        }
    }
}
