using ATV31Drivev1ModbusDeviceServices.Common;
using ATV31Faults;
using Xunit;

namespace ATV31Drivev1ModbusDeviceServices.Tests
{
    /// <summary>
    /// Life check, monitoring and state synchronisation, run cycle after cycle as the host runs them.
    /// </summary>
    public class PeriodicServicesTests : DriveTestBase
    {
        /// <summary>
        /// Paths under the extra-data States configuration, where the synchronisation services
        /// publish their results.
        /// </summary>
        private const string CURRENT_FAULT = STATES + "CFG#AdditionnalStates|CFG#FaultDetection|PRM#CurrentFault|ATB#value";
        private const string STATE_DETECTION = STATES + "CFG#AdditionnalStates|CFG#StateDetection|PRM#";
        private const string FAULT_RESET_ALLOWED = STATES + "CFG#DeviceStates|PRM#FaultResetAllowed|ATB#value";
        private const string WARNING_LABEL = "MDL#Environment|CFG#DTMStatusBar|PRM#WarningMessage_Area|ATB#label.Text";

        [Fact]
        public void LifeCheckAnswersTrueWhileTheDriveAnswersAndFalseWhenItIsSwitchedOff()
        {
            Assert.Equal(new object[] { true }, host.ExecuteCycle("LifeCommunication"));

            drive.Powered = false;
            Assert.Equal(new object[] { false }, host.ExecuteCycle("LifeCommunication"));
        }

        [Fact]
        public void MonitoringReadsOneSlowParameterEachCycleThenTheFastGroupAndPublishesTheLastFault()
        {
            // The asserts trace the walk. The first cycle reads ULN, the LFT fault and AI1R, but
            // not RFR. The second reads THD. The third reads RFR and LCR. The fourth returns to
            // ULN, which is why ULN is changed to 231 just before it.
            drive[3207] = 230;  // ULN, slow
            drive[3209] = 40;   // THD, slow
            drive[3202] = 500;  // RFR, fast
            drive[3204] = 12;   // LCR, fast
            drive[7121] = 9;    // LFT
            drive[5242] = 512;  // AI1R

            // Monitoring returns two flags: true then false while the drive answers, false then
            // true once it is switched off.
            Assert.Equal(new object[] { true, false }, host.ExecuteCycle("Monitoring"));
            Assert.Equal("230", Model(RAM + "ULN|ATB#Value").AsString());
            Assert.Equal("0", Model(RAM + "RFR|ATB#Value").AsString());
            Assert.Equal("9", Environment(CURRENT_FAULT).AsString());
            Assert.Equal("512", Model(RAM + "AI1R|ATB#Value").AsString());

            host.ExecuteCycle("Monitoring");
            Assert.Equal("40", Model(RAM + "THD|ATB#Value").AsString());
            Assert.Equal("0", Model(RAM + "RFR|ATB#Value").AsString());

            host.ExecuteCycle("Monitoring");
            Assert.Equal("500", Model(RAM + "RFR|ATB#Value").AsString());
            Assert.Equal("12", Model(RAM + "LCR|ATB#Value").AsString());

            drive[3207] = 231;
            host.ExecuteCycle("Monitoring");
            Assert.Equal("231", Model(RAM + "ULN|ATB#Value").AsString());
        }

        [Fact]
        public void MonitoringStartedAgainReadsEachSlowParameterOnceBeforeTheFastGroup()
        {
            // Starts the service again before cycling. Three cycles after that must still reach
            // the fast group, so the walk begins again from the first slow parameter.
            host.Execute("Monitoring");
            drive[3202] = 500;  // RFR, fast

            host.ExecuteCycle("Monitoring");
            host.ExecuteCycle("Monitoring");
            host.ExecuteCycle("Monitoring");
            Assert.Equal("500", Model(RAM + "RFR|ATB#Value").AsString());
        }

        [Fact]
        public void MonitoringOfTwoDevicesKeepsARoundRobinPositionForEach()
        {
            HostFrame.Host otherHost = new HostFrame.Host(typeof(ServiceTools).Assembly);
            HostFrame.DriveStandIn otherDrive = new HostFrame.DriveStandIn("DriveAtv312");
            otherHost.Connect("COM2", otherDrive);
            otherDrive[3209] = 40;  // THD, the second slow parameter

            host.ExecuteCycle("Monitoring");
            otherHost.ExecuteCycle("Monitoring");
            host.ExecuteCycle("Monitoring");
            otherHost.ExecuteCycle("Monitoring");
            Assert.Equal("40", otherHost.DriveDevice.ParametersManager.GetAttribute(RAM + "THD|ATB#Value").AsString());
        }

        [Theory]
        [InlineData(5, "SPD1", 3218)]
        [InlineData(15, "SPD2", 3219)]
        [InlineData(150, "SPD3", 3220)]
        public void MonitoringTracksTheSpeedThatSdsSelects(ushort sds, string spd, ushort spdAddress)
        {
            // Address 12002 holds SDS. Each sample value is expected to select one of SPD1 to
            // SPD3, whose value is then copied into SPDConf both as value and as displayed text.
            drive[12002] = sds;
            drive[spdAddress] = 1234;

            host.ExecuteCycle("Monitoring");

            Assert.Equal("1234", Model(RAM + spd + "|ATB#Value").AsString());
            Assert.Equal("1234", Model("MDL#DeviceParameters|CFG#SPDConf|PRM#SPD|ATB#Value").AsString());
            Assert.Equal("1234", Model("MDL#DeviceParameters|CFG#SPDConf|PRM#SPD|ATB#DisplayedValue").AsString());
        }

        [Fact]
        public void MonitoringReportsASwitchedOffDriveAsDisconnected()
        {
            // Fault 9 is set but never read because the drive is off, so CurrentFault stays 0.
            drive[7121] = 9;
            drive.Powered = false;

            Assert.Equal(new object[] { false, true }, host.ExecuteCycle("Monitoring"));
            Assert.Equal("0", Environment(CURRENT_FAULT).AsString());
        }

        [Fact]
        public void FaultUpdateFailsAndKeepsTheCurrentFaultWhenTheDriveIsSilent()
        {
            drive[7121] = 9;
            drive.Powered = false;

            // Builds the synchro directly, with null as its second argument and false as its
            // third. Update returns false when the fault read fails.
            Assert.False(new FaultsParametersSynchro(host.DriveDevice, null, false).Update(new ServiceTools(host.DriveDevice)));
            Assert.Equal("0", Environment(CURRENT_FAULT).AsString());
        }

        [Fact]
        public void StatesSynchroPublishesTheDriveStatesFromItsStatusRegisters()
        {
            // With these values, ETA is published as 8 and allows a fault reset, and HMIS 3 goes
            // to DriveStatus. The value 0x0027 below withdraws the permission.
            drive[0xC81] = 0x0008;  // ETA: fault
            drive[0xCA8] = 3;       // HMIS

            Assert.Equal(new object[] { true }, host.ExecuteCycle("StatesSynchro"));
            Assert.True(Environment(FAULT_RESET_ALLOWED).AsBoolean());
            Assert.Equal("3", Environment(STATE_DETECTION + "DriveStatus|ATB#value").AsString());
            Assert.Equal("8", Environment(STATE_DETECTION + "DeviceCurrentStatus|ATB#value").AsString());

            drive[0xC81] = 0x0027;
            host.ExecuteCycle("StatesSynchro");
            Assert.False(Environment(FAULT_RESET_ALLOWED).AsBoolean());
        }

        [Fact]
        public void StatesSynchroFailsAndPublishesNothingWhenTheDriveIsSilent()
        {
            // The silent drive leaves FaultResetAllowed false, even though ETA holds the value
            // that allowed it in the previous test.
            drive[0xC81] = 0x0008;
            drive.Powered = false;

            Assert.Equal(new object[] { false }, host.ExecuteCycle("StatesSynchro"));
            Assert.False(Environment(FAULT_RESET_ALLOWED).AsBoolean());
        }

        [Fact]
        public void StatesSynchroAsksOnceWhenTheDriveDoesNotMatchTheConfiguredModule()
        {
            host.Connect("COM1", new HostFrame.DriveStandIn("DriveAtv31"));

            host.ExecuteCycle("StatesSynchro");
            Assert.Contains("DriveAtv31 connected, DriveAtv312 configured", Environment(WARNING_LABEL).AsString());

            Environment(WARNING_LABEL).ChangeFrom(this, string.Empty);
            host.ExecuteCycle("StatesSynchro");
            Assert.Equal(string.Empty, Environment(WARNING_LABEL).AsString());
        }
    }
}
