namespace SyreVanBackup
{
    partial class fNewYear
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.BindingSource dBPersonBindingSource;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.PictureBox cLoading;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(fNewYear));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.cLoading = new System.Windows.Forms.PictureBox();
            this.dBPersonBindingSource = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.cLoading)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dBPersonBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
            this.imageList1.Images.SetKeyName(0, "OK.bmp");
            this.imageList1.Images.SetKeyName(1, "Critical.bmp");
            this.imageList1.Images.SetKeyName(2, "FillUp.bmp");
            this.imageList1.Images.SetKeyName(3, "FillDown.bmp");
            this.imageList1.Images.SetKeyName(4, "Audio.bmp");
            this.imageList1.Images.SetKeyName(5, "Delete.bmp");
            this.imageList1.Images.SetKeyName(6, "OpenFolder.bmp");
            this.imageList1.Images.SetKeyName(7, "AddTable.bmp");
            this.imageList1.Images.SetKeyName(8, "Document.bmp");
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.DefaultExt = "wav";
            this.openFileDialog1.FileName = "openFileDialog1";
            this.openFileDialog1.Filter = "wave files|*.wav";
            this.openFileDialog1.RestoreDirectory = true;
            this.openFileDialog1.Title = "Select wave file";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(278, 16);
            this.label1.TabIndex = 215;
            this.label1.Text = "در حال کپی اطلاعات سال گذشته به سال جدید...";
            // 
            // cLoading
            // 
            this.cLoading.BackColor = System.Drawing.Color.Transparent;
            this.cLoading.Image = global::Backup.Properties.Resources.ajax_loader;
            this.cLoading.Location = new System.Drawing.Point(313, 12);
            this.cLoading.Name = "cLoading";
            this.cLoading.Size = new System.Drawing.Size(42, 40);
            this.cLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.cLoading.TabIndex = 216;
            this.cLoading.TabStop = false;
            this.cLoading.UseWaitCursor = true;
            // 
            // dBPersonBindingSource
            // 
            this.dBPersonBindingSource.DataMember = "DBPerson";
            // 
            // fNewYear
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(367, 63);
            this.Controls.Add(this.cLoading);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "fNewYear";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.RightToLeftLayout = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "بستن سال مالی";
            this.TopMost = true;
            this.Shown += new System.EventHandler(this.fNewYear_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.fNewYear_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.cLoading)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dBPersonBindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
