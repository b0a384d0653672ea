/*
 * Tests the transfer commands run through host.Execute against the simulated drive from the base
 * class: writing one parameter, download, upload and refreshing the configuration. Each test sets
 * up drive registers or model attributes, runs one command by name, then checks the returned
 * object array, the drive's registers and write log, the model values, the status bar attributes
 * and the protocol unlock level. The drive's Powered flag stands for a switched-off drive.
 */
using System.Collections.Generic;
using System.Linq;
using ATV31Drivev1ModbusDeviceServices.Properties;
using ParametersManager.Architecture;
using ParametersManager.Valorizations.Attributes;
using Xunit;

namespace ATV31Drivev1ModbusDeviceServices.Tests
{
    /// <summary>
    /// Writing one parameter, download, upload and refreshing the configuration.
    /// </summary>
    public class TransferServicesTests : DriveTestBase
    {
        /// <summary>
        /// Path prefix of the status bar attributes in the environment; callers append an area name
        /// and attribute.
        /// </summary>
        private const string STATUS_BAR = "MDL#Environment|CFG#DTMStatusBar|PRM#";
        /// <summary>
        /// Path prefix of the fault history parameters in the device model.
        /// </summary>
        private const string HISTORY = "MDL#DeviceParameters|CFG#HistoryFaults|PRM#";

        /// <summary>
        /// Every value the attribute takes from now on.
        /// </summary>
        private List<string> Follow(IAttribute attribute)
        {
            // Only changes raised after this subscription are recorded, so the value the attribute
            // holds now is not in the list.
            List<string> values = new List<string>();
            attribute.ValueChanged += (changeOwner, e) => values.Add(attribute.AsString());
            return values;
        }

        /// <summary>
        /// Returns the drive's register contents in the order the addresses are given, so the
        /// expected array lines up position by position.
        /// </summary>
        private ushort[] Registers(params ushort[] addresses)
        {
            return addresses.Select(address => drive[address]).ToArray();
        }

        /// <summary>
        /// Per the upload test's notes, registers 9001, 9002, 3105 and 3104 hold ACC, DEC, LSP and
        /// HSP, so the four model values must reach them in that order.
        /// </summary>
        [Fact]
        public void DownloadWritesTheDownloadGroupWithItsStatusBarThenRelocks()
        {
            Model(RAM + "ACC|ATB#Value").ChangeFrom(this, 45);
            Model(RAM + "DEC|ATB#Value").ChangeFrom(this, 55);
            Model(RAM + "LSP|ATB#Value").ChangeFrom(this, 20);
            Model(RAM + "HSP|ATB#Value").ChangeFrom(this, 480);
            List<string> labels = Follow(Environment(STATUS_BAR + "CurrentOperation_Area|ATB#label.Text"));
            List<string> warnings = Follow(Environment(STATUS_BAR + "WarningMessage_Area|ATB#label.Text"));
            List<string> progress = Follow(Environment(STATUS_BAR + "ProgressAction_Area|ATB#progressBar.Value"));

            // Commands return their results as an object array; download returns a single success
            // flag.
            Assert.Equal(new object[] { true }, host.Execute("DownloadDevice"));
            Assert.Equal(new ushort[] { 45, 55, 20, 480 }, Registers(9001, 9002, 3105, 3104));
            // The operation label and warning each show exactly once, then are cleared to empty.
            Assert.Equal(new[] { Resources.CURRENT_OPERATION_DWNLOAD, string.Empty }, labels);
            Assert.Equal(new[] { Resources.WARNING_MESSAGE, string.Empty }, warnings);
            // Progress must pass 50 along the way and end at 0, which resets the bar.
            Assert.Contains("50", progress);
            Assert.Equal("0", progress.Last());
            // An unlock level of 0 means the drive is locked again after the transfer.
            Assert.Equal(0, host.ProtocolsManager.UnlockLevel);
        }

        [Fact]
        public void DownloadToASilentDriveWritesNothingAndLeavesTheStatusBar()
        {
            // With the drive off, download reports false, makes no register write and never sets
            // the operation label.
            drive.Powered = false;

            Assert.Equal(new object[] { false }, host.Execute("DownloadDevice"));
            Assert.Empty(drive.Writes);
            Assert.Equal(string.Empty, Environment(STATUS_BAR + "CurrentOperation_Area|ATB#label.Text").AsString());
        }

        [Fact]
        public void UploadReadsTheUploadGroupAndTheFaultHistoryThenRelocks()
        {
            drive[9001] = 50;   // ACC
            drive[9002] = 60;   // DEC
            drive[11105] = 1;   // RRS
            drive[3105] = 100;  // LSP
            drive[3104] = 450;  // HSP
            drive[7200] = 9;    // DP1
            drive[7201] = 16;   // DP2
            // Code 99 has no fault name, so DP4's history text, preset to OLF below, must be
            // cleared to empty while its raw value still shows 99.
            drive[7203] = 99;   // DP4, no fault of that code
            drive[7210] = 5;    // EP1
            drive[8606] = 3;    // ERCO
            Model(HISTORY + "DP4_W|ATB#ValueHistory").ChangeFrom(this, "OLF");

            Assert.Equal(new object[] { true }, host.Execute("UploadDevice"));
            Assert.Equal(new[] { "50", "60", "1", "100", "450" }, new[] { "ACC", "DEC", "RRS", "LSP", "HSP" }.Select(id => Model(RAM + id + "|ATB#Value").AsString()));
            Assert.Equal("9", Model(HISTORY + "DP1_W|ATB#Value").AsString());
            // Fault codes are translated to names: 9 to OCF, 16 to OHF, and DP3, whose register is
            // not set, to NOF.
            Assert.Equal("OCF", Model(HISTORY + "DP1_W|ATB#ValueHistory").AsString());
            Assert.Equal("OHF", Model(HISTORY + "DP2_W|ATB#ValueHistory").AsString());
            Assert.Equal("NOF", Model(HISTORY + "DP3_W|ATB#ValueHistory").AsString());
            Assert.Equal("99", Model(HISTORY + "DP4_W|ATB#Value").AsString());
            Assert.Equal(string.Empty, Model(HISTORY + "DP4_W|ATB#ValueHistory").AsString());
            // EP1's history shows the raw register value 5 rather than a fault name.
            Assert.Equal("5", Model(HISTORY + "EP1_W|ATB#ValueHistory").AsString());
            Assert.Equal("3", Model(RAM + "ERCO|ATB#Value").AsString());
            Assert.Equal(0, host.ProtocolsManager.UnlockLevel);
        }

        [Fact]
        public void UploadDuringAConnectLeavesTheDeviceUnlocked()
        {
            // Marking a connect as the current use case makes upload leave the unlock level at 1
            // instead of relocking to 0.
            Environment(STATES + "CFG#ApplicativeStates|ATB#CurrentUC").ChangeFrom(this, "Actions.ConnectToDevice");

            Assert.Equal(new object[] { true }, host.Execute("UploadDevice"));
            Assert.Equal(1, host.ProtocolsManager.UnlockLevel);
        }

        [Fact]
        public void WriteOneParameterWritesOnlyAParameterOfTheDownloadGroup()
        {
            Model(RAM + "HSP|ATB#Value").ChangeFrom(this, 480);

            Assert.Equal(new object[] { true }, host.Execute("WriteSynchronizedParameter", host.DriveDevice.ParametersManager.GetElement(RAM + "HSP")));
            Assert.Equal(480, drive[3104]);

            // ERCO is outside the download group, so writing it returns false and the drive's
            // write log keeps only the HSP write.
            Assert.Equal(new object[] { false }, host.Execute("WriteSynchronizedParameter", host.DriveDevice.ParametersManager.GetElement(RAM + "ERCO")));
            Assert.Single(drive.Writes);
        }

        [Fact]
        public void RefreshUploadsEachFamilyAndCodThenErco()
        {
            // LAC is set equal to the model's value so the refresh does not reset the model to
            // factory values.
            drive[3006] = 1;    // LAC, as in the model
            drive[9001] = 50;   // ACC
            drive[3104] = 450;  // HSP
            drive[11105] = 2;   // RRS
            drive[11001] = 7;   // COD
            drive[8606] = 4;    // ERCO

            // Refresh returns two flags; the second is false here and true when the drive is
            // switched off, as the last test shows.
            Assert.Equal(new object[] { true, false }, host.Execute("RefreshConfigurationDevice"));
            Assert.Equal(new[] { "50", "450", "2", "7", "4" }, new[] { "ACC", "HSP", "RRS", "COD", "ERCO" }.Select(id => Model(RAM + id + "|ATB#Value").AsString()));
            // Consistency checks on the parameters manager must be enabled again once the refresh
            // ends.
            Assert.True(((ParametersManagerPort)host.DriveDevice.ParametersManager).IsConsistencyEnabled);
            Assert.Equal(string.Empty, Environment(STATUS_BAR + "CurrentOperation_Area|ATB#label.Text").AsString());
        }

        [Theory]
        [InlineData(0, "0")]
        [InlineData(1, "77")]
        public void RefreshResetsTheOfflineModelToFactoryOnlyWhenTheDriveLacIsZero(ushort driveLac, string ai1rAfter)
        {
            drive[3006] = driveLac;
            Model(RAM + "AI1R|ATB#Value").ChangeFrom(this, 77);

            host.Execute("RefreshConfigurationDevice");
            Assert.Equal(ai1rAfter, Model(RAM + "AI1R|ATB#Value").AsString());
        }

        [Fact]
        public void RefreshAgainstASwitchedOffDriveAsksForANewConnection()
        {
            drive.Powered = false;

            Assert.Equal(new object[] { false, true }, host.Execute("RefreshConfigurationDevice"));
        }
    }
}
