/*
 * Wrapper holding the install types returned by a search.
 */
using System.Collections.Generic;

namespace BrameBex.Models

{
	public class InstallTypeSearchResult
	{
		public List<InstallTypeRecord> MatchingInstallTypes { get; set; }
	}
}
