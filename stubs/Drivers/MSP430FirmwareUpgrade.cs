// Stand-in for the vendor's bootloader driver assembly TI_BSL430_Wrapper, which no registry serves:
// it reads the firmware file as TI-TXT and writes it to the simulated bootloader of
// SimulatedDevice.cs (device.txt beside the tool says "bootloader").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Drivers;

namespace TI_BSL430_Wrapper
{
    public enum e_device_change
    {
        e_device_change_unknown,
        e_device_change_arrived,
        e_device_change_removed
    }

    public class MSP430FirmwareUpgrade
    {
        public event Action<int> OnProgressUpdate;
        public event Action<string> OnInfo;
        public event Action<string> OnError;
        public event Action<bool> OnComplete;

        public e_device_change InterpretDeviceChange(int wparam, IntPtr lparam)
        {
            return (e_device_change)SimulatedDevice.Interpret(wparam, lparam, SimulatedDevice.Bootloader);
        }

        public bool DeviceAvailable()
        {
            return SimulatedDevice.Read() == "bootloader";
        }

        /// <summary>
        /// Blocks until the write ends; progress goes from 0 to 100 as the bytes go.
        /// </summary>
        public void WriteFirmware(string path)
        {
            List<byte[]> lines;
            try
            {
                if (!DeviceAvailable())
                    throw new InvalidOperationException("No bootloader connected");
                lines = ReadTiTxt(path);
            }
            catch (Exception e)
            {
                OnError?.Invoke(e.Message);
                OnComplete?.Invoke(false);
                return;
            }

            int total = lines.Sum(line => line.Length);
            int written = 0;
            OnInfo?.Invoke(String.Format("Writing {0} bytes", total));
            OnProgressUpdate?.Invoke(0);
            foreach (byte[] line in lines)
            {
                Thread.Sleep(50);
                written += line.Length;
                OnProgressUpdate?.Invoke(written * 100 / total);
            }
            OnComplete?.Invoke(true);
        }

        /// <summary>
        /// TI-TXT: "@ADDR" lines in hex, each followed by lines of hex bytes, and "q" at the end.
        /// </summary>
        private static List<byte[]> ReadTiTxt(string path)
        {
            List<byte[]> lines = new List<byte[]>();
            bool address_seen = false;
            foreach (string raw_line in File.ReadAllLines(path))
            {
                string line = raw_line.Trim();
                if (line == "")
                    continue;
                if (line == "q")
                {
                    if (lines.Count == 0)
                        throw new InvalidDataException("TI-TXT file holds no data");
                    return lines;
                }
                try
                {
                    if (line.StartsWith("@"))
                    {
                        Convert.ToUInt32(line.Substring(1), 16);
                        address_seen = true;
                    }
                    else if (address_seen)
                        lines.Add(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(b => Convert.ToByte(b, 16)).ToArray());
                    else
                        throw new FormatException();
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
                {
                    throw new InvalidDataException("Malformed TI-TXT line: " + line);
                }
            }
            throw new InvalidDataException("TI-TXT file does not end in q");
        }
    }
}
