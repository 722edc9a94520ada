using System;
using System.Drawing;
using System.Windows.Forms;

namespace UartIAPtool
{
    /// <summary>
    /// The advanced settings dialog: loader (IAP) speed, application (AP) speed and version
    /// offset, edited as the text kept in Form1.gData.
    /// </summary>
    public class ExtSetting : Form
    {
        /// <summary>
        /// The fields start from the current gData values, so opening the dialog and pressing OK
        /// without edits leaves every setting as it was.
        /// </summary>
        public ExtSetting()
        {
            InitializeComponent();

            // An empty speed selects the empty first item, which leaves that speed unset.
            cmbIAPBaudrate.Text = Form1.gData.iapBaudrate;
            cmbAPBaudrate.Text  = Form1.gData.apBaudrate;
            txtVerOffset.Text   = Form1.gData.versionOffset;
        }

        /// <summary>
        /// Only OK copies the fields back into Form1.gData; Cancel has no handler, so gData keeps
        /// its earlier values. Both buttons close the dialog through their DialogResult.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            Form1.gData.iapBaudrate     = cmbIAPBaudrate.Text;
            Form1.gData.apBaudrate      = cmbAPBaudrate.Text;
            Form1.gData.versionOffset   = txtVerOffset.Text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both speed lists share one item array. Its empty first item is how an unset speed is
        /// shown and how it is chosen again.
        /// </summary>
        private void InitializeComponent()
        {
            object[] baudrates = new object[] {
            "",
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200",
            "230400",
            "460800",
            "921600"};
            this.lblIAPBaudrate = new System.Windows.Forms.Label();
            this.cmbIAPBaudrate = new System.Windows.Forms.ComboBox();
            this.lblAPBaudrate = new System.Windows.Forms.Label();
            this.cmbAPBaudrate = new System.Windows.Forms.ComboBox();
            this.lblVerOffset = new System.Windows.Forms.Label();
            this.txtVerOffset = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblIAPBaudrate
            // 
            this.lblIAPBaudrate.AutoSize = true;
            this.lblIAPBaudrate.Location = new System.Drawing.Point(12, 15);
            this.lblIAPBaudrate.Name = "lblIAPBaudrate";
            this.lblIAPBaudrate.Size = new System.Drawing.Size(88, 17);
            this.lblIAPBaudrate.TabIndex = 0;
            this.lblIAPBaudrate.Text = "IAP Baudrate";
            // 
            // cmbIAPBaudrate
            // 
            this.cmbIAPBaudrate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbIAPBaudrate.FormattingEnabled = true;
            this.cmbIAPBaudrate.Items.AddRange(baudrates);
            this.cmbIAPBaudrate.Location = new System.Drawing.Point(140, 12);
            this.cmbIAPBaudrate.Name = "cmbIAPBaudrate";
            this.cmbIAPBaudrate.Size = new System.Drawing.Size(100, 25);
            this.cmbIAPBaudrate.TabIndex = 1;
            // 
            // lblAPBaudrate
            // 
            this.lblAPBaudrate.AutoSize = true;
            this.lblAPBaudrate.Location = new System.Drawing.Point(12, 48);
            this.lblAPBaudrate.Name = "lblAPBaudrate";
            this.lblAPBaudrate.Size = new System.Drawing.Size(82, 17);
            this.lblAPBaudrate.TabIndex = 2;
            this.lblAPBaudrate.Text = "AP Baudrate";
            // 
            // cmbAPBaudrate
            // 
            this.cmbAPBaudrate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAPBaudrate.FormattingEnabled = true;
            this.cmbAPBaudrate.Items.AddRange(baudrates);
            this.cmbAPBaudrate.Location = new System.Drawing.Point(140, 45);
            this.cmbAPBaudrate.Name = "cmbAPBaudrate";
            this.cmbAPBaudrate.Size = new System.Drawing.Size(100, 25);
            this.cmbAPBaudrate.TabIndex = 3;
            // 
            // lblVerOffset
            // 
            this.lblVerOffset.AutoSize = true;
            this.lblVerOffset.Location = new System.Drawing.Point(12, 81);
            this.lblVerOffset.Name = "lblVerOffset";
            this.lblVerOffset.Size = new System.Drawing.Size(121, 17);
            this.lblVerOffset.TabIndex = 4;
            this.lblVerOffset.Text = "Version Offset (hex)";
            // 
            // txtVerOffset
            // 
            this.txtVerOffset.Location = new System.Drawing.Point(140, 78);
            this.txtVerOffset.Name = "txtVerOffset";
            this.txtVerOffset.Size = new System.Drawing.Size(100, 23);
            this.txtVerOffset.TabIndex = 5;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(40, 115);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(80, 28);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(140, 115);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 28);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // ExtSetting
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(254, 155);
            this.Controls.Add(this.lblIAPBaudrate);
            this.Controls.Add(this.cmbIAPBaudrate);
            this.Controls.Add(this.lblAPBaudrate);
            this.Controls.Add(this.cmbAPBaudrate);
            this.Controls.Add(this.lblVerOffset);
            this.Controls.Add(this.txtVerOffset);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Font = new System.Drawing.Font("Microsoft JhengHei", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExtSetting";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Advanced Setting";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblIAPBaudrate;
        private System.Windows.Forms.ComboBox cmbIAPBaudrate;
        private System.Windows.Forms.Label lblAPBaudrate;
        private System.Windows.Forms.ComboBox cmbAPBaudrate;
        private System.Windows.Forms.Label lblVerOffset;
        private System.Windows.Forms.TextBox txtVerOffset;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
