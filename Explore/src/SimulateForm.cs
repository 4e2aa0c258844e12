/*
 * Collects simulation settings in a dialog: counts of tests, iterations, informative and best
 * items, which methods to run and an explore threshold, read by callers through properties
 * converted from the controls. Pressing Simulate closes the dialog with DialogResult.OK. The
 * checkbox handlers keep Simulate enabled only while at least one method is checked, and the
 * threshold editable only while Explore is checked.
 */
using System;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{
    public partial class SimulateForm : Form
    {
        public SimulateForm()
        {
            InitializeComponent();

            // These values replace the designer's; each must lie within the control's Minimum and
            // Maximum, or NumericUpDown throws ArgumentOutOfRangeException.
            testUpDown.Value = 100;
            iterationUpDown.Value = 20;
            informativeUpDown.Value = 40;
            bestUpDown.Value = 120;
            rocchioCheckBox.Checked = false;
            // Checking Explore from its unchecked default fires its handler, which enables the
            // threshold box and the button; setting Rocchio to its current false value raises no
            // event.
            exploreCheckBox.Checked = true;
            exploreThresholdUpDown.Value = 0.7M;
        }

        public int TestMax
        {
            get
            {
                return (int)testUpDown.Value;
            }
        }

        public int IterationMax
        {
            get
            {
                return (int)iterationUpDown.Value;
            }
        }

        public int InformativeCount
        {
            get
            {
                return (int)informativeUpDown.Value;
            }
        }

        public int BestCount
        {
            get
            {
                return (int)bestUpDown.Value;
            }
        }

        public bool Rocchio
        {
            get
            {
                return rocchioCheckBox.Checked;
            }
        }

        public bool Explore
        {
            get
            {
                return exploreCheckBox.Checked;
            }
        }

        public double ExploreThreshold
        {
            get
            {
                return (double)exploreThresholdUpDown.Value;
            }
        }

        private void simulateButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Disables Simulate only when both methods are unchecked.
        /// </summary>
        private void rocchioCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (rocchioCheckBox.Checked || exploreCheckBox.Checked)
            {
                simulateButton.Enabled = true;
            }
            else
            {
                simulateButton.Enabled = false;
            }
        }

        private void exploreCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (exploreCheckBox.Checked)
            {
                exploreThresholdUpDown.Enabled = true;
                simulateButton.Enabled = true;
            }
            else
            {
                exploreThresholdUpDown.Enabled = false;
                if(rocchioCheckBox.Checked )
                {
                    simulateButton.Enabled = true;
                }
                else
                {
                    simulateButton.Enabled = false;
                }
            }
        }
    }
}
