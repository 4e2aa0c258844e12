/*
 * Modal settings dialog that collects an image folder and feature-extraction parameters. The
 * constructor runs the designer setup, then moves the controls into a compact layout, fills the
 * size boxes from the int arrays and computes the first block-count range before wiring the change
 * handlers. Browse must succeed before OK is enabled. OK then scans the folder for image files,
 * and only if some are found copies the control values into fields and closes with
 * DialogResult.OK. Callers read the results through the read-only properties after ShowDialog
 * returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// Specialized image form for KLT and MPEG-7
    /// </summary>
    public class KMForm : Form
    {
        /// <summary>
        /// Owns toolTip, which InitializeComponent creates with this container, so Dispose releases
        /// it along with the form.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Button browseButton;
        private TextBox browseBox;
        private Label vectorLabel;
        private FolderBrowserDialog browseDialog;
        private NumericUpDown vectorUpDown;
        private Button okButton;
        private Button cancelButton;
        private ToolTip toolTip;
        private Label imageFormatLabel;
        private RadioButton imageFormatRGB;
        private RadioButton imageFormatGrayscale;
        private Label blockSizeLabel;
        private Label blockSizeLabel2;
        private NumericUpDown blockCountUpDown;
        private Label blockCountLabel;
        private ComboBox blockSizeBox;
        private ComboBox imageSizeBox;
        private Label imageSizeLabel2;
        private Label imageSizeLabel;
        private ComboBox thumbnailSizeBox;
        private Label thumbnailSizeLabel2;
        private Label thumbnailSizeLabel;

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KMForm));
            this.browseButton = new System.Windows.Forms.Button();
            this.browseBox = new System.Windows.Forms.TextBox();
            this.browseDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.imageFormatLabel = new System.Windows.Forms.Label();
            this.imageFormatRGB = new System.Windows.Forms.RadioButton();
            this.imageFormatGrayscale = new System.Windows.Forms.RadioButton();
            this.blockSizeLabel = new System.Windows.Forms.Label();
            this.blockSizeLabel2 = new System.Windows.Forms.Label();
            this.blockCountUpDown = new System.Windows.Forms.NumericUpDown();
            this.blockCountLabel = new System.Windows.Forms.Label();
            this.blockSizeBox = new System.Windows.Forms.ComboBox();
            this.vectorLabel = new System.Windows.Forms.Label();
            this.vectorUpDown = new System.Windows.Forms.NumericUpDown();
            this.imageSizeBox = new System.Windows.Forms.ComboBox();
            this.imageSizeLabel2 = new System.Windows.Forms.Label();
            this.imageSizeLabel = new System.Windows.Forms.Label();
            this.thumbnailSizeBox = new System.Windows.Forms.ComboBox();
            this.thumbnailSizeLabel2 = new System.Windows.Forms.Label();
            this.thumbnailSizeLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.blockCountUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.vectorUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // browseButton
            // 
            this.browseButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.browseButton.Location = new System.Drawing.Point(34, 31);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(75, 23);
            this.browseButton.TabIndex = 0;
            this.browseButton.Text = "Browse";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // browseBox
            // 
            this.browseBox.BackColor = System.Drawing.SystemColors.Control;
            this.browseBox.Location = new System.Drawing.Point(115, 33);
            this.browseBox.Name = "browseBox";
            this.browseBox.ReadOnly = true;
            this.browseBox.Size = new System.Drawing.Size(100, 20);
            this.browseBox.TabIndex = 1;
            // 
            // okButton
            // 
            this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(143, 323);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 17;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(225, 323);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 22;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // imageFormatLabel
            // 
            this.imageFormatLabel.AutoSize = true;
            this.imageFormatLabel.Location = new System.Drawing.Point(22, 67);
            this.imageFormatLabel.Name = "imageFormatLabel";
            this.imageFormatLabel.Size = new System.Drawing.Size(74, 13);
            this.imageFormatLabel.TabIndex = 2;
            this.imageFormatLabel.Text = "Image Format:";
            // 
            // imageFormatRGB
            // 
            this.imageFormatRGB.AutoSize = true;
            this.imageFormatRGB.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.imageFormatRGB.Location = new System.Drawing.Point(128, 67);
            this.imageFormatRGB.Name = "imageFormatRGB";
            this.imageFormatRGB.Size = new System.Drawing.Size(54, 18);
            this.imageFormatRGB.TabIndex = 3;
            this.imageFormatRGB.TabStop = true;
            this.imageFormatRGB.Text = "RGB";
            this.imageFormatRGB.UseVisualStyleBackColor = true;
            // 
            // imageFormatGrayscale
            // 
            this.imageFormatGrayscale.AutoSize = true;
            this.imageFormatGrayscale.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.imageFormatGrayscale.Location = new System.Drawing.Point(128, 90);
            this.imageFormatGrayscale.Name = "imageFormatGrayscale";
            this.imageFormatGrayscale.Size = new System.Drawing.Size(78, 18);
            this.imageFormatGrayscale.TabIndex = 4;
            this.imageFormatGrayscale.TabStop = true;
            this.imageFormatGrayscale.Text = "Grayscale";
            this.imageFormatGrayscale.UseVisualStyleBackColor = true;
            // 
            // blockSizeLabel
            // 
            this.blockSizeLabel.AutoSize = true;
            this.blockSizeLabel.Location = new System.Drawing.Point(20, 187);
            this.blockSizeLabel.Name = "blockSizeLabel";
            this.blockSizeLabel.Size = new System.Drawing.Size(60, 13);
            this.blockSizeLabel.TabIndex = 28;
            this.blockSizeLabel.Text = "Block Size:";
            // 
            // blockSizeLabel2
            // 
            this.blockSizeLabel2.AutoSize = true;
            this.blockSizeLabel2.Location = new System.Drawing.Point(194, 187);
            this.blockSizeLabel2.Name = "blockSizeLabel2";
            this.blockSizeLabel2.Size = new System.Drawing.Size(33, 13);
            this.blockSizeLabel2.TabIndex = 36;
            this.blockSizeLabel2.Text = "pixels";
            // 
            // blockCountUpDown
            // 
            this.blockCountUpDown.Location = new System.Drawing.Point(127, 211);
            this.blockCountUpDown.Maximum = new decimal(new int[] {
            1024,
            0,
            0,
            0});
            this.blockCountUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.blockCountUpDown.Name = "blockCountUpDown";
            this.blockCountUpDown.Size = new System.Drawing.Size(43, 20);
            this.blockCountUpDown.TabIndex = 39;
            this.blockCountUpDown.Value = new decimal(new int[] {
            256,
            0,
            0,
            0});
            // 
            // blockCountLabel
            // 
            this.blockCountLabel.AutoSize = true;
            this.blockCountLabel.Location = new System.Drawing.Point(28, 213);
            this.blockCountLabel.Name = "blockCountLabel";
            this.blockCountLabel.Size = new System.Drawing.Size(68, 13);
            this.blockCountLabel.TabIndex = 38;
            this.blockCountLabel.Text = "Block Count:";
            // 
            // blockSizeBox
            // 
            this.blockSizeBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.blockSizeBox.FormattingEnabled = true;
            this.blockSizeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.blockSizeBox.Location = new System.Drawing.Point(127, 185);
            this.blockSizeBox.MaxDropDownItems = 100;
            this.blockSizeBox.Name = "blockSizeBox";
            this.blockSizeBox.Size = new System.Drawing.Size(60, 21);
            this.blockSizeBox.TabIndex = 40;
            // 
            // vectorLabel
            // 
            this.vectorLabel.AutoSize = true;
            this.vectorLabel.Location = new System.Drawing.Point(26, 294);
            this.vectorLabel.Name = "vectorLabel";
            this.vectorLabel.Size = new System.Drawing.Size(72, 13);
            this.vectorLabel.TabIndex = 10;
            this.vectorLabel.Text = "Vector Count:";
            // 
            // vectorUpDown
            // 
            this.vectorUpDown.Location = new System.Drawing.Point(143, 287);
            this.vectorUpDown.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
            this.vectorUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.vectorUpDown.Name = "vectorUpDown";
            this.vectorUpDown.Size = new System.Drawing.Size(43, 20);
            this.vectorUpDown.TabIndex = 15;
            this.vectorUpDown.Value = new decimal(new int[] {
            200,
            0,
            0,
            0});
            // 
            // imageSizeBox
            // 
            this.imageSizeBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.imageSizeBox.FormattingEnabled = true;
            this.imageSizeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.imageSizeBox.Location = new System.Drawing.Point(128, 122);
            this.imageSizeBox.MaxDropDownItems = 100;
            this.imageSizeBox.Name = "imageSizeBox";
            this.imageSizeBox.Size = new System.Drawing.Size(60, 21);
            this.imageSizeBox.TabIndex = 43;
            // 
            // imageSizeLabel2
            // 
            this.imageSizeLabel2.AutoSize = true;
            this.imageSizeLabel2.Location = new System.Drawing.Point(195, 124);
            this.imageSizeLabel2.Name = "imageSizeLabel2";
            this.imageSizeLabel2.Size = new System.Drawing.Size(33, 13);
            this.imageSizeLabel2.TabIndex = 42;
            this.imageSizeLabel2.Text = "pixels";
            // 
            // imageSizeLabel
            // 
            this.imageSizeLabel.AutoSize = true;
            this.imageSizeLabel.Location = new System.Drawing.Point(21, 124);
            this.imageSizeLabel.Name = "imageSizeLabel";
            this.imageSizeLabel.Size = new System.Drawing.Size(62, 13);
            this.imageSizeLabel.TabIndex = 41;
            this.imageSizeLabel.Text = "Image Size:";
            // 
            // thumbnailSizeBox
            // 
            this.thumbnailSizeBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.thumbnailSizeBox.FormattingEnabled = true;
            this.thumbnailSizeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.thumbnailSizeBox.Location = new System.Drawing.Point(128, 152);
            this.thumbnailSizeBox.MaxDropDownItems = 100;
            this.thumbnailSizeBox.Name = "thumbnailSizeBox";
            this.thumbnailSizeBox.Size = new System.Drawing.Size(60, 21);
            this.thumbnailSizeBox.TabIndex = 47;
            // 
            // thumbnailSizeLabel2
            // 
            this.thumbnailSizeLabel2.AutoSize = true;
            this.thumbnailSizeLabel2.Location = new System.Drawing.Point(195, 160);
            this.thumbnailSizeLabel2.Name = "thumbnailSizeLabel2";
            this.thumbnailSizeLabel2.Size = new System.Drawing.Size(33, 13);
            this.thumbnailSizeLabel2.TabIndex = 46;
            this.thumbnailSizeLabel2.Text = "pixels";
            // 
            // thumbnailSizeLabel
            // 
            this.thumbnailSizeLabel.AutoSize = true;
            this.thumbnailSizeLabel.Location = new System.Drawing.Point(26, 155);
            this.thumbnailSizeLabel.Name = "thumbnailSizeLabel";
            this.thumbnailSizeLabel.Size = new System.Drawing.Size(82, 13);
            this.thumbnailSizeLabel.TabIndex = 45;
            this.thumbnailSizeLabel.Text = "Representation Size:";
            // 
            // KMForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.LightSteelBlue;
            this.ClientSize = new System.Drawing.Size(388, 358);
            this.Controls.Add(this.thumbnailSizeBox);
            this.Controls.Add(this.thumbnailSizeLabel2);
            this.Controls.Add(this.thumbnailSizeLabel);
            this.Controls.Add(this.imageSizeBox);
            this.Controls.Add(this.imageSizeLabel2);
            this.Controls.Add(this.imageSizeLabel);
            this.Controls.Add(this.blockSizeBox);
            this.Controls.Add(this.blockCountUpDown);
            this.Controls.Add(this.blockCountLabel);
            this.Controls.Add(this.blockSizeLabel2);
            this.Controls.Add(this.blockSizeLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.vectorUpDown);
            this.Controls.Add(this.vectorLabel);
            this.Controls.Add(this.imageFormatGrayscale);
            this.Controls.Add(this.imageFormatRGB);
            this.Controls.Add(this.imageFormatLabel);
            this.Controls.Add(this.browseBox);
            this.Controls.Add(this.browseButton);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "KMForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "KLT and MPEG-7 settings";
            ((System.ComponentModel.ISupportInitialize)(this.blockCountUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.vectorUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// These results are filled in only when OK succeeds, and read back through the properties
        /// after the dialog closes.
        /// </summary>
        private string m_folder;
        /// <summary>
        /// Full paths as returned by the directory search, in its order and with their original
        /// case; only the copy used for the extension test is lowercased.
        /// </summary>
        private List<string> m_imageList;
        private PixelType m_pixelFormat;
        private int m_imageSize;
        private int m_blockSize;
        private int m_blockCount;
        private int m_thumbnailSize;
        private int m_vectorCount;

        /// <summary>
        /// Every offered size is square; each combo box shows these arrays in order, so a selected
        /// index maps directly to a size here.
        /// </summary>
        private int[] m_imageSizes = new int[] { 128, 256, 512, 1024, 2048 };
        private int[] m_thumbnailSizes = new int[] { 8, 16, 32, 48, 64, 96, 128, 160, 192, 224, 256 };
        /// <summary>
        /// Only one block size is offered, so the block box is disabled and always points at index
        /// 0.
        /// </summary>
        private int[] m_blockSizes = new int[] { 128 };

        /// <summary>
        /// Create a new KMForm
        /// </summary>
        public KMForm(string folder)
        {
            // The designer layout is replaced below with a compact one; the final client size is
            // set further down.
            InitializeComponent();

            // Only sets where the folder dialog starts; browseBox stays empty and OK stays
            // disabled, so the passed folder is not accepted until the user confirms a folder
            // through Browse.
            this.browseDialog.SelectedPath = folder;

            this.browseButton.Size = new Size(80, 30);
            this.browseButton.Location = new Point(6, 6);

            this.browseBox.Size = new Size(250, 20);
            this.browseBox.Location = new Point(90, 11);

            this.imageFormatLabel.Size = new Size(80, 15);
            this.imageFormatLabel.Location = new Point(6, 43);
            this.imageFormatRGB.Size = new Size(50, 20);
            this.imageFormatRGB.Location = new Point(120, 43);
            this.imageFormatRGB.Checked = false;
            this.imageFormatGrayscale.Size = new Size(80, 20);
            this.imageFormatGrayscale.Location = new Point(180, 43);
            // Grayscale is the default; both buttons share the form as parent, so checking one
            // clears the other.
            this.imageFormatGrayscale.Checked = true;

            this.imageSizeLabel.Size = new Size(80, 15);
            this.imageSizeLabel.Location = new Point(6, 68);
            this.imageSizeBox.Size = new Size(80, 20);
            this.imageSizeBox.Location = new Point(120, 65);
            this.imageSizeLabel2.Size = new Size(50, 15);
            this.imageSizeLabel2.Location = new Point(200, 68);

            this.thumbnailSizeLabel.Size = new Size(80, 15);
            this.thumbnailSizeLabel.Location = new Point(6, 93);
            this.thumbnailSizeBox.Size = new Size(80, 20);
            this.thumbnailSizeBox.Location = new Point(120, 90);
            this.thumbnailSizeLabel2.Size = new Size(50, 15);
            this.thumbnailSizeLabel2.Location = new Point(200, 93);

            this.blockSizeLabel.Size = new Size(80, 15);
            this.blockSizeLabel.Location = new Point(6, 118);
            this.blockSizeBox.Size = new Size(80, 20);
            this.blockSizeBox.Location = new Point(120, 115);
            this.blockSizeLabel2.Size = new Size(50, 15);
            this.blockSizeLabel2.Location = new Point(200, 118);

            this.blockCountLabel.Size = new Size(80, 15);
            this.blockCountLabel.Location = new Point(6, 143);
            this.blockCountUpDown.Size = new Size(80, 20);
            this.blockCountUpDown.Location = new Point(120, 140);

            this.vectorLabel.Size = new Size(80, 15);
            this.vectorLabel.Location = new Point(6, 168);
            this.vectorUpDown.Size = new Size(80, 25);
            this.vectorUpDown.Location = new Point(120, 165);
            // Reapplies the default of 200 within the 1 to 65536 range that the designer set.
            this.vectorUpDown.Value = (Decimal)(200);

            this.okButton.Size = new Size(80, 30);
            this.okButton.Location = new Point(95, 190);
            // OK stays disabled until a folder has been picked through Browse.
            this.okButton.Enabled = false;
            this.cancelButton.Size = new Size(80, 30);
            this.cancelButton.Location = new Point(181, 190);

            foreach (int integer in m_imageSizes)
            {
                this.imageSizeBox.Items.Add(integer + "x" + integer);
            }
            // Index 0 is the 128x128 entry, the smallest image size.
            this.imageSizeBox.SelectedIndex = 0;

            foreach (int integer in m_thumbnailSizes)
            {
                this.thumbnailSizeBox.Items.Add(integer + "x" + integer);
            }
            // Index 5 selects a 96x96 thumbnail by default.
            this.thumbnailSizeBox.SelectedIndex = 5;

            foreach (int integer in m_blockSizes)
            {
                this.blockSizeBox.Items.Add(integer + "x" + integer);
            }
            this.blockSizeBox.SelectedIndex = 0;
            this.blockSizeBox.Enabled = false;

            int blocksInImage;

            // At start both boxes are at index 0, giving a 128 image and a 128 block, so exactly
            // one block fits.
            if (m_imageSizes[this.imageSizeBox.SelectedIndex] == m_blockSizes[this.blockSizeBox.SelectedIndex])
            {
                blocksInImage = 1;
            }
            else
            {
                blocksInImage = m_imageSizes[this.imageSizeBox.SelectedIndex] - m_blockSizes[this.blockSizeBox.SelectedIndex] - 1;
                blocksInImage *= blocksInImage;
            }
            // Traced with the start values: blocksInImage is 1, so the range becomes 1 to 1 and
            // the value below becomes 1.
            this.blockCountUpDown.Minimum = 1;
            this.blockCountUpDown.Maximum = blocksInImage;
            // The default block count is 100, lowered to the maximum when fewer blocks fit.
            this.blockCountUpDown.Value = (100 < blocksInImage ? 100 : blocksInImage);

            // Handlers are attached only after the initial selections, so setting up the boxes
            // does not trigger a recount.
            this.imageSizeBox.SelectedIndexChanged += new EventHandler(imageSizeBox_SelectedIndexChanged);
            this.blockSizeBox.SelectedIndexChanged += new EventHandler(blockSizeBox_SelectedIndexChanged);

            // Sized to end just below the OK and Cancel row, which sits at y 190 with a height of
            // 30.
            this.ClientSize = new Size(356, 225);

            toolTip.SetToolTip(browseButton, "Click to navigate to a folder containing images");
            toolTip.SetToolTip(imageFormatRGB, "Apply feature extraction in RGB");
            toolTip.SetToolTip(imageFormatGrayscale, "Apply feature extraction in grayscale");
            toolTip.SetToolTip(blockSizeBox, "Set the size of the image blocks used for feature extraction");
            toolTip.SetToolTip(blockCountUpDown, "Set the amount of image blocks to create");
            toolTip.SetToolTip(thumbnailSizeBox, "Set the size of the thumbnail of each image");
            toolTip.SetToolTip(vectorUpDown, "Set the amount of vectors to retain");
        }

        /// <summary>
        /// If the dialog closes without a successful OK, these properties return defaults: null for
        /// Folder and ImageList and zero for the int values.
        /// </summary>
        public string Folder
        {
            get { return m_folder; }
        }

        public List<string> ImageList
        {
            get { return m_imageList; }
        }

        public PixelType PixelFormat
        {
            get { return m_pixelFormat; }
        }

        public int ImageSize
        {
            get { return m_imageSize; }
        }

        public int BlockSize
        {
            get { return m_blockSize; }
        }

        public int BlockCount
        {
            get { return m_blockCount; }
        }

        public int ThumbnailSize
        {
            get { return m_thumbnailSize; }
        }

        public int VectorCount
        {
            get { return m_vectorCount; }
        }

        /// <summary>
        /// A folder chosen here is required before OK is enabled.
        /// </summary>
        private void browseButton_Click(object sender, EventArgs e)
        {
            // A cancelled folder dialog leaves browseBox and the OK state as they were.
            if (browseDialog.ShowDialog() == DialogResult.OK)
            {
                browseBox.Text = browseDialog.SelectedPath;
                okButton.Enabled = true;
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // The folder and a fresh list are stored before validation, so a folder with no images
            // still leaves both set, with the list empty, while the dialog stays open.
            m_folder = browseDialog.SelectedPath;

            m_imageList = new List<string>();
            // Searches subfolders recursively. browseBox holds the path picked in the dialog, the
            // same one stored in m_folder.
            string[] files = DirectoryHelper.GetFiles(browseBox.Text);
            foreach (string file in files)
            {
                // The extension test ignores case, so .JPG is accepted as well.
                string lowerFile = file.ToLowerInvariant();
                // The accepted extensions are bmp, jpg, jpeg, png, tif and tiff; for example
                // photo.JPEG passes because its lowered form ends in .jpeg.
                if (lowerFile.EndsWith(".bmp") ||
                    lowerFile.EndsWith(".jpg") ||
                    lowerFile.EndsWith(".jpeg") ||
                    lowerFile.EndsWith(".png") ||
                    lowerFile.EndsWith(".tif") ||
                    lowerFile.EndsWith(".tiff"))
                {
                    m_imageList.Add(file);
                }
            }

            // With no images found, OK is disabled again so the user must browse to another folder
            // before retrying.
            if (m_imageList.Count == 0)
            {
                MessageBox.Show("No supported image formats found in specified directory.\nSupported image formats are: BMP, JPG, PNG and TIFF", "No images found", MessageBoxButtons.OK);
                okButton.Enabled = false;
                return;
            }

            // Only a checked RGB button gives RGB; any other state falls through to grayscale.
            if (imageFormatRGB.Checked)
            {
                m_pixelFormat = new PixelType(PixelType.ColorSpace.RGB);
            }
            else
            {
                m_pixelFormat = new PixelType(PixelType.ColorSpace.GRAYSCALE);
            }

            // Both boxes are drop-down lists filled in array order and given a selection in the
            // constructor, so each index maps straight back into its array; for example image
            // index 2 gives 512.
            m_imageSize = m_imageSizes[imageSizeBox.SelectedIndex];
            m_thumbnailSize = m_thumbnailSizes[thumbnailSizeBox.SelectedIndex];
            m_blockSize = m_blockSizes[blockSizeBox.SelectedIndex];
            // The decimal values fit in int because the ranges stay small: at most 65536 vectors,
            // and at most 1921 * 1921 = 3690241 blocks for a 2048 image with a 128 block.
            m_blockCount = (int)blockCountUpDown.Value;
            m_vectorCount = (int)vectorUpDown.Value;

            // The OK result tells the caller of ShowDialog that the properties now hold the chosen
            // settings.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Keeps the block size no larger than the image and limits the block count to the number
        /// of block positions that fit.
        /// </summary>
        private void imageSizeBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The block index starts at the current selection and may only be lowered below.
            int blockSizeIndex = this.blockSizeBox.SelectedIndex;
            int imageSizeIndex = this.imageSizeBox.SelectedIndex;

            // Walk down to the largest block that fits the image; index 0 is the fallback even if
            // that block does not fit.
            for (; blockSizeIndex > 0; blockSizeIndex--)
            {
                if (m_imageSizes[imageSizeIndex] >= m_blockSizes[blockSizeIndex])
                {
                    break;
                }
            }

            // Only a lowered index is written back; a block that already fits stays selected.
            if (blockSizeIndex < this.blockSizeBox.SelectedIndex)
            {
                // The handler is detached while the index changes so the change does not re-enter
                // the recount.
                this.blockSizeBox.SelectedIndexChanged -= new EventHandler(blockSizeBox_SelectedIndexChanged);
                this.blockSizeBox.SelectedIndex = blockSizeIndex;
                this.blockSizeBox.SelectedIndexChanged += new EventHandler(blockSizeBox_SelectedIndexChanged);
            }

            int blocksInImage;

            // A block equal to the image fits in exactly one position, which matches the formula
            // below: a 128 image with the 128 block gives 1 * 1 = 1.
            if (m_imageSizes[imageSizeIndex] == m_blockSizes[blockSizeIndex])
            {
                blocksInImage = 1;
            }
            else
            {
                // Block positions at a one-pixel step, squared for two dimensions. For example, a
                // 256 image with a 128 block gives 129 * 129 = 16641.
                blocksInImage = m_imageSizes[imageSizeIndex] - m_blockSizes[blockSizeIndex] + 1;
                blocksInImage *= blocksInImage;
            }
            // The value is clamped before the maximum is lowered so it never sits outside the
            // allowed range.
            if (this.blockCountUpDown.Value > blocksInImage)
            {
                this.blockCountUpDown.Value = blocksInImage;
            }
            // A smaller image lowers both the value and the maximum; for example a count of 100
            // stays at 100 for a 256 image but drops to 1 when 128 is chosen again, while a larger
            // image only raises the maximum.
            this.blockCountUpDown.Maximum = blocksInImage;
        }

        /// <summary>
        /// Same recount as for an image size change, run when the block size itself changes.
        /// </summary>
        private void blockSizeBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Uses the same fit rule and position count as imageSizeBox_SelectedIndexChanged, so a
            // change to one copy needs the same change in the other.
            int blockSizeIndex = this.blockSizeBox.SelectedIndex;
            int imageSizeIndex = this.imageSizeBox.SelectedIndex;

            for (; blockSizeIndex > 0; blockSizeIndex--)
            {
                if (m_imageSizes[imageSizeIndex] >= m_blockSizes[blockSizeIndex])
                {
                    break;
                }
            }

            if (blockSizeIndex < this.blockSizeBox.SelectedIndex)
            {
                // Detaching here keeps the assignment below from calling this same handler again
                // while it is still running.
                this.blockSizeBox.SelectedIndexChanged -= new EventHandler(blockSizeBox_SelectedIndexChanged);
                this.blockSizeBox.SelectedIndex = blockSizeIndex;
                this.blockSizeBox.SelectedIndexChanged += new EventHandler(blockSizeBox_SelectedIndexChanged);
            }

            int blocksInImage;

            if (m_imageSizes[imageSizeIndex] == m_blockSizes[blockSizeIndex])
            {
                blocksInImage = 1;
            }
            else
            {
                blocksInImage = m_imageSizes[imageSizeIndex] - m_blockSizes[blockSizeIndex] + 1;
                blocksInImage *= blocksInImage;
            }
            if (this.blockCountUpDown.Value > blocksInImage)
            {
                this.blockCountUpDown.Value = blocksInImage;
            }
            this.blockCountUpDown.Maximum = blocksInImage;
        }
    }
}
