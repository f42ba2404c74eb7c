using System;
using System.IO;

namespace SolneRo
{
    class Log
    {
        //日志文件路径
        private static string path = System.Windows.Forms.Application.StartupPath + "\\log.txt";

        /// <summary>
        /// 输出字符
        /// </summary>
        /// <param name="log"></param>
        public static void writer(string log)
        {
            // This is not locked, so writes from several threads at once can throw an IOException
            // to the caller.
            File.AppendAllText(path,  log + "\r\n");
        }
        /// <summary>
        /// 输出异常
        /// </summary>
        /// <param name="ex"></param>
        public static void writer(Exception ex)
        {
            File.AppendAllText(path, DateTime.Now + "   " +ex.Message + "\r\n" + ex.ToString()+"\r\n");
        }
        /// <summary>
        /// 输出异常
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="str"></param>
        public static void writer(Exception ex,string str)
        {
            File.AppendAllText(path, DateTime.Now + " code " + str + "\r\n" + ex.Message + "\r\n" + ex.ToString() + "\r\n");
        }
        /// <summary>
        /// 报错日志
        /// </summary>
        /// <param name="ex">异常</param>
        /// <param name="token"></param>
        public static void writer(Exception ex,string token,string tokenOld)
        {
            File.AppendAllText(path, DateTime.Now + "   " + ex.Message + "\n"  + ex.ToString() + "\n");
        }
    }
}
