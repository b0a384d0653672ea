/*
 * Checks ServiceTools against the base's host. A command lock registered through one instance is
 * seen, and released, through later instances on the same device. A family download stops with a
 * secure-write error before any write when its first register is read-only. An instance made
 * before the device is reconnected to another port gets no answer.
 */
using ATV31Drivev1ModbusDeviceServices.Common;
using CommonServiceTools;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Parameters;
using Xunit;

namespace ATV31Drivev1ModbusDeviceServices.Tests
{
    public class ServiceToolsTests : DriveTestBase
    {
        [Fact]
        public void TheCommandLockRegisteredByOneToolIsSeenByTheFreshToolsOfTheNextService()
        {
            Assert.Equal(Result.SUCCESS, new ServiceTools(host.DriveDevice).RegisterLock(new LockParameters((byte)LockServiceType.COMMAND)));

            ServiceTools later = new ServiceTools(host.DriveDevice);
            Assert.True(later.GetCommadLockId() > 0);
            Assert.Equal(Result.SUCCESS, later.UnregisterLock());
            Assert.Equal(0, new ServiceTools(host.DriveDevice).GetCommadLockId());
        }

        [Fact]
        public void AFamilyStopsAtTheFirstRefusedWrite()
        {
            ServiceTools tools = new ServiceTools(host.DriveDevice);
            tools.CreateProgress(host.Kernel);
            drive.ReadOnlyRegisters.Add(3105);  // LSP, first of the family

            IGroup speeds = (IGroup)host.DriveDevice.ParametersManager.GetElement("MDL#DeviceParameters|GRP#ModbusSL_DownloadDevice|GRP#ModbusSL_DownloadDevice.Speeds");
            Assert.Equal(Result.SECURE_WRITE_ERROR, tools.DownloadOneFamily(speeds, "Download"));
            Assert.Empty(drive.Writes);
        }

        [Fact]
        public void ToolsOfAnotherConnectionGetNoAnswer()
        {
            ServiceTools tools = new ServiceTools(host.DriveDevice);
            // The tools were made before the reconnect to COM2, so their read ends in
            // CommunicationFailed.
            host.Connect("COM2", drive);

            ushort value = 0;
            Assert.Equal(Result.CommunicationFailed, tools.ReadParameter((IParameter)host.DriveDevice.ParametersManager.GetElement(RAM + "ACC"), ref value));
        }
    }
}
