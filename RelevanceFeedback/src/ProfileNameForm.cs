/*
 * Dialog that asks for a new profile name. OK stays disabled while the box is empty, and pressing
 * it closes the dialog with DialogResult.OK so the caller can read Profile.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using TaldeRo.RelevanceFeedback.Properties;

namespace TaldeRo.RelevanceFeedback
{
    public class ProfileNameForm : Form
    {
        private IContainer components = null;

        private TextBox nameBox;
        private Button nameButton;
  
        protected override void Dispose(bool disposing)
        {
          if (disposing && (components != null)) components.Dispose();
          base.Dispose(disposing);
        }
  
        private void InitializeComponent()
        {
          System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProfileNameForm));
          this.nameBox = new System.Windows.Forms.TextBox();
          this.nameButton = new System.Windows.Forms.Button();
          this.SuspendLayout();
          // 
          // nameBox
          // 
          this.nameBox.Location = new System.Drawing.Point(14, 11);
          this.nameBox.MaxLength = 255;
          this.nameBox.Name = "nameBox";
          this.nameBox.Size = new System.Drawing.Size(257, 20);
          this.nameBox.TabIndex = 1;
          this.nameBox.TextChanged += new System.EventHandler(this.nameBox_TextChanged);
          // 
          // nameButton
          // 
          this.nameButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
          this.nameButton.Location = new System.Drawing.Point(52, 33);
          this.nameButton.Name = "nameButton";
          this.nameButton.Size = new System.Drawing.Size(180, 40);
          this.nameButton.TabIndex = 8;
          this.nameButton.Text = "OK";
          this.nameButton.UseVisualStyleBackColor = true;
          this.nameButton.Click += new System.EventHandler(this.nameButton_Click);
          // 
          // ProfileNameForm
          // 
          this.AcceptButton = this.nameButton;
          this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
          this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
          this.ClientSize = new System.Drawing.Size(284, 79);
          this.Controls.Add(this.nameButton);
          this.Controls.Add(this.nameBox);
          this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
          this.MaximizeBox = false;
          this.MinimizeBox = false;
          this.Name = "ProfileNameForm";
          this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
          this.Text = "Enter name of new profile";
          this.ResumeLayout(false);
          this.PerformLayout();
        }

        public string Profile
        {
          get { return nameBox.Text; }
        }

        public ProfileNameForm()
        {
          InitializeComponent();
          // TextChanged does not fire for the box's initial empty text, so OK is disabled here
          // directly.
          nameButton.Enabled = false;
        }

        private void nameBox_TextChanged(object sender, EventArgs e)
        {
          if (nameBox.TextLength == 0) nameButton.Enabled = false;
          else nameButton.Enabled = true;
        }

        private void nameButton_Click(object sender, EventArgs e)
        {
          DialogResult = DialogResult.OK;
          Close();
        }
    }
}
