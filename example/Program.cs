/*
 * Reads a target angle from the command line, finds the attached serial numbers, connects them,
 * then moves each managed motor in turn and waits for it to arrive before reporting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Motors.Example
{
    /// <summary>
    /// Connects every attached motor and moves it to the angle given on the command line.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // The invariant culture makes "12.5" parse the same on any locale, and the program
            // needs at least one argument.
            decimal angle = decimal.Parse(args[0], CultureInfo.InvariantCulture);
            ThorlabsMotorManager manager = new ThorlabsMotorManager();
            List<string> serialNumbers = manager.SerialNumberDetect();
            Console.WriteLine("Attached: " + string.Join(", ", serialNumbers));

            Console.WriteLine("Connecting...");
            if (!manager.ConnectMotor(serialNumbers))
                Console.WriteLine("Not every motor connected.");

            foreach (ThorlabsMotor motor in manager.Motors)
            {
                Console.WriteLine("Moving " + motor.GetType().Name + " to " + angle + "...");
                motor.MoveToPosition(angle);
                // Blocks until the stage reports the angle, so "Arrived." prints only after
                // arrival.
                motor.DetermineArriveOrNot_Fast(angle);
                Console.WriteLine("Arrived.");
            }
        }
    }
}
