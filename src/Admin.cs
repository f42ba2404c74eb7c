/*
 * Declares property-only records with no behavior. PostAdminQun groups one Admin, a list of
 * UserItem entries and one Statistics record. Every value, including times and the *_num counts,
 * is typed as string, so any arithmetic or date comparison needs the caller to parse it first.
 */
namespace SolneRo
{
    public class Admin
    {
        public string id { get; set; }
        public string username { get; set; }
        public string over_time { get; set; }
        public string on_line_time { get; set; }
        public string sub_login_time { get; set; }

    }
    public class UserItem
    {
        public string id { get; set; }
        public string username { get; set; }
        public string power { get; set; }
        public string sub_expire_time { get; set; }
        public string on_line_time { get; set; }
        public string sub_login_time { get; set; }
    }
    public class Statistics
    {
        public string id { get; set; }
        public string uid { get; set; }
        public string qun_quota { get; set; }
        public string qun_quota_num { get; set; }
        public string qun_adim { get; set; }
        public string qun_adim_num { get; set; }
        public string qun_batch { get; set; }
        public string qun_batch_num { get; set; }
        public string qun_notice { get; set; }
    }
    public class PostAdminQun
    {
        public Admin admin { get; set; }
        /// <summary>
        /// Has no initializer, so the list is null until something assigns it.
        /// </summary>
        public System.Collections.Generic.List<UserItem> user { get; set; }
        public Statistics statistics { get; set; }
    }
}
