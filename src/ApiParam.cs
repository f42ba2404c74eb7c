/*
 * Keeps an ordered list of key/value pairs, duplicates included, and renders it as a URL-encoded
 * form body or as a query string.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace SolneRo
{
	public class ApiParam
	{
		private List<KeyValuePair<String, String>> store = new List<KeyValuePair<string, string>>();	


		public void AddParse(String key, String value)
		{
			store.Add(new KeyValuePair<string, string>(key, value));
		}

		public void RemoveParse(String key)
		{
			// Removes only the first pair with this key.
			store.Remove(store.Find((i)=>i.Key==key));
		}

		public string PostString()
		{
			string str = "";
			foreach (var item in store)
			{
				str = str + WebUtility.UrlEncode(item.Key) + "=" + WebUtility.UrlEncode(item.Value) + "&";
			}
			// Trims the trailing '&'. With no pairs, str is empty and Remove(-1) throws
			// ArgumentOutOfRangeException.
			str = str.Remove(str.Length - 1);
			return str;
		}

		public string GetString()
		{
			string str = "?";
			foreach (var item in store)
			{
				str = str + WebUtility.UrlEncode(item.Key) + "=" + WebUtility.UrlEncode(item.Value) + "&";
			}
			// With no pairs this trims the "?" itself, giving an empty string, so no query part is
			// appended.
			str = str.Remove(str.Length - 1);
			return str;
		}
	}
}
