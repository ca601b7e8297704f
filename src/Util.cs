using System;
using System.Globalization;
using System.Net.Http;
using Xamarin.Forms;

namespace BrameBex
{
	public static class Util
	{
		static readonly HttpClient httpClient = new HttpClient();

		/// <summary>
		/// The saved language, English-US when none is saved, chosen for the resource strings and
		/// the UI culture.
		/// </summary>
		public static void SetCultureAndLanguage()
		{
			var language = Application.Current.Properties.ContainsKey(Enumerations.Properties.Selectedlanguage.ToString())
				? Application.Current.Properties[Enumerations.Properties.Selectedlanguage.ToString()] as string
				: "English-US";
			var culture = new CultureInfo(language == "Spanish" ? "es" : "en-US");
			resx.AppResources.Culture = culture;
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
			return string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The platform app supplies the server address.
		/// </summary>
		public static string BaseUrl => DependencyService.Get<IBaseUrl>().Get().TrimEnd('/');

		static string TokenId => Application.Current.Properties.ContainsKey(Enumerations.Properties.TokenId.ToString())
			? Application.Current.Properties[Enumerations.Properties.TokenId.ToString()] as string
			: null;

		public static string loginUrl => BaseUrl + "/api/login";

		public static string updatePasswordUrl => BaseUrl + "/api/user/password";

		public static string GetVehiclesUrl(string status) => BaseUrl + "/api/vehicles/" + status + "/" + TokenId;

		public static string FindVehiclesUrl(string text, string status) => BaseUrl + "/api/vehicles/" + status + "/find/" + Uri.EscapeDataString(text) + "/" + TokenId;

		public static string FindVehicleForDeviceCustomerUrl(string text, string status, int customerId) => BaseUrl + "/api/vehicles/" + status + "/find/" + Uri.EscapeDataString(text) + "/customer/" + customerId + "/" + TokenId;

		public static string GetVehicleUrl => BaseUrl + "/api/vehicle";

		public static string updateVehicleUrl => BaseUrl + "/api/vehicle/update/";

		public static string unlinkVehicleUrl => BaseUrl + "/api/vehicle/unlink";

		public static string getDeviceSearchUrl => BaseUrl + "/api/device/search";

		public static string GetDeviceUrl => BaseUrl + "/api/device/";

		public static string ModelConfigurationUrl(string deviceId) => BaseUrl + "/api/device/modelConfiguration/" + deviceId + "/" + TokenId;

		public static string getVehicleInstallRecords => BaseUrl + "/api/vehicle/installRecords";

		public static string GetInstallTypeUrl() => BaseUrl + "/api/installTypes/match/" + TokenId;

		public static string LinkUrl => BaseUrl + "/api/install/link/" + TokenId;

		public static string SwapUrl => BaseUrl + "/api/install/swap/" + TokenId;

		public static string ChangeDiagnosticsUrl => BaseUrl + "/api/install/changeDiagnostics/" + TokenId;

		public static string qaUrl => BaseUrl + "/api/qa";

		public static string hasOpenQAURL(string vehicleId) => BaseUrl + "/api/qa/hasOpen/" + vehicleId + "/" + TokenId;

		public static string StartAdHocQA(string vehicleId) => BaseUrl + "/api/qa/start/" + vehicleId + "/" + TokenId;

		public static string getQAUrl => BaseUrl + "/qa";

		public static string getViewUnitImagesUrl => BaseUrl + "/images";
	}
}
