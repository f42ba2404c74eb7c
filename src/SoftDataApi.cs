/*
 * Extends UserApi with three background fetches. Each method starts a new thread, calls one
 * _ServerApi method and reports the result through an event, so handlers run on that worker thread
 * rather than the caller's. Failures go to the injected message box, labeled with the method name,
 * and are never thrown to the caller. Every method returns at once, before its data arrives.
 */
using System;
using System.Threading;
using SolneRo.Tools;
using Newtonsoft.Json;

namespace SolneRo
{
    /// <summary>
    /// 软件相关api打包
    /// </summary>
    public class SoftDataApi : UserApi
    {
        private IMsgBox _MsgBox;
        /// <summary>
        /// version() compares the server's ver with this number. A server ver of 1.4 raises
        /// versionUpdata, while 1.3 or lower raises nothing.
        /// </summary>
        private string _Version = "1.3";

        #region 事件
        /// <summary>
        /// 主界面获取数据加载完成
        /// </summary>
        public event Action<DataClass<MainFromData>> mainFromDataLoadEnd;

        /// <summary>
        /// 软件广告加载完成
        /// </summary>
        public event Action<DataClass<Softad[]>> softAdLoadEnd;

        public event Action<DataClass<VersionNew>> versionUpdata;


        #endregion

        public SoftDataApi(string uri, string soft_id, IMsgBox msgBox) : base(uri, soft_id, msgBox)
        {
            _MsgBox = msgBox;
        }
        public void mainFrom(string city)
        {
            new Thread(()=> {
                try
                {
                    // Uses the token and user name current at this moment. Before Login, both are
                    // null.
                    DataClass<MainFromData> data = _ServerApi.mainFrom(Token, UserName, city);
                    mainFromDataLoadEnd?.Invoke(data);
                }
                catch (Exception ex)
                {
                    _MsgBox.Show(ex, "mainFrom");
                }
            }).Start();
        }
        public void softAd()
        {
            new Thread(() => {
                try
                {
                    DataClass<Softad[]> data = _ServerApi.softad();
                    softAdLoadEnd?.Invoke(data);
                }
                catch (Exception ex)
                {
                    _MsgBox.Show(ex, "softAd");
                }
            }).Start();
        }
        public void version()
        {
            new Thread(() => {
                try
                {
                    DataClass<VersionNew> data = _ServerApi.version();
                    // With a null data payload the lifted comparison is false, so no update is
                    // raised. The local version is read in the invariant culture, whatever the locale.
                    if (data.data?.ver > double.Parse(_Version, System.Globalization.CultureInfo.InvariantCulture))
                        versionUpdata?.Invoke(data);
                }
                catch (Exception ex)
                {
                    _MsgBox.Show(ex, "version");
                }
            }).Start();
        }
    }
}
