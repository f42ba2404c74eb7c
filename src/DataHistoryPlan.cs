/*
 * Response shape wrapping one HistoryPlan under string code and msg.
 */
namespace SolneRo
{
    class DataHistoryPlan
    {
        public string code;
        public string msg;
        public HistoryPlan data;
    }
    public class HistoryPlan
    {
        public string plan;
    }
}
