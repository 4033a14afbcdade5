// Stand-in for the vendor's controller driver assembly DriverWrapperALD, which no registry serves:
// it drives the simulated device of SimulatedDevice.cs (device.txt beside the tool).
using System;
using Drivers;

namespace DriverWrapperALD
{
    public class EventInfo
    {
    }

    public enum e_device_change
    {
        e_device_change_unknown,
        e_device_change_arrived,
        e_device_change_removed
    }

    public class DriverWrapperALD
    {
        private int firmware_version;

#pragma warning disable 67 // the simulated controller reports no events or faults
        public event Action<EventInfo> EventOrFault;
#pragma warning restore 67

        public static DriverWrapperALD CreateInstance()
        {
            return new DriverWrapperALD();
        }

        public static void RegisterForDeviceNotifications(IntPtr handle, bool flag)
        {
            SimulatedDevice.Watch(handle);
        }

        public static void StopDeviceNotifications()
        {
            SimulatedDevice.StopWatching();
        }

        public e_device_change InterpretDeviceChange(int wparam, IntPtr lparam)
        {
            return (e_device_change)SimulatedDevice.Interpret(wparam, lparam, SimulatedDevice.Controller);
        }

        /// <summary>
        /// True when the controller runs normally ("normal N"); its version is read then.
        /// </summary>
        public bool connect()
        {
            string state = SimulatedDevice.Read();
            return state.StartsWith("normal ") && Int32.TryParse(state.Substring(7), out firmware_version);
        }

        public void disconnect()
        {
        }

        public int GetFirmwareVersion()
        {
            return firmware_version;
        }

        public void SetTime(DateTime time)
        {
            Console.WriteLine("SetTime: {0:yyyy-MM-dd HH:mm:ss}", time);
        }

        /// <summary>
        /// The controller restarts into its bootloader.
        /// </summary>
        public void FirmwareUpgrade()
        {
            SimulatedDevice.Write("bootloader");
        }
    }
}
