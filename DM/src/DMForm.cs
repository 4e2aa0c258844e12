/*
 * Settings dialog that collects a folder of images and the feature-extraction parameters. The
 * constructor builds the designer controls, then overrides their layout, fills the size combo
 * boxes from the private arrays and derives the starting ranges for block count and coefficients.
 * Changing the image or block size reruns one range calculation so both NumericUpDown values stay
 * inside their maxima. OK scans the chosen folder for image files by extension and, only if at
 * least one is found, copies every setting into fields exposed through read-only properties, then
 * closes with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace TaldeRo.RelevanceFeedback
{
	/// <summary>
	/// Settings dialog. The public properties are filled only when OK succeeds, so callers should
	/// read them only after DialogResult.OK.
	/// </summary>
	public class DMForm : Form
	{
		#region variables
		private Button browseButton;
		private TextBox browseBox;
		private Label coefficientLabel;
		private IContainer components;
		private FolderBrowserDialog browseDialog;
		private NumericUpDown coefficientUpDown;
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

		/// <summary>
		/// Combo box items are added in this order, so SelectedIndex maps directly into these
		/// arrays.
		/// </summary>
		private int[] m_imageSizes = {128, 256, 512, 1024, 2048};
		private int[] m_thumbnailSizes = {8, 16, 32, 48, 64, 96, 128, 160, 192, 224, 256};
		/// <summary>
		/// A single entry means the block size box is disabled and its index is always 0.
		/// </summary>
		private int[] m_blockSizes = {128};

		/// <summary>
		/// These fields are written only by okButton_Click after a non-empty image list is found;
		/// until then Folder and ImageList are null and the integers are zero.
		/// </summary>
		private string m_folder;
		private List<string> m_imageList;
		private PixelType m_pixelFormat;
		private int m_imageSize;
		private int m_blockSize;
		private int m_blockCount;
		private int m_thumbnailSize;
		private int m_coefficientCount;

		#endregion
		#region Construction
		/// <summary>
		/// The folder argument only seeds the browse dialog's starting path; Folder stays unset
		/// until OK succeeds.
		/// </summary>
		public DMForm(string folder)
		{
			// Must run first because it creates every control that the lines below resize, fill
			// and wire up.
			InitializeComponent();
			// Seeds the dialog with the caller's folder. OK stays disabled until the user browses,
			// even if a folder was given.
			browseDialog.SelectedPath = folder;

			// Set browse button
			browseButton.Size = new Size(80, 30);
			// These values override the designer layout from InitializeComponent, so edit
			// positions here rather than in the designer.
			browseButton.Location = new Point(6,6);

			browseBox.Size = new Size(250,20);
			browseBox.Location = new Point(90,11);

			// Set format
			imageFormatLabel.Size = new Size(80,15);
			imageFormatLabel.Location = new Point(6,43);

			imageFormatRGB.Size = new Size(50,20);
			imageFormatRGB.Location = new Point(120,43);
			imageFormatRGB.Checked = false;

			imageFormatGrayscale.Size = new Size(80,20);
			imageFormatGrayscale.Location = new Point(180,43);
			// Grayscale is the default colour space; RGB is used only if the user selects it
			// before OK.
			imageFormatGrayscale.Checked = true;


			// Set image size
			imageSizeLabel.Size = new Size(80,15);
			imageSizeLabel.Location = new Point(6,68);

			imageSizeBox.Size = new Size(80,20);
			imageSizeBox.Location = new Point(120,65);

			imageSizeLabel2.Size = new Size(50,15);
			imageSizeLabel2.Location = new Point(200,68);

			// Set thumbnail size
			thumbnailSizeLabel.Size = new Size(80,15);
			thumbnailSizeLabel.Location = new Point(6,93);

			thumbnailSizeBox.Size = new Size(80,20);
			thumbnailSizeBox.Location = new Point(120,90);

			thumbnailSizeLabel2.Size = new Size(50,15);
			thumbnailSizeLabel2.Location = new Point(200,93);

			// Set block size
			blockSizeLabel.Size = new Size(80,15);
			blockSizeLabel.Location = new Point(6,118);

			blockSizeBox.Size = new Size(80,20);
			blockSizeBox.Location = new Point(120,115);

			blockSizeLabel2.Size = new Size(50,15);
			blockSizeLabel2.Location = new Point(200,118);

			// Set block count
			blockCountLabel.Size = new Size(80,15);
			blockCountLabel.Location = new Point(6,143);

			blockCountUpDown.Size = new Size(80,20);
			blockCountUpDown.Location = new Point(120,140);

				
			coefficientLabel.Size = new Size(80, 15);
			coefficientLabel.Location = new Point(6, 168);

			coefficientUpDown.Size = new Size(80, 25);
			coefficientUpDown.Location = new Point(120, 165);

			okButton.Size = new Size(80, 30);
			okButton.Location = new Point(95, 190);
			// Combined with browseButton_Click and the empty-folder check, OK can be pressed only
			// after a folder has been browsed to.
			okButton.Enabled = false;

			// The designer gives cancelButton DialogResult.Cancel, so clicking it closes the
			// dialog without running okButton_Click and leaves the properties unset.
			cancelButton.Size = new Size(80, 30);
			cancelButton.Location = new Point(181, 190);

			// Image size combobox
			foreach (int size in m_imageSizes)
				imageSizeBox.Items.Add(size + "x" + size);
			// Index 0 selects 128x128, which matches the only block size, so the block count
			// starts at its single-block case.
			imageSizeBox.SelectedIndex = 0;

			// Thumbnail size combobox
			foreach (int size in m_thumbnailSizes)
				thumbnailSizeBox.Items.Add(size + "x" + size);
			// Index 5 selects 96x96 as the default representation size.
			thumbnailSizeBox.SelectedIndex = 5;

			// Block size combobox
			foreach (int size in m_blockSizes)
				blockSizeBox.Items.Add(size + "x" + size);
			blockSizeBox.SelectedIndex = 0;
			// Disabled because the block size array has one entry; the index stays 0.
			blockSizeBox.Enabled = false;

			// Block count
			int blockAmount;
			// With the defaults (image 128, block 128) the sizes match and exactly one block fits.
			if (m_imageSizes[imageSizeBox.SelectedIndex] == m_blockSizes[blockSizeBox.SelectedIndex])
				blockAmount = 1;
			else
			{
				// Only used if the default image and block sizes differ; with the current arrays
				// the equal branch above is taken.
				blockAmount = m_imageSizes[imageSizeBox.SelectedIndex] - m_blockSizes[blockSizeBox.SelectedIndex] - 1;
				blockAmount *= blockAmount;
			}
			blockCountUpDown.Minimum = 1;
			// Setting Maximum also constrains the designer's initial Value of 256 into the new
			// range, because NumericUpDown keeps Value within Minimum and Maximum.
			blockCountUpDown.Maximum = blockAmount;
			// The default is 100 blocks, or fewer when the maximum is smaller.
			blockCountUpDown.Value = 100 < blockAmount ? 100 : blockAmount;

			// Nr of coefficients
			coefficientUpDown.Minimum = 1;
			// One coefficient per pixel of a square block, so the maximum is the block side
			// squared.
			coefficientUpDown.Maximum = m_blockSizes[blockSizeBox.SelectedIndex] * m_blockSizes[blockSizeBox.SelectedIndex];
			// For a 128 block this gives a maximum of 16384 and a default of 8192.
			coefficientUpDown.Value = coefficientUpDown.Maximum / 2;

			// Callback
			imageSizeBox.SelectedIndexChanged += new EventHandler(imageSizeBox_SelectedIndexChanged);
			// Both handlers are attached only after the initial SelectedIndex values are set
			// above, so those assignments do not run the recalculation.
			blockSizeBox.SelectedIndexChanged += new EventHandler(blockSizeBox_SelectedIndexChanged);

			// Overrides the designer's client size to fit the positions set above.
			ClientSize = new Size(356, 225);

			toolTip.SetToolTip(browseButton, "Click to navigate to a folder containing images");
			toolTip.SetToolTip(imageFormatRGB, "Apply feature extraction in RGB");
			toolTip.SetToolTip(imageFormatGrayscale, "Apply feature extraction in grayscale");
			toolTip.SetToolTip(blockSizeBox, "Set the size of the image blocks used for feature extraction");
			toolTip.SetToolTip(blockCountUpDown, "Set the amount of image blocks to create");
			toolTip.SetToolTip(thumbnailSizeBox, "Set the size of the thumbnail of each image");
			toolTip.SetToolTip(coefficientUpDown, "Set the amount of vectors to retain");
		}
		#endregion

		public string Folder
		{
			get {return m_folder;}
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
		public int CoefficientCount
		{
			get { return m_coefficientCount; }
		}

		#region Events
		private void browseButton_Click(object sender, EventArgs e)
		{
			// OK becomes usable only once a folder is chosen; it is disabled again when that
			// folder yields no images.
			if (browseDialog.ShowDialog() == DialogResult.OK)
			{
				// browseBox shows the chosen path and is read-only, so its text always matches
				// browseDialog.SelectedPath after a successful browse.
				browseBox.Text = browseDialog.SelectedPath;
				okButton.Enabled = true;
			}
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// Save settings
			m_folder = browseDialog.SelectedPath;
			// A fresh list on each press, so a retry after an empty folder does not carry over
			// earlier entries.
			m_imageList = new List<string>();

			// Get images from dir
			string[] files = DirectoryHelper.GetFiles(browseBox.Text);
			foreach (string file in files)
			{
				// The extension test is case-insensitive and uses the invariant culture, so .JPG
				// and .Jpeg are both accepted.
				string lowerFile = file.ToLowerInvariant();
				// Only these six extensions are accepted; any other file in the folder is ignored.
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

			// Empty list?
			if (m_imageList.Count == 0)
			{
				MessageBox.Show("No supported image formats found in specified directory.\nSupported image formats are: BMP, JPG, PNG and TIFF", "No images found", MessageBoxButtons.OK);
				// Disabling OK forces the user to browse again before another attempt; the dialog
				// stays open.
				okButton.Enabled = false;
				return;
			}

			// Set settings
			if (imageFormatRGB.Checked)
				m_pixelFormat = new PixelType(PixelType.ColorSpace.RGB);
			else
				m_pixelFormat = new PixelType(PixelType.ColorSpace.GRAYSCALE);

			// Each combo box is a DropDownList whose items were added from these arrays in order,
			// so SelectedIndex is a valid index into the matching array.
			m_imageSize = m_imageSizes[imageSizeBox.SelectedIndex];
			m_thumbnailSize = m_thumbnailSizes[thumbnailSizeBox.SelectedIndex];
			m_blockSize = m_blockSizes[blockSizeBox.SelectedIndex];
			// The NumericUpDown values are whole numbers within their ranges, so the cast from
			// decimal keeps the exact count.
			m_blockCount = (int)blockCountUpDown.Value;
			m_coefficientCount = (int)coefficientUpDown.Value;

			// Setting DialogResult before Close makes ShowDialog return OK to the caller.
			DialogResult = DialogResult.OK;
			Close();
		}

		private void imageSizeBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			int sizeIndex = blockSizeBox.SelectedIndex;
			// The image size index is read after the change, so the fit check and block count use
			// the newly chosen size.
			int imageIndex = imageSizeBox.SelectedIndex;
			// Steps the block size down until it fits inside the image. Index 0 is accepted
			// without checking.
			for (; sizeIndex > 0; sizeIndex--)
				if (m_imageSizes[imageIndex] >= m_blockSizes[sizeIndex])
					break;

			// Update block size combobox
			if (sizeIndex < blockSizeBox.SelectedIndex)
			{
				// The handler is detached while the index changes so this change does not re-enter
				// the block size handler.
				blockSizeBox.SelectedIndexChanged -= blockSizeBox_SelectedIndexChanged;
				// Changes the selection only when a smaller block had to be chosen, so the combo
				// box always shows the block size used below.
				blockSizeBox.SelectedIndex = sizeIndex;
				blockSizeBox.SelectedIndexChanged += blockSizeBox_SelectedIndexChanged;
			}

			// Update block count
			int blockAmount;
			// A block the same size as the image fits in exactly one place.
			if (m_imageSizes[imageIndex] == m_blockSizes[sizeIndex])
				blockAmount = 1;
			else
			{
				// A block can start at (image − block + 1) positions on each axis. For example, a
				// 256 image with a 128 block gives 129² = 16641.
				blockAmount = m_imageSizes[imageIndex] - m_blockSizes[sizeIndex] + 1;
				blockAmount *= blockAmount;
			}
			// Value is lowered first so it never sits above the new Maximum.
			if (blockCountUpDown.Value > blockAmount)
				blockCountUpDown.Value = blockAmount;
			blockCountUpDown.Maximum = blockAmount;

			// Update nr of coefficients
			int coefAmount = m_blockSizes[sizeIndex] * m_blockSizes[sizeIndex];
			if (coefficientUpDown.Value > coefAmount)
				coefficientUpDown.Value = coefAmount;
			coefficientUpDown.Maximum = coefAmount;
		}

		/// <summary>
		/// Same recalculation as for an image size change, so both combo boxes keep block count and
		/// coefficients within range.
		/// </summary>
		private void blockSizeBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			int sizeIndex = blockSizeBox.SelectedIndex;
			int imageIndex = imageSizeBox.SelectedIndex;
			// sizeIndex starts at the current selection; with m_blockSizes holding one entry it is
			// 0 and the loop body never runs.
			for (; sizeIndex > 0; sizeIndex--)
				if (m_imageSizes[imageIndex] >= m_blockSizes[sizeIndex])
					break;

			// Update block size combobox
			if (sizeIndex < blockSizeBox.SelectedIndex)
			{
				blockSizeBox.SelectedIndexChanged -= blockSizeBox_SelectedIndexChanged;
				blockSizeBox.SelectedIndex = sizeIndex;
				blockSizeBox.SelectedIndexChanged += blockSizeBox_SelectedIndexChanged;
			}

			// Update block count
			int blockAmount;
			if (m_imageSizes[imageIndex] == m_blockSizes[sizeIndex])
				blockAmount = 1;
			else
			{
				// For a 512 image with a 128 block this gives 385 × 385 = 148225 possible
				// positions.
				blockAmount = m_imageSizes[imageIndex] - m_blockSizes[sizeIndex] + 1;
				blockAmount *= blockAmount;
			}
			if (blockCountUpDown.Value > blockAmount)
				blockCountUpDown.Value = blockAmount;
			blockCountUpDown.Maximum = blockAmount;

			// Update nr of coefficients
			int coefAmount = m_blockSizes[sizeIndex] * m_blockSizes[sizeIndex];
			// For the 128 block the cap is 16384; a larger current value is pulled down before
			// Maximum shrinks.
			if (coefficientUpDown.Value > coefAmount)
				coefficientUpDown.Value = coefAmount;
			coefficientUpDown.Maximum = coefAmount;
		}
		#endregion

		#region InitializeComponent
		protected override void Dispose(bool disposing) {
			// Only the designer container is disposed here; the controls are released by
			// base.Dispose.
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer-generated setup: it creates the controls, sets initial ranges and values, and
		/// wires the Browse and OK click handlers. The constructor later replaces many of these
		/// positions, sizes and ranges.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DMForm));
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
			this.coefficientLabel = new System.Windows.Forms.Label();
			this.coefficientUpDown = new System.Windows.Forms.NumericUpDown();
			this.imageSizeBox = new System.Windows.Forms.ComboBox();
			this.imageSizeLabel2 = new System.Windows.Forms.Label();
			this.imageSizeLabel = new System.Windows.Forms.Label();
			this.thumbnailSizeBox = new System.Windows.Forms.ComboBox();
			this.thumbnailSizeLabel2 = new System.Windows.Forms.Label();
			this.thumbnailSizeLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.blockCountUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.coefficientUpDown)).BeginInit();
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
			// coefficientLabel
			// 
			this.coefficientLabel.AutoSize = true;
			this.coefficientLabel.Location = new System.Drawing.Point(26, 294);
			this.coefficientLabel.Name = "coefficientLabel";
			this.coefficientLabel.Size = new System.Drawing.Size(111, 13);
			this.coefficientLabel.TabIndex = 10;
			this.coefficientLabel.Text = "Coefficients Per Color:";
			// 
			// coefficientUpDown
			// 
			this.coefficientUpDown.Location = new System.Drawing.Point(143, 287);
			this.coefficientUpDown.Maximum = new decimal(new int[] {
            65536,
            0,
            0,
            0});
			this.coefficientUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.coefficientUpDown.Name = "coefficientUpDown";
			this.coefficientUpDown.Size = new System.Drawing.Size(43, 20);
			this.coefficientUpDown.TabIndex = 15;
			this.coefficientUpDown.Value = new decimal(new int[] {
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
			// DMForm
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
			this.Controls.Add(this.coefficientUpDown);
			this.Controls.Add(this.coefficientLabel);
			this.Controls.Add(this.imageFormatGrayscale);
			this.Controls.Add(this.imageFormatRGB);
			this.Controls.Add(this.imageFormatLabel);
			this.Controls.Add(this.browseBox);
			this.Controls.Add(this.browseButton);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "DMForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "DCT and MPEG-7 settings";
			((System.ComponentModel.ISupportInitialize)(this.blockCountUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.coefficientUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
