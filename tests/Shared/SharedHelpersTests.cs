using System;
using System.IO;
using Thorlabs.QEPAS.Shared.Common;
using Thorlabs.QEPAS.Shared.Controls;
using Thorlabs.QEPAS.Shared.ViewModels;
using Xunit;

namespace Thorlabs.QEPAS.Tests.Shared
{
    public class SharedHelpersTests
    {
        [Fact]
        public void SerializeHelper_round_trips_the_settings()
        {
            string path = Path.GetTempFileName();
            try
            {
                var saved = new ApplicationEnvironmentVariable
                {
                    TimeIndication = TimeIndication.DateTime,
                    PressureUnit = PressureUnit.mbar,
                    FlowUnit = FlowUnit.mlpermin,
                    IsDebugMode = true,
                    ListTimeOut = 1234
                };
                SerializeHelper.Serialize(path, saved);
                var loaded = new ApplicationEnvironmentVariable();
                SerializeHelper.Deserialize(path, ref loaded);

                Assert.Equal(
                    (saved.TimeIndication, saved.PressureUnit, saved.FlowUnit, saved.IsDebugMode, saved.ListTimeOut),
                    (loaded.TimeIndication, loaded.PressureUnit, loaded.FlowUnit, loaded.IsDebugMode, loaded.ListTimeOut));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void UserInputDateTime_equality_tells_First_Latest_and_times_apart()
        {
            var time = new DateTime(2024, 5, 6, 7, 8, 9);

            Assert.True(UserInputDateTime.First == UserInputDateTime.First);
            Assert.True(UserInputDateTime.First != UserInputDateTime.Latest);
            Assert.True(new UserInputDateTime(default(DateTime)) != UserInputDateTime.First);
            Assert.True(new UserInputDateTime(time) == new UserInputDateTime(time));
            Assert.Equal(new UserInputDateTime(time).GetHashCode(), new UserInputDateTime(time).GetHashCode());
            Assert.True(new UserInputDateTime(time) != new UserInputDateTime(time.AddSeconds(1)));
            Assert.False(UserInputDateTime.Latest == null);
            Assert.False(UserInputDateTime.Latest.Equals((object)null));
        }

        [Fact]
        public void Unit_extensions_convert_from_torr_and_sccm()
        {
            Assert.Equal(760, PressureUnit.Torr.GetPressureUnitValuebyTorrUnitValue(760f));
            Assert.Equal(1013.25, PressureUnit.hPa.GetPressureUnitValuebyTorrUnitValue(760f), 6);
            Assert.Equal(12.5, FlowUnit.mlpermin.GetFlowUnitValuebySccmUnitValue(12.5f));
            Assert.Equal("hPa", PressureUnit.hPa.ToDisplayString());
            Assert.Equal("ml/min", FlowUnit.mlpermin.ToDisplayString());
            Assert.Equal("sccm", FlowUnit.sccm.ToDisplayString());
        }
    }
}
