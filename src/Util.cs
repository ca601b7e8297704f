/*
 * Holds one shared HttpClient, the UI-language setup from the saved language, a trimmed
 * case-insensitive string comparison, and the server URLs. Each URL starts from the
 * platform-supplied base address; many end with the session's TokenId from
 * Application.Current.Properties as the last path segment.
 */
using System;
using System.Globalization;
using System.Net.Http;
using Xamarin.Forms;

namespace BrameBex
{
	public static class Util
	{
		/// <summary>
		/// One client for every request the app makes through getHttpClient.
		/// </summary>
		static readonly HttpClient httpClient = new HttpClient();

		/// <summary>
		/// The saved language, English-US when none is saved, chosen for the resource strings and
		/// the UI culture.
		/// </summary>
		public static void SetCultureAndLanguage()
		{
			// When the key is present but its value is not a string, language becomes null.
			var language = Application.Current.Properties.ContainsKey(Enumerations.Properties.Selectedlanguage.ToString())
				? Application.Current.Properties[Enumerations.Properties.Selectedlanguage.ToString()] as string
				: "English-US";
			// Only "Spanish" selects Spanish; any other value, including null, gives en-US.
			var culture = new CultureInfo(language == "Spanish" ? "es" : "en-US");
			resx.AppResources.Culture = culture;
			// Only the UI culture changes; CurrentCulture, which formats numbers and dates, is
			// left as it is.
			CultureInfo.CurrentUICulture = culture;
		}

		public static bool IsInternetAccessAvailable()
		{
			return DependencyService.Get<ILocalize>().IsInternetConnectivity();
		}

		public static HttpClient getHttpClient()
		{
			return httpClient;
		}

		public static bool SameString(string a, string b)
		{
			// Null equals null, but null does not equal "" because only a non-null value is
			// trimmed.
			return string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The platform app supplies the server address.
		/// </summary>
		public static string BaseUrl
		{
			get { return DependencyService.Get<IBaseUrl>().Get().TrimEnd('/'); }
		}

		/// <summary>
		/// Null before sign-in or after the session is cleared. Concatenation then adds nothing, so
		/// GetVehiclesUrl("linked") ends in "/api/vehicles/linked/".
		/// </summary>
		static string TokenId
		{
			get
			{
				return Application.Current.Properties.ContainsKey(Enumerations.Properties.TokenId.ToString())
					? Application.Current.Properties[Enumerations.Properties.TokenId.ToString()] as string
					: null;
			}
		}

		public static string loginUrl
		{
			get { return BaseUrl + "/api/login"; }
		}

		public static string updatePasswordUrl
		{
			get { return BaseUrl + "/api/user/password"; }
		}

		public static string GetVehiclesUrl(string status)
		{
			return BaseUrl + "/api/vehicles/" + status + "/" + TokenId;
		}

		public static string FindVehiclesUrl(string text, string status)
		{
			// The search text is escaped as a path segment, so "AB 12" becomes "AB%2012".
			return BaseUrl + "/api/vehicles/" + status + "/find/" + Uri.EscapeDataString(text) + "/" + TokenId;
		}

		public static string FindVehicleForDeviceCustomerUrl(string text, string status, int customerId)
		{
			return BaseUrl + "/api/vehicles/" + status + "/find/" + Uri.EscapeDataString(text) + "/customer/" + customerId + "/" + TokenId;
		}

		public static string GetVehicleUrl
		{
			get { return BaseUrl + "/api/vehicle"; }
		}

		public static string updateVehicleUrl
		{
			// The trailing slash leaves room for the caller to append an id.
			get { return BaseUrl + "/api/vehicle/update/"; }
		}

		public static string unlinkVehicleUrl
		{
			get { return BaseUrl + "/api/vehicle/unlink"; }
		}

		public static string getDeviceSearchUrl
		{
			get { return BaseUrl + "/api/device/search"; }
		}

		public static string GetDeviceUrl
		{
			get { return BaseUrl + "/api/device/"; }
		}

		public static string ModelConfigurationUrl(string deviceId)
		{
			return BaseUrl + "/api/device/modelConfiguration/" + deviceId + "/" + TokenId;
		}

		public static string getVehicleInstallRecords
		{
			get { return BaseUrl + "/api/vehicle/installRecords"; }
		}

		public static string GetInstallTypeUrl()
		{
			return BaseUrl + "/api/installTypes/match/" + TokenId;
		}

		public static string LinkUrl
		{
			get { return BaseUrl + "/api/install/link/" + TokenId; }
		}

		public static string SwapUrl
		{
			get { return BaseUrl + "/api/install/swap/" + TokenId; }
		}

		public static string ChangeDiagnosticsUrl
		{
			get { return BaseUrl + "/api/install/changeDiagnostics/" + TokenId; }
		}

		public static string qaUrl
		{
			get { return BaseUrl + "/api/qa"; }
		}

		public static string StartAdHocQA(string vehicleId)
		{
			return BaseUrl + "/api/qa/start/" + vehicleId + "/" + TokenId;
		}

		/// <summary>
		/// These two point to paths under the server root, outside /api.
		/// </summary>
		public static string getQAUrl
		{
			get { return BaseUrl + "/qa"; }
		}

		public static string getViewUnitImagesUrl
		{
			get { return BaseUrl + "/images"; }
		}
	}
}
