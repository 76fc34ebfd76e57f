/*
 * Shows a sketch's resolution and units as read-only text and lets the user edit the username,
 * sketch id, domain and user study. The constructor fills the controls and keeps copies of the
 * values it was given. After the dialog closes, the get methods read the controls, each
 * is...Changed method compares one control against its copy, and hasUpdatedValues joins all five
 * checks. The dialog applies nothing itself: OK and Cancel only set DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GALROREN.SketchXML
{
	/// <summary>
	/// Shows the sketch's resolution and units, and lets the username, sketch id, domain and user
	/// study be changed.
	/// </summary>
	public class SketchPropertiesDialogBox : System.Windows.Forms.Form
	{
		/// <summary>
		/// The values as passed in, never updated afterwards; the change checks compare against
		/// them.
		/// </summary>
		private bool m_hasUserStudy;
		private string m_userStudyName;
		private string m_username;
		private string m_sketchId;
		private string m_domain;

		private System.Windows.Forms.Label resolutionLabel;
		private System.Windows.Forms.Label resolutionValueLabel;
		private System.Windows.Forms.Label unitsLabel;
		private System.Windows.Forms.Label unitsValueLabel;
		private System.Windows.Forms.Label usernameLabel;
		private System.Windows.Forms.TextBox usernameTextBox;
		private System.Windows.Forms.Label sketchIdLabel;
		private System.Windows.Forms.TextBox sketchIdTextBox;
		private System.Windows.Forms.Label domainLabel;
		private System.Windows.Forms.TextBox domainTextBox;
		private System.Windows.Forms.CheckBox userStudyCheckBox;
		private System.Windows.Forms.Label userStudyNameLabel;
		private System.Windows.Forms.TextBox userStudyNameTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		/// <summary>
		/// InitializeComponent must run first, since the lines after it write into the controls it
		/// creates.
		/// </summary>
		public SketchPropertiesDialogBox(float xRes, float yRes, string units, bool hasUserStudy, string userStudyName, string username, string sketchId, string domain)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			m_hasUserStudy = hasUserStudy;
			m_userStudyName = userStudyName;
			m_username = username;
			m_sketchId = sketchId;
			m_domain = domain;

			// Example: 96 and 96 show as "96 x 96 dpi".
			resolutionValueLabel.Text = xRes + " x " + yRes + " dpi";
			unitsValueLabel.Text = units;
			usernameTextBox.Text = username;
			sketchIdTextBox.Text = sketchId;
			domainTextBox.Text = domain;
			userStudyCheckBox.Checked = hasUserStudy;
			userStudyNameTextBox.Text = userStudyName;
		}

		/// <summary>
		/// True when any editable value differs from the one given.
		/// </summary>
		public bool hasUpdatedValues()
		{
			return isUsernameChanged() || isSketchIdChanged() || isDomainChanged() ||
				isUserStudyNameChanged() || isHasUserStudyChanged();
		}

		/// <summary>
		/// String != compares by value, so a change of case or spacing counts. A null original
		/// differs from the empty text the box gives back, so it reports a change even when
		/// untouched.
		/// </summary>
		public bool isUsernameChanged()
		{
			return getUsername() != m_username;
		}

		public string getUsername()
		{
			return usernameTextBox.Text;
		}

		public bool isSketchIdChanged()
		{
			return getSketchId() != m_sketchId;
		}

		public string getSketchId()
		{
			return sketchIdTextBox.Text;
		}

		public bool isDomainChanged()
		{
			return getDomain() != m_domain;
		}

		public string getDomain()
		{
			return domainTextBox.Text;
		}

		/// <summary>
		/// The name is compared whether or not the checkbox is ticked, so editing only the name
		/// counts as a change.
		/// </summary>
		public bool isUserStudyNameChanged()
		{
			return getUserStudyName() != m_userStudyName;
		}

		public string getUserStudyName()
		{
			return userStudyNameTextBox.Text;
		}

		public bool isHasUserStudyChanged()
		{
			return getHasUserStudy() != m_hasUserStudy;
		}

		public bool getHasUserStudy()
		{
			return userStudyCheckBox.Checked;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.resolutionLabel = new System.Windows.Forms.Label();
			this.resolutionValueLabel = new System.Windows.Forms.Label();
			this.unitsLabel = new System.Windows.Forms.Label();
			this.unitsValueLabel = new System.Windows.Forms.Label();
			this.usernameLabel = new System.Windows.Forms.Label();
			this.usernameTextBox = new System.Windows.Forms.TextBox();
			this.sketchIdLabel = new System.Windows.Forms.Label();
			this.sketchIdTextBox = new System.Windows.Forms.TextBox();
			this.domainLabel = new System.Windows.Forms.Label();
			this.domainTextBox = new System.Windows.Forms.TextBox();
			this.userStudyCheckBox = new System.Windows.Forms.CheckBox();
			this.userStudyNameLabel = new System.Windows.Forms.Label();
			this.userStudyNameTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// resolutionLabel
			// 
			this.resolutionLabel.Location = new System.Drawing.Point(16, 16);
			this.resolutionLabel.Name = "resolutionLabel";
			this.resolutionLabel.Size = new System.Drawing.Size(96, 20);
			this.resolutionLabel.TabIndex = 0;
			this.resolutionLabel.Text = "Resolution:";
			// 
			// resolutionValueLabel
			// 
			this.resolutionValueLabel.Location = new System.Drawing.Point(120, 16);
			this.resolutionValueLabel.Name = "resolutionValueLabel";
			this.resolutionValueLabel.Size = new System.Drawing.Size(248, 20);
			this.resolutionValueLabel.TabIndex = 1;
			// 
			// unitsLabel
			// 
			this.unitsLabel.Location = new System.Drawing.Point(16, 40);
			this.unitsLabel.Name = "unitsLabel";
			this.unitsLabel.Size = new System.Drawing.Size(96, 20);
			this.unitsLabel.TabIndex = 2;
			this.unitsLabel.Text = "Units:";
			// 
			// unitsValueLabel
			// 
			this.unitsValueLabel.Location = new System.Drawing.Point(120, 40);
			this.unitsValueLabel.Name = "unitsValueLabel";
			this.unitsValueLabel.Size = new System.Drawing.Size(248, 20);
			this.unitsValueLabel.TabIndex = 3;
			// 
			// usernameLabel
			// 
			this.usernameLabel.Location = new System.Drawing.Point(16, 68);
			this.usernameLabel.Name = "usernameLabel";
			this.usernameLabel.Size = new System.Drawing.Size(96, 20);
			this.usernameLabel.TabIndex = 4;
			this.usernameLabel.Text = "Username:";
			// 
			// usernameTextBox
			// 
			this.usernameTextBox.Location = new System.Drawing.Point(120, 64);
			this.usernameTextBox.Name = "usernameTextBox";
			this.usernameTextBox.Size = new System.Drawing.Size(248, 20);
			this.usernameTextBox.TabIndex = 5;
			// 
			// sketchIdLabel
			// 
			this.sketchIdLabel.Location = new System.Drawing.Point(16, 96);
			this.sketchIdLabel.Name = "sketchIdLabel";
			this.sketchIdLabel.Size = new System.Drawing.Size(96, 20);
			this.sketchIdLabel.TabIndex = 6;
			this.sketchIdLabel.Text = "Sketch id:";
			// 
			// sketchIdTextBox
			// 
			this.sketchIdTextBox.Location = new System.Drawing.Point(120, 92);
			this.sketchIdTextBox.Name = "sketchIdTextBox";
			this.sketchIdTextBox.Size = new System.Drawing.Size(248, 20);
			this.sketchIdTextBox.TabIndex = 7;
			// 
			// domainLabel
			// 
			this.domainLabel.Location = new System.Drawing.Point(16, 124);
			this.domainLabel.Name = "domainLabel";
			this.domainLabel.Size = new System.Drawing.Size(96, 20);
			this.domainLabel.TabIndex = 8;
			this.domainLabel.Text = "Domain:";
			// 
			// domainTextBox
			// 
			this.domainTextBox.Location = new System.Drawing.Point(120, 120);
			this.domainTextBox.Name = "domainTextBox";
			this.domainTextBox.Size = new System.Drawing.Size(248, 20);
			this.domainTextBox.TabIndex = 9;
			// 
			// userStudyCheckBox
			// 
			this.userStudyCheckBox.Location = new System.Drawing.Point(16, 148);
			this.userStudyCheckBox.Name = "userStudyCheckBox";
			this.userStudyCheckBox.Size = new System.Drawing.Size(352, 20);
			this.userStudyCheckBox.TabIndex = 10;
			this.userStudyCheckBox.Text = "Part of a user study";
			// 
			// userStudyNameLabel
			// 
			this.userStudyNameLabel.Location = new System.Drawing.Point(16, 180);
			this.userStudyNameLabel.Name = "userStudyNameLabel";
			this.userStudyNameLabel.Size = new System.Drawing.Size(96, 20);
			this.userStudyNameLabel.TabIndex = 11;
			this.userStudyNameLabel.Text = "Study name:";
			// 
			// userStudyNameTextBox
			// 
			this.userStudyNameTextBox.Location = new System.Drawing.Point(120, 176);
			this.userStudyNameTextBox.Name = "userStudyNameTextBox";
			this.userStudyNameTextBox.Size = new System.Drawing.Size(248, 20);
			this.userStudyNameTextBox.TabIndex = 12;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(216, 212);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(72, 24);
			this.okButton.TabIndex = 13;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(296, 212);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(72, 24);
			this.cancelButton.TabIndex = 14;
			this.cancelButton.Text = "Cancel";
			// 
			// SketchPropertiesDialogBox
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(384, 252);
			this.Controls.Add(this.resolutionLabel);
			this.Controls.Add(this.resolutionValueLabel);
			this.Controls.Add(this.unitsLabel);
			this.Controls.Add(this.unitsValueLabel);
			this.Controls.Add(this.usernameLabel);
			this.Controls.Add(this.usernameTextBox);
			this.Controls.Add(this.sketchIdLabel);
			this.Controls.Add(this.sketchIdTextBox);
			this.Controls.Add(this.domainLabel);
			this.Controls.Add(this.domainTextBox);
			this.Controls.Add(this.userStudyCheckBox);
			this.Controls.Add(this.userStudyNameLabel);
			this.Controls.Add(this.userStudyNameTextBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SketchPropertiesDialogBox";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Sketch Properties";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
