using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace AlbeDex {
	/// <summary>
	/// Summary description for NSComboBox.
	/// </summary>
	public class NSComboBox : System.Windows.Forms.ComboBox {
		
		string lastText = "";
		int lastSelStart=0;
		int lastSelLen=0;
		bool firstChange=true;
		bool inTextchange = false;
		int lastSelectedIndex = -1;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public NSComboBox() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			NSComboBox_TextChanged(null, null);
		}

		public int NSSelectedIndex {
			get {
				if ((lastSelectedIndex==-1) && this.Text!="") NSComboBox_TextChanged(null, null);
				return lastSelectedIndex;
			}
		}

		private void NSComboBox_TextChanged(object sender, System.EventArgs e) {
			if (inTextchange) return;
			inTextchange =true;
			string s = this.Text;
			// An item that is the text itself comes before a longer one that starts with it.
			int p=  FindStringExact(s);
			if (p<0) p=  FindString(s);

			if (p<0) {
				this.Text =lastText;
				SelectionStart = lastSelStart;
				SelectionLength=lastSelLen;
			} else {
				this.Text =this.GetItemText(Items[p]);
				SelectionStart = s.Length;
				SelectionLength = this.Text.Length-s.Length;

				lastText=this.Text;
				lastSelStart=SelectionStart;
				lastSelLen=SelectionLength;
				

				lastSelectedIndex=p;
			}
			inTextchange =false;

		}

		private void NSComboBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {

			if (firstChange) {
				lastText=this.Text;
				firstChange=false;
			}
	

			if (e.KeyData==Keys.Back)
				if (SelectionStart>0) {
					SelectionStart--;
					SelectionLength++;
					e.Handled =true;
				}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.SuspendLayout();
			// 
			// NSComboBox
			// 
			this.SelectedIndexChanged+=new System.EventHandler(this.NSComboBox_TextChanged);
			this.TextChanged+=new System.EventHandler(this.NSComboBox_TextChanged);
			this.SelectedValueChanged+=new System.EventHandler(this.NSComboBox_TextChanged);
			this.KeyDown+=new System.Windows.Forms.KeyEventHandler(this.NSComboBox_KeyDown);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
