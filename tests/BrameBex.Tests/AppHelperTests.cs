/*
 * Checks each vehicle data type with AppHelper's validation: a well-formed value and an empty one
 * are accepted, and the well-formed value is copied to the vehicle property named in the field; a
 * malformed value is reported by the field's first argument.
 */
using System.Collections.Generic;
using BrameBex.Models;
using BrameBex.Utils;
using Newtonsoft.Json.Linq;
using Xunit;
using static BrameBex.Enumerations;

namespace BrameBex.Tests
{
    public class AppHelperTests
    {
        /// <summary>
        /// The tests read an empty result as every field accepted.
        /// </summary>
        static List<string> Validate(Vehicle vehicle, params JObject[] fields)
        {
            return AppHelper.ValidateAndAssignVehicleProperties(vehicle, new List<JObject>(fields));
        }

        /// <summary>
        /// For example, NumberOnlyWithMaxLength takes 1234567.9 but refuses 12345678, and Year
        /// takes 2016 but refuses 16.
        /// </summary>
        [Theory]
        [InlineData(DataType.Mixed, "Unit #7 - north", null)]
        [InlineData(DataType.TextAndNumber, "1FTFW1E50 Ford", "F-150")]
        [InlineData(DataType.TextOnly, "Dark Blue", "Blue2")]
        [InlineData(DataType.NumberOnly, "12345678.5", "-3")]
        [InlineData(DataType.NumberOnlyWithMaxLength, "1234567.9", "12345678")]
        [InlineData(DataType.Year, "2016", "16")]
        public void EachDataTypeAcceptsItsFormAndEmptyAndRefusesOthers(DataType dataType, string valid, string invalid)
        {
            var vehicle = new Vehicle();
            Assert.Empty(Validate(vehicle, AppHelper.SaveEntryCellDetailsAsJObject("Field", "Model", valid, dataType)));
            Assert.Equal(valid, vehicle.Model);
            Assert.Empty(Validate(vehicle, AppHelper.SaveEntryCellDetailsAsJObject("Field", "Model", "", dataType)));
            // Mixed has no refused example, so its case checks acceptance only.
            if (invalid != null)
                Assert.Equal(new[] { "Field" }, Validate(vehicle, AppHelper.SaveEntryCellDetailsAsJObject("Field", "Model", invalid, dataType)));
        }
    }
}
