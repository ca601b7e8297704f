/*
 * Customer record with a string ID, a name and an integer Tuple value.
 */
using System;

namespace BrameBex.Models
{
	public class Customer
	{
		public string ID { get; set; }
		public string Name { get; set; }
		public int Tuple { get; set; }
	}
}
