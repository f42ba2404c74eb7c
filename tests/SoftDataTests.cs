using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;
using static SolneRo.Tests.StandIns;

namespace SolneRo.Tests
{
    /// <summary>
    /// 其中的测试改动进程默认的区域设置，不与其它测试同时运行
    /// </summary>
    [CollectionDefinition("区域设置", DisableParallelization = true)]
    public class CultureCollection
    {
    }

    [Collection("区域设置")]
    public class SoftDataTests
    {
        [Fact]
        public void AdsArriveThroughEachClassesEvent()
        {
            var box = new MsgBox();
            // All three APIs share one box and soft id, so their ads come from the same server
            // data.
            var user = new UserApi(Shared.BaseUrl, "101", box);
            var soft = new SoftDataApi(Shared.BaseUrl, "101", box);
            var haoYunLai = new HaoYunLaiSoftDataApi(Shared.BaseUrl, "101", box);
            StartAdvertising start = null;
            Softad[] softAd = null, haoYunLaiAd = null;
            user.CompletionOfAdDownloads += data => start = data.data;
            soft.softAdLoadEnd += data => softAd = data.data;
            haoYunLai.EventSoftAdLoadComPlention += data => haoYunLaiAd = data.data;

            user.Advertisement();
            soft.softAd();
            haoYunLai.GetSoftAd();
            // One wait covers all three events, since each handler only sets its own field.
            WaitUntil(() => start != null && softAd != null && haoYunLaiAd != null);
            Assert.Equal(Shared.ServiceQq, start.qq);
            // Image paths are absolute URLs on the server's base address.
            Assert.StartsWith(Shared.BaseUrl, start.imgpath);
            Assert.StartsWith(Shared.BaseUrl, softAd[0].imgpath);
            Assert.Equal(softAd[0].img_wz, haoYunLaiAd[0].img_wz);
        }

        [Fact]
        public void NewerServerVersionRaisesBothUpdateEvents()
        {
            var box = new MsgBox();
            var soft = new SoftDataApi(Shared.BaseUrl, "101", box);
            var haoYunLai = new HaoYunLaiSoftDataApi(Shared.BaseUrl, "101", box);
            VersionNew softVersion = null, haoYunLaiVersion = null;
            soft.versionUpdata += data => softVersion = data.data;
            haoYunLai.EventVersionUpdata += data => haoYunLaiVersion = data.data;

            // 小数点为逗号的区域设置下，本地版本号照样读作 1.3 与 1.75
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            // The finally block restores the process-wide default even if the wait fails.
            // Otherwise later tests would run with the changed culture.
            try
            {
                soft.version();
                haoYunLai.VersionUpdata();
                WaitUntil(() => softVersion != null && haoYunLaiVersion != null);
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
            Assert.Equal(Shared.Version, haoYunLaiVersion.ver);
            Assert.StartsWith(Shared.BaseUrl, softVersion.url);
        }

        [Fact]
        public void CustomerServiceQqArrivesFromAnAddressWithoutScheme()
        {
            var api = new HaoYunLaiSoftDataApi(Shared.BaseUrl.Substring("http://".Length).TrimEnd('/'), "101", new MsgBox());
            CustomerServiceQQ qq = null;
            api.EventCustomerServiceQQLoadComPlention += data => qq = data.data;
            api.GetCustomerServiceQQ();
            // There is no wait, so the event must already have fired when GetCustomerServiceQQ
            // returned.
            Assert.Equal(Shared.ServiceQq, qq.qq);
        }

        [Fact]
        public void LotteryListIsKeptAndRaised()
        {
            var api = new HaoYunLaiSoftDataApi(Shared.BaseUrl, "101", new MsgBox());
            List<LotteryId> raised = null;
            api.EventLotteryIdLoadComPletion += data => raised = data;
            api.GetLotteryId();
            // Also read without waiting: the raised list is the same instance the API keeps in
            // LotteryAndId.
            Assert.Same(api.LotteryAndId, raised);
            Assert.Contains(raised, l => l.Lottery_id == api.lotteryId);
            Assert.Equal(new[] { "分分彩", "全球彩" }, raised.Select(l => l.Lottery_name));
        }

        [Fact]
        public void PlannerListsComePerLotteryForListedSoftIdsAndAsOneSetOtherwise()
        {
            // Soft id "201" gets planner data per lottery, while "5" below gets one combined set.
            var listed = new HaoYunLaiSoftDataApi(Shared.BaseUrl, "201", new MsgBox());
            lotteryAndPlannerData[] perLottery = null;
            listed.EventPlannerLoadComPletion201 += data => perLottery = data;
            listed.GetPlanner();
            // The poll watches the stored property, and the event's own copy is read afterwards.
            WaitUntil(() => listed.LotteryAndPlannerDatas != null);
            Assert.Equal(new[] { "6", "7" }, perLottery.Select(d => d.lotteryId));
            Assert.Equal(perLottery.Length, listed.LotteryAndPlannerDatas.Count);

            var other = new HaoYunLaiSoftDataApi(Shared.BaseUrl, "5", new MsgBox());
            PlannerAndPlan single = null;
            other.EventPlannerLoadComPletion += data => single = data;
            other.GetPlanner();
            WaitUntil(() => single != null);
            // The combined set's planner matches the first lottery's planner.
            Assert.Equal(perLottery[0].lotteryData.planer, single.planer);
            Assert.Equal(new[] { "前三直选", "后三直选" }, single.planname.Select(p => p.title));
        }

        [Fact]
        public void HomePageDataHasTheLatestDrawPlannersAndPlan()
        {
            var api = LoggedIn(Shared, (url, b) => new SoftDataApi(url, "101", b), new MsgBox());
            MainFromData data = null;
            api.mainFromDataLoadEnd += d => data = d.data;
            api.mainFrom("6");
            WaitUntil(() => data != null);
            // Five single digits separated by commas.
            Assert.Matches(@"^\d,\d,\d,\d,\d$", data.number);
            // The latest draw must be no older than one draw interval plus a second.
            Assert.InRange(data.date_time, DateTime.Now.AddSeconds(-Shared.DrawSeconds - 1), DateTime.Now);
            Assert.Equal(new[] { "张老师", "王老师" }, data.expert);
            Assert.Matches(@"期 \d{5} ", data.plan);
            // The coupled lotteries are 6 and 7, the same ids the planner lists use.
            Assert.Equal(new[] { 6, 7 }, data.now_coupling.Select(c => c.lid));
        }
    }
}
