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
        static List<string> Validate(Vehicle vehicle, params JObject[] fields)
        {
            return AppHelper.ValidateAndAssignVehicleProperties(vehicle, new List<JObject>(fields));
        }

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
            if (invalid != null)
                Assert.Equal(new[] { "Field" }, Validate(vehicle, AppHelper.SaveEntryCellDetailsAsJObject("Field", "Model", invalid, dataType)));
        }

        [Fact]
        public void NothingIsAssignedWhileAnyFieldIsInvalid()
        {
            var vehicle = new Vehicle { Make = "Ford", Year = "2015" };
            var invalid = Validate(vehicle,
                AppHelper.SaveEntryCellDetailsAsJObject("Vehicle Make", "Make", "Volvo", DataType.TextAndNumber),
                AppHelper.SaveEntryCellDetailsAsJObject("Year", "Year", "20x6", DataType.Year),
                AppHelper.SaveEntryCellDetailsAsJObject("Color", "Color", "Red!", DataType.TextOnly));

            Assert.Equal(new[] { "Year", "Color" }, invalid);
            Assert.Equal("Ford", vehicle.Make);
            Assert.Equal("2015", vehicle.Year);
        }

        [Fact]
        public void MilesAndKilometresConvertBothWays()
        {
            Assert.Equal(160.9344, AppHelper.ConvertMilesToKilometers(100), 6);
            Assert.Equal(100, AppHelper.ConvertKilometersToMiles(160.9344), 6);
        }

        [Fact]
        public void DeviceModelNameDropsTheTrailingBracketPart()
        {
            Assert.Equal("TR-400", AppHelper.GetDeviceModelName("TR-400 (LTE)"));
            Assert.Equal("TR-400", AppHelper.GetDeviceModelName("TR-400"));
        }
    }
}
