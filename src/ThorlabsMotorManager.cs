/*
 * Keeps the list of connected stages and creates the matching controller class for each serial
 * number. The constructor starts with an empty list and builds the device list. SerialNumberDetect
 * rebuilds that list and returns the serial numbers found, which can then be passed to
 * ConnectMotor.
 */
using System;
using System.Collections.Generic;

namespace Motors
{
    public class ThorlabsMotorManager
    {
        List<ThorlabsMotor> motors;
        /// <summary>
        /// Returns the same list object the manager adds to, not a copy.
        /// </summary>
        public List<ThorlabsMotor> Motors { get { return motors; } }
        public ThorlabsMotorManager()
        {
            InitialMotors();
            Thorlabs.MotionControl.DeviceManagerCLI.DeviceManagerCLI.BuildDeviceList();
        }

        public List<string> SerialNumberDetect()
        {
            Thorlabs.MotionControl.DeviceManagerCLI.DeviceManagerCLI.BuildDeviceList();
            List<string> serialNumbers = Thorlabs.MotionControl.DeviceManagerCLI.DeviceManagerCLI.GetDeviceList();
            return serialNumbers;
        }

        public void InitialMotors()
        {
            motors = new List<ThorlabsMotor> { };
        }
        /// <summary>
        /// Stops at the first serial number that fails and returns false, and stages connected
        /// before it stay in Motors. An empty list returns true.
        /// </summary>
        public bool ConnectMotor(List<string> motorSerialNumbers)
        {
            foreach (string motorSerialNumber in motorSerialNumbers)
            {
                if (!ConnectMotor(motorSerialNumber))
                    return false;
            }
            return true;
        }
        public bool ConnectMotor(string motorSerialNumber)
        {
            try
            {
                // The serial number prefix picks the controller class; a number with any other
                // prefix adds nothing and returns false.
                if (motorSerialNumber.StartsWith("28"))
                {
                    motors.Add(new KDB101(motorSerialNumber));
                }
                else if (motorSerialNumber.StartsWith("27"))
                {
                    motors.Add(new KDC101(motorSerialNumber));
                }
                else
                    return false;
            }
            catch (Exception)
            {
                // The constructors throw when connecting, initializing or homing fails. In that
                // case nothing is added to the list, the serial number is shown in a message box,
                // and false is returned.
                System.Windows.MessageBox.Show(motorSerialNumber+"电机连接失败");
                return false;
            }
            return true;
        }
    }
}
