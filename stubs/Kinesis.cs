// Plain stand-in for Thorlabs' Kinesis .NET API and the K-Cube devices attached to it, which can't be
// had here. It holds only the members that src/ calls. The attached devices are the serial numbers
// in the environment variable THORLABS_DEVICES (comma-separated); a device left out of it when the
// list is built again is unplugged. A stage moves at once, with no hardware behind it.
using System;
using System.Collections.Generic;
using System.Linq;
using Thorlabs.MotionControl.GenericMotorCLI;
using Thorlabs.MotionControl.GenericMotorCLI.AdvancedMotor;
using Thorlabs.MotionControl.GenericMotorCLI.ControlParameters;
using Thorlabs.MotionControl.GenericMotorCLI.Settings;
using Thorlabs.MotionControl.GenericMotorCLI.Settings.RotationSettings;

namespace Thorlabs.MotionControl.DeviceManagerCLI
{
    public static class DeviceManagerCLI
    {
        static List<string> devices = new List<string>();

        public static void BuildDeviceList()
        {
            string attached = Environment.GetEnvironmentVariable("THORLABS_DEVICES") ?? "";
            devices = attached.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }

        public static List<string> GetDeviceList()
        {
            return new List<string>(devices);
        }
    }
}

namespace Thorlabs.MotionControl.GenericMotorCLI
{
    /// <summary>What a device throws when it refuses a command.</summary>
    public class MotorException : Exception
    {
        public MotorException(string message) : base(message) { }
    }
}

namespace Thorlabs.MotionControl.GenericMotorCLI.Settings
{
    public class DeviceConfiguration
    {
        public enum DeviceSettingsUseOptionType { UseFileSettings }
    }
}

namespace Thorlabs.MotionControl.GenericMotorCLI.Settings.RotationSettings
{
    public enum RotationModes { RotationalUnlimited }
}

namespace Thorlabs.MotionControl.GenericMotorCLI.ControlParameters
{
    public enum RotationDirections { Quickest }
}

namespace Thorlabs.MotionControl.GenericMotorCLI.AdvancedMotor
{
    /// <summary>The rotation stage on a K-Cube controller, shared by both controller types.</summary>
    public abstract class KCubeMotor
    {
        readonly string serialNumber;
        bool connected;
        bool enabled;

        protected KCubeMotor(string serialNo)
        {
            serialNumber = serialNo;
        }

        public string DeviceID { get { return serialNumber; } }

        /// <summary>The stage's angle in degrees.</summary>
        public decimal Position { get; private set; }

        public void Connect(string serialNo)
        {
            if (!DeviceManagerCLI.DeviceManagerCLI.GetDeviceList().Contains(serialNo))
                throw new MotorException("Device " + serialNo + " is not attached.");
            connected = true;
        }

        public void WaitForSettingsInitialized(int timeout)
        {
            if (!connected)
                throw new MotorException("Settings of " + serialNumber + " were not initialized.");
        }

        public void LoadMotorConfiguration(string deviceID, DeviceConfiguration.DeviceSettingsUseOptionType option) { }

        public void StartPolling(int milliseconds) { }

        public void StopPolling() { }

        public void Disconnect(bool closeConnection)
        {
            connected = false;
            enabled = false;
        }

        public void EnableDevice()
        {
            enabled = connected;
        }

        public void SetVelocityParams(decimal maxVelocity, decimal acceleration) { }

        public void SetRotationModes(RotationModes mode, RotationDirections direction) { }

        public void Home(int timeout)
        {
            CheckReady();
            Position = 0M;
        }

        public void MoveTo(decimal position, int timeout)
        {
            CheckReady();
            if (position < 0M || position >= 360M)
                throw new MotorException("Position " + position + " is outside 0 to 360.");
            Position = position;
        }

        void CheckReady()
        {
            if (!connected || !enabled || !DeviceManagerCLI.DeviceManagerCLI.GetDeviceList().Contains(serialNumber))
                throw new MotorException("Device " + serialNumber + " is not attached, connected and enabled.");
        }
    }
}

namespace Thorlabs.MotionControl.KCube.BrushlessMotorCLI
{
    public class KCubeBrushlessMotor : KCubeMotor
    {
        KCubeBrushlessMotor(string serialNo) : base(serialNo) { }

        public static KCubeBrushlessMotor CreateKCubeBrushlessMotor(string serialNo)
        {
            return new KCubeBrushlessMotor(serialNo);
        }
    }
}

namespace Thorlabs.MotionControl.KCube.DCServoCLI
{
    public class KCubeDCServo : KCubeMotor
    {
        KCubeDCServo(string serialNo) : base(serialNo) { }

        public static KCubeDCServo CreateKCubeDCServo(string serialNo)
        {
            return new KCubeDCServo(serialNo);
        }
    }
}
