namespace SolneRo
{
    public class FoundQunList
    {
        /// <summary>
        /// 粒度
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 大标题
        /// </summary>
        public string bigtitle { get; set; }
        /// <summary>
        /// 小标题
        /// </summary>
        public string smalltitle { get; set; }
        /// <summary>
        /// 大标题int
        /// </summary>
        public int bigtitleInt { get; set; }
        /// <summary>
        /// 小标题int
        /// </summary>
        public int smalltitleInt { get; set; }
    }

}
