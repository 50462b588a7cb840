/*
 * Sends an HTTP GET with the given user agent and returns the response body; a failed request
 * throws WebException.
 */
using System.IO;
using System.Net;

namespace Installer.Core.Helpers
{
	public class HttpWebHelper : IHttpWebHelper
	{
		private readonly string _userAgent;

		public HttpWebHelper(string userAgent)
		{
			_userAgent = userAgent;
		}

		public string GetData(string url)
		{
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.UserAgent = _userAgent;
			using (var response = request.GetResponse())
			using (var reader = new StreamReader(response.GetResponseStream()))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
