/*
 * Base HTTP client for the server: it normalizes the base URL, sends form-encoded POSTs and plain
 * GETs, and turns the reply's JSON code field into a result or an exception. On code 2003 it asks
 * TokenErrHandle for a new token, swaps it into the parameters and retries once. On 2005 it either
 * throws at once or consults CheckTokenForOldToken and UserDueHandle. Derived classes pass paths
 * relative to ServerUrl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolneRo
{
	public class ApiCall
	{
		/// <summary>
		/// token失效处理事件
		/// 当token失效时，调用此函数
		/// 返回：新的token
		/// </summary>
		public event Func<String> TokenErrHandle;

		/// <summary>
		/// 用户到期处理
		/// </summary>
		public event Action UserDueHandle;

		/// <summary>
		/// token出现错误时确认token是否正确
		/// </summary>
		public event Func<bool> CheckTokenForOldToken;
		string ServerUrl;
		IMsgBox _msgBox;
		/// <summary>
		/// Milliseconds; applied only to POST requests, as the GET path uses WebClient defaults.
		/// </summary>
		int timeout = 20000;
		public ApiCall (string serverUrl,IMsgBox msgBox)
		{
			_msgBox = msgBox;
			if (!serverUrl.StartsWith ("http://") && !serverUrl.StartsWith ("https://"))
				ServerUrl = "http://" + serverUrl;
			else
				ServerUrl = serverUrl;
			if (ServerUrl.Last () != '/')ServerUrl += "/";
		}
		#region 对外接口
		protected T Get<T> (String path, ApiParam postData)
		{
			return Get<T> (path + postData.GetString ());
		}

		/// <summary>
		/// GET replies are deserialized directly; the code field is not checked, so a non-200 reply
		/// is returned as an object rather than thrown.
		/// </summary>
		protected T Get<T> (String path)
		{
			string jsonText = Get (path); 
			return JsonConvert.DeserializeObject<T> (jsonText);
		}

		protected T Post<T> (String path, ApiParam postData)
		{
			return post<T> (path, postData);
		}

		/// <summary>
		/// A call with two arguments binds to the overload above; both forward to post.
		/// </summary>
		protected T Post<T> (String path, ApiParam postData, bool doubleTokenPost=false)
		{
			return post<T> (path, postData, doubleTokenPost);
		}

		/// <summary>
		/// 执行post方法，并处理；token刷新后再次过期（tokenRefreshed）时不再刷新，按错误抛出
		/// </summary>
		private T post<T> (String path, ApiParam postData, bool doubleTokenPost=false, bool tokenRefreshed=false)
		{
			// The reply is parsed twice: first as a JObject to read code, then into T once code is
			// 200.
			String jsonText = Post (path, postData.PostString ());
			JObject json;
			try {
				json= JObject.Parse (jsonText);
			}
			catch (Exception) {
				throw new Exception ("服务器返回数据格式错误！-1" + jsonText);
			}
			if (json["code"].ToString() == "200") {
				try {
					_msgBox.Reset ();
					return JsonConvert.DeserializeObject<T> (jsonText);
				} catch (Exception) {
					throw new Exception ("服务器返回数据格式错误！-2" + jsonText);
				}
			} else if (json["code"].ToString() == "2003" && !tokenRefreshed) {
				string newToken = "";
				try {
					newToken=TokenErrHandle?.Invoke ();
				} catch (Exception e) {
					throw new Exception ("Token刷新错误！"+e.ToString ());
				}
				// Removing and re-adding moves token to the end of the parameter list; the other
				// parameters keep their order.
				postData.RemoveParse ("token");
				postData.AddParse ("token", newToken);
				return post<T> (path, postData, doubleTokenPost, true);
			} else if (json["code"].ToString() == "2005") {
				// With doubleTokenPost the expiry handlers are bypassed and the reply is thrown as
				// ApiException.
				if (doubleTokenPost) 
					throw new ApiException ( Convert.ToInt32(json["code"].ToString()),json["msg"].ToString(),json["data"].ToString());
				
				
				// When the old token checks out, default(T) is returned, which is null for the
				// DataClass reply types, and UserDueHandle is not raised.
				if (CheckTokenForOldToken?.Invoke ()==true) {
					return default(T);
				}
				if (null != UserDueHandle) {
					UserDueHandle ();
				}
				throw new KnownApiException (json["msg"].ToString ());
			} else {
				throw new ApiException (Convert.ToInt32(json["code"].ToString()),json["msg"].ToString(),json["data"].ToString());
			}
		}

		/// <summary>
		/// ContentLength counts UTF-8 bytes, matching StreamWriter's default UTF-8 encoding without
		/// a byte-order mark. Any failure opening the request stream or getting the response,
		/// including an HTTP error status, becomes ServerException without the original detail.
		/// </summary>
		private String Post (String path, String postData)
		{
			var request = WebRequest.Create (ServerUrl + path);
			request.Method = "Post";
			request.ContentType = "application/x-www-form-urlencoded";
			request.ContentLength = Encoding.UTF8.GetBytes (postData).Length;
			request.Timeout = timeout;
			Stream sendStream;
			try {
				sendStream = request.GetRequestStream ();
			} catch (Exception) {
				throw new ServerException ();
			}
			StreamWriter sw = new StreamWriter (sendStream);
			sw.Write (postData);
			sw.Flush ();
			WebResponse response = null;
			Stream streamReceive = null;
			try {
				response = request.GetResponse ();
				streamReceive = response.GetResponseStream ();
			} catch (Exception) {
				throw new ServerException ();
			}

			StreamReader sr = new StreamReader (streamReceive, Encoding.UTF8);
			String returnString = sr.ReadToEnd ();
			sw.Dispose ();
			sw.Close ();
			sr.Dispose ();
			sr.Close ();
			streamReceive.Dispose ();
			streamReceive.Close ();
			return returnString;
		}

		/// <summary>
		/// Any failure, including an HTTP error status, becomes KnownApiException naming the path;
		/// deserialization errors arise later in Get&lt;T&gt; and are not wrapped.
		/// </summary>
		private String Get (String path)
		{
			try {

				string returnString;
				WebClient Client = new WebClient ();
				Stream streamReceive = Client.OpenRead (ServerUrl + path);
				StreamReader sr = new StreamReader (streamReceive, Encoding.UTF8);
				returnString = sr.ReadToEnd ();
				sr.Close ();
				streamReceive.Close ();
				return returnString;
			} catch (Exception) {
				throw new KnownApiException ("path:" + path + "访问异常！");
			}
		}
		#endregion
		public delegate bool fun (out String str);

	}
}
