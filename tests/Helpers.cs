using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SolneRo.StandIn;
using Xunit;

namespace SolneRo.Tests
{
    /// <summary>
    /// 测试用的替身服务器，在本进程中启动于 127.0.0.1。服务器不停止：登录后库的后台线程
    /// 还会访问服务器，连不上时会走到 ServerException.ToString()，那会访问外部主机。
    /// </summary>
    static class StandIns
    {
        /// <summary>
        /// 默认设置，开奖间隔 4 秒
        /// </summary>
        public static readonly StandInServer Shared = Start(s => s.DrawSeconds = 4);

        public static StandInServer Start(Action<StandInServer> settings)
        {
            // Port 0 lets the system choose a free port. The listener is stopped before the server
            // starts, so only the port number is passed on.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = new StandInServer(port);
            settings(server);
            server.Start();
            return server;
        }

        /// <summary>
        /// A counter shared by all tests. Interlocked.Increment keeps names unique under parallel
        /// runs: user1, user2 and so on.
        /// </summary>
        static int lastUser;

        public static string NewUserName()
        {
            return "user" + Interlocked.Increment(ref lastUser);
        }

        /// <summary>
        /// 注册一个新用户（密码 secret1）；days 大于 0 时用测试自己添加的充值码充值
        /// </summary>
        public static T LoggedIn<T>(StandInServer server, Func<string, IMsgBox, T> create, MsgBox box, int days = 0, string name = null) where T : UserApi
        {
            name = name ?? NewUserName();
            T api = create(server.BaseUrl, box);
            // Each step is asserted, so a failed registration, login or recharge stops the test
            // here.
            Assert.True(api.register(name, "secret1", "secret1", "123456", ""));
            Assert.True(api.Login(name, "secret1"));
            if (days > 0) Assert.True(api.rechargeCode(server.AddRechargeCode(days)));
            return api;
        }

        public static T Take<T>(BlockingCollection<T> raised, int seconds = 20)
        {
            // TryTake with a millisecond timeout returns false instead of blocking forever. The
            // default limit is 20 seconds.
            Assert.True(raised.TryTake(out T item, seconds * 1000), "等待事件超时");
            return item;
        }

        public static void WaitUntil(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // The condition is checked first, so a true condition returns at once. Otherwise it
            // polls every 100 ms until the deadline fails the test.
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "等待超时");
                Thread.Sleep(100);
            }
        }
    }

    /// <summary>
    /// 记下库显示的消息；异常只取 Message
    /// </summary>
    class MsgBox : IMsgBox
    {
        /// <summary>
        /// Every access locks the list, because Show, Last and WaitFor can run on different
        /// threads.
        /// </summary>
        readonly List<string> messages = new List<string>();

        public bool Show(string msg)
        {
            lock (messages) messages.Add(msg);
            return true;
        }

        public bool Show(Exception msg, string api)
        {
            return Show(msg.Message);
        }

        public void Reset()
        {
        }

        public string Last
        {
            get { lock (messages) return messages.LastOrDefault(); }
        }

        /// <summary>
        /// 等到该消息出现，并把它取走
        /// </summary>
        public void WaitFor(string msg)
        {
            // Remove deletes only the first equal entry, so each WaitFor consumes one occurrence
            // of the message.
            StandIns.WaitUntil(() => { lock (messages) return messages.Remove(msg); });
        }
    }
}
