/*
 * Login session data: user identity, password, customer visibility and list, permissions,
 * application and session id. Both lists start empty.
 */
using System.Collections.Generic;
using BrameBex.Models.Enums;

namespace BrameBex.Models
{
	public class JWTToken
	{
		public string Username { get; set; }

		public bool AllCustomerVisibility { get; set; }

		public string Password { get; set; }

		public string UserId { get; set; }

		public List<Customer> CustomerList { get; set; } = new List<Customer>();

		public IList<Permission> Permissions { get; set; } = new List<Permission>();

		public Application Application { get; set; }

		public string SessionId { get; set; }
	}
}
