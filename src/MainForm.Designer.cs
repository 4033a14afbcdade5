namespace SV43FirmwareTool
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblHorizontalRule = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.txtFaults = new System.Windows.Forms.TextBox();
            this.lblFirmwareVersion = new System.Windows.Forms.Label();
            this.btnUpgradeFirmware = new System.Windows.Forms.Button();
            this.pictFirmwareVersion = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictFirmwareVersion)).BeginInit();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatus.Location = new System.Drawing.Point(31, 9);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(695, 40);
            this.lblStatus.TabIndex = 53;
            this.lblStatus.Text = "Status: Unknown";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblHorizontalRule
            // 
            this.lblHorizontalRule.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblHorizontalRule.Location = new System.Drawing.Point(31, 52);
            this.lblHorizontalRule.Name = "lblHorizontalRule";
            this.lblHorizontalRule.Size = new System.Drawing.Size(695, 2);
            this.lblHorizontalRule.TabIndex = 55;
            // 
            // lblVersion
            // 
            this.lblVersion.Location = new System.Drawing.Point(12, 134);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(287, 19);
            this.lblVersion.TabIndex = 92;
            this.lblVersion.Text = "SV43 FirmwareTool Version";
            this.lblVersion.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // txtFaults
            // 
            this.txtFaults.BackColor = System.Drawing.SystemColors.Control;
            this.txtFaults.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtFaults.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtFaults.ForeColor = System.Drawing.Color.Red;
            this.txtFaults.Location = new System.Drawing.Point(352, 116);
            this.txtFaults.Multiline = true;
            this.txtFaults.Name = "txtFaults";
            this.txtFaults.ReadOnly = true;
            this.txtFaults.Size = new System.Drawing.Size(362, 37);
            this.txtFaults.TabIndex = 93;
            this.txtFaults.Enter += new System.EventHandler(this.txtFault_Enter);
            // 
            // lblFirmwareVersion
            // 
            this.lblFirmwareVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFirmwareVersion.Location = new System.Drawing.Point(31, 70);
            this.lblFirmwareVersion.Name = "lblFirmwareVersion";
            this.lblFirmwareVersion.Size = new System.Drawing.Size(286, 40);
            this.lblFirmwareVersion.TabIndex = 54;
            this.lblFirmwareVersion.Text = "Firmware Version:";
            // 
            // btnUpgradeFirmware
            // 
            this.btnUpgradeFirmware.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnUpgradeFirmware.Location = new System.Drawing.Point(352, 70);
            this.btnUpgradeFirmware.Name = "btnUpgradeFirmware";
            this.btnUpgradeFirmware.Size = new System.Drawing.Size(240, 40);
            this.btnUpgradeFirmware.TabIndex = 57;
            this.btnUpgradeFirmware.Text = "Upgrade Firmware";
            this.btnUpgradeFirmware.UseVisualStyleBackColor = true;
            this.btnUpgradeFirmware.Click += new System.EventHandler(this.btnUpgradeFirmware_Click);
            // 
            // pictFirmwareVersion
            // 
            this.pictFirmwareVersion.Location = new System.Drawing.Point(614, 70);
            this.pictFirmwareVersion.Name = "pictFirmwareVersion";
            this.pictFirmwareVersion.Size = new System.Drawing.Size(100, 40);
            this.pictFirmwareVersion.TabIndex = 58;
            this.pictFirmwareVersion.TabStop = false;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(760, 163);
            this.Controls.Add(this.txtFaults);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.pictFirmwareVersion);
            this.Controls.Add(this.btnUpgradeFirmware);
            this.Controls.Add(this.lblHorizontalRule);
            this.Controls.Add(this.lblFirmwareVersion);
            this.Controls.Add(this.lblStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Name = "MainForm";
            this.Text = "SV43 Firmware Tool";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_FormClosing);
            this.Load += new System.EventHandler(this.Form_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictFirmwareVersion)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblHorizontalRule;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.TextBox txtFaults;
        private System.Windows.Forms.Label lblFirmwareVersion;
        private System.Windows.Forms.Button btnUpgradeFirmware;
        private System.Windows.Forms.PictureBox pictFirmwareVersion;
    }
}
