using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BrameBex.Models;
using BrameBex.Utils;

namespace BrameBex
{
	/// <summary>
	/// Searches the device guides.
	/// </summary>
	public static class DozukiApiClient
	{
		/// <summary>
		/// The guide service's address, a setting that the platform app supplies.
		/// </summary>
		public static string BaseUrl { get; set; }

		public static async Task<List<DozukiGuideSearchResult>> SearchForGuides(string searchText)
		{
			string json;
			try
			{
				var response = await Util.getHttpClient().GetAsync(BaseUrl + "/search/" + Uri.EscapeDataString(searchText) + "?filter=guide");
				response.EnsureSuccessStatusCode();
				json = await response.Content.ReadAsStringAsync();
			}
			catch (HttpRequestException ex)
			{
				throw new DozukiRequestFailedException("Guide search failed: " + ex.Message, ex);
			}
			return JsonConvert.DeserializeObject<DozukiSearchResult>(json).Results;
		}
	}
}
