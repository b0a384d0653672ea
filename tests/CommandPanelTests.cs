using System.Linq;
using ATV31Drivev1ModbusDeviceServices.Common;
using CommonServiceTools;
using HostFrame;
using Xunit;

namespace ATV31Drivev1ModbusDeviceServices.Tests
{
    /// <summary>
    /// Command panel services over the Modbus serial link and over CANopen, with CMD and LFR read
    /// back from the drive stand-in.
    /// </summary>
    public class CommandPanelTests : DriveTestBase
    {
        /// <summary>
        /// Path prefixes into the extra-data model. A panel entry is the drive setting's name with
        /// a trailing underscore, such as FRS_, appended to PANEL.
        /// </summary>
        private const string PANEL = "MDL#LocalizableDatas|CFG#DeviceView_CommandPanel_Configuration_parameters|PRM#";
        private const string COMMAND_STATES = "MDL#Environment|CFG#CommandStates|PRM#Command.";
        private const string LOCAL_FORCING = "MDL#Environment|CFG#ATVCommandState|PRM#State_LocalForcingActive|ATB#command.state";
        private const string RUN_COMMAND_ENABLED = "MDL#Environment|CFG#ATVCommandState|PRM#State_RunCommandEnabled|ATB#command.state";
        private const string TOPOLOGY_MODULE = "MDL#Topology|CFG#System_New|CFG#DriveAtv31_New|ATB#DeviceModuleToLoad";

        /// <summary>
        /// Runs one cycle of the background service and returns its result array, whose single
        /// element the tests read as true on success and false on failure.
        /// </summary>
        private object[] Background()
        {
            return host.ExecuteCycle("CommandBackgroundService");
        }

        [Fact]
        public void ConnectTakesTheCommandAndSpeedLockThenWritesCmdAndLfr()
        {
            // Nonzero starting values show that connecting overwrites both registers: CMD goes
            // from 0x0100 to 0x9002 and LFR from 123 to 0.
            drive[CMD] = 0x0100;
            drive[LFR] = 123;

            Assert.Equal(new object[] { true }, host.Execute("ConnectCommandService"));
            Assert.Equal(0x9002, drive[CMD]);
            Assert.Equal(0, drive[LFR]);
            // Connect locks both the command and the speed services under one lock id. An id of
            // zero means no lock, as the next test expects.
            Assert.True(host.ProtocolsManager.CommandLockId > 0);
            Assert.Equal((byte)(LockServiceType.COMMAND | LockServiceType.SPEED), host.ProtocolsManager.LockedServices);
        }

        [Fact]
        public void ConnectToASilentDriveFailsWithoutLock()
        {
            drive.Powered = false;

            Assert.Equal(new object[] { false }, host.Execute("ConnectCommandService"));
            Assert.Equal(0, host.ProtocolsManager.CommandLockId);
        }

        [Theory]
        [InlineData("ConnectCommandService")]
        [InlineData("ResetCommandService")]
        public void ConnectAndResetFailWhenNoToolMatchesTheActiveProtocol(string serviceId)
        {
            // No tool matches an unknown protocol name, so both services fail before any register
            // is written, as the empty write log shows.
            host.ProtocolsManager.ActiveProtocol = "another protocol";

            Assert.Equal(new object[] { false }, host.Execute(serviceId));
            Assert.Empty(drive.Writes);
        }

        [Fact]
        public void DisconnectSetsCmdAndReleasesTheLockSoTheBackgroundWritesNoMoreLfr()
        {
            // Connecting first leaves 0x9002 in CMD. Disconnect then adds 0x0100 to it, giving
            // 0x9102, and drops the lock id back to zero.
            drive[CMD] = 0x0100;
            host.Execute("ConnectCommandService");

            Assert.Equal(new object[] { true }, host.Execute("DisconnectCommandService"));
            Assert.Equal(0x9102, drive[CMD]);
            Assert.Equal(0, host.ProtocolsManager.CommandLockId);

            // After the release, a new target of 300 and one background cycle leave LFR at the 0
            // that connect wrote.
            Model(RAM + "FRS|ATB#Value").ChangeFrom(this, 300);
            Background();
            Assert.Equal(0, drive[LFR]);
        }

        [Fact]
        public void DisconnectOnTheSerialLinkWithoutLockWritesNothing()
        {
            // Without a prior connect there is no lock. Over the serial link disconnect still
            // reports true but records no write.
            Assert.Equal(new object[] { true }, host.Execute("DisconnectCommandService"));
            Assert.Empty(drive.Writes);
        }

        [Fact]
        public void DisconnectOverCanOpenRunsWithoutLock()
        {
            // Over CANopen disconnect writes even with no lock, turning CMD from 0x0002 into
            // 0x1102.
            host.ProtocolsManager.ActiveProtocol = Host.CANOPEN;
            drive[CMD] = 0x0002;

            Assert.Equal(new object[] { true }, host.Execute("DisconnectCommandService"));
            Assert.Equal(0x1102, drive[CMD]);
        }

        [Theory]
        [InlineData("ForwardCommandService", 0x0880, 0x0080)]
        [InlineData("ReverseCommandService", 0x0080, 0x0880)]
        public void ForwardClearsAndReverseSetsCmdBit0x800(string serviceId, ushort before, ushort after)
        {
            // Only bit 0x800 changes. Forward turns 0x0880 into 0x0080, and reverse turns 0x0080
            // into 0x0880.
            drive[CMD] = before;

            Assert.Equal(new object[] { true }, host.Execute(serviceId));
            Assert.Equal(after, drive[CMD]);
        }

        [Fact]
        public void FaultResetWritesTheRearmBitThenClearsIt()
        {
            drive[CMD] = 0x0004;

            Assert.Equal(new object[] { true }, host.Execute("ResetCommandService"));
            // Two writes in this order: the prior value 0x0004 with 0x0080 added, giving 0x0084,
            // then 0x0004 again.
            Assert.Equal(new ushort[] { 0x0084, 0x0004 }, drive.Writes.Select(write => write.Value));
        }

        [Fact]
        public void BackgroundCopiesTheDriveSettingsIntoThePanelAndWritesTheTargetWhileTheLockIsHeld()
        {
            // LSP and HSP become the minimum and maximum of the panel's FRS_ entry, both as
            // numbers and as displayed text. LFT is shown under its own short label. FRS reaches
            // LFR only because the connect below holds the lock. FaultResetAllowed is mirrored
            // into the ResetAllowed command state.
            Model(RAM + "LSP|ATB#Value").ChangeFrom(this, 100);
            Model(RAM + "HSP|ATB#Value").ChangeFrom(this, 450);
            Model(RAM + "LFT|ATB#Value").ChangeFrom(this, 9);
            Model(RAM + "FRS|ATB#Value").ChangeFrom(this, 300);
            Environment(STATES + "CFG#DeviceStates|PRM#FaultResetAllowed|ATB#value").ChangeFrom(this, true);
            host.Execute("ConnectCommandService");

            Assert.Equal(new object[] { true }, Background());
            Assert.Equal((ushort)100, Environment(PANEL + "FRS_|ATB#MinValue").AsObject());
            Assert.Equal((ushort)450, Environment(PANEL + "FRS_|ATB#MaxValue").AsObject());
            Assert.Equal("100", Environment(PANEL + "FRS_|ATB#DisplayedMinValue").AsString());
            Assert.Equal("450", Environment(PANEL + "FRS_|ATB#DisplayedMaxValue").AsString());
            Assert.Equal("LFT", Environment(PANEL + "LFT_|ATB#ShortLabel").AsString());
            Assert.Equal("9", Environment(PANEL + "LFT_|ATB#DisplayedValue").AsString());
            Assert.Equal("HMIS", Environment(PANEL + "HMIS_|ATB#ShortLabel").AsString());
            Assert.Equal(300, drive[LFR]);
            Assert.True(Environment(COMMAND_STATES + "ResetAllowed|ATB#command.state").AsBoolean());
        }

        [Fact]
        public void BackgroundOverCanOpenWritesTheTargetOnEveryCycleWithoutLock()
        {
            // With no connect and so no lock, CANopen still writes each new FRS value to LFR, one
            // cycle after another.
            host.ProtocolsManager.ActiveProtocol = Host.CANOPEN;

            Model(RAM + "FRS|ATB#Value").ChangeFrom(this, 120);
            Background();
            Assert.Equal(120, drive[LFR]);

            Model(RAM + "FRS|ATB#Value").ChangeFrom(this, 130);
            Background();
            Assert.Equal(130, drive[LFR]);
        }

        [Fact]
        public void BackgroundUnderLocalForcingDisablesTheRunCommandAndWritesNoTarget()
        {
            host.Execute("ConnectCommandService");
            Model(RAM + "FRS|ATB#Value").ChangeFrom(this, 300);
            // Local forcing overrides the held lock: the run command is disabled and LFR keeps 0
            // rather than the 300 target.
            Environment(LOCAL_FORCING).ChangeFrom(this, true);

            Assert.Equal(new object[] { true }, Background());
            Assert.False(Environment(RUN_COMMAND_ENABLED).AsBoolean());
            Assert.Equal(0, drive[LFR]);
        }

        [Fact]
        public void BackgroundFailsWhenTheDriveRefusesTheTarget()
        {
            host.Execute("ConnectCommandService");
            // Marking LFR read-only makes the target write fail, so the cycle reports false.
            drive.ReadOnlyRegisters.Add(LFR);

            Assert.Equal(new object[] { false }, Background());
        }

        [Fact]
        public void BackgroundForbidsReverseWhileRrsIsZeroAndFollowsItsChanges()
        {
            // Reverse is selected while RRS is still 0. The cycle must therefore move the
            // selection to forward and forbid reverse.
            Environment(COMMAND_STATES + "ForwardState|ATB#command.state").ChangeFrom(this, false);
            Environment(COMMAND_STATES + "ReverseState|ATB#command.state").ChangeFrom(this, true);

            Background();
            Assert.False(Environment(COMMAND_STATES + "ReverseAllowed|ATB#command.state").AsBoolean());
            Assert.True(Environment(COMMAND_STATES + "ForwardState|ATB#command.state").AsBoolean());
            Assert.False(Environment(COMMAND_STATES + "ReverseState|ATB#command.state").AsBoolean());

            // No cycle runs after RRS becomes 1, so ReverseAllowed follows the RRS change itself.
            Model(RAM + "RRS|ATB#Value").ChangeFrom(this, 1);
            Assert.True(Environment(COMMAND_STATES + "ReverseAllowed|ATB#command.state").AsBoolean());
        }

        [Fact]
        public void BackgroundClampsTheTargetWhenTheDriveLimitsMovePastIt()
        {
            // The target is 200 first. Raising LSP to 250 pulls FRS up to 250, and lowering HSP to
            // 220 pulls it down to 220. Each change takes effect at once, with no further cycle,
            // and the panel bounds follow it.
            Model(RAM + "FRS|ATB#Value").ChangeFrom(this, 200);
            Background();

            Model(RAM + "LSP|ATB#Value").ChangeFrom(this, 250);
            Assert.Equal("250", Model(RAM + "FRS|ATB#Value").AsString());
            Assert.Equal("250", Environment(PANEL + "FRS_|ATB#DisplayedMinValue").AsString());

            Model(RAM + "HSP|ATB#Value").ChangeFrom(this, 220);
            Assert.Equal("220", Model(RAM + "FRS|ATB#Value").AsString());
            Assert.Equal("220", Environment(PANEL + "FRS_|ATB#MaxValue").AsString());
        }

        [Fact]
        public void BackgroundTakesTheDriveModuleFromTheTopologyAndRetriesUntilItIsLoaded()
        {
            // Builds a host for the DriveAtv31 module instead of the base's DriveAtv312. Its
            // background cycle fails until the topology names that module, and the next cycle then
            // succeeds.
            Host atv31 = new Host(typeof(ServiceTools).Assembly, "DriveAtv31");
            atv31.Connect("COM1", drive);

            Assert.Equal(new object[] { false }, atv31.ExecuteCycle("CommandBackgroundService"));

            atv31.SystemDevice.ParametersManager.GetAttribute(TOPOLOGY_MODULE).ChangeFrom(this, "{DriveAtv31}");
            Assert.Equal(new object[] { true }, atv31.ExecuteCycle("CommandBackgroundService"));
        }
    }
}
