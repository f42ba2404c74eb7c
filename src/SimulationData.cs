/*
 * Field-only records. MainFromData bundles a draw's strings, two timestamps and an array of
 * coupling id/value int pairs. SimulationData holds a group of int, double and string settings.
 * Nothing here validates or computes any value.
 */
using System;

namespace SolneRo
{
    public class MainFromData
    {
        public string num;
        public string number;
        public DateTime date_time;
        public string[] expert;
        public string plan;
        public DateTime now_time;
        public coupling[] now_coupling;
    }
    public class coupling
    {
        public int lid;
        public int now_coupling;
    }
    /// <summary>
    /// 仿真软件数据
    /// </summary>
    public class SimulationData
    {
        public int City;
        public DateTime Date;
        public int TouZhuQianTiLianGua;
        public int LianGuaDay;
        public int TouZhuTiaoJian;
        public int ZhuiHaoQiShu;
        public double Money;
        public double BeiLv;
        public string StarNumber;
        public int TouZhuCaoZuo;
        public int Number;
        public string ZhuiHaoBeiShu;
    }
}
