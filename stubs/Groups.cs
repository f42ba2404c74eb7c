// 供应商服务器的替身（stand-in）：软件 301 的群管理。
// 群用积分兑换，积分只来自测试自己的调用（SetScore）。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SolneRo.StandIn
{
    public partial class StandInServer
    {
        class Group
        {
            public int Quota;
            public string Notice = "";
            public List<Account> Members = new List<Account>();
        }

        /// <summary>
        /// 群套餐：id、人数、积分
        /// </summary>
        static readonly int[][] GroupPackages = { new[] { 1, 10, 100 }, new[] { 2, 50, 400 } };

        void AddGroupRoutes()
        {
            routes["foundQunList"] = r =>
            {
                Session(r);
                return GroupPackages.Select(p => new { id = p[0], bigtitle = p[1] + "人群", smalltitle = p[2] + "积分", bigtitleInt = p[1], smalltitleInt = p[2] }).ToList();
            };
            routes["exchangeQun"] = ExchangeGroup;
            routes["postAdminQun"] = r =>
            {
                Account admin = Session(r);
                Group group = admin.Group ?? throw Refuse("您还没有群！");
                return new
                {
                    admin = new { id = admin.Id, username = admin.Name, over_time = admin.OverTime, on_line_time = admin.OnLineTime, sub_login_time = admin.LoginTime },
                    user = group.Members.Select(m => new { id = m.Id, username = m.Name, power = m.Power, sub_expire_time = m.OverTime, on_line_time = m.OnLineTime, sub_login_time = m.LoginTime }).ToList(),
                    statistics = new
                    {
                        id = admin.Id,
                        uid = admin.Id,
                        qun_quota = group.Quota,
                        qun_quota_num = group.Members.Count,
                        qun_adim = group.Quota,
                        qun_adim_num = group.Members.Count(m => m.OnLineTime != ""),
                        qun_notice = group.Notice,
                    },
                };
            };
            routes["newReg"] = NewMember;
            routes["batchDelete"] = r =>
            {
                Group group = AdminGroup(r);
                List<Account> members = Members(group, r["user_id"]);
                group.Members.RemoveAll(members.Contains);
                return new Reply("删除成功！");
            };
            routes["managementOnline"] = r =>
            {
                Group group = AdminGroup(r);
                Members(group, r["user_id"]).ForEach(m => m.OnLineTime = r["flag"] == "1" ? Now() : "");
                return new Reply("修改成功！");
            };
            routes["editPermissions"] = r =>
            {
                Group group = AdminGroup(r);
                if (!int.TryParse(r["power"], out int power) || !double.TryParse(r["time"], NumberStyles.Float, CultureInfo.InvariantCulture, out double days))
                    throw Refuse("权限或时长错误！");
                Members(group, r["user_id"]).ForEach(m =>
                {
                    m.Power = power;
                    m.OverTime = m.OverTime.AddDays(days);
                });
                return new Reply("修改成功！");
            };
            routes["updateProclamation"] = r =>
            {
                AdminGroup(r).Notice = r["notice"];
                return new Reply("公告修改成功！");
            };
        }

        /// <summary>
        /// 仅群管理员可调用
        /// </summary>
        Group AdminGroup(Request request)
        {
            return Session(request).Group ?? throw Refuse("您不是群管理员！");
        }

        /// <summary>
        /// user_id：以 "," 连接的成员 id
        /// </summary>
        static List<Account> Members(Group group, string ids)
        {
            return ids.Split(',').Select(id => group.Members.FirstOrDefault(m => m.Id.ToString() == id.Trim()) ?? throw Refuse("用户" + id + "不是本群成员！")).ToList();
        }

        object ExchangeGroup(Request request)
        {
            Account account = Session(request);
            int[] package = GroupPackages.FirstOrDefault(p => p[0].ToString() == request["mealid"]) ?? throw Refuse("群套餐不存在！");
            if (account.Score < package[2]) throw Refuse("积分不足！");
            account.Score -= package[2];
            account.Group = account.Group ?? new Group();
            account.Group.Quota += package[1];
            return new Reply("兑换成功，获得" + package[1] + "人群！");
        }

        object NewMember(Request request)
        {
            Group group = AdminGroup(request);
            if (group.Members.Count >= group.Quota) throw Refuse("群成员已满！");
            if (!DateTime.TryParse(request["expire_time"], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime expire) || !int.TryParse(request["power"], out int power))
                throw Refuse("到期时间或权限错误！");
            Account member = AddAccount(request["regUsername"], request["password"], request["repassword"]);
            member.OverTime = expire;
            member.Power = power;
            group.Members.Add(member);
            return new Reply("添加成功！");
        }
    }
}
