using Xunit;

namespace ATV31Drivev1ModbusDeviceServices.Tests
{
    public class PeriodicJobsTests : DriveTestBase
    {
        [Fact]
        public void LifeCheckAnswersTrueWhileTheDriveAnswersAndFalseWhenItIsSwitchedOff()
        {
            Assert.Equal(new object[] { true }, host.ExecuteCycle("LifeCommunication"));

            drive.Powered = false;
            Assert.Equal(new object[] { false }, host.ExecuteCycle("LifeCommunication"));
        }
    }
}
