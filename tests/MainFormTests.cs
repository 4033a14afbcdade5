using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// One device (device.txt) and one bucket serve every test: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SV43FirmwareTool.Tests
{
    /// <summary>
    /// Runs the tool's jobs through MainForm against the bucket stand-in (AWS_ENDPOINT_URL_S3, set by
    /// stubs/bucket.js) and the device stand-in (device.txt beside the tool). The bucket holds
    /// release version 12 and beta version 13.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// Same base directory that SimulatedDevice uses for device.txt, and the folder the
        /// firmware file is expected in.
        /// </summary>
        private static readonly string tool_dir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The form under test; null when none is open.
        /// </summary>
        private MainForm form;

        public MainFormTests()
        {
            // Mono reads application settings from the entry assembly's config, not from the tool's.
            Properties.Settings.Default["AWSAccessKey"] = "S3RVER";
            // xUnit builds a new instance for each test, so these keys are set again before every
            // Start.
            Properties.Settings.Default["AWSSecretKey"] = "S3RVER";
        }

        public void Dispose()
        {
            // xUnit calls Dispose after each test, so a form left open never carries into the next
            // one.
            Close();
        }

        #region Helpers

        private void Close()
        {
            if (form == null)
                return;
            form.Close();
            form.Dispose();
            // Handles messages still queued for the closed form before the next form is created.
            Application.DoEvents();
            form = null;
        }

        private static void PlugIn(string device)
        {
            // Written without a newline; SimulatedDevice.Read trims, so "" reads as nothing
            // plugged in.
            File.WriteAllText(Path.Combine(tool_dir, "device.txt"), device);
        }

        private void Start(string device, bool beta = false)
        {
            Close();
            // The device is written before the form is constructed, so its first read sees it.
            PlugIn(device);
            form = new MainForm(beta);
            form.Show();
            // Pumps queued messages once before the test reads any control.
            Application.DoEvents();
        }

        private Control Find(string name)
        {
            // Looks only at the form's direct children and yields null for a name not found there.
            return form.Controls[name];
        }

        private object State(string field)
        {
            // GetField returns null for an unknown name, so a misspelt field fails here with
            // NullReferenceException.
            return typeof(MainForm).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private bool Showing(string image_field)
        {
            // Compares references, so the form must assign the very instance held in that field.
            return ((PictureBox)Find("pictFirmwareVersion")).Image == State(image_field);
        }

        /// <summary>
        /// Polls every 10 ms while pumping messages, so BeginInvoke calls from the device watcher
        /// and the upgrade callbacks reach the form; fails after 20 s.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private static string MD5Of(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(path))
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
        }

        private static void PutObject(string key, string text)
        {
            // Unsigned path-style request: endpoint, then bucket, then key.
            HttpWebRequest request = WebRequest.CreateHttp(Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3") + "/jaldalix/" + key);
            request.Method = "PUT";
            byte[] body = Encoding.UTF8.GetBytes(text);
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            request.GetResponse().Dispose();
        }

        /// <summary>
        /// Starts the tool, answering each message box it shows; returns how many it showed.
        /// </summary>
        private int StartAnsweringMessages(string device)
        {
            int shown = 0;
            // A Forms timer ticks on the UI thread, including inside the modal loop of a message
            // box, so it can close boxes shown while the form starts.
            using (System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                answer.Tick += (sender, e) =>
                {
                    // Every modal form open at a tick is counted and closed; ToList copies the set
                    // first because closing changes OpenForms.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(open => open.Modal).ToList())
                    {
                        shown++;
                        box.Close();
                    }
                };
                answer.Start();
                // Runs inside the using block so the timer stays alive for every box shown during
                // construction, Show and the first DoEvents.
                Start(device);
            }
            return shown;
        }

        private static string BucketETag(string key)
        {
            HttpWebRequest request = WebRequest.CreateHttp(Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3") + "/jaldalix/" + key);
            request.Method = "HEAD";
            using (WebResponse response = request.GetResponse())
                return response.Headers["ETag"].Trim('"');
        }

        #endregion

        #region Jobs

        [Fact]
        public void StartShowsTheLatestFirmwareAndFetchesItOnlyWhenItChanged()
        {
            Start("normal 12");
            Assert.Equal("Status: Connected", Find("lblStatus").Text);
            Assert.Equal("Firmware Version: 12", Find("lblFirmwareVersion").Text);
            Assert.True(Showing("img_pass"));
            Assert.False(Find("btnUpgradeFirmware").Enabled);

            string path = (string)State("firmware_path");
            // The firmware file sits directly in the tool folder; the trailing separator is
            // dropped to match GetDirectoryName.
            Assert.Equal(tool_dir.TrimEnd(Path.DirectorySeparatorChar), Path.GetDirectoryName(path));
            string etag = BucketETag(S3Paths.GetFirmwareDirectory(false) + Path.GetFileName(path));
            Assert.Equal(etag, MD5Of(path));

            DateTime old_time = new DateTime(2000, 1, 1);
            File.SetLastWriteTime(path, old_time);
            Start("normal 12");
            Assert.Equal(old_time, File.GetLastWriteTime(path));

            // Different bytes must be replaced by the bucket copy at the next start.
            File.WriteAllText(path, "other bytes");
            Start("normal 12");
            Assert.Equal(etag, MD5Of(path));

            // A file name whose object is missing is reported, and the tool still starts.
            string filename_key = S3Paths.GetFirmwareFilename(false);
            // Points the channel's file name at an object the bucket does not hold.
            PutObject(filename_key, "controller_fw_v99.txt\n");
            try
            {
                Assert.Equal(1, StartAnsweringMessages("normal 12"));
                Assert.Equal("Status: Connected", Find("lblStatus").Text);
                Assert.False(File.Exists((string)State("firmware_path")));
            }
            finally
            {
                // Restores the file name so later tests still find the version 12 file.
                PutObject(filename_key, Path.GetFileName(path) + "\n");
            }
        }

        [Fact]
        public void OlderControllerIsOfferedTheUpgrade()
        {
            // 11 is below release 12, so the upgrade is offered.
            Start("normal 11");
            Assert.Equal("Firmware Version: 11", Find("lblFirmwareVersion").Text);
            Assert.True(Showing("img_upgrade"));
            Assert.True(Find("btnUpgradeFirmware").Enabled);
        }

        [Fact]
        public void BetaChannelReadsTheBetaObjects()
        {
            // Beta holds 13, so 13 passes and 12 is offered the upgrade.
            Start("normal 13", beta: true);
            Assert.True(Showing("img_pass"));

            Start("normal 12", beta: true);
            Assert.True(Showing("img_upgrade"));
        }

        [Fact]
        public void UnplugAndPlugInWhileRunning()
        {
            Start("normal 12");
            // An empty device.txt makes the watcher send a removal for the controller.
            PlugIn("");
            WaitFor(() => Find("lblStatus").Text == "Status: Disconnected");

            PlugIn("normal 11");
            WaitFor(() => Find("lblStatus").Text == "Status: Connected");
            Assert.Equal("Firmware Version: 11", Find("lblFirmwareVersion").Text);
        }

        [Fact]
        public void UpgradeFromConnectedControllerRunsThroughTheBootloader()
        {
            Start("normal 11");
            ((Button)Find("btnUpgradeFirmware")).PerformClick();
            WaitFor(() => Showing("img_complete"));

            // The controller stub's FirmwareUpgrade writes "bootloader", and the bootloader stub
            // writes nothing back.
            Assert.Equal("bootloader", File.ReadAllText(Path.Combine(tool_dir, "device.txt")).Trim());
            Assert.Equal(1.0f, State("firmware_upgrade_progress"));
            Assert.Equal(FirmwareUpgradeStatus.Complete, State("firmware_upgrade_status"));
            Assert.False(Find("btnUpgradeFirmware").Enabled);
            Assert.Equal("", Find("txtFaults").Text);
        }

        [Fact]
        public void UpgradeFromBootloaderFoundAtStart()
        {
            Start("bootloader");
            Assert.Equal("Status: Bootloader Connected", Find("lblStatus").Text);
            Assert.True(Find("btnUpgradeFirmware").Enabled);

            ((Button)Find("btnUpgradeFirmware")).PerformClick();
            WaitFor(() => Showing("img_complete"));
            Assert.Equal(FirmwareUpgradeStatus.Complete, State("firmware_upgrade_status"));
        }

        [Fact]
        public void InvalidFirmwareFileFailsWithTheDriversError()
        {
            Start("bootloader");
            // "not TI-TXT" precedes any "@" line, so ReadTiTxt throws "Malformed TI-TXT line: not
            // TI-TXT" and the driver reports it through OnError.
            File.WriteAllText((string)State("firmware_path"), "not TI-TXT");

            ((Button)Find("btnUpgradeFirmware")).PerformClick();
            WaitFor(() => Showing("img_fail"));
            Assert.Contains("TI-TXT", Find("txtFaults").Text);
            Assert.Equal(FirmwareUpgradeStatus.Fail, State("firmware_upgrade_status"));
        }

        #endregion

        #region Rules

        [Fact]
        public void VersionComparisonPassesOnlyExactEqualityAndReads0x101As0()
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // The controller stub's SetTime prints to the console, so capturing it shows whether
            // SetTime was called.
            Console.SetOut(output);
            try
            {
                Start("normal 13");
                // 13 is above release 12 yet is still offered the upgrade: only exact equality
                // passes.
                Assert.True(Showing("img_upgrade"));
                Assert.Contains("SetTime", output.ToString());

                output.GetStringBuilder().Clear();
                // 257 is 0x101; the label must read 0, and SetTime is not called.
                Start("normal 257");
                Assert.Equal("Firmware Version: 0", Find("lblFirmwareVersion").Text);
                Assert.DoesNotContain("SetTime", output.ToString());
            }
            finally
            {
                // Restored in finally so a failed assert leaves the console output of later tests
                // intact.
                Console.SetOut(console);
            }
        }

        [Fact]
        public void S3PathsCarryTheToolVersionAndTheChannel()
        {
            // Version and file name keys end in the tool version, while the directories carry no
            // "1.0"; every path differs between the two channels.
            Assert.EndsWith("/version_user_upgrade_v1.0.txt", S3Paths.GetFirmwareVersion(false));
            Assert.EndsWith("/filename_user_upgrade_v1.0.txt", S3Paths.GetFirmwareFilename(false));
            Assert.NotEqual(S3Paths.GetFirmwareVersion(false), S3Paths.GetFirmwareVersion(true));
            Assert.NotEqual(S3Paths.GetFirmwareFilename(false), S3Paths.GetFirmwareFilename(true));
            Assert.DoesNotContain("1.0", S3Paths.GetFirmwareDirectory(false));
            Assert.DoesNotContain("1.0", S3Paths.GetFirmwareDirectory(true));
            Assert.NotEqual(S3Paths.GetFirmwareDirectory(false), S3Paths.GetFirmwareDirectory(true));
        }

        [Fact]
        public void LocalFirmwarePathStaysInTheToolsFolder()
        {
            // Private static helper, returning null for a name that would leave the tool folder.
            MethodInfo get_path = typeof(MainForm).GetMethod("GetLocalFirmwarePath", BindingFlags.Static | BindingFlags.NonPublic);
            Func<string, string> local_path = name => (string)get_path.Invoke(null, new object[] { name });
            string folder_name = Path.GetFileName(tool_dir.TrimEnd(Path.DirectorySeparatorChar));

            Assert.Equal(Path.Combine(tool_dir, "fw.txt"), local_path("fw.txt"));
            Assert.Null(local_path(Path.Combine("..", "fw.txt")));
            Assert.Null(local_path(Path.Combine(tool_dir, "..", "fw.txt")));
            // A sibling folder whose name begins with the tool folder's name must also be refused,
            // so comparing string prefixes alone would not pass.
            Assert.Null(local_path(Path.Combine("..", folder_name + "2", "fw.txt")));
        }

        #endregion
    }
}
