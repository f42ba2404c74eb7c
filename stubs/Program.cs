// 供应商服务器的替身（stand-in）：命令行启动入口。
// 用法：mono StandIn.exe [端口，默认 8080] [开奖间隔秒数，默认 60]
using System;

namespace SolneRo.StandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var server = new StandInServer(port);
            if (args.Length > 1) server.DrawSeconds = int.Parse(args[1]);
            server.Start();
            Console.WriteLine("替身服务器已启动：" + server.BaseUrl + "，开奖间隔 " + server.DrawSeconds + " 秒。按 Enter 结束。");
            // 没有标准输入（后台运行）时一直运行，直到进程被结束
            if (Console.ReadLine() == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            server.Stop();
        }
    }
}
