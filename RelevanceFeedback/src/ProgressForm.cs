/*
 * Shows a dialog with two labelled progress bars that a background worker updates while the UI
 * thread runs the form. Each public member first checks DialogResult, then hands the control
 * change to ControlHelper.SyncInvoke so it runs on the thread that owns the form, and reports an
 * already disposed form as false. The closed state is shared only through DialogResult: Done sets
 * it from the worker's side, and the Cancel button sets it after the user confirms. A caller
 * creates the form, starts the worker, shows the dialog and has the worker call Done when
 * finished, treating any false return as a signal to stop.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using TaldeRo.RelevanceFeedback.Properties;

namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// Two-bar progress dialog. Once DialogResult is no longer None, after Done or a confirmed
    /// cancel, every public member returns false (GetValue returns 0) without touching controls. A
    /// worker loop can therefore stop as soon as a call fails.
    /// </summary>
    public class ProgressForm : Form
    {
        #region Types

        /// <summary>
        /// FIRST selects the upper label and bar, LAST the lower. Any other value changes nothing,
        /// yet the setters still return true.
        /// </summary>
        public enum ProgressBar { FIRST, LAST };

        #endregion

        #region Private

        /// <summary>
        /// Designer container for non-control components. Nothing in this class adds to it, so it
        /// stays null and Dispose skips it.
        /// </summary>
        private IContainer components = null;

        private Label progressLabel2;
        /// <summary>
        /// Written with its full namespace because inside this class the name ProgressBar means the
        /// nested enum, not the control type.
        /// </summary>
        private System.Windows.Forms.ProgressBar progressBar2;
        private Label progressLabel1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private Button cancelButton;

        #endregion

        #region Constructors

        /// <summary>
        /// InitializeComponent has to run first, since it creates the five controls that the rest
        /// of the constructor resizes and moves.
        /// </summary>
        public ProgressForm(string title)
        {
            InitializeComponent();

            // The title becomes the window caption.
            this.Text = title;

            // Overrides the designer layout. Both bars span x 6 to 306 in a 312-wide client area.
            // Cancel sits at 116 + 80/2 = 156, the horizontal centre, and its bottom edge at 94 +
            // 30 = 124 fits the height of 130.
            progressLabel1.Size = new Size(300, 15);
            progressLabel1.Location = new Point(6, 6);
            progressLabel1.Visible = true;
            progressLabel1.Text = "";

            progressBar1.Size = new Size(300, 20);
            progressBar1.Location = new Point(6, 24);
            progressBar1.Visible = true;
            // With range 0 to 100 and Step 1, a fresh bar needs 100 PerformStep calls to fill. A
            // caller counting N items can call SetMaximum with N so that each step stands for one
            // item.
            progressBar1.Minimum = 0;
            progressBar1.Maximum = 100;
            progressBar1.Step = 1;

            progressLabel2.Size = new Size(300, 15);
            progressLabel2.Location = new Point(6, 50);
            progressLabel2.Visible = true;
            progressLabel2.Text = "";

            progressBar2.Size = new Size(300, 20);
            progressBar2.Location = new Point(6, 70);
            progressBar2.Visible = true;
            progressBar2.Minimum = 0;
            progressBar2.Maximum = 100;
            progressBar2.Step = 1;

            cancelButton.Size = new Size(80, 30);
            cancelButton.Location = new Point(116, 94);
            cancelButton.Visible = true;

            // Replaces the designer's 292 by 266 client area.
            this.ClientSize = new Size(312, 130);

            // Every guard below depends on DialogResult starting as None.
            DialogResult = DialogResult.None;

            // The handle exists from here on, so calls from a worker started before ShowDialog
            // are marshalled to this thread instead of touching the controls from the worker.
            CreateHandle();
        }

        #endregion

        #region Public

        /// <summary>
        /// Only the first call closes the form and returns true; later calls return false.
        /// </summary>
        public bool Done(DialogResult dialogResult)
        {
            // The check runs on the caller's thread before anything is marshalled, so a second
            // Done returns false without reaching the form.
            if (DialogResult != DialogResult.None) return false;

            // An ObjectDisposedException from SyncInvoke is reported as false instead of
            // propagating. The same holds for every member below.
            try
            {
                ControlHelper.SyncInvoke(this, delegate()
                {
                    DialogResult = dialogResult;
                    // Close ends ShowDialog, which then returns the dialogResult set just above to
                    // whoever showed the form.
                    this.Close();
                });
            }
            catch (ObjectDisposedException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Advances the bar by its Step. ProgressBar.PerformStep stops at Maximum, so extra calls
        /// do not overflow.
        /// </summary>
        public bool PerformStep(ProgressBar progressBar)
        {
            // Example: with Value 98, Step 5 and Maximum 100, the bar holds 100 after the call,
            // not 103.
            if (DialogResult != DialogResult.None) return false;

            try
            {
                ControlHelper.SyncInvoke(this, delegate()
                {
                    switch (progressBar)
                    {
                        case ProgressBar.FIRST:
                            progressBar1.PerformStep();
                            break;
                        case ProgressBar.LAST:
                            progressBar2.PerformStep();
                            break;
                    }
                });
            }
            catch (ObjectDisposedException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The text replaces the label's previous text. The labels keep AutoSize from the designer,
        /// so their width follows the text.
        /// </summary>
        public bool SetText(ProgressBar progressBar, string value)
        {
            if (DialogResult != DialogResult.None) return false;

            try
            {
                ControlHelper.SyncInvoke(this, delegate()
                {
                    switch (progressBar)
                    {
                        case ProgressBar.FIRST:
                            this.progressLabel1.Text = value;
                            break;
                        case ProgressBar.LAST:
                            this.progressLabel2.Text = value;
                            break;
                    }
                });
            }
            catch (ObjectDisposedException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The new Step only affects later PerformStep calls on that bar, and Value stays where it
        /// is.
        /// </summary>
        public bool SetStep(ProgressBar progressBar, int value)
        {
            if (DialogResult != DialogResult.None) return false;

            try
            {
                ControlHelper.SyncInvoke(this, delegate()
                {
                    switch (progressBar)
                    {
                        case ProgressBar.FIRST:
                            this.progressBar1.Step = value;
                            break;
                        case ProgressBar.LAST:
                            this.progressBar2.Step = value;
                            break;
                    }
                });
            }
            catch (ObjectDisposedException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ProgressBar rejects a negative Minimum with ArgumentOutOfRangeException, which is not
        /// caught here.
        /// </summary>
        public bool SetMinimum(ProgressBar progressBar, int value)
        {
            if (DialogResult != DialogResult.None) return false;

            try
            {
                ControlHelper.SyncInvoke(this, delegate()
                {
                    switch (progressBar)
                    {
                        case ProgressBar.FIRST:
                            // Raising Minimum above the current Value or Maximum makes the control
                            // raise those as well. Example: range 0 to 100 with Value 30, then
                            // SetMinimum 50, leaves Value at 50.
                            this.progressBar1.Minimum = value;
                            break;
                        case ProgressBar.LAST:
                            this.progressBar2.Minimum = value;
                            break;
                    }
                });
            }
            catch (ObjectDisposedException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ProgressBar rejects a negative Maximum with ArgumentOutOfRangeException, which is not
        /// caught here.
        /// </summary>
        public bool SetMaximum(ProgressBar progressBar, int value)
        {
            if (DialogResult != DialogResult.None) return false;

            try
            {
                ControlHelper.SyncInvoke(this, delegate()
                {
                    switch (progressBar)
                    {
                        case ProgressBar.FIRST:
                            // Lowering Maximum below Value or Minimum pulls those down too.
                            // Example: Value 80, then SetMaximum 60, leaves Value at 60.
                            this.progressBar1.Maximum = value;
                            break;
                        case ProgressBar.LAST:
                            this.progressBar2.Maximum = value;
                            break;
                    }
                });
            }
            catch (ObjectDisposedException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns 0 when the dialog is closed or disposed, which a caller cannot tell apart from a
        /// real value of 0.
        /// </summary>
        public int GetValue(ProgressBar progressBar)
        {
            // Checked before marshalling, like the setters, so a closed dialog yields 0 without a
            // cross-thread call.
            if (DialogResult != DialogResult.None) return 0;

            // Stays 0 when the enum value matches neither case or the form is disposed, because
            // the delegate then never writes it.
            int value = 0;

            try
            {
                // The delegate writes the captured local, and that write is what this method
                // returns.
                ControlHelper.SyncInvoke(this, delegate()
                {
                    switch (progressBar)
                    {
                        case ProgressBar.FIRST:
                            value = this.progressBar1.Value;
                            break;
                        case ProgressBar.LAST:
                            value = this.progressBar2.Value;
                            break;
                    }
                });
            }
            catch (ObjectDisposedException) { }

            return value;
        }

        /// <summary>
        /// value must lie within Minimum..Maximum. ProgressBar throws ArgumentOutOfRangeException
        /// otherwise, and that is not caught here.
        /// </summary>
        public bool SetValue(ProgressBar progressBar, int value)
        {
            if (DialogResult != DialogResult.None) return false;

            try
            {
                ControlHelper.SyncInvoke(this, delegate()
                {
                    switch (progressBar)
                    {
                        case ProgressBar.FIRST:
                            // Example: with range 0 to 100, a value of 150 throws instead of being
                            // clamped, unlike PerformStep.
                            this.progressBar1.Value = value;
                            break;
                        case ProgressBar.LAST:
                            this.progressBar2.Value = value;
                            break;
                    }
                });
            }
            catch (ObjectDisposedException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Moves the bar back to its Minimum, which is not necessarily 0.
        /// </summary>
        public bool Reset(ProgressBar progressBar)
        {
            if (DialogResult != DialogResult.None) return false;

            try
            {
                ControlHelper.SyncInvoke(this, delegate()
                {
                    switch (progressBar)
                    {
                        case ProgressBar.FIRST:
                            // Minimum always lies inside the range, so this assignment cannot
                            // throw the way SetValue can.
                            this.progressBar1.Value = this.progressBar1.Minimum;
                            break;
                        case ProgressBar.LAST:
                            this.progressBar2.Value = this.progressBar2.Minimum;
                            break;
                    }
                });
            }
            catch (ObjectDisposedException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// This takes a bar argument, so it is an overload. The parameterless Refresh inherited
        /// from Control still repaints the whole form.
        /// </summary>
        public bool Refresh(ProgressBar progressBar)
        {
            if (DialogResult != DialogResult.None) return false;

            try
            {
                ControlHelper.SyncInvoke(this, delegate()
                {
                    switch (progressBar)
                    {
                        case ProgressBar.FIRST:
                            // Control.Refresh invalidates the bar and repaints it at once rather
                            // than waiting for the next paint message.
                            this.progressBar1.Refresh();
                            break;
                        case ProgressBar.LAST:
                            this.progressBar2.Refresh();
                            break;
                    }
                });
            }
            catch (ObjectDisposedException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// In Marquee style the bar animates on its own and ignores Value and Step.
        /// </summary>
        public bool SetStyle(ProgressBar progressBar, ProgressBarStyle progressStyle)
        {
            if (DialogResult != DialogResult.None) return false;

            try
            {
                ControlHelper.SyncInvoke(this, delegate()
                {
                    switch (progressBar)
                    {
                        case ProgressBar.FIRST:
                            this.progressBar1.Style = progressStyle;
                            break;
                        case ProgressBar.LAST:
                            this.progressBar2.Style = progressStyle;
                            break;
                    }
                });
            }
            catch (ObjectDisposedException)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Only a Yes sets Cancel, unless Done closed the dialog while the question was open. From
        /// then on every public member returns false, which lets the worker notice the
        /// cancellation.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            // The confirmation box is owned by this form, so it appears over the dialog. The
            // DialogResult test runs only after the box is answered.
            if (MessageBox.Show(this, "Are you sure you want to cancel?", "Confirm cancellation", MessageBoxButtons.YesNo) == DialogResult.Yes && DialogResult == DialogResult.None)
            {
                // Setting Cancel before Close makes ShowDialog return Cancel to its caller.
                DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // The container is released only when disposing. The controls themselves are disposed
            // by the base Form through its Controls collection.
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        #endregion

        #region InitializeComponent

        /// <summary>
        /// Designer values. The constructor then overrides every size and location set here and the
        /// client size, so only the remaining settings take effect, such as the colour, fixed
        /// border, icon, tab order, centred start position and the Click wiring of the Cancel
        /// button.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressForm));
            this.progressLabel2 = new System.Windows.Forms.Label();
            this.progressBar2 = new System.Windows.Forms.ProgressBar();
            this.progressLabel1 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // progressLabel2
            // 
            this.progressLabel2.AutoSize = true;
            this.progressLabel2.Location = new System.Drawing.Point(21, 53);
            this.progressLabel2.Name = "progressLabel2";
            this.progressLabel2.Size = new System.Drawing.Size(53, 13);
            this.progressLabel2.TabIndex = 25;
            this.progressLabel2.Text = "progress2";
            // 
            // progressBar2
            // 
            this.progressBar2.Location = new System.Drawing.Point(23, 79);
            this.progressBar2.Name = "progressBar2";
            this.progressBar2.Size = new System.Drawing.Size(100, 23);
            this.progressBar2.TabIndex = 24;
            // 
            // progressLabel1
            // 
            this.progressLabel1.AutoSize = true;
            this.progressLabel1.Location = new System.Drawing.Point(21, 20);
            this.progressLabel1.Name = "progressLabel1";
            this.progressLabel1.Size = new System.Drawing.Size(53, 13);
            this.progressLabel1.TabIndex = 23;
            this.progressLabel1.Text = "progress1";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(23, 46);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(100, 23);
            this.progressBar1.TabIndex = 22;
            // 
            // cancelButton
            // 
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(126, 140);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 26;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // ProgressForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.LightSteelBlue;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.progressLabel2);
            this.Controls.Add(this.progressBar2);
            this.Controls.Add(this.progressLabel1);
            this.Controls.Add(this.progressBar1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ProgressForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
