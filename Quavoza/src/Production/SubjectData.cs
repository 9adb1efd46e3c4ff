/*
 * Asks for a subject's name, group and ID in three labelled text boxes. The boxes are public so
 * the caller can read their Text after the dialog closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Quavoza.Production
{
	/// <summary>
	/// The Subject Data dialog: the subject's name, group and ID.
	/// </summary>
	public class SubjectData : System.Windows.Forms.Form
	{
		public System.Windows.Forms.TextBox txtName;
		public System.Windows.Forms.TextBox txtGroup;
		public System.Windows.Forms.TextBox txtID;
		private System.Windows.Forms.Button btnOK;

		public SubjectData()
		{
			this.Text = "Subject Data";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new Size(280, 150);
			txtName = AddEntry("Name:", 12);
			txtGroup = AddEntry("Group:", 44);
			txtID = AddEntry("ID:", 76);

			btnOK = new System.Windows.Forms.Button();
			btnOK.Text = "OK";
			btnOK.Location = new Point(192, 112);
			// OK closes the modal dialog with DialogResult.OK, and as AcceptButton it also answers
			// Enter; there is no Cancel button, so closing from the title bar gives Cancel.
			btnOK.DialogResult = DialogResult.OK;
			this.Controls.Add(btnOK);
			this.AcceptButton = btnOK;
		}

		private TextBox AddEntry(string text, int y)
		{
			Label label = new Label();
			label.Text = text;
			// The label sits 3 pixels lower than its box so that their text lines up.
			label.Location = new Point(8, y + 3);
			label.Size = new Size(60, 20);
			label.TextAlign = ContentAlignment.MiddleRight;
			TextBox box = new TextBox();
			box.Location = new Point(72, y);
			box.Size = new Size(196, 20);
			this.Controls.Add(label);
			this.Controls.Add(box);
			return box;
		}
	}
}
