/*
 * Drives Thorlabs K-Cube rotation stages through the Thorlabs motion control API. KDB101 wraps a
 * brushless controller and KDC101 a DC servo controller, and both override the empty virtual
 * members of ThorlabsMotor. Constructing either class connects the device at once and initializes
 * it: it waits for settings, loads the stored motor configuration, starts polling, enables the
 * motor, sets velocity and rotation modes, and homes it. A move is started with MoveToPosition,
 * and the caller then waits in DetermineArriveOrNot_Fast, which polls the position the device
 * reports. Failed homing and moves are retried up to RetryLimit times, 100 ms apart.
 */
using System;
using Thorlabs.MotionControl.DeviceManagerCLI;
using Thorlabs.MotionControl.GenericMotorCLI;
using Thorlabs.MotionControl.GenericMotorCLI.ControlParameters;
using Thorlabs.MotionControl.GenericMotorCLI.AdvancedMotor;
using Thorlabs.MotionControl.GenericMotorCLI.Settings;
using Thorlabs.MotionControl.GenericMotorCLI.Settings.RotationSettings;
using Thorlabs.MotionControl.KCube.DCServoCLI;
using Thorlabs.MotionControl.KCube.BrushlessMotorCLI;
using System.Windows;
using System.Threading;

namespace Motors
{
    class KDB101 : ThorlabsMotor
    {
        /// <summary>
        /// Created in ConnectMotor, and the other methods all dereference it, so they depend on a
        /// successful connect.
        /// </summary>
        KCubeBrushlessMotor device = null;
        string serialNumber = "";
        /// <summary>
        /// Counts consecutive failed MoveToPosition attempts across its recursive retries. It is
        /// reset to 0 after a successful move or when the retry limit is reached.
        /// </summary>
        int moveAttempts = 0;

        /// <summary>
        /// Connects, initializes and homes the stage before returning, so any failure in those
        /// steps propagates out of the constructor.
        /// </summary>
        public KDB101(string serialnumber)
        {
            serialNumber = serialnumber;
            device = null;
            ConnectMotor();
        }
        public override void ConnectMotor()
        {
            device = KCubeBrushlessMotor.CreateKCubeBrushlessMotor(serialNumber);
            device.Connect(serialNumber);

            // If initialization fails, polling is stopped and the connection opened above is
            // closed before the exception is rethrown to the caller.
            try
            {
                InitialDevice(1800, 13000);
            }
            catch (Exception)
            {
                device.StopPolling();
                device.Disconnect(true);
                throw;
            }
        }
        public override void InitialDevice(decimal maxVelocity, decimal acceleration)
        {
            // Waits up to 5000 ms for settings before the motor configuration is loaded from the
            // settings file for this device ID. Polling every 250 ms keeps the status properties,
            // including Position, refreshed. Enabling comes before the velocity, rotation-mode and
            // homing calls that follow.
            device.WaitForSettingsInitialized(5000);
            device.LoadMotorConfiguration(device.DeviceID, DeviceConfiguration.DeviceSettingsUseOptionType.UseFileSettings);
            device.StartPolling(250);
            device.EnableDevice();

            device.SetVelocityParams(1800, 13000);
            // Unlimited rotation with the quickest direction treats positions as angles, which
            // matches the folding of targets into 0 to 360 in MoveToPosition.
            device.SetRotationModes(RotationModes.RotationalUnlimited, RotationDirections.Quickest);
            Home();
        }
        public override void Home()
        {
            // Retries homing every 100 ms until Home returns without an exception, and throws the
            // last exception after RetryLimit attempts.
            int attempts = 0;
            while (true)
            {
                try
                {
                    // A wait timeout of 0 starts homing without waiting for it to finish.
                    device.Home(0);
                    break;
                }
                catch (Exception)
                {
                    if (++attempts >= RetryLimit)
                        throw;
                    Thread.Sleep(100);
                    continue;
                }
                
            }
        }

        public override void MoveToPosition(decimal position)
        {
            //异常处理 异常捕获 异常处理

            try
            {
                // Adds or subtracts 360 at most once per call, so 370 becomes 10 and -30 becomes
                // 330.
                if (position >= 360M)
                    position -= 360M;
                if (position < 0M)
                    position += 360M;
                // A wait timeout of 0 returns once the move has started, and
                // DetermineArriveOrNot_Fast is what waits for arrival.
                device.MoveTo(position, 0);
                moveAttempts = 0;
            }
            catch (Exception)
            {
                // With RetryLimit 20, the first failure sets moveAttempts to 1 and recurses. The
                // twentieth consecutive failure resets it to 0 and rethrows, and since each
                // recursive call sits inside a catch block, the exception passes out through every
                // pending call.
                if (++moveAttempts >= RetryLimit)
                {
                    moveAttempts = 0;
                    throw;
                }
                Thread.Sleep(100);
                // Retries after any exception by calling itself again with the folded position,
                // and throws after RetryLimit attempts.
                MoveToPosition(position);
            }
        }
        public override void DetermineArriveOrNot_Fast(decimal newPosition)
        {
            // Returns only once the reported position is within 0.05 of newPosition, checking
            // every 10 ms in between.
            bool flag = true;

            while (flag)
            {
                decimal temp = Math.Abs(newPosition - device.Position);
                // A difference above 359.95 is a near match across the 0/360 seam. For example, a
                // target of 0 with a position of 359.98 gives 359.98, which counts as arrived.
                if (temp < 0.05M || temp > 359.95M)
                {
                    Thread.Sleep(50);
                    temp = Math.Abs(newPosition - device.Position);
                    // Reads the position anew after the pause, so a stage that only passes the
                    // target is not taken as arrived.
                    if (temp < 0.05M || temp > 359.95M)
                    {
                        flag = false;
                    }
                }
                else
                    Thread.Sleep(10);
            }
        }
    }



    /// <summary>
    /// Uses the same connection, retry and arrival logic as KDB101, but for a DC servo controller;
    /// its InitialDevice passes the velocity and acceleration it receives to SetVelocityParams.
    /// </summary>
    class KDC101 : ThorlabsMotor
    {
        KCubeDCServo device = null;
        string serialNumber = "";
        int moveAttempts = 0;

        public KDC101(string serialnumber)
        {
            serialNumber = serialnumber;
            device = null;
            ConnectMotor();
        }
        public override void ConnectMotor()
        {
            device = KCubeDCServo.CreateKCubeDCServo(serialNumber);
            device.Connect(serialNumber);

            try
            {
                // Velocity and acceleration of 25 each reach SetVelocityParams through
                // InitialDevice.
                InitialDevice(25, 25);
            }
            catch (Exception)
            {
                device.StopPolling();
                device.Disconnect(true);
                throw;
            }
        }
        public override void InitialDevice(decimal maxVelocity, decimal acceleration)
        {
            device.WaitForSettingsInitialized(5000);
            device.LoadMotorConfiguration(device.DeviceID, DeviceConfiguration.DeviceSettingsUseOptionType.UseFileSettings);
            device.StartPolling(250);
            device.EnableDevice();

            device.SetVelocityParams(maxVelocity, acceleration);
            device.SetRotationModes(RotationModes.RotationalUnlimited, RotationDirections.Quickest);
            Home();
        }
        public override void Home()
        {
            int attempts = 0;
            while (true)
            {
                try
                {
                    device.Home(0);
                    break;
                }
                catch (Exception)
                {
                    if (++attempts >= RetryLimit)
                        throw;
                    Thread.Sleep(100);
                    continue;
                }

            }
        }

        public override void MoveToPosition(decimal position)
        {
            //异常处理 异常捕获 异常处理

            try
            {
                if (position >= 360M)
                    position -= 360M;
                if(position<0M)
                    position += 360M;
                device.MoveTo(position, 0);
                moveAttempts = 0;
            }
            catch (Exception)
            {
                if (++moveAttempts >= RetryLimit)
                {
                    moveAttempts = 0;
                    throw;
                }
                Thread.Sleep(100);
                // The retry passes the position already folded above, so each attempt targets the
                // same angle.
                MoveToPosition(position);
            }
        }
        public override void DetermineArriveOrNot_Fast(decimal newPosition)
        {
            bool flag = true;
            
            while (flag)
            {
                decimal temp = Math.Abs(newPosition - device.Position);
                // Applies the same 0.05 tolerance and 359.95 seam rule as KDB101, confirmed by a
                // second reading 50 ms later.
                if (temp < 0.05M || temp > 359.95M)
                {
                    Thread.Sleep(50);
                    temp = Math.Abs(newPosition - device.Position);
                    if (temp < 0.05M || temp > 359.95M)
                    {
                        flag = false;
                    }
                }
                else
                    Thread.Sleep(10);
            }
        }
    }

    /// <summary>
    /// The base type the manager stores. Its virtual members do nothing, so the controller classes
    /// supply all the behavior.
    /// </summary>
    public class ThorlabsMotor
    {
        /// <summary>Refused attempts, 100 ms apart, after which Home and MoveToPosition throw.</summary>
        protected const int RetryLimit = 20;

        public ThorlabsMotor()
        {
        }
        public virtual void ConnectMotor()
        {

        }
        public virtual void InitialDevice(decimal maxVelocity, decimal acceleration)
        { }
        public virtual void Home()
        {
        }
        public virtual void MoveToPosition(decimal position)
        {
        }
        public virtual void DetermineArriveOrNot_Fast(decimal newPosition)
        {
        }
    }
}
