using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BrameBex.Utils;
using Xamarin.Forms;

namespace BrameBex
{
	/// <summary>
	/// Calls the install service. A refused session (401) tells the app the token expired and
	/// throws UnAuthorizedException; any other failure throws HttpRequestException with the
	/// status code in its message.
	/// </summary>
	public class InstallerApiClient
	{
		static readonly InstallerApiClient client = new InstallerApiClient();

		public static InstallerApiClient GetClient()
		{
			return client;
		}

		public async Task<T> Get<T>(string url)
		{
			var response = await Util.getHttpClient().GetAsync(url);
			return JsonConvert.DeserializeObject<T>(await ReadResponse(response));
		}

		public async Task<T> Post<T>(string url, object body)
		{
			return JsonConvert.DeserializeObject<T>(await Post(url, body));
		}

		/// <summary>
		/// A body that is HttpContent goes as it is; any other body is sent as JSON.
		/// </summary>
		public async Task<string> Post(string url, object body = null)
		{
			var content = body as HttpContent;
			if (content == null && body != null)
			{
				content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
			}
			var response = await Util.getHttpClient().PostAsync(url, content);
			return await ReadResponse(response);
		}

		async Task<string> ReadResponse(HttpResponseMessage response)
		{
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				MessagingCenter.Send(this, Enumerations.Event.TokenExpired.ToString());
				throw new UnAuthorizedException("The session has expired.");
			}
			if (!response.IsSuccessStatusCode)
			{
				throw new HttpRequestException($"Request failed: {(int)response.StatusCode} ({response.ReasonPhrase})");
			}
			return await response.Content.ReadAsStringAsync();
		}
	}

	/// <summary>
	/// The JSON of a value, as the content of a request.
	/// </summary>
	public class JsonContent<T> : StringContent
	{
		public JsonContent(T value) : base(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json")
		{
		}
	}
}
