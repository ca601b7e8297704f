/*
 * Internal class with three static string properties and a private enum of fixed codes.
 */
namespace BrameBex.Models
{
	class TidValues
	{
		public static string PTO { get; set; }

		public static string Boom { get; set; }

        public static string Pony { get; set; }

		enum  Values
		{
			PTO = 745,

			Boom = 777,

            Pony = 784 
  
		}
	}
}
