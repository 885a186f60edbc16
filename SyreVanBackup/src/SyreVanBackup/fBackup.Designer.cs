namespace SyreVanBackup
{
    partial class fBackup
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(fBackup));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.cClose = new System.Windows.Forms.Button();
            this.cOK = new System.Windows.Forms.Button();
            this.cBackup = new System.Windows.Forms.RadioButton();
            this.cRestore = new System.Windows.Forms.RadioButton();
            this.cBackupPath = new System.Windows.Forms.TextBox();
            this.cRestorePath = new System.Windows.Forms.TextBox();
            this.cBackupSelect = new System.Windows.Forms.Button();
            this.cRestoreSelect = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.cRemember = new System.Windows.Forms.CheckBox();
            this.cInstance = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
            this.imageList1.Images.SetKeyName(0, "OK.bmp");
            this.imageList1.Images.SetKeyName(1, "Critical.bmp");
            // 
            // cClose
            // 
            this.cClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cClose.ImageIndex = 1;
            this.cClose.ImageList = this.imageList1;
            this.cClose.Location = new System.Drawing.Point(289, 119);
            this.cClose.Name = "cClose";
            this.cClose.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cClose.Size = new System.Drawing.Size(80, 25);
            this.cClose.TabIndex = 35;
            this.cClose.Text = "خروج";
            this.cClose.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.cClose.UseVisualStyleBackColor = true;
            this.cClose.Click += new System.EventHandler(this.cClose_Click);
            // 
            // cOK
            // 
            this.cOK.ImageIndex = 0;
            this.cOK.ImageList = this.imageList1;
            this.cOK.Location = new System.Drawing.Point(151, 119);
            this.cOK.Name = "cOK";
            this.cOK.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cOK.Size = new System.Drawing.Size(80, 25);
            this.cOK.TabIndex = 30;
            this.cOK.Text = "شروع";
            this.cOK.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.cOK.UseVisualStyleBackColor = true;
            this.cOK.Click += new System.EventHandler(this.cOK_Click);
            // 
            // cBackup
            // 
            this.cBackup.AutoSize = true;
            this.cBackup.Checked = true;
            this.cBackup.Location = new System.Drawing.Point(17, 47);
            this.cBackup.Name = "cBackup";
            this.cBackup.Size = new System.Drawing.Size(105, 17);
            this.cBackup.TabIndex = 14;
            this.cBackup.TabStop = true;
            this.cBackup.Text = "پشتیبان گیری در:";
            this.cBackup.UseVisualStyleBackColor = true;
            this.cBackup.CheckedChanged += new System.EventHandler(this.cRestore_CheckedChanged);
            // 
            // cRestore
            // 
            this.cRestore.AutoSize = true;
            this.cRestore.ForeColor = System.Drawing.Color.Red;
            this.cRestore.Location = new System.Drawing.Point(17, 82);
            this.cRestore.Name = "cRestore";
            this.cRestore.Size = new System.Drawing.Size(109, 17);
            this.cRestore.TabIndex = 25;
            this.cRestore.Text = "بازیابی اطلاعات از:";
            this.cRestore.UseVisualStyleBackColor = true;
            this.cRestore.CheckedChanged += new System.EventHandler(this.cRestore_CheckedChanged);
            // 
            // cBackupPath
            // 
            this.cBackupPath.Location = new System.Drawing.Point(132, 46);
            this.cBackupPath.Name = "cBackupPath";
            this.cBackupPath.Size = new System.Drawing.Size(342, 21);
            this.cBackupPath.TabIndex = 16;
            // 
            // cRestorePath
            // 
            this.cRestorePath.Enabled = false;
            this.cRestorePath.Location = new System.Drawing.Point(132, 81);
            this.cRestorePath.Name = "cRestorePath";
            this.cRestorePath.Size = new System.Drawing.Size(342, 21);
            this.cRestorePath.TabIndex = 27;
            // 
            // cBackupSelect
            // 
            this.cBackupSelect.Location = new System.Drawing.Point(473, 45);
            this.cBackupSelect.Name = "cBackupSelect";
            this.cBackupSelect.Size = new System.Drawing.Size(35, 23);
            this.cBackupSelect.TabIndex = 18;
            this.cBackupSelect.Text = "...";
            this.cBackupSelect.UseVisualStyleBackColor = true;
            this.cBackupSelect.Click += new System.EventHandler(this.cBackupSelect_Click);
            // 
            // cRestoreSelect
            // 
            this.cRestoreSelect.Enabled = false;
            this.cRestoreSelect.Location = new System.Drawing.Point(473, 80);
            this.cRestoreSelect.Name = "cRestoreSelect";
            this.cRestoreSelect.Size = new System.Drawing.Size(35, 23);
            this.cRestoreSelect.TabIndex = 29;
            this.cRestoreSelect.Text = "...";
            this.cRestoreSelect.UseVisualStyleBackColor = true;
            this.cRestoreSelect.Click += new System.EventHandler(this.cRestoreSelect_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.DefaultExt = "bak";
            this.openFileDialog1.FileName = "openFileDialog1";
            this.openFileDialog1.Filter = "Bak files|*.bak|All files|*.*";
            this.openFileDialog1.RestoreDirectory = true;
            this.openFileDialog1.Title = "Select Backup file to restore";
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "Bak";
            this.saveFileDialog1.Filter = "Bak files|*.bak|All files|*.*";
            this.saveFileDialog1.RestoreDirectory = true;
            this.saveFileDialog1.Title = "Select file to backup to";
            // 
            // cRemember
            // 
            this.cRemember.AutoSize = true;
            this.cRemember.Location = new System.Drawing.Point(17, 150);
            this.cRemember.Name = "cRemember";
            this.cRemember.Size = new System.Drawing.Size(216, 17);
            this.cRemember.TabIndex = 36;
            this.cRemember.Text = "مسیر فایل پشتیبان را به خاطر داشته باش";
            this.cRemember.UseVisualStyleBackColor = true;
            // 
            // cInstance
            // 
            this.cInstance.FormattingEnabled = true;
            this.cInstance.Location = new System.Drawing.Point(132, 12);
            this.cInstance.Name = "cInstance";
            this.cInstance.Size = new System.Drawing.Size(258, 21);
            this.cInstance.TabIndex = 37;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(71, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(51, 13);
            this.label1.TabIndex = 38;
            this.label1.Text = "موسسه:";
            // 
            // fBackup
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.cClose;
            this.ClientSize = new System.Drawing.Size(525, 182);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cInstance);
            this.Controls.Add(this.cRemember);
            this.Controls.Add(this.cRestoreSelect);
            this.Controls.Add(this.cBackupSelect);
            this.Controls.Add(this.cRestorePath);
            this.Controls.Add(this.cBackupPath);
            this.Controls.Add(this.cRestore);
            this.Controls.Add(this.cBackup);
            this.Controls.Add(this.cClose);
            this.Controls.Add(this.cOK);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "fBackup";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.RightToLeftLayout = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "پشتیبان گیری / بازیابی اطلاعات";
            this.Load += new System.EventHandler(this.fBackup_Load);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.fBackup_KeyPress);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.fBackup_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Button cClose;
        private System.Windows.Forms.Button cOK;
        private System.Windows.Forms.RadioButton cBackup;
        private System.Windows.Forms.RadioButton cRestore;
        private System.Windows.Forms.TextBox cBackupPath;
        private System.Windows.Forms.TextBox cRestorePath;
        private System.Windows.Forms.Button cBackupSelect;
        private System.Windows.Forms.Button cRestoreSelect;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.CheckBox cRemember;
        private System.Windows.Forms.ComboBox cInstance;
        private System.Windows.Forms.Label label1;
    }
}
