namespace Calibration
{
    partial class CalibrationLevelSelection
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.grpLevel = new System.Windows.Forms.GroupBox();
            this.rbL1 = new System.Windows.Forms.RadioButton();
            this.rbL2 = new System.Windows.Forms.RadioButton();
            this.rbL3 = new System.Windows.Forms.RadioButton();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.grpLevel.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpLevel
            // 
            this.grpLevel.Controls.Add(this.rbL1);
            this.grpLevel.Controls.Add(this.rbL2);
            this.grpLevel.Controls.Add(this.rbL3);
            this.grpLevel.Location = new System.Drawing.Point(12, 12);
            this.grpLevel.Name = "grpLevel";
            this.grpLevel.Size = new System.Drawing.Size(260, 100);
            this.grpLevel.TabIndex = 0;
            this.grpLevel.TabStop = false;
            this.grpLevel.Text = "Calibration Level";
            // 
            // rbL1
            // 
            this.rbL1.Location = new System.Drawing.Point(15, 20);
            this.rbL1.Name = "rbL1";
            this.rbL1.Size = new System.Drawing.Size(230, 22);
            this.rbL1.TabIndex = 0;
            this.rbL1.Text = "L1 - Account Basis";
            // 
            // rbL2
            // 
            this.rbL2.Location = new System.Drawing.Point(15, 45);
            this.rbL2.Name = "rbL2";
            this.rbL2.Size = new System.Drawing.Size(230, 22);
            this.rbL2.TabIndex = 1;
            this.rbL2.Text = "L2 - COA Group Basis";
            // 
            // rbL3
            // 
            this.rbL3.Location = new System.Drawing.Point(15, 70);
            this.rbL3.Name = "rbL3";
            this.rbL3.Size = new System.Drawing.Size(230, 22);
            this.rbL3.TabIndex = 2;
            this.rbL3.Text = "L3 - COA Basis";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(12, 125);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(80, 25);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(102, 125);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 25);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            // 
            // btnHelp
            // 
            this.btnHelp.Location = new System.Drawing.Point(192, 125);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(80, 25);
            this.btnHelp.TabIndex = 3;
            this.btnHelp.Text = "Help";
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // CalibrationLevelSelection
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(284, 162);
            this.Controls.Add(this.grpLevel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnHelp);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CalibrationLevelSelection";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Calibration Level Selection";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.CalibrationLevelSelection_FormClosed);
            this.grpLevel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox grpLevel;
        private System.Windows.Forms.RadioButton rbL1;
        private System.Windows.Forms.RadioButton rbL2;
        private System.Windows.Forms.RadioButton rbL3;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnHelp;
    }
}
