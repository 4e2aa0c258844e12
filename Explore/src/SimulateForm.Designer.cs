namespace TaldeRo.RelevanceFeedback
{
    partial class SimulateForm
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
            this.label1 = new System.Windows.Forms.Label();
            this.simulateButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.testUpDown = new System.Windows.Forms.NumericUpDown();
            this.iterationUpDown = new System.Windows.Forms.NumericUpDown();
            this.informativeUpDown = new System.Windows.Forms.NumericUpDown();
            this.bestUpDown = new System.Windows.Forms.NumericUpDown();
            this.rocchioCheckBox = new System.Windows.Forms.CheckBox();
            this.exploreCheckBox = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.exploreThresholdUpDown = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.testUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.iterationUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.informativeUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bestUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.exploreThresholdUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(86, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Tests to perform:";
            // 
            // simulateButton
            // 
            this.simulateButton.Location = new System.Drawing.Point(91, 216);
            this.simulateButton.Name = "simulateButton";
            this.simulateButton.Size = new System.Drawing.Size(75, 23);
            this.simulateButton.TabIndex = 14;
            this.simulateButton.Text = "Simulate";
            this.simulateButton.UseVisualStyleBackColor = true;
            this.simulateButton.Click += new System.EventHandler(this.simulateButton_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 38);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(91, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Iterations per test:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 70);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(107, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Informative list count:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 102);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(76, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Best list count:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 133);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(104, 13);
            this.label5.TabIndex = 9;
            this.label5.Text = "Methods to simulate:";
            // 
            // testUpDown
            // 
            this.testUpDown.Location = new System.Drawing.Point(130, 7);
            this.testUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.testUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.testUpDown.Name = "testUpDown";
            this.testUpDown.Size = new System.Drawing.Size(120, 20);
            this.testUpDown.TabIndex = 2;
            this.testUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // iterationUpDown
            // 
            this.iterationUpDown.Location = new System.Drawing.Point(130, 35);
            this.iterationUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.iterationUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.iterationUpDown.Name = "iterationUpDown";
            this.iterationUpDown.Size = new System.Drawing.Size(120, 20);
            this.iterationUpDown.TabIndex = 4;
            this.iterationUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // informativeUpDown
            // 
            this.informativeUpDown.Location = new System.Drawing.Point(130, 68);
            this.informativeUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.informativeUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.informativeUpDown.Name = "informativeUpDown";
            this.informativeUpDown.Size = new System.Drawing.Size(120, 20);
            this.informativeUpDown.TabIndex = 6;
            this.informativeUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // bestUpDown
            // 
            this.bestUpDown.Location = new System.Drawing.Point(130, 99);
            this.bestUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.bestUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.bestUpDown.Name = "bestUpDown";
            this.bestUpDown.Size = new System.Drawing.Size(120, 20);
            this.bestUpDown.TabIndex = 8;
            this.bestUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // rocchioCheckBox
            // 
            this.rocchioCheckBox.AutoSize = true;
            this.rocchioCheckBox.Location = new System.Drawing.Point(130, 133);
            this.rocchioCheckBox.Name = "rocchioCheckBox";
            this.rocchioCheckBox.Size = new System.Drawing.Size(66, 17);
            this.rocchioCheckBox.TabIndex = 10;
            this.rocchioCheckBox.Text = "Rocchio";
            this.rocchioCheckBox.UseVisualStyleBackColor = true;
            this.rocchioCheckBox.CheckedChanged += new System.EventHandler(this.rocchioCheckBox_CheckedChanged);
            // 
            // exploreCheckBox
            // 
            this.exploreCheckBox.AutoSize = true;
            this.exploreCheckBox.Location = new System.Drawing.Point(130, 156);
            this.exploreCheckBox.Name = "exploreCheckBox";
            this.exploreCheckBox.Size = new System.Drawing.Size(61, 17);
            this.exploreCheckBox.TabIndex = 11;
            this.exploreCheckBox.Text = "Explore";
            this.exploreCheckBox.UseVisualStyleBackColor = true;
            this.exploreCheckBox.CheckedChanged += new System.EventHandler(this.exploreCheckBox_CheckedChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(15, 187);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(95, 13);
            this.label6.TabIndex = 12;
            this.label6.Text = "Explore Threshold:";
            // 
            // exploreThresholdUpDown
            // 
            this.exploreThresholdUpDown.DecimalPlaces = 2;
            this.exploreThresholdUpDown.Increment = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this.exploreThresholdUpDown.Location = new System.Drawing.Point(130, 183);
            this.exploreThresholdUpDown.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.exploreThresholdUpDown.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            131072});
            this.exploreThresholdUpDown.Name = "exploreThresholdUpDown";
            this.exploreThresholdUpDown.Size = new System.Drawing.Size(120, 20);
            this.exploreThresholdUpDown.TabIndex = 13;
            this.exploreThresholdUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // SimulateForm
            // 
            this.AcceptButton = this.simulateButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(270, 247);
            this.Controls.Add(this.exploreThresholdUpDown);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.exploreCheckBox);
            this.Controls.Add(this.rocchioCheckBox);
            this.Controls.Add(this.bestUpDown);
            this.Controls.Add(this.informativeUpDown);
            this.Controls.Add(this.iterationUpDown);
            this.Controls.Add(this.testUpDown);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.simulateButton);
            this.Controls.Add(this.label1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SimulateForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Simulate";
            ((System.ComponentModel.ISupportInitialize)(this.testUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.iterationUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.informativeUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bestUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.exploreThresholdUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button simulateButton;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown testUpDown;
        private System.Windows.Forms.NumericUpDown iterationUpDown;
        private System.Windows.Forms.NumericUpDown informativeUpDown;
        private System.Windows.Forms.NumericUpDown bestUpDown;
        private System.Windows.Forms.CheckBox rocchioCheckBox;
        private System.Windows.Forms.CheckBox exploreCheckBox;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown exploreThresholdUpDown;
    }
}
