/*
 * Types for deserializing a paged guide search response with Newtonsoft.Json. The outer result
 * carries the query, paging counts and a list of guide hits, and each hit has an optional image.
 * Properties without a JsonProperty attribute bind by Newtonsoft's default case-insensitive name
 * match.
 */
using System;
using System.Collections.Generic;

namespace BrameBex.Models
{
	public class DozukiSearchResult
	{
		public string Search { get; set; }

		public int Offset { get; set; }

		public int Limit { get; set; }

		public int TotalResults { get; set; }

		public bool MoreResults { get; set; }

		public List<DozukiGuideSearchResult> Results { get; set; }
	}

	public class DozukiGuideSearchResult
	{
		public string DataType { get; set; }
		public int Guide { get; set; }

		public string Locale { get; set; }

		public int RevisionId { get; set; }

		/// <summary>
		/// Filled from the modified_title key, not from a key that matches this property's name.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("modified_title")]
		public string ModifiedDate { get; set; }

		[Newtonsoft.Json.JsonProperty("prereq_modified_title")]
		public string PreReqModifiedDate { get; set; }

		public string Url { get; set; }

		public string Type { get; set; }

		public string Category { get; set; }

		public string Subject { get; set; }

		public string Title { get; set; }

		public string Summary { get; set; }

		public string Difficulty { get; set; }

		/// <summary>
		/// Maps the snake_case time_required_max key; the value is kept as a string.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("time_required_max")]
		public string TimeRequiredMax { get; set; }

		public bool Public { get; set; }

		public int UserId { get; set; }

		public string Username { get; set; }

		public DozukiImage Image { get; set; }
	}

	/// <summary>
	/// One string per named image size, from Mini to Original.
	/// </summary>
	public class DozukiImage
	{
		public int Id { get; set; }

		public string Guid { get; set; }

		public string Mini { get; set; }

		public string Thumbnail { get; set; }

		public string Standard { get; set; }

		public string Medium { get; set; }

		public string Large { get; set; }

		public string Huge { get; set; }

		public string Original { get; set; }
	}
}
