using System;

namespace BrameBex.Utils
{
	/// <summary>
	/// The install service refused the session token (HTTP 401).
	/// </summary>
	public class UnAuthorizedException : Exception
	{
		public UnAuthorizedException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// The guide search did not answer with a result.
	/// </summary>
	public class DozukiRequestFailedException : Exception
	{
		public DozukiRequestFailedException(string message, Exception innerException = null) : base(message, innerException)
		{
		}
	}
}
