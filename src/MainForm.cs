/*
 * Drives a Windows Forms tool that compares a connected device's firmware with the latest version
 * published in an S3 bucket and upgrades it through an MSP430 bootloader. At construction the form
 * reads the latest version number and file name from S3, compares the object's ETag with an MD5 of
 * the local firmware file, downloads the file when the two differ, and then tries to connect.
 * Device arrival and removal reach WndProc as WM_DEVICECHANGE messages, which drive Connect,
 * Disconnect and the bootloader events. Shared fields such as connected, bootloader_connected,
 * firmware_upgrade_status and firmware_upgrade_required are set by these handlers and by
 * bootloader callbacks on other threads, and UpdateDisplay turns them into the labels, the status
 * picture and the button state.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.IO;
using System.Security.Cryptography;

using DriverWrapperALD;
using TI_BSL430_Wrapper;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;

namespace SV43FirmwareTool
{
    public partial class MainForm : Form
    {
        private DriverWrapperALD.DriverWrapperALD driver;
        private MSP430FirmwareUpgrade msp430_driver;
        /// <summary>
        /// Set by Lockout whenever the S3 check or the download fails.
        /// </summary>
        private bool lockout;
        /// <summary>
        /// Passed to S3Paths on every request, so it chooses which set of S3 keys gives the
        /// version, the file name and the firmware directory.
        /// </summary>
        private bool beta_flag;
        private IAmazonS3 s3Client;

        /// <summary>
        /// Status pictures built once by InitializeImages and reused by UpdateDisplay. The
        /// exception is img_wait_progress, which is rebuilt on each progress update.
        /// </summary>
        private Image img_none;
        private Image img_wait;
        private Image img_wait_progress;
        private Image img_inprogress;
        private Image img_ready;
        private Image img_complete;
        private Image img_pass;
        private Image img_fail;
        private Image img_upgrade;

        private bool connected;
        private bool bootloader_connected;
        /// <summary>
        /// Pending and InProgress survive InitializeState, so an upgrade started on the connected
        /// device carries over to the bootloader arrival that follows.
        /// </summary>
        private FirmwareUpgradeStatus firmware_upgrade_status;
        /// <summary>
        /// A fraction from 0 to 1 that sets the width of the progress bar drawn under the WAIT
        /// picture.
        /// </summary>
        private float firmware_upgrade_progress;
        private int firmware_version;
        private bool firmware_upgrade_required;

        /// <summary>
        /// The order matters here. InitializeComponent must run before this.Handle is passed for
        /// device notifications, because without that registration WndProc never receives
        /// WM_DEVICECHANGE. CheckLatestFirmwareVersion runs before Connect so that
        /// latest_firmware_version is already known when the device's version is compared.
        /// </summary>
        public MainForm(bool beta)
        {
            InitializeComponent();

            // Device driver
            driver = DriverWrapperALD.DriverWrapperALD.CreateInstance();
            driver.EventOrFault += new Action<EventInfo>(EventOrFaultHandler);
            DriverWrapperALD.DriverWrapperALD.RegisterForDeviceNotifications(this.Handle, false);

            // TI Bootloader driver
            msp430_driver = new MSP430FirmwareUpgrade();
            msp430_driver.OnProgressUpdate += FirmwareUpgradeProgressUpdate;
            msp430_driver.OnInfo += FirmwareUpgradeInfo;
            msp430_driver.OnError += FirmwareUpgradeError;
            msp430_driver.OnComplete += FirmwareUpgradeComplete;
            
            beta_flag = beta;
            // The client uses the access and secret keys from the application settings and the US
            // East 1 region.
            s3Client = new AmazonS3Client(Properties.Settings.Default.AWSAccessKey, Properties.Settings.Default.AWSSecretKey, RegionEndpoint.USEast1);

            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            lblVersion.Text = String.Format("Jaldalix StyleView Firmware Tool, version {0}", version.ToString(2));

            InitializeImages();
            InitializeState(false);
            CheckLatestFirmwareVersion();
            Connect();
        }

        /// <summary>
        /// Ends the device notifications that the constructor registered for this window.
        /// </summary>
        private void Form_FormClosing(object sender, FormClosingEventArgs e)
        {
            DriverWrapperALD.DriverWrapperALD.StopDeviceNotifications();
        }

        private void Form_Load(object sender, EventArgs e)
        {

        }

        #region Utility

        /// <summary>
        /// int.MaxValue stands for "unknown". It stays in place when the S3 read or the parse
        /// fails, and a device version then matches it only if the device also reports
        /// int.MaxValue.
        /// </summary>
        int latest_firmware_version = int.MaxValue;
        DateTime latest_firmware_version_timestamp = DateTime.MinValue;
        string firmware_path = "";

        /// <summary>
        /// Refreshes the latest version, the local firmware path and, when needed, the local file.
        /// The local file is downloaded again whenever its MD5 differs from the S3 ETag. A missing
        /// local file gives an empty hash, so it is always downloaded, and an empty remote hash
        /// from a failed metadata call also differs from any existing file's hash. The timestamp is
        /// set even after a failure, so Connect tries again only after a day has passed.
        /// </summary>
        private void CheckLatestFirmwareVersion()
        {
            string current_md5 = string.Empty;

            latest_firmware_version = GetFirmwareVersion();

            string remote_filename = GetFirmwareFilename();
            string remote_md5 = GetS3FirmwareMD5Hash(remote_filename);

            firmware_path = GetLocalFirmwarePath(remote_filename);
            if (firmware_path == null)
            {
                firmware_path = "";
                Lockout("Failed to check latest firmware version");
            }
            else
            {
                if (File.Exists(firmware_path))
                    current_md5 = GetFirmwareMD5Hash(remote_filename);

                if (current_md5 != remote_md5)
                {
                    DownloadFirmware(remote_filename);
                }
            }

            latest_firmware_version_timestamp = DateTime.Now;
        }

        /// <summary>
        /// Reads the first line of the version object and parses it as an integer. An S3 error
        /// calls Lockout and shows the exception. That error, an empty object or text that does not
        /// parse, such as "v12", all return int.MaxValue.
        /// </summary>
        private int GetFirmwareVersion()
        {
            string fw_version_string = "";
            int fw_version = int.MaxValue;
            
            try
            {
                using (GetObjectResponse response = s3Client.GetObject(new GetObjectRequest
                {
                    BucketName = "jaldalix",
                    Key = S3Paths.GetFirmwareVersion(this.beta_flag),
                }))
                using (StreamReader reader = new StreamReader(response.ResponseStream))
                {
                    fw_version_string = reader.ReadLine();
                }
            }
            catch (Exception e)
            {
                Lockout("Failed to check latest firmware version");
                MessageBox.Show(e.ToString(), "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (!Int32.TryParse(fw_version_string, out fw_version))
                fw_version = int.MaxValue;

            return fw_version;
        }

        /// <summary>
        /// Returns the firmware file name from the first line of the S3 object. It returns "" when
        /// the request throws, after calling Lockout and showing the exception.
        /// </summary>
        private string GetFirmwareFilename()
        {
            string filename = "";

            try
            {
                using (GetObjectResponse response = s3Client.GetObject(new GetObjectRequest
                {
                    BucketName = "jaldalix",
                    Key = S3Paths.GetFirmwareFilename(this.beta_flag),
                }))
                using (StreamReader reader = new StreamReader(response.ResponseStream))
                {
                    // An empty object gives null, read as the empty name a failed request leaves.
                    filename = reader.ReadLine() ?? "";
                }
            }
            catch (Exception e)
            {
                Lockout("Failed to check latest firmware version");
                MessageBox.Show(e.ToString(), "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return filename;
        }

        /// <summary>
        /// Resolves the name against the application directory and returns null if the result falls
        /// outside that directory. For example, "..\\fw.bin" returns null. The separator is added
        /// before the prefix test so that a sibling folder such as "C:\\AppX" cannot match a base
        /// of "C:\\App".
        /// </summary>
        private static string GetLocalFirmwarePath(string filename)
        {
            string base_dir = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
            if (!base_dir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                base_dir += Path.DirectorySeparatorChar;

            string full_path = Path.GetFullPath(Path.Combine(base_dir, filename));
            if (!full_path.StartsWith(base_dir, StringComparison.OrdinalIgnoreCase))
                return null;

            return full_path;
        }

        /// <summary>
        /// Returns the lowercase hex MD5 of the local file. It returns an empty string when the
        /// path is rejected or the file cannot be opened or read.
        /// </summary>
        private string GetFirmwareMD5Hash(string filename)
        {
            string full_path = GetLocalFirmwarePath(filename);
            if (full_path == null)
                return string.Empty;

            try
            {
                using (var stream = File.OpenRead(full_path))
                    return GetMD5HashFromStream(stream);
            }
            catch (Exception) { }
            return string.Empty;
        }

        /// <summary>
        /// Uses the S3 object's ETag as the remote hash. The ETag arrives wrapped in double quotes,
        /// so it is lowercased and unquoted to match the format of GetMD5HashFromStream. A failed
        /// call locks out and returns an empty string.
        /// </summary>
        private string GetS3FirmwareMD5Hash(string filename)
        {
            GetObjectMetadataRequest request = new GetObjectMetadataRequest
            {
                BucketName = "jaldalix",
                Key = S3Paths.GetFirmwareDirectory(this.beta_flag) + filename,
            };

            try
            {
                GetObjectMetadataResponse response = s3Client.GetObjectMetadata(request);
                return response.ETag.ToLower().Trim(new Char[] { '\"' });
            }
            catch (Exception e)
            {
                Lockout("Failed to check latest firmware version");
                MessageBox.Show(e.ToString(), "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return string.Empty;
        }

        private string GetMD5HashFromStream(Stream stream)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(stream);
                // BitConverter gives "AB-CD-...". Removing the dashes and lowercasing gives
                // "abcd...", the same format as the trimmed ETag.
                string hex_string = BitConverter.ToString(hash);
                return hex_string.Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// Writes the S3 object over the local firmware path. A rejected path or a failed request
        /// calls Lockout, and the file may then be missing or left from the earlier version.
        /// </summary>
        private void DownloadFirmware(string filename)
        {
            string full_path = GetLocalFirmwarePath(filename);
            if (full_path == null)
            {
                Lockout("Failed to download latest firmware version");
                return;
            }

            GetObjectRequest request = new GetObjectRequest
            {
                BucketName = "jaldalix",
                Key = S3Paths.GetFirmwareDirectory(this.beta_flag) + filename,
            };

            try
            {
                using (GetObjectResponse response = s3Client.GetObject(request))
                {
                    response.WriteResponseStreamToFile(full_path);
                }
            }
            catch (Exception e)
            {
                Lockout("Failed to download latest firmware version");
                MessageBox.Show(e.ToString(), "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private delegate void SetControlPropertyThreadSafeDelegate(Control control, string propertyName, object propertyValue);
        /// <summary>
        /// Lets worker-thread callbacks update controls. Off the UI thread it calls itself again
        /// through a blocking Invoke. On the UI thread it sets the property by name through
        /// reflection, so a misspelt name fails only at run time.
        /// </summary>
        public static void SetControlPropertyThreadSafe(Control control, string propertyName, object propertyValue)
        {
            if (control.InvokeRequired)
            {
                control.Invoke(new SetControlPropertyThreadSafeDelegate(SetControlPropertyThreadSafe), new object[] { control, propertyName, propertyValue });
            }
            else
            {
                control.GetType().InvokeMember(propertyName, System.Reflection.BindingFlags.SetProperty, null, control, new object[] { propertyValue });
            }
        }

        #endregion

        #region Form

        /// <summary>
        /// The 100×40 bitmap matches the size of pictFirmwareVersion, and the text is centred on a
        /// solid background.
        /// </summary>
        private Image CreateImage(Font font, Color color, string text)
        {
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Center;
            stringFormat.LineAlignment = StringAlignment.Center;

            Rectangle rect = new Rectangle(0, 0, 100, 40);

            Image image = new Bitmap(100, 40);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(color);
                g.DrawString(text, font, Brushes.Black, rect, stringFormat);
            }
            return image;
        }

        /// <summary>
        /// Adds a 2-pixel bar along the bottom edge of the base picture, as wide as the progress
        /// fraction allows. For example, 0.37 gives Math.Round(37.0), which is 37 pixels of the
        /// 100.
        /// </summary>
        private Image CreateImage(Font font, Color primary_color, Color line_color, string text, float progress)
        {
            Image image = CreateImage(font, primary_color, text);
            using (Graphics g = Graphics.FromImage(image))
            using (Pen pen = new Pen(line_color, 2.0f))
                g.DrawRectangle(pen, 0, (40 - 2), (int)Math.Round(100 * progress), 2);
            return image;
        }

        private void InitializeImages()
        {
            Font font = new Font(FontFamily.GenericSansSerif, 20);
            Font font_12 = new Font(FontFamily.GenericSansSerif, 12);
            Font font_10 = new Font(FontFamily.GenericSansSerif, 10);

            // Each picture is created only while its field is still null, so a second call leaves
            // existing pictures in place.
            if (img_none == null)
                this.img_none = CreateImage(font, Color.LightGray, "");

            if (img_wait == null)
                this.img_wait = CreateImage(font_12, Color.Yellow, "WAIT");

            if (img_inprogress == null)
                this.img_inprogress = CreateImage(font_10, Color.Yellow, "IN PROGRESS");

            if (img_ready == null)
                this.img_ready = CreateImage(font_12, Color.Yellow, "READY");

            if (img_pass == null)
                this.img_pass = CreateImage(font, Color.Green, "OK");

            if (img_complete == null)
                this.img_complete = CreateImage(font_12, Color.Green, "COMPLETE");

            if (img_fail == null)
                this.img_fail = CreateImage(font, Color.Red, "FAIL");

            if (img_upgrade == null)
                this.img_upgrade = CreateImage(font_12, Color.Yellow, "UPGRADE");
        }

        /// <summary>
        /// Clears the device version and the fault text. The upgrade status and the required flag
        /// are reset unless an upgrade is Pending or InProgress. Otherwise the Disconnect that
        /// happens when the device leaves for the bootloader would wipe the Pending status that
        /// BootloaderConnectedEvent uses to start writing.
        /// </summary>
        public void InitializeState(bool connected)
        {
            this.connected = connected;
            this.firmware_version = 0;

            SetFaultString("");

            if ((firmware_upgrade_status != FirmwareUpgradeStatus.Pending) &&
                (firmware_upgrade_status != FirmwareUpgradeStatus.InProgress))
            {
                firmware_upgrade_status = FirmwareUpgradeStatus.None;
                firmware_upgrade_required = false;
            }
        }

        /// <summary>
        /// Runs again on the UI thread when called from a worker thread. It draws the status text
        /// from the connection flags. While an upgrade is required, it shows UPGRADE and enables
        /// the button for a connected device or an idle bootloader, and it disables the button
        /// during Pending, InProgress or Fail. When no upgrade is required, it shows OK, COMPLETE
        /// or a blank picture and keeps the button disabled.
        /// </summary>
        public void UpdateDisplay()
        {
            if (this.InvokeRequired)
            {
                Action miAction = delegate { UpdateDisplay(); };
                this.Invoke(miAction);
                return;
            }

            // Status
            if (connected)
            {
                lblStatus.Text = "Status: Connected";
                lblFirmwareVersion.Text = String.Format("Firmware Version: {0}", firmware_version);
            }
            else if (bootloader_connected)
            {
                lblStatus.Text = "Status: Bootloader Connected";
                lblFirmwareVersion.Text = "Firmware Version";
            }
            else
            {
                lblStatus.Text = "Status: Disconnected";
                lblFirmwareVersion.Text = "Firmware Version";
            }

            // Firmware Status
            if (firmware_upgrade_required == true)
            {
                if (connected)
                {
                    pictFirmwareVersion.Image = img_upgrade;
                    btnUpgradeFirmware.Enabled = true;
                }

                else if (firmware_upgrade_status == FirmwareUpgradeStatus.None)
                {
                    if (bootloader_connected)
                    {
                        pictFirmwareVersion.Image = img_upgrade;
                        btnUpgradeFirmware.Enabled = true;
                    }
                    else
                        pictFirmwareVersion.Image = img_none;

                }
                else
                {
                    btnUpgradeFirmware.Enabled = false;

                    if (firmware_upgrade_status == FirmwareUpgradeStatus.Fail)
                        pictFirmwareVersion.Image = img_fail;
                }
            }
            else
            {
                if (firmware_upgrade_status == FirmwareUpgradeStatus.Pass)
                    pictFirmwareVersion.Image = img_pass;
                else if (firmware_upgrade_status == FirmwareUpgradeStatus.Complete)
                    pictFirmwareVersion.Image = img_complete;
                else
                    pictFirmwareVersion.Image = img_none;

                btnUpgradeFirmware.Enabled = false;
            }

        }

        #endregion

        #region Driver Wrapper

        public void EventOrFaultHandler(EventInfo event_info)
        {

        }

        /// <summary>
        /// Each WM_DEVICECHANGE message is offered to both drivers, so one message can update both
        /// the device state and the bootloader state. Every message is still passed on to the base
        /// handler. On an arrival the UI thread pauses for 100 ms before connecting.
        /// </summary>
        protected override void WndProc(ref Message _message)
        {
            const int WM_DEVICECHANGE = 0x0219;

            if (_message.Msg == WM_DEVICECHANGE)
            {
                DriverWrapperALD.e_device_change device_change = driver.InterpretDeviceChange(_message.WParam.ToInt32(), _message.LParam);
                switch (device_change)
                {
                    case DriverWrapperALD.e_device_change.e_device_change_removed:
                        Disconnect();
                        break;
                    case DriverWrapperALD.e_device_change.e_device_change_arrived:
                        Thread.Sleep(100);
                        Connect();
                        break;
                    case DriverWrapperALD.e_device_change.e_device_change_unknown:
                        break;
                }

                TI_BSL430_Wrapper.e_device_change bootloader_device_change = msp430_driver.InterpretDeviceChange(_message.WParam.ToInt32(), _message.LParam);
                switch (bootloader_device_change)
                {
                    case TI_BSL430_Wrapper.e_device_change.e_device_change_unknown:
                        break;
                    case TI_BSL430_Wrapper.e_device_change.e_device_change_removed:
                        BootloaderDisconnectedEvent();
                        break;
                    case TI_BSL430_Wrapper.e_device_change.e_device_change_arrived:
                        Thread.Sleep(100);
                        BootloaderConnectedEvent();
                        break;
                }
            }

            base.WndProc(ref _message);
        }

        /// <summary>
        /// Tears the driver connection down and resets the state, which keeps any Pending or
        /// InProgress upgrade, and then redraws.
        /// </summary>
        private void Disconnect()
        {
            driver.disconnect();
            InitializeState(false);
            UpdateDisplay();
        }

        /// <summary>
        /// Checks S3 again if more than a day has passed since the last check, then tries the
        /// device. On success it reads the version and sets the device clock only for a nonzero
        /// version. If the device does not answer, it looks for the bootloader, and finding one
        /// means an upgrade is required. Any exception goes to HandleException.
        /// </summary>
        private void Connect()
        {
            bool status = false;
            if (DateTime.Now > latest_firmware_version_timestamp.AddDays(1))
                CheckLatestFirmwareVersion();

            try
            {
                status = driver.connect();
                if (status)
                {
                    InitializeState(status);
                    CheckFirmwareVersion();
                    if (this.firmware_version > 0)
                        SetCurrentTime();
                }
                else
                {
                    if (msp430_driver.DeviceAvailable())
                    {
                        bootloader_connected = true;
                        firmware_upgrade_required = true;
                    }
                    else
                    {
                        InitializeState(status);
                        lblStatus.Text = "Status: Failed to Connect";
                    }
                }

                // A connect that ended in HandleException has left connected false and the status
                // at "Status: Exception"; redrawing would replace it with "Disconnected".
                if (connected || !status)
                    UpdateDisplay();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        /// <summary>
        /// The status is set to InProgress by WriteFirmware, which runs on a new thread. When an
        /// upgrade is Pending, this starts that thread off the message loop. Otherwise, unless a
        /// write is already running, the bootloader offers a fresh upgrade with the fault text
        /// cleared.
        /// </summary>
        private void BootloaderConnectedEvent()
        {
            bootloader_connected = true;
            firmware_upgrade_progress = 0.0f;

            UpdateDisplay();

            if (firmware_upgrade_status == FirmwareUpgradeStatus.Pending)
            {
                new Thread(() => { WriteFirmware(); }).Start();
            }
            else if (firmware_upgrade_status != FirmwareUpgradeStatus.InProgress)
            {
                firmware_upgrade_required = true;
                firmware_upgrade_status = FirmwareUpgradeStatus.None;
                SetFaultString("");

                UpdateDisplay();
            }
        }

        /// <summary>
        /// Complete, Fail and InProgress outlast the removal, and every other status, including
        /// Pending, goes back to None. During a write the display is left alone so the progress
        /// picture stays.
        /// </summary>
        private void BootloaderDisconnectedEvent()
        {
            bootloader_connected = false;
            if ((firmware_upgrade_status != FirmwareUpgradeStatus.Complete) &&
                (firmware_upgrade_status != FirmwareUpgradeStatus.Fail) &&
                (firmware_upgrade_status != FirmwareUpgradeStatus.InProgress))
                firmware_upgrade_status = FirmwareUpgradeStatus.None;

            if (firmware_upgrade_status != FirmwareUpgradeStatus.InProgress)
                UpdateDisplay();
        }

        /// <summary>
        /// A reported value of 0x101 is treated as 0, which also means SetCurrentTime is skipped in
        /// Connect. Any value other than latest_firmware_version, including an unknown latest of
        /// int.MaxValue, marks the upgrade as required.
        /// </summary>
        private void CheckFirmwareVersion()
        {
            try
            {
                firmware_version = driver.GetFirmwareVersion();
                if (firmware_version == 0x101)
                    firmware_version = 0;

                if (firmware_version == latest_firmware_version)
                {
                    firmware_upgrade_required = false;
                    firmware_upgrade_status = FirmwareUpgradeStatus.Pass;
                }
                else
                {
                    firmware_upgrade_required = true;
                    firmware_upgrade_status = FirmwareUpgradeStatus.None;
                }
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        private void SetCurrentTime()
        {
            try
            {
                driver.SetTime(DateTime.Now);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        private void SetFaultString(string fault_msg)
        {
            SetControlPropertyThreadSafe(txtFaults, "Text", fault_msg);
        }

        /// <summary>
        /// Disconnect already resets and redraws. The status label is written after the redraw,
        /// because UpdateDisplay would otherwise replace "Status: Exception" with "Disconnected".
        /// </summary>
        private void HandleException(Exception except)
        {
            Disconnect();
            InitializeState(connected);
            UpdateDisplay();
            SetControlPropertyThreadSafe(lblStatus, "Text", "Status: Exception");
            MessageBox.Show(except.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Sets the lockout flag and shows the message in the status label through the thread-aware
        /// setter.
        /// </summary>
        private void Lockout(string msg)
        {
            lockout = true;
            SetControlPropertyThreadSafe(lblStatus, "Text", "Status: " + msg);
        }

        /// <summary>
        /// For a connected device, it marks the upgrade Pending and calls the driver's
        /// FirmwareUpgrade, and the bootloader arrival that follows starts the write. For a device
        /// already in the bootloader, the write starts on a new thread. A failure marks the upgrade
        /// Fail and redraws.
        /// </summary>
        private void btnUpgradeFirmware_Click(object sender, EventArgs event_args)
        {
            try
            {
                SetFaultString("");
                btnUpgradeFirmware.Enabled = false;
                pictFirmwareVersion.Image = img_wait;

                if (connected)
                {
                    this.firmware_upgrade_status = FirmwareUpgradeStatus.Pending;
                    driver.FirmwareUpgrade();
                }
                else if (bootloader_connected)
                {
                    new Thread(() => { this.WriteFirmware(); }).Start();
                }
            }
            catch (Exception e)
            {
                SetControlPropertyThreadSafe(lblStatus, "Text", "Status: Exception");
                MessageBox.Show(e.Message, "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);

                firmware_upgrade_status = FirmwareUpgradeStatus.Fail;
                UpdateDisplay();
            }
        }

        /// <summary>
        /// Clearing ActiveControl keeps the read-only fault box from keeping the focus.
        /// </summary>
        private void txtFault_Enter(object sender, EventArgs e)
        {
            this.ActiveControl = null;
        }

        /// <summary>
        /// Runs on a worker thread. It stops with a message box if no firmware file was resolved or
        /// the file is missing. Otherwise it marks InProgress before handing the file to the
        /// bootloader driver, whose events then report progress, errors and completion.
        /// </summary>
        private void WriteFirmware()
        {
            if ((this.firmware_path == null) || (this.firmware_path == String.Empty) || !File.Exists(this.firmware_path))
            {
                MessageBox.Show(String.Format("Firmware file not found (path: {0})", this.firmware_path));
                return;
            }

            firmware_upgrade_status = FirmwareUpgradeStatus.InProgress;
            UpdateDisplay();

            msp430_driver.WriteFirmware(this.firmware_path);
        }

        #endregion

        #region Firmware Upgrade

        private void FirmwareUpgradeInfo(string info)
        {
        }

        /// <summary>
        /// Bootloader errors show in the red fault box but do not change the upgrade status, which
        /// only the completion callback sets.
        /// </summary>
        private void FirmwareUpgradeError(string error)
        {
            SetFaultString(error);
        }

        /// <summary>
        /// The driver reports whole percentages. For example, 45 becomes 0.45, which draws a
        /// 45-pixel bar under WAIT. The button is disabled again on each update.
        /// </summary>
        private void FirmwareUpgradeProgressUpdate(int progress)
        {
            this.firmware_upgrade_progress = progress / 100.0f;

            SetControlPropertyThreadSafe(btnUpgradeFirmware, "Enabled", false);

            // The blocking set replaces the previous progress image, which is then released.
            Image previous_image = img_wait_progress;
            using (Font font = new Font(FontFamily.GenericSansSerif, 12))
                img_wait_progress = CreateImage(font, Color.Yellow, Color.SkyBlue, "WAIT", firmware_upgrade_progress);
            SetControlPropertyThreadSafe(pictFirmwareVersion, "Image", img_wait_progress);
            if (previous_image != null)
                previous_image.Dispose();
        }

        /// <summary>
        /// Success clears the required flag, so UpdateDisplay shows COMPLETE. Failure keeps the
        /// flag set, so the FAIL picture appears and the button stays disabled.
        /// </summary>
        private void FirmwareUpgradeComplete(bool status)
        {
            if (status)
            {
                this.firmware_upgrade_status = FirmwareUpgradeStatus.Complete;
                this.firmware_upgrade_required = false;
                SetFaultString("");
            }
            else
            {
                this.firmware_upgrade_status = FirmwareUpgradeStatus.Fail;
            }

            UpdateDisplay();
        }

        #endregion Firmware Upgrade
    }
}
