using System;

namespace SolneRo
{
    /// <summary>
    /// 标准的接收数据类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DataClass<T>
    {
        public string code;
        public string msg;
        /// <summary>
        /// data can be null or the type default when the reply carries no payload.
        /// </summary>
        public T data;
    }

    /// <summary>
    /// Both times come from the server. The client works out its clock offset from now_time, not
    /// from its local clock.
    /// </summary>
    public class UseTimeEnd
    {
        public DateTime over_time;
        public DateTime now_time;
    }
    
    /// <summary>
    /// This has the same shape as UseTimeEnd plus a score, for soft 301.
    /// </summary>
    public class UseTimeEnd301
    {
        public DateTime over_time;
        public DateTime now_time;
        public int score;
    }
    public class Rechangecode
    {
        public string code;
        public string msg;
    }
    public class RechargeLinkList
    {
        public string url;
        public string title;
    }
    /// <summary>
    /// These are nullable because the server may leave out score or account.
    /// </summary>
    public class IntegralAndBalance
    {
        public double? score;
        public double? account;
        public DateTime over_time;
    }
    public class VersionNew
    {
        /// <summary>
        /// The version is compared numerically, so "1.10" parses as 1.1 and counts as older than
        /// 1.75.
        /// </summary>
        public double ver;
        public string url;
        public string update_exp;
    }
    /// <summary>
    /// stage and tip carry the meanings noted on each field. tip is true when the token is already
    /// in use on another machine.
    /// </summary>
    public class EvenHangingRecord
    {
        //未挂机
        public string stage;
        //token已在其它机器登录
        public bool tip;

    }
    public class MaxCoupling
    {
        public string msg;
        public string code;
        /// <summary>
        /// Paging totals come alongside the current page of data.
        /// </summary>
        public int totalpage;
        public int totalcount;
        public MaxCouplingData[] data;
    }
    public class MaxCouplingData
    {
        public DateTime plandate;
        public int winning;
        public int nowinning;
        public int coupling;
    }
    //签到查询
    class getUserSign
    {
        public DateTime date;
        /// <summary>
        /// 已签到天数
        /// </summary>
        public int days;
        /// <summary>
        /// qiandao is the list of day markers that have been signed. is_sign is a string flag, not
        /// a bool.
        /// </summary>
        public int[] qiandao;
        public string is_sign;
    }
    //签到
    class signScore
    {
        /// <summary>
        /// score is a string here but sign_score is an int.
        /// </summary>
        public string score;
        /// <summary>
        /// 连续登录天数
        /// </summary>
        public int day;
        /// <summary>
        /// 签到奖励积分
        /// </summary>
        public int sign_score;
    }
    public class selectScoreEx
    {
        /// <summary>
        /// 积分兑换方案id
        /// </summary>
        public int id;
        /// <summary>
        /// 兑换天数
        /// </summary>
        public string bigtitle;
        /// <summary>
        /// 兑换积分
        /// </summary>
        public string smalltitle;

    }
    //余额兑换方案
    class selectAccountEx
    {
        /// <summary>
        /// 余额兑换时间方案id
        /// </summary>
        public int id;
        /// <summary>
        /// 兑换天数
        /// </summary>
        public string bigtitle;
        /// <summary>
        /// 兑换价格
        /// </summary>
        public string smalltitle;
        /// <summary>
        /// 失效时间
        /// </summary>
        public string sendtitle;
    }

    public class Softad
    {
        public string imgpath;
        public string img_wz;
    }
    public class StartAdvertising
    {
        public string imgpath;
        public string url;
        /// <summary>
        /// 客服QQ
        /// </summary>
        public string qq;
        /// <summary>
        /// 影藏的qq
        /// </summary>
        public System.Collections.Generic.List<string> qq2;
    }

    class LuckNum
    {
        /// <summary>
        /// 中奖号码
        /// </summary>
        public string lucky_num;
    }
    class LuckNumCount
    {
        /// <summary>
        /// 中奖号码
        /// </summary>
        public string lucky_num;
        /// <summary>
        /// 随机
        /// </summary>
        public string prize_id;
        /// <summary>
        /// 中奖内容
        /// </summary>
        public string prize;
    }
    public class Login
    {
        public string code;
        public string over_time;
        /// <summary>
        /// 服务器时间
        /// </summary>
        public string now_time;
        public string token;

    }
    public class Login301
    {
        public string code;
        /// <summary>
        /// 过期时间
        /// </summary>
        public string over_time;
        /// <summary>
        /// 服务器时间
        /// </summary>
        public string now_time;
        public string token;
        /// <summary>
        /// 301软件权限列表
        /// </summary>
        public System.Collections.Generic.List<Power> powerList;
        /// <summary>
        /// 软件权限值
        /// </summary>
        public int? power;
        /// <summary>
        /// 中一群权限
        /// </summary>
        public bool qun;
    }
    public class Power
    {
        public string name;
        public int val;
    }
    /// <summary>
    /// This type has no fields. It shares its name with a UserApi method.
    /// </summary>
    class scoreExDate
    {      
    }
    public class historyPlay
    {
        /// <summary>
        /// 最新开奖期数
        /// </summary>
        public string num;

        /// <summary>
        /// 最新开奖号码
        /// </summary>
        public string number;
    }
    public class PlannerAndPlan
    {
        /// <summary>
        /// 方案下拉选择列表
        /// </summary>
        public string[] planer;

        /// <summary>
        /// 方案
        /// </summary>
        public Plan[] planname;

    }
    public class lotteryAndPlannerData
    {
        public string lotteryId;
        public PlannerAndPlan lotteryData;
    }
    public class Plan
    {
        /// <summary>
        /// 方案名
        /// </summary>
        public string title;

        /// <summary>
        /// 方案投注内容，暂时只有一组内容，方便以后扩展第二组、第三组甚至更多
        /// </summary>
        public string[] content;

    }
    public class nextPlan
    {
        /// <summary>
        /// 刚开奖的期数
        /// </summary>
        public string num;

        /// <summary>
        /// 刚开奖的号码
        /// </summary>
        public string number;

        /// <summary>
        /// 服务器时间
        /// </summary>
        public DateTime next_time;

        /// <summary>
        /// 下一期时间
        /// </summary>
        public DateTime date_time;

    }
    public class PlanResult
    {
        /// <summary>
        /// 方案名
        /// </summary>
        public string planname;
        /// <summary>
        /// 方案内容
        /// </summary>
        public string plan;
    }

    public class CustomerServiceQQ
    {
        public string title;
        public string qq;
    }
    public class LotteryId
    {
        public string Lottery_id;
        public string Lottery_name;
    }
}
