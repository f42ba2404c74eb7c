/*
 * An exception whose ToString swaps the message for one of two fixed user-facing texts. The choice
 * comes from probing a public website over HTTP at the moment the text is asked for.
 */
using System;
using System.Net;

namespace SolneRo
{
    public class ServerException : Exception
    {
        public ServerException()
        {
            
        }

        public ServerException(string msg):base(msg)
        {
            
        }

        public override string ToString()
        {
            // Each call makes a blocking network request, so formatting this exception can take as
            // long as that request.
            return CheckUrlVisit() ? "无法连接到服务器，请联系客服人员" : "无法连接到网络,请检查网络设置";
        }

        /// <summary>
        /// Returns true only on HTTP 200. Any exception, including the one GetResponse throws for
        /// error statuses, returns false.
        /// </summary>
        public bool CheckUrlVisit()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest) WebRequest.Create("http://www.baidu.com");
                HttpWebResponse response = (HttpWebResponse) request.GetResponse();
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }

            return false;
        }
    }
}
