/*
 * A modal settings dialog that gathers the inputs for a feature-extraction run: a folder of
 * images, grayscale or RGB pixels, an image size, a representation size, a block size, a block
 * count and a vector count. The constructor lays out the controls, fills the three size lists from
 * the size arrays and bounds the block count. After that, the two size lists run the same handler
 * logic, which keeps the block size no larger than the image size and the block count within the
 * number of block positions. The result properties are assigned only when OK finds images, so
 * callers should read them only after ShowDialog returns DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{
	public class KLTForm: Form
	{
		public KLTForm(string folder)
		{
			// InitializeComponent must run first because it creates every control that the rest of
			// the constructor sizes, fills and hooks up; the sizes and positions below override
			// the ones it set.
			InitializeComponent();

			// Set current image selection directory as default
			browseDialog.SelectedPath = folder;
			
			// Onscreen graphical interface
			browseButton.Size = new System.Drawing.Size(80, 30);
			browseButton.Location = new System.Drawing.Point(6, 6);
			browseBox.Size = new System.Drawing.Size(250, 20);
			browseBox.Location = new System.Drawing.Point(90, 11);
			imageFormatLabel.Size = new System.Drawing.Size(80, 15);
			imageFormatLabel.Location = new System.Drawing.Point(6, 43);
			imageFormatRGB.Size = new System.Drawing.Size(50, 20);
			imageFormatRGB.Location = new System.Drawing.Point(120, 43);
			imageFormatRGB.Checked = false;
			imageFormatGrayscale.Size = new System.Drawing.Size(80, 20);
			imageFormatGrayscale.Location = new System.Drawing.Point(180, 43);
			imageFormatGrayscale.Checked = true;
			imageSizeLabel.Size = new System.Drawing.Size(80, 15);
			imageSizeLabel.Location = new System.Drawing.Point(6, 68);
			imageSizeBox.Size = new System.Drawing.Size(80, 20);
			imageSizeBox.Location = new System.Drawing.Point(120, 65);
			imageSizeLabel2.Size = new System.Drawing.Size(50, 15);
			imageSizeLabel2.Location = new System.Drawing.Point(200, 68);
			thumbnailSizeLabel.Size = new System.Drawing.Size(80, 15);
			thumbnailSizeLabel.Location = new System.Drawing.Point(6, 93);
			thumbnailSizeBox.Size = new System.Drawing.Size(80, 20);
			thumbnailSizeBox.Location = new System.Drawing.Point(120, 90);
			thumbnailSizeLabel2.Size = new System.Drawing.Size(50, 15);
			thumbnailSizeLabel2.Location = new System.Drawing.Point(200, 93);
			blockSizeLabel.Size = new System.Drawing.Size(80, 15);
			blockSizeLabel.Location = new System.Drawing.Point(6, 118);
			blockSizeBox.Size = new System.Drawing.Size(80, 20);
			blockSizeBox.Location = new System.Drawing.Point(120, 115);
			blockSizeLabel2.Size = new System.Drawing.Size(50, 15);
			blockSizeLabel2.Location = new System.Drawing.Point(200, 118);
			blockCountLabel.Size = new System.Drawing.Size(80, 15);
			blockCountLabel.Location = new System.Drawing.Point(6, 143);
			blockCountUpDown.Size = new System.Drawing.Size(80, 20);
			blockCountUpDown.Location = new System.Drawing.Point(120, 140);
			vectorLabel.Size = new System.Drawing.Size(80, 15);
			vectorLabel.Location = new System.Drawing.Point(6, 168);
			vectorUpDown.Size = new System.Drawing.Size(80, 25);
			vectorUpDown.Location = new System.Drawing.Point(120, 165);
			vectorUpDown.Value = 200;
			okButton.Size = new System.Drawing.Size(80, 30);
			okButton.Location = new System.Drawing.Point(95, 190);
			// OK stays disabled until a folder is accepted through Browse, even though the dialog
			// already starts in the given folder.
			okButton.Enabled = false;
			cancelButton.Size = new System.Drawing.Size(80, 30);
			cancelButton.Location = new System.Drawing.Point(181, 190);

			// Populate items
			foreach (int size in m_imageSizes)
				imageSizeBox.Items.Add(size + "x" + size);
			// Items are added in array order, so each list index maps to the same index in its
			// size array; index 5 selects 256-pixel images, and the lines below select 96 for the
			// representation and a 16-pixel block.
			imageSizeBox.SelectedIndex = 5;
			foreach (int size in m_thumbnailSizes)
				thumbnailSizeBox.Items.Add(size + "x" + size);
			thumbnailSizeBox.SelectedIndex = 5;
			foreach (int size in m_blockSizes)
				blockSizeBox.Items.Add(size + "x" + size);
			blockSizeBox.SelectedIndex = 4;

			// Set boundaries depending on image size and block size
			int maxPossibleBlocks;
			// A block of size b fits at n - b + 1 positions along each side of an n-pixel image at
			// one-pixel steps, so the count is that value squared; with the defaults this is (256
			// - 16 + 1)² = 241² = 58081.
			if (m_imageSizes[imageSizeBox.SelectedIndex] == m_blockSizes[blockSizeBox.SelectedIndex])
				maxPossibleBlocks = 1;
			else
			{
				maxPossibleBlocks = m_imageSizes[imageSizeBox.SelectedIndex] - m_blockSizes[blockSizeBox.SelectedIndex] + 1;
				maxPossibleBlocks *= maxPossibleBlocks;
			}
			blockCountUpDown.Minimum = 1;
			blockCountUpDown.Maximum = maxPossibleBlocks;
			// Maximum is set before Value, so a default capped to the new maximum is always within
			// range.
			blockCountUpDown.Value = 100 < maxPossibleBlocks ? 100 : maxPossibleBlocks;

			// Actions to take if the form input changed
			imageSizeBox.SelectedIndexChanged += new EventHandler(imageSizeBox_SelectedIndexChanged);
			// Both handlers are attached only after the default selections are made, so those
			// assignments run neither handler.
			blockSizeBox.SelectedIndexChanged += new EventHandler(blockSizeBox_SelectedIndexChanged);

			// Customize toolbox
			ClientSize = new System.Drawing.Size(356, 225);
			toolTip.SetToolTip(browseButton, "Click to navigate to a folder containing images");
			toolTip.SetToolTip(imageFormatRGB, "Apply feature extraction in RGB");
			toolTip.SetToolTip(imageFormatGrayscale, "Apply feature extraction in grayscale");
			toolTip.SetToolTip(blockSizeBox, "Set the size of the image blocks used for feature extraction");
			toolTip.SetToolTip(blockCountUpDown, "Set the amount of image blocks to create");
			toolTip.SetToolTip(thumbnailSizeBox, "Set the size of the thumbnail of each image");
			toolTip.SetToolTip(vectorUpDown, "Set the amount of vectors to retain");
		}

		#region Controls

		/// <summary>
		/// Owns the tooltip, which is created with it, so disposing this container releases the
		/// tooltip.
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
		private Label thumbnailSizeLabel;
		private Label thumbnailSizeLabel2;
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

		#endregion

		#region Member variables

		// Supported sizes
		private int[] m_imageSizes = new int[] { 8, 16, 32, 64, 128, 256, 512, 1024, 2048 };
		private int[] m_thumbnailSizes = new int[] { 8, 16, 32, 48, 64, 96, 128, 160, 192, 224, 256 };
		/// <summary>
		/// Block sizes start at 1, which fits every image size, so the downward searches in the
		/// size handlers always stop on a valid entry.
		/// </summary>
		private int[] m_blockSizes = new int[] { 1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024, 2048 };

		// Function outputs
		private string m_folder;
		/// <summary>
		/// Null until okButton_Click runs, which then fills it with the paths whose extensions are
		/// supported.
		/// </summary>
		private List<string> m_imageList;
		private PixelType m_pixelFormat;
		private int m_imageSize;
		private int m_blockSize;
		private int m_blockCount;
		private int m_thumbnailSize;
		private int m_vectorCount;

		#endregion

		#region Properties

		/// <summary>
		/// Each property returns a field that only okButton_Click assigns, so before then it reads
		/// a default value.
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

		#endregion

		#region Form layout

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// BeginInit and EndInit on the two numeric boxes let their limits and values be set in any
		/// order, and SuspendLayout defers layout until every control has been added.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KLTForm));
			browseButton = new Button();
			browseBox = new TextBox();
			browseDialog = new FolderBrowserDialog();
			okButton = new Button();
			cancelButton = new Button();
			toolTip = new ToolTip(components);
			thumbnailSizeLabel = new Label();
			thumbnailSizeLabel2 = new Label();
			imageFormatLabel = new Label();
			imageFormatRGB = new RadioButton();
			imageFormatGrayscale = new RadioButton();
			blockSizeLabel = new Label();
			blockSizeLabel2 = new Label();
			blockCountUpDown = new NumericUpDown();
			blockCountLabel = new Label();
			blockSizeBox = new ComboBox();
			vectorLabel = new Label();
			vectorUpDown = new NumericUpDown();
			imageSizeBox = new ComboBox();
			imageSizeLabel2 = new Label();
			imageSizeLabel = new Label();
			thumbnailSizeBox = new ComboBox();
			((System.ComponentModel.ISupportInitialize)blockCountUpDown).BeginInit();
			((System.ComponentModel.ISupportInitialize)vectorUpDown).BeginInit();
			SuspendLayout();

			// browseButton
			browseButton.FlatStyle = FlatStyle.System;
			browseButton.Location = new System.Drawing.Point(34, 31);
			browseButton.Name = "browseButton";
			browseButton.Size = new System.Drawing.Size(75, 23);
			browseButton.TabIndex = 0;
			browseButton.Text = "Browse";
			browseButton.UseVisualStyleBackColor = true;
			browseButton.Click += new EventHandler(browseButton_Click);

			// browseBox
			browseBox.BackColor = System.Drawing.SystemColors.Control;
			browseBox.Location = new System.Drawing.Point(115, 33);
			browseBox.Name = "browseBox";
			browseBox.ReadOnly = true;
			browseBox.Size = new System.Drawing.Size(100, 20);
			browseBox.TabIndex = 1;

			// okButton
			okButton.FlatStyle = FlatStyle.System;
			okButton.Location = new System.Drawing.Point(143, 323);
			okButton.Name = "okButton";
			okButton.Size = new System.Drawing.Size(75, 23);
			okButton.TabIndex = 17;
			okButton.Text = "OK";
			okButton.UseVisualStyleBackColor = true;
			okButton.Click += new EventHandler(okButton_Click);

			// cancelButton
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.FlatStyle = FlatStyle.System;
			cancelButton.Location = new System.Drawing.Point(225, 323);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new System.Drawing.Size(75, 23);
			cancelButton.TabIndex = 22;
			cancelButton.Text = "Cancel";
			cancelButton.UseVisualStyleBackColor = true;

			// thumbnailSizeLabel
			thumbnailSizeLabel.AutoSize = true;
			thumbnailSizeLabel.Location = new System.Drawing.Point(20, 156);
			thumbnailSizeLabel.Name = "thumbnailSizeLabel";
			thumbnailSizeLabel.Size = new System.Drawing.Size(82, 13);
			thumbnailSizeLabel.TabIndex = 34;
			thumbnailSizeLabel.Text = "Representation Size:";

			// thumbnailSizeLabel2
			thumbnailSizeLabel2.AutoSize = true;
			thumbnailSizeLabel2.Location = new System.Drawing.Point(195, 156);
			thumbnailSizeLabel2.Name = "thumbnailSizeLabel2";
			thumbnailSizeLabel2.Size = new System.Drawing.Size(33, 13);
			thumbnailSizeLabel2.TabIndex = 37;
			thumbnailSizeLabel2.Text = "pixels";

			// imageFormatLabel
			imageFormatLabel.AutoSize = true;
			imageFormatLabel.Location = new System.Drawing.Point(22, 67);
			imageFormatLabel.Name = "imageFormatLabel";
			imageFormatLabel.Size = new System.Drawing.Size(74, 13);
			imageFormatLabel.TabIndex = 2;
			imageFormatLabel.Text = "Image Format:";

			// imageFormatRGB
			imageFormatRGB.AutoSize = true;
			imageFormatRGB.FlatStyle = FlatStyle.System;
			imageFormatRGB.Location = new System.Drawing.Point(128, 67);
			imageFormatRGB.Name = "imageFormatRGB";
			imageFormatRGB.Size = new System.Drawing.Size(54, 18);
			imageFormatRGB.TabIndex = 3;
			imageFormatRGB.TabStop = true;
			imageFormatRGB.Text = "RGB";
			imageFormatRGB.UseVisualStyleBackColor = true;

			// imageFormatGrayscale
			imageFormatGrayscale.AutoSize = true;
			imageFormatGrayscale.FlatStyle = FlatStyle.System;
			imageFormatGrayscale.Location = new System.Drawing.Point(128, 90);
			imageFormatGrayscale.Name = "imageFormatGrayscale";
			imageFormatGrayscale.Size = new System.Drawing.Size(78, 18);
			imageFormatGrayscale.TabIndex = 4;
			imageFormatGrayscale.TabStop = true;
			imageFormatGrayscale.Text = "Grayscale";
			imageFormatGrayscale.UseVisualStyleBackColor = true;

			// blockSizeLabel
			blockSizeLabel.AutoSize = true;
			blockSizeLabel.Location = new System.Drawing.Point(19, 190);
			blockSizeLabel.Name = "blockSizeLabel";
			blockSizeLabel.Size = new System.Drawing.Size(60, 13);
			blockSizeLabel.TabIndex = 28;
			blockSizeLabel.Text = "Block Size:";

			// blockSizeLabel2
			blockSizeLabel2.AutoSize = true;
			blockSizeLabel2.Location = new System.Drawing.Point(193, 190);
			blockSizeLabel2.Name = "blockSizeLabel2";
			blockSizeLabel2.Size = new System.Drawing.Size(33, 13);
			blockSizeLabel2.TabIndex = 36;
			blockSizeLabel2.Text = "pixels";

			// blockCountUpDown
			blockCountUpDown.Location = new System.Drawing.Point(126, 214);
			blockCountUpDown.Maximum = new decimal(new int[] { 1024, 0, 0, 0 });
			blockCountUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			blockCountUpDown.Name = "blockCountUpDown";
			blockCountUpDown.Size = new System.Drawing.Size(43, 20);
			blockCountUpDown.TabIndex = 39;
			blockCountUpDown.Value = new decimal(new int[] { 256, 0, 0, 0 });

			// blockCountLabel
			blockCountLabel.AutoSize = true;
			blockCountLabel.Location = new System.Drawing.Point(27, 216);
			blockCountLabel.Name = "blockCountLabel";
			blockCountLabel.Size = new System.Drawing.Size(68, 13);
			blockCountLabel.TabIndex = 38;
			blockCountLabel.Text = "Block Count:";

			// blockSizeBox
			blockSizeBox.FlatStyle = FlatStyle.System;
			blockSizeBox.FormattingEnabled = true;
			blockSizeBox.DropDownStyle = ComboBoxStyle.DropDownList;
			blockSizeBox.Location = new System.Drawing.Point(126, 188);
			blockSizeBox.MaxDropDownItems = 100;
			blockSizeBox.Name = "blockSizeBox";
			blockSizeBox.Size = new System.Drawing.Size(60, 21);
			blockSizeBox.TabIndex = 40;

			// vectorLabel
			vectorLabel.AutoSize = true;
			vectorLabel.Location = new System.Drawing.Point(26, 294);
			vectorLabel.Name = "vectorLabel";
			vectorLabel.Size = new System.Drawing.Size(72, 13);
			vectorLabel.TabIndex = 10;
			vectorLabel.Text = "Vector Count:";

			// vectorUpDown
			vectorUpDown.Location = new System.Drawing.Point(127, 294);
			vectorUpDown.Maximum = new decimal(new int[] { 65536, 0, 0, 0 });
			vectorUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			vectorUpDown.Name = "vectorUpDown";
			vectorUpDown.Size = new System.Drawing.Size(43, 20);
			vectorUpDown.TabIndex = 15;
			vectorUpDown.Value = new decimal(new int[] { 200, 0, 0, 0 });

			// imageSizeBox
			imageSizeBox.FlatStyle = FlatStyle.System;
			imageSizeBox.FormattingEnabled = true;
			imageSizeBox.DropDownStyle = ComboBoxStyle.DropDownList;
			imageSizeBox.Location = new System.Drawing.Point(128, 122);
			imageSizeBox.MaxDropDownItems = 100;
			imageSizeBox.Name = "imageSizeBox";
			imageSizeBox.Size = new System.Drawing.Size(60, 21);
			imageSizeBox.TabIndex = 43;

			// imageSizeLabel2
			imageSizeLabel2.AutoSize = true;
			imageSizeLabel2.Location = new System.Drawing.Point(195, 124);
			imageSizeLabel2.Name = "imageSizeLabel2";
			imageSizeLabel2.Size = new System.Drawing.Size(33, 13);
			imageSizeLabel2.TabIndex = 42;
			imageSizeLabel2.Text = "pixels";

			// imageSizeLabel
			imageSizeLabel.AutoSize = true;
			imageSizeLabel.Location = new System.Drawing.Point(21, 124);
			imageSizeLabel.Name = "imageSizeLabel";
			imageSizeLabel.Size = new System.Drawing.Size(62, 13);
			imageSizeLabel.TabIndex = 41;
			imageSizeLabel.Text = "Image Size:";

			// thumbnailSizeBox
			thumbnailSizeBox.FlatStyle = FlatStyle.System;
			thumbnailSizeBox.FormattingEnabled = true;
			thumbnailSizeBox.DropDownStyle = ComboBoxStyle.DropDownList;
			thumbnailSizeBox.Location = new System.Drawing.Point(129, 153);
			thumbnailSizeBox.MaxDropDownItems = 100;
			thumbnailSizeBox.Name = "thumbnailSizeBox";
			thumbnailSizeBox.Size = new System.Drawing.Size(60, 21);
			thumbnailSizeBox.TabIndex = 44;

			// KLTForm
			AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			AutoScaleMode = AutoScaleMode.Font;
			BackColor = System.Drawing.Color.LightSteelBlue;
			ClientSize = new System.Drawing.Size(388, 358);
			Controls.Add(thumbnailSizeBox);
			Controls.Add(imageSizeBox);
			Controls.Add(imageSizeLabel2);
			Controls.Add(imageSizeLabel);
			Controls.Add(blockSizeBox);
			Controls.Add(blockCountUpDown);
			Controls.Add(blockCountLabel);
			Controls.Add(thumbnailSizeLabel2);
			Controls.Add(blockSizeLabel2);
			Controls.Add(thumbnailSizeLabel);
			Controls.Add(blockSizeLabel);
			Controls.Add(cancelButton);
			Controls.Add(okButton);
			Controls.Add(vectorUpDown);
			Controls.Add(vectorLabel);
			Controls.Add(imageFormatGrayscale);
			Controls.Add(imageFormatRGB);
			Controls.Add(imageFormatLabel);
			Controls.Add(browseBox);
			Controls.Add(browseButton);
			DoubleBuffered = true;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			Name = "KLTForm";
			StartPosition = FormStartPosition.CenterParent;
			Text = "KLT settings";
			((System.ComponentModel.ISupportInitialize)blockCountUpDown).EndInit();
			((System.ComponentModel.ISupportInitialize)vectorUpDown).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion

		/// <summary>
		/// Only an accepted choice copies the path into the read-only text box and enables OK;
		/// cancelling leaves both as they were.
		/// </summary>
		private void browseButton_Click(object sender, EventArgs e)
		{
			// Show dialog box
			if (browseDialog.ShowDialog() == DialogResult.OK)
			{
				browseBox.Text = browseDialog.SelectedPath;
				okButton.Enabled = true;
			}
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// Register output
			m_folder = browseDialog.SelectedPath;

			// Recursively scan the specified folder for image file types
			m_imageList = new List<string>();
			// The path comes from the text box, which Browse fills with the same value as the
			// dialog's SelectedPath.
			string[] files = DirectoryHelper.GetFiles(browseBox.Text);
			foreach (string file in files)
			{
				// Throw away unsupported file formats, whatever the case of the extension
				string lowerFile = file.ToLowerInvariant();
				// The lowered copy is used only for the test; for example, PHOTO.JPG passes as
				// photo.jpg, but the path kept in the list is the original one.
				if (!lowerFile.EndsWith(".bmp") && !lowerFile.EndsWith(".jpg") && !lowerFile.EndsWith(".jpeg") && !lowerFile.EndsWith(".png") && !lowerFile.EndsWith(".tif") && !lowerFile.EndsWith(".tiff"))
					continue;

				// Add file as registered image
				m_imageList.Add(file);
			}
			// With no images the dialog stays open and OK is disabled again, so the user must
			// browse again before retrying; the size and count outputs stay unassigned.
			if (m_imageList.Count == 0)
			{
				MessageBox.Show("No supported image formats found in specified directory.\nSupported image formats are: BMP, JPG, PNG and TIFF", "No images found", MessageBoxButtons.OK);
				okButton.Enabled = false;
				return;
			}

			// Prepare rest of the output
			if (imageFormatRGB.Checked)
				m_pixelFormat = new PixelType(PixelType.ColorSpace.RGB);
			else
				m_pixelFormat = new PixelType(PixelType.ColorSpace.GRAYSCALE);
			m_imageSize = m_imageSizes[imageSizeBox.SelectedIndex];
			m_thumbnailSize = m_thumbnailSizes[thumbnailSizeBox.SelectedIndex];
			m_blockSize = m_blockSizes[blockSizeBox.SelectedIndex];
			// Both values are whole numbers within int range: the block count can reach at most
			// 2048², or 4,194,304, and the vector count 65536.
			m_blockCount = (int)blockCountUpDown.Value;
			m_vectorCount = (int)vectorUpDown.Value;

			// Close form
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Runs when the image size changes. It shrinks the block size if that size now exceeds the
		/// image, then recomputes the block-position limit and brings the block count within it.
		/// blockSizeBox_SelectedIndexChanged repeats this body, so a change to one should be made
		/// to both.
		/// </summary>
		private void imageSizeBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Check if the selected block size is too unreasonably large for this image size
			int blockSizeIndex = blockSizeBox.SelectedIndex;
			int imageSizeIndex = imageSizeBox.SelectedIndex;
			// Walks down to the largest block no bigger than the image; for example, 32-pixel
			// images with a 64-pixel block step from index 6 to index 5 and stop at 32.
			for (; blockSizeIndex > 0; blockSizeIndex--)
				if (m_imageSizes[imageSizeIndex] >= m_blockSizes[blockSizeIndex])
					break;

			// Select a new block size
			if (blockSizeIndex < blockSizeBox.SelectedIndex)
			{
				// Detached so that this change made in code does not also run the block-size
				// handler, since this method already does that work.
				blockSizeBox.SelectedIndexChanged -= this.blockSizeBox_SelectedIndexChanged;
				blockSizeBox.SelectedIndex = blockSizeIndex;
				blockSizeBox.SelectedIndexChanged += this.blockSizeBox_SelectedIndexChanged;
			}

			// Set new block boundaries
			int maxPossibleBlocks;
			// After the search the block is never larger than the image, so the base is at least
			// 1; for example, equal 32-pixel sizes give a limit of 1.
			if (m_imageSizes[imageSizeIndex] == m_blockSizes[blockSizeIndex])
				maxPossibleBlocks = 1;
			else
			{
				maxPossibleBlocks = m_imageSizes[imageSizeIndex] - m_blockSizes[blockSizeIndex] + 1;
				maxPossibleBlocks *= maxPossibleBlocks;
			}
			// Value is lowered before Maximum. The new value is below the current one and so
			// within the old Maximum, whereas assigning a Value above the current Maximum throws.
			if (blockCountUpDown.Value > maxPossibleBlocks)
				blockCountUpDown.Value = maxPossibleBlocks;
			blockCountUpDown.Maximum = maxPossibleBlocks;
		}

		/// <summary>
		/// Repeats the image-size handler's steps for a new block size; here the search undoes a
		/// block larger than the image, so picking 128 with 64-pixel images reselects 64.
		/// </summary>
		private void blockSizeBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Check if the selected block size is too unreasonably large for this image size
			int blockSizeIndex = blockSizeBox.SelectedIndex;
			int imageSizeIndex = imageSizeBox.SelectedIndex;
			for (; blockSizeIndex > 0; blockSizeIndex--)
				if (m_imageSizes[imageSizeIndex] >= m_blockSizes[blockSizeIndex])
					break;

			// Select a new block size
			if (blockSizeIndex < blockSizeBox.SelectedIndex)
			{
				// Detached so that reselecting the index does not re-enter this handler.
				blockSizeBox.SelectedIndexChanged -= this.blockSizeBox_SelectedIndexChanged;
				blockSizeBox.SelectedIndex = blockSizeIndex;
				blockSizeBox.SelectedIndexChanged += this.blockSizeBox_SelectedIndexChanged;
			}

			// Set new block boundaries
			int maxPossibleBlocks;
			if (m_imageSizes[imageSizeIndex] == m_blockSizes[blockSizeIndex])
				maxPossibleBlocks = 1;
			else
			{
				maxPossibleBlocks = m_imageSizes[imageSizeIndex] - m_blockSizes[blockSizeIndex] + 1;
				maxPossibleBlocks *= maxPossibleBlocks;
			}
			if (blockCountUpDown.Value > maxPossibleBlocks)
				blockCountUpDown.Value = maxPossibleBlocks;
			// Setting Maximum last also lets a smaller block size widen the range without changing
			// the current count.
			blockCountUpDown.Maximum = maxPossibleBlocks;
		}
	}
}
