/*
 * Tests group management for soft id 301. User301 registers a plain user, and Admin adds score and
 * buys group "1". The tests then drive member registration, online switching, permissions,
 * deletion and the group notice. Group state is checked through Shown, which keeps requesting the
 * group view until a predicate holds. This is needed because queries the library starts itself at
 * login or purchase can arrive late and overwrite GetAdminQun with older data. Messages from the
 * library are read with MsgBox.Last or awaited with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SolneRo.Api;
using Xunit;
using static SolneRo.Tests.StandIns;

namespace SolneRo.Tests
{
    public class GroupTests
    {
        static CaiShenSoftDataApi User301(MsgBox box)
        {
            return LoggedIn(Shared, (url, b) => new CaiShenSoftDataApi(url, "301", b), box);
        }

        /// <summary>
        /// 买了 10 人群的管理员
        /// </summary>
        static CaiShenSoftDataApi Admin(MsgBox box)
        {
            CaiShenSoftDataApi api = User301(box);
            // Score 100 covers group "1". The view test then shows this group with a quota of 10.
            Shared.SetScore(api.UserName, 100);
            Assert.True(api.exchangeQun("1"));
            return api;
        }

        /// <summary>
        /// 反复 PostAdminQun，直到 EventAdminQunUpdate 之后的群信息满足 shown；
        /// 登录与兑换时库自己发起的查询可能晚到，带来旧的群信息
        /// </summary>
        static PostAdminQun Shown(CaiShenSoftDataApi api, Func<PostAdminQun, bool> shown)
        {
            // An AutoResetEvent resets after each successful WaitOne, so each poll consumes one
            // update.
            var updated = new AutoResetEvent(false);
            Action set = () => updated.Set();
            api.EventAdminQunUpdate += set;
            // Each pass fails if no update arrives within 10 seconds. The whole loop is bounded by
            // WaitUntil's 20 seconds.
            WaitUntil(() =>
            {
                api.PostAdminQun();
                Assert.True(updated.WaitOne(10000));
                return shown(api.GetAdminQun);
            });
            // Unsubscribes so that later updates do not signal an event nobody waits on.
            api.EventAdminQunUpdate -= set;
            return api.GetAdminQun;
        }

        [Fact]
        public void GroupViewIsNullWithoutAGroupAndShowsTheBoughtGroup()
        {
            var api = User301(new MsgBox());
            Assert.Null(api.GetAdminQun);
            Assert.True(api.NoQun);

            Shared.SetScore(api.UserName, 100);
            Assert.True(api.exchangeQun("1"));
            // Skips any stale null view that arrives before the purchased group.
            PostAdminQun qun = Shown(api, q => q != null);
            Assert.False(api.NoQun);
            Assert.Equal(api.UserName, qun.admin.username);
            Assert.NotEmpty(qun.admin.sub_login_time);
            // A new group has an admin login time, no members, a quota of 10 and 0 used.
            Assert.Empty(qun.user);
            Assert.Equal("10", qun.statistics.qun_quota);
            Assert.Equal("0", qun.statistics.qun_quota_num);
        }

        [Fact]
        public void GroupPackagesAreListedAndBoughtOnlyWithEnoughScore()
        {
            var box = new MsgBox();
            var api = User301(box);
            List<FoundQunList> packages = null;
            api.EventGroupItemsLoadComPletion += data => packages = data;
            api.FoundQunList();
            WaitUntil(() => packages != null);
            Assert.Equal(new[] { "10人群", "50人群" }, packages.Select(p => p.bigtitle));
            // Two packages in this order, costing 100 and 400.
            Assert.Equal(new[] { 100, 400 }, packages.Select(p => p.smalltitleInt));

            Shared.SetScore(api.UserName, 150);
            // With 150 points the 400 package is refused with a message. The 100 package succeeds
            // and leaves 150 − 100 = 50.
            Assert.False(api.exchangeQun(packages[1].id));
            Assert.Equal("积分不足！", box.Last);
            Assert.True(api.exchangeQun(packages[0].id));
            Assert.False(api.NoQun);
            Assert.Equal(50, api.Score);
        }

        [Fact]
        public void AdminsMemberCallsShowInTheGroupAndOthersAreRefused()
        {
            var box = new MsgBox();
            var admin = Admin(box);
            string name1 = NewUserName(), name2 = NewUserName();
            admin.newReg(name1, "secret1", "secret1", "2030-01-01 00:00:00", "1");
            Assert.Equal("添加成功！", box.Last);
            admin.newReg(name2, "secret1", "secret1", "2030-01-01 00:00:00", "1");

            var memberBox = new MsgBox();
            // The member uses a separate API and box, so its refusal does not mix with the admin's
            // messages.
            var member = new CaiShenSoftDataApi(Shared.BaseUrl, "301", memberBox);
            Assert.True(member.Login(name1, "secret1"));
            member.newReg(NewUserName(), "secret1", "secret1", "2030-01-01 00:00:00", "1");
            Assert.Equal("您不是群管理员！", memberBox.Last);

            // Reads the current GetAdminQun on each call, so it sees whatever view the last Shown
            // loaded.
            Func<string, UserItem> user = name => admin.GetAdminQun.user.Single(u => u.username == name);
            // Waits until both members are listed and the first one has a non-empty login time.
            Shown(admin, q => q.user.Count == 2 && q.user.Any(u => u.username == name1 && u.sub_login_time != ""));
            Assert.Equal("2030-01-01 00:00:00", user(name1).sub_expire_time);
            string id1 = user(name1).id, id2 = user(name2).id;

            admin.managementOnline(id1, "1");
            box.WaitFor("修改成功！");
            Shown(admin, q => user(name1).on_line_time != "");
            // The named arguments put id2 first and id1 second. The view must then show the second
            // member online and the first one offline.
            admin.managementOnline(userId1: id2, userId2: id1);
            box.WaitFor("修改成功！");
            Shown(admin, q => user(name2).on_line_time != "" && user(name1).on_line_time == "");

            admin.EditPermissions(id1, "0", "2");
            Assert.Equal("修改成功！", box.Last);
            Shown(admin, q => user(name1).power == "0");
            // The expiry ends up two days after the value given at registration, and power becomes
            // "0".
            Assert.Equal("2030-01-03 00:00:00", user(name1).sub_expire_time);

            // Several ids are passed joined by commas.
            admin.BatchDelete(id1 + "," + id2);
            box.WaitFor("删除成功！");
            Shown(admin, q => q.user.Count == 0);
        }

        [Fact]
        public void GroupNoticeIsSavedInTheStatistics()
        {
            var box = new MsgBox();
            var admin = Admin(box);
            Assert.NotNull(admin.GetAdminQun);
            Assert.True(admin.updateProclamation("今晚八点更新计划"));
            Assert.Equal("公告修改成功！", box.Last);
            // GetAdminQun already holds the new notice when the call returns. Shown then checks
            // that a fresh view from the server has it too.
            Assert.Equal("今晚八点更新计划", admin.GetAdminQun.statistics.qun_notice);
            Shown(admin, q => q.statistics.qun_notice == "今晚八点更新计划");
            // 表单值按 URL 编码发送，& 与 + 原样到达
            Assert.True(admin.updateProclamation("前三&后三 1+1"));
            Shown(admin, q => q.statistics.qun_notice == "前三&后三 1+1");
        }
    }
}
