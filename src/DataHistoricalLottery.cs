/*
 * Field-only response shape: code and msg strings plus an array of HistoricalLottery entries, each
 * holding two strings.
 */
namespace SolneRo
{
    class DataHistoricalLottery
    {
        public string code;
        public string msg;
        public HistoricalLottery[] data;
    }
    public class HistoricalLottery
    {
        /// <summary>
        /// 当前期数
        /// </summary>
        public string num;
        /// <summary>
        /// 最新开奖号码
        /// </summary>
        public string number;
    }
}
