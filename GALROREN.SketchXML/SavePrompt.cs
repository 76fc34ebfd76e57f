/*
 * A fixed modal dialog that asks whether to save the sketch's changes. Each button carries its own
 * DialogResult, so ShowDialog returns Yes, No or Cancel; Enter picks Yes and Escape picks Cancel
 * through AcceptButton and CancelButton.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALROREN.SketchXML
{
	/// <summary>
	/// Asks whether to save the changes to the sketch: Yes, No or Cancel.
	/// </summary>
	public class SavePrompt : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.Button yesButton;
		private System.Windows.Forms.Button noButton;
		private System.Windows.Forms.Button cancelButton;

		public SavePrompt()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.messageLabel = new System.Windows.Forms.Label();
			this.yesButton = new System.Windows.Forms.Button();
			this.noButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.Location = new System.Drawing.Point(16, 16);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(264, 32);
			this.messageLabel.TabIndex = 0;
			this.messageLabel.Text = "Do you want to save the changes to the sketch?";
			// 
			// yesButton
			// 
			this.yesButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.yesButton.Location = new System.Drawing.Point(32, 56);
			this.yesButton.Name = "yesButton";
			this.yesButton.Size = new System.Drawing.Size(72, 24);
			this.yesButton.TabIndex = 1;
			this.yesButton.Text = "Yes";
			// 
			// noButton
			// 
			this.noButton.DialogResult = System.Windows.Forms.DialogResult.No;
			this.noButton.Location = new System.Drawing.Point(112, 56);
			this.noButton.Name = "noButton";
			this.noButton.Size = new System.Drawing.Size(72, 24);
			this.noButton.TabIndex = 2;
			this.noButton.Text = "No";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(192, 56);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(72, 24);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			// 
			// SavePrompt
			// 
			this.AcceptButton = this.yesButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(296, 96);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.yesButton);
			this.Controls.Add(this.noButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SavePrompt";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "SketchML";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
