// Stand-in for the controller's USB device, shared by the two driver stand-ins: no device is plugged
// in here, so the file device.txt beside the tool says what is. "normal N" is the controller running
// firmware version N, "bootloader" is the controller in its MSP430 bootloader, and an empty or
// missing file is nothing plugged in.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Drivers
{
    internal static class SimulatedDevice
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        // The lParam of a device-change message tells which device it concerns.
        public static readonly IntPtr Controller = new IntPtr(1);
        public static readonly IntPtr Bootloader = new IntPtr(2);

        // Each Watch and StopWatching ends the watch before it.
        private static int watch_count;

        private static string FilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.txt"); }
        }

        public static string Read()
        {
            return File.Exists(FilePath) ? File.ReadAllText(FilePath).Trim() : "";
        }

        public static void Write(string state)
        {
            File.WriteAllText(FilePath, state + Environment.NewLine);
        }

        private static IntPtr DeviceOf(string state)
        {
            if (state.StartsWith("normal"))
                return Controller;
            return state == "bootloader" ? Bootloader : IntPtr.Zero;
        }

        /// <summary>
        /// 0 unknown, 1 arrived, 2 removed: the order of both drivers' e_device_change members.
        /// </summary>
        public static int Interpret(int wparam, IntPtr lparam, IntPtr device)
        {
            if (lparam != device)
                return 0;
            if (wparam == DBT_DEVICEARRIVAL)
                return 1;
            return wparam == DBT_DEVICEREMOVECOMPLETE ? 2 : 0;
        }

        /// <summary>
        /// Watches device.txt and, at each change, delivers to the window what Windows would:
        /// WM_DEVICECHANGE for the device that left, then for the one that came. Mono has no user32,
        /// so the form's protected WndProc is called on its UI thread.
        /// </summary>
        public static void Watch(IntPtr handle)
        {
            Control form = Control.FromHandle(handle);
            MethodInfo wnd_proc = form.GetType().GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
            Action<int, IntPtr> send = (wparam, device) =>
            {
                if (device == IntPtr.Zero)
                    return;
                Message message = Message.Create(handle, WM_DEVICECHANGE, new IntPtr(wparam), device);
                form.BeginInvoke((Action)(() => wnd_proc.Invoke(form, new object[] { message })));
            };

            string last = Read();
            int watch = Interlocked.Increment(ref watch_count);
            new Thread(() =>
            {
                while (watch == Volatile.Read(ref watch_count))
                {
                    Thread.Sleep(100);
                    string state = Read();
                    if (state == last || watch != Volatile.Read(ref watch_count))
                        continue;
                    send(DBT_DEVICEREMOVECOMPLETE, DeviceOf(last));
                    send(DBT_DEVICEARRIVAL, DeviceOf(state));
                    last = state;
                }
            }) { IsBackground = true }.Start();
        }

        public static void StopWatching()
        {
            Interlocked.Increment(ref watch_count);
        }
    }
}
