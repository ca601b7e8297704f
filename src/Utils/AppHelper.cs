using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using BrameBex.Models;

namespace BrameBex.Utils
{
	public static class AppHelper
	{
		const double KilometersPerMile = 1.609344;

		/// <summary>
		/// Clears the session: token, anonymous flag and the permissions stored at sign-in.
		/// </summary>
		public static void DeleteAppData()
		{
			var properties = Xamarin.Forms.Application.Current.Properties;
			properties.Remove(Enumerations.Properties.TokenId.ToString());
			properties.Remove(Enumerations.Properties.Token.ToString());
			properties.Remove(Enumerations.Properties.IsAnonymous.ToString());
			foreach (var permission in Enum.GetNames(typeof(Permission)))
			{
				properties.Remove(permission);
			}
		}

		public static double ConvertMilesToKilometers(double miles)
		{
			return miles * KilometersPerMile;
		}

		public static double ConvertKilometersToMiles(double kilometers)
		{
			return kilometers / KilometersPerMile;
		}

		public static JObject SaveEntryCellDetailsAsJObject(string displayName, string propertyName, string value, Enumerations.DataType dataType)
		{
			return new JObject
			{
				["DisplayName"] = displayName,
				["PropertyName"] = propertyName,
				["Value"] = value,
				["DataType"] = dataType.ToString()
			};
		}

		/// <summary>
		/// Returns the display names of the fields whose value breaks the rule of its DataType.
		/// Only when every field is valid is each value set on the vehicle property it names.
		/// </summary>
		public static List<string> ValidateAndAssignVehicleProperties(Vehicle vehicle, List<JObject> properties)
		{
			var invalidFields = new List<string>();
			foreach (var property in properties)
			{
				var dataType = (Enumerations.DataType)Enum.Parse(typeof(Enumerations.DataType), (string)property["DataType"]);
				if (!IsValid((string)property["Value"], dataType))
				{
					invalidFields.Add((string)property["DisplayName"]);
				}
			}

			if (invalidFields.Count == 0)
			{
				foreach (var property in properties)
				{
					typeof(Vehicle).GetProperty((string)property["PropertyName"]).SetValue(vehicle, (string)property["Value"]);
				}
			}
			return invalidFields;
		}

		/// <summary>
		/// An empty value is valid for every type.
		/// </summary>
		static bool IsValid(string value, Enumerations.DataType dataType)
		{
			value = (value ?? "").Trim();
			if (value.Length == 0)
				return true;

			switch (dataType)
			{
				case Enumerations.DataType.TextAndNumber:
					return Regex.IsMatch(value, @"^[\p{L}\p{Nd} ]+$");
				case Enumerations.DataType.TextOnly:
					return Regex.IsMatch(value, @"^[\p{L} ]+$");
				case Enumerations.DataType.NumberOnly:
					return Regex.IsMatch(value, @"^[0-9]+(\.[0-9]+)?$");
				case Enumerations.DataType.NumberOnlyWithMaxLength:
					return Regex.IsMatch(value, @"^[0-9]{1,7}(\.[0-9]+)?$");
				case Enumerations.DataType.Year:
					return Regex.IsMatch(value, @"^[0-9]{4}$");
				default:
					return true;
			}
		}

		public static Task<ModelConfiguration> GetModelConfigurations(string deviceId)
		{
			return InstallerApiClient.GetClient().Get<ModelConfiguration>(Util.ModelConfigurationUrl(deviceId));
		}

		/// <summary>
		/// The model name that guides are searched by: the type name less a trailing "(...)" part,
		/// so "TR-400 (LTE)" gives "TR-400".
		/// </summary>
		public static string GetDeviceModelName(string deviceTypeName)
		{
			return Regex.Replace(deviceTypeName, @"\([^()]*\)\s*$", "").Trim();
		}
	}
}
