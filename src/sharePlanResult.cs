/*
 * Field-only record of five strings, with no behavior.
 */
namespace SolneRo
{
    public class sharePlanResult
    {
        public string soft_id;
        public string planer;
        public string planname;
        public string phasecount;
        public string plan;
    }
}
