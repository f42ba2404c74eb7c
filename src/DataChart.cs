/*
 * Field-only chart records. DataChart carries status strings and a ChartPoint array, and each
 * point has a date and numbers that default to zero.
 */
using System;

namespace SolneRo
{
    public class DataChart
    {
        public string code;
        public string msg;
        public string coupling;
        public ChartPoint[] data;
    }

    public class ChartPoint
    {
        public DateTime plandate;
        public double winning = 0;
        public double nowinning = 0;
        public double coupling = 0;
        public double coupling_num = 0;
    }
}
