using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace Motors.Tests
{
    public class MotorTests
    {
        const string Brushless = "28000001";
        const string DCServo = "27000001";

        public MotorTests()
        {
            Environment.SetEnvironmentVariable("THORLABS_DEVICES", Brushless + ", " + DCServo);
        }

        // The motors' waits and retries never end on their own, so each runs with a time limit.
        static bool Finishes(Action action, int milliseconds = 2000)
        {
            // Wait returns false on timeout while the task runs on. An exception thrown inside,
            // including a failed assertion, surfaces from Wait and fails the test.
            return Task.Run(action).Wait(milliseconds);
        }

        static ThorlabsMotor Connect(string serialNumber)
        {
            // The manager builds the device list that connecting looks serial numbers up in.
            new ThorlabsMotorManager();
            // The "28" prefix picks KDB101, matching the Brushless constant; other serials get
            // KDC101.
            return serialNumber.StartsWith("28") ? (ThorlabsMotor)new KDB101(serialNumber) : new KDC101(serialNumber);
        }

        static void UnplugAll()
        {
            Environment.SetEnvironmentVariable("THORLABS_DEVICES", "");
            new ThorlabsMotorManager();
        }

        [Fact]
        public void SerialNumberDetectListsAttachedDevices()
        {
            // Equal compares lists in order, which follows the order in the variable.
            Assert.Equal(new List<string> { Brushless, DCServo }, new ThorlabsMotorManager().SerialNumberDetect());
        }

        [Theory]
        [InlineData(Brushless)]
        [InlineData(DCServo)]
        public void ConnectingHomesTheStageAndRefusesUnattachedSerials(string serialNumber)
        {
            ThorlabsMotor motor = null;
            Assert.True(Finishes(() => motor = Connect(serialNumber)));
            Assert.True(Finishes(() => motor.DetermineArriveOrNot_Fast(0M)));

            // For example, "28999999" is not in the list, so Connect throws.
            string unattached = serialNumber.Substring(0, 2) + "999999";
            Assert.ThrowsAny<Exception>(() => Connect(unattached));

            // An unplugged stage keeps refusing to home; Home gives up and throws.
            UnplugAll();
            Assert.True(Finishes(() => Assert.ThrowsAny<Exception>(() => motor.Home()), 4000));
        }

        [Theory]
        [InlineData(Brushless)]
        [InlineData(DCServo)]
        public void MoveToPositionFoldsTheAngleIntoOneTurn(string serialNumber)
        {
            ThorlabsMotor motor = Connect(serialNumber);
            // Each pair is the requested angle and where it should end: 370 becomes 10, -30
            // becomes 330, 730 becomes 10, and 90 stays.
            foreach (decimal[] move in new[] { new[] { 370M, 10M }, new[] { -30M, 330M }, new[] { 730M, 10M }, new[] { 90M, 90M } })
            {
                Assert.True(Finishes(() => motor.MoveToPosition(move[0])), "move to " + move[0]);
                Assert.True(Finishes(() => motor.DetermineArriveOrNot_Fast(move[1])), move[0] + " should end at " + move[1]);
            }

            // An unplugged stage keeps refusing to move; MoveToPosition gives up and throws.
            UnplugAll();
            Assert.True(Finishes(() => Assert.ThrowsAny<Exception>(() => motor.MoveToPosition(45M)), 4000));
        }

        [Theory]
        [InlineData(Brushless)]
        [InlineData(DCServo)]
        public void ArrivalIsWithinAToleranceAcrossTheWrap(string serialNumber)
        {
            ThorlabsMotor motor = Connect(serialNumber);
            // The stage sits at 0 after homing. So 0.04 and 359.96 count as arrived from both
            // sides of the wrap, and 360 counts as 0.
            foreach (decimal target in new[] { 0.04M, 359.96M, 360M })
                Assert.True(Finishes(() => motor.DetermineArriveOrNot_Fast(target)), "target " + target);
            foreach (decimal target in new[] { 0.06M, 359.94M, 180M })
                Assert.False(Finishes(() => motor.DetermineArriveOrNot_Fast(target), 300), "target " + target);
        }
    }
}
