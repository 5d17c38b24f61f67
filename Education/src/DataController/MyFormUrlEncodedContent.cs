/*
 * Builds an HTTP request body in form-url-encoded format from key/value pairs. Each pair becomes
 * key=value, and pairs are joined with ampersands. The whole string is sent as UTF-8 bytes with
 * the matching content type.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Education.DataController
{
	public class MyFormUrlEncodedContent: ByteArrayContent
	{
		public MyFormUrlEncodedContent(IEnumerable<KeyValuePair<string, string>> nameValueCollection): 
			base(GetContentByteArray(nameValueCollection))
		{
			Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
		}

		private static byte[] GetContentByteArray(IEnumerable<KeyValuePair<string, string>> nameValueCollection)
		{
			if (nameValueCollection == null)
			{
				throw new ArgumentNullException(nameof(nameValueCollection));
			}

			var stringBuilder = new StringBuilder();
			foreach (KeyValuePair<string, string> current in nameValueCollection)
			{
				// The separator goes before every pair but the first, and an empty sequence gives
				// a zero-length body.
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append('&');
				}
				stringBuilder.Append(MyFormUrlEncodedContent.Encode(current.Key));
				stringBuilder.Append('=');
				stringBuilder.Append(MyFormUrlEncodedContent.Encode(current.Value));
			}
			return Encoding.UTF8.GetBytes(stringBuilder.ToString());
		}

		private static string Encode(string data)
		{
			// A null or empty key or value becomes empty text, so the pair ("a", null) is written
			// as "a=".
			if (string.IsNullOrEmpty(data))
			{
				return string.Empty;
			}
			// Any %20 in the encoded text becomes +, so "a b" is sent as "a+b".
			return WebUtility.UrlEncode(data).Replace("%20", "+");
		}
	}
}
