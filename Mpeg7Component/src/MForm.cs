/*
 * Builds a modal settings dialog for MPEG-7 feature extraction, where the user picks an image
 * folder, a colour space, and image, thumbnail and block sizes plus a block count. The constructor
 * fills the size combos from fixed arrays and overrides the designer layout. It then wires the
 * size handlers, which keep the block count's range in step with the chosen image and block sizes.
 * OK lists the image files in the chosen folder, refuses to close if none match, and otherwise
 * copies every setting into fields read through the properties.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Collections.Generic;

namespace TaldeRo.RelevanceFeedback
{
  /// <summary>
  /// Dialog that collects the image folder and feature-extraction settings. The result is read from
  /// the properties only after it closes with DialogResult.OK.
  /// </summary>
  public class MForm : Form
  {
    /// <summary>
    /// The combo items are added in this array's order, so a combo's SelectedIndex is also an index
    /// into this array.
    /// </summary>
    private int[] m_imageSizes = new int[] { 128, 256, 512, 1024, 2048 };
    private int[] m_thumbnailSizes = new int[] { 8, 16, 32, 48, 64, 96, 128, 160, 192, 224, 256 };
    /// <summary>
    /// With a single 128 entry, every index into this array is 0, so the step-down loops in the
    /// size handlers never run.
    /// </summary>
    private int[] m_blockSizes = new int[] { 128 };
    /// <summary>
    /// The folder only preselects the browse dialog's start path, and browseBox stays empty until
    /// Browse succeeds.
    /// </summary>
    public MForm(string folder)
    {
      // Runs first so the fixed sizes and positions below replace the ones the designer set.
      InitializeComponent();
      browseDialog.SelectedPath = folder;
      browseButton.Size = new Size(80, 30);
      browseButton.Location = new Point(6, 6);
      browseBox.Size = new Size(250, 20);
      browseBox.Location = new Point(90, 11);
      imageFormatLabel.Size = new Size(80, 15);
      imageFormatLabel.Location = new Point(6, 43);
      imageFormatRGB.Size = new Size(50, 20);
      imageFormatRGB.Location = new Point(120, 43);
      imageFormatRGB.Checked = true;
      imageFormatGrayscale.Size = new Size(80, 20);
      imageFormatGrayscale.Location = new Point(180, 43);
      imageSizeLabel.Size = new Size(80, 15);
      imageSizeLabel.Location = new Point(6, 68);
      imageSizeBox.Size = new Size(80, 20);
      imageSizeBox.Location = new Point(120, 65);
      imageSizeLabel2.Size = new Size(50, 15);
      imageSizeLabel2.Location = new Point(200, 68);
      thumbnailSizeLabel.Size = new Size(80, 15);
      thumbnailSizeLabel.Location = new Point(6, 93);
      thumbnailSizeBox.Size = new Size(80, 20);
      thumbnailSizeBox.Location = new Point(120, 90);
      thumbnailSizeLabel2.Size = new Size(50, 15);
      thumbnailSizeLabel2.Location = new Point(200, 93);
      blockSizeLabel.Size = new Size(80, 15);
      blockSizeLabel.Location = new Point(6, 118);
      blockSizeBox.Size = new Size(80, 20);
      blockSizeBox.Location = new Point(120, 115);
      blockSizeLabel2.Size = new Size(50, 15);
      blockSizeLabel2.Location = new Point(200, 118);
      blockCountLabel.Size = new Size(80, 15);
      blockCountLabel.Location = new Point(6, 143);
      blockCountUpDown.Size = new Size(80, 20);
      blockCountUpDown.Location = new Point(120, 140);
      okButton.Size = new Size(80, 30);
      okButton.Location = new Point(95, 190);
      // Stays disabled until a folder is picked with the Browse button.
      okButton.Enabled = false;
      // Cancel has no handler, because the designer gives it DialogResult.Cancel, which closes the
      // dialog and leaves every result property at its default.
      cancelButton.Size = new Size(80, 30);
      cancelButton.Location = new Point(181, 190);
      // Each entry is shown as text such as "128x128", so handlers read the arrays by index
      // instead of parsing the text.
      foreach (int size in m_imageSizes)
        imageSizeBox.Items.Add(size + "x" + size);
      imageSizeBox.SelectedIndex = 0;
      foreach (int thumbnail in m_thumbnailSizes)
        thumbnailSizeBox.Items.Add(thumbnail + "x" + thumbnail);
      // Index 5 selects 96x96 from m_thumbnailSizes.
      thumbnailSizeBox.SelectedIndex = 5;
      foreach (int block in m_blockSizes)
        blockSizeBox.Items.Add(block + "x" + block);
      blockSizeBox.SelectedIndex = 0;
      // Disabled because m_blockSizes has a single entry, so there is nothing to choose.
      blockSizeBox.Enabled = false;
      int blockCount;
      // With both combos at index 0, this compares 128 with 128, so the count is 1.
      if (m_imageSizes[imageSizeBox.SelectedIndex] == m_blockSizes[blockSizeBox.SelectedIndex])
        blockCount = 1;
      else
      {
        blockCount = m_imageSizes[imageSizeBox.SelectedIndex] - m_blockSizes[blockSizeBox.SelectedIndex] - 1;
        blockCount *= blockCount;
      }
      // Overrides the designer's 1 to 1024 range, so the up-down starts with the computed maximum.
      blockCountUpDown.Minimum = 1;
      blockCountUpDown.Maximum = blockCount;
      // The default is capped at 100. With the default 128 image and 128 block the count is 1, so
      // the value becomes 1.
      blockCountUpDown.Value = 100 < blockCount ? 100 : blockCount;
      // Attached after the initial SelectedIndex assignments, so those assignments do not run the
      // handlers.
      imageSizeBox.SelectedIndexChanged += new EventHandler(imageSizeBox_SelectedIndexChanged);
      blockSizeBox.SelectedIndexChanged += new EventHandler(blockSizeBox_SelectedIndexChanged);
      // Replaces the designer's larger client size to fit the compact layout set above.
      ClientSize = new Size(356, 225);
      toolTip.SetToolTip(browseButton, "Click to navigate to a folder containing images");
      toolTip.SetToolTip(imageFormatRGB, "Apply feature extraction in RGB");
      toolTip.SetToolTip(imageFormatGrayscale, "Apply feature extraction in grayscale");
      toolTip.SetToolTip(blockSizeBox, "Set the size of the image blocks used for feature extraction");
      toolTip.SetToolTip(blockCountUpDown, "Set the amount of image blocks to create");
      toolTip.SetToolTip(thumbnailSizeBox, "Set the size of the thumbnail of each image");
    }
    /// <summary>
    /// Designer-generated creation and layout of the controls. Most of the sizes and positions it
    /// sets are replaced by the constructor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MForm));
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
      this.imageSizeBox = new System.Windows.Forms.ComboBox();
      this.imageSizeLabel2 = new System.Windows.Forms.Label();
      this.imageSizeLabel = new System.Windows.Forms.Label();
      this.thumbnailSizeBox = new System.Windows.Forms.ComboBox();
      this.thumbnailSizeLabel2 = new System.Windows.Forms.Label();
      this.thumbnailSizeLabel = new System.Windows.Forms.Label();
      ((System.ComponentModel.ISupportInitialize)(this.blockCountUpDown)).BeginInit();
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
      // MForm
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
      this.Controls.Add(this.imageFormatGrayscale);
      this.Controls.Add(this.imageFormatRGB);
      this.Controls.Add(this.imageFormatLabel);
      this.Controls.Add(this.browseBox);
      this.Controls.Add(this.browseButton);
      this.DoubleBuffered = true;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "MForm";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "MPEG-7 settings";
      ((System.ComponentModel.ISupportInitialize)(this.blockCountUpDown)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    /// <summary>
    /// Frees the designer components container, which owns the tooltip.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // components owns only the tooltip, and the other controls are disposed through the form's
      // Controls collection by base.Dispose.
      if (disposing && (components != null))
        components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// A cancelled folder dialog leaves the path and the OK button's state unchanged.
    /// </summary>
    private void browseButton_Click(object sender, EventArgs e)
    {
      // A modal folder picker. Its SelectedPath is also read again by okButton_Click.
      if (browseDialog.ShowDialog() == DialogResult.OK)
      {
        browseBox.Text = browseDialog.SelectedPath;
        okButton.Enabled = true;
      }
    }
    /// <summary>
    /// Scans the chosen folder and its subfolders for images, then copies the control values into
    /// the result fields before closing with OK.
    /// </summary>
    private void okButton_Click(object sender, EventArgs e)
    {
      // browseButton_Click copied SelectedPath into browseBox.Text, so the stored folder and the
      // scanned folder are the same path.
      m_folder = browseDialog.SelectedPath;
      m_imageList = new List<string>();
      string[] files = DirectoryHelper.GetFiles(browseBox.Text);
      // The extension match ignores case, so .JPG is accepted as well.
      foreach (var file in files)
      {
        string lowerFile = file.ToLowerInvariant();
        // TIFF files are accepted under both the .tif and .tiff extensions, and JPEG files under
        // both .jpg and .jpeg.
        if (lowerFile.EndsWith(".bmp") || lowerFile.EndsWith(".jpg") || lowerFile.EndsWith(".jpeg") || lowerFile.EndsWith(".png") || lowerFile.EndsWith(".tif") || lowerFile.EndsWith(".tiff"))
          m_imageList.Add(file);
      }
      // When nothing matches, DialogResult is never set, so the dialog stays open and the results
      // stay unset.
      if (m_imageList.Count == 0)
      {
        MessageBox.Show("No supported image formats found in specified directory.\n" +
          "Supported image formats are: BMP, JPG, PNG and TIFF", "No images found", MessageBoxButtons.OK);
        // The user must browse again before OK is enabled.
        okButton.Enabled = false;
        return;
      }
      // Grayscale is chosen whenever RGB is not checked.
      if (imageFormatRGB.Checked)
        m_pixelFormat = new PixelType(PixelType.ColorSpace.RGB);
      else
        m_pixelFormat = new PixelType(PixelType.ColorSpace.GRAYSCALE);
      // The combo indexes map one-to-one onto the size arrays because the items were added in
      // array order.
      m_imageSize = m_imageSizes[imageSizeBox.SelectedIndex];
      m_thumbnailSize = m_thumbnailSizes[thumbnailSizeBox.SelectedIndex];
      m_blockSize = m_blockSizes[blockSizeBox.SelectedIndex];
      // The up-down keeps Value between Minimum and Maximum, so the cast yields at least 1 and no
      // more than the last computed count.
      m_blockCount = (int)blockCountUpDown.Value;
      // On a modal dialog, setting DialogResult already ends the dialog, and Close follows it.
      DialogResult = DialogResult.OK;
      Close();
    }

    /// <summary>
    /// Keeps the block size no larger than the image size, then recomputes the largest block count.
    /// </summary>
    private void imageSizeBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Both sizes are taken as indexes and mapped to pixel sizes through the arrays.
      int newBlockSize = blockSizeBox.SelectedIndex;
      int newImageSize = imageSizeBox.SelectedIndex;
      // Steps down to the largest block size that fits the image. It stops at index 0 even if that
      // entry is still larger.
      while (newBlockSize > 0)
      {
        // For example, if the arrays held blocks 128 and 256 with a 128 image selected, block
        // index 1 fails this test and steps down to 0.
        if (m_imageSizes[newImageSize] >= m_blockSizes[newBlockSize])
          break;
        --newBlockSize;
      }
      if (newBlockSize < blockSizeBox.SelectedIndex)
      {
        // Detached while the index is set in code so the block-size handler does not run again.
        blockSizeBox.SelectedIndexChanged -= new EventHandler(blockSizeBox_SelectedIndexChanged);
        blockSizeBox.SelectedIndex = newBlockSize;
        blockSizeBox.SelectedIndexChanged += new EventHandler(blockSizeBox_SelectedIndexChanged);
      }
      int newBlockCount;
      // A block exactly as large as the image fits in only one position.
      if (m_imageSizes[newImageSize] == m_blockSizes[newBlockSize])
        newBlockCount = 1;
      else
      {
        // Counts every block position in both directions: (image - block + 1) squared. For
        // example, a 256 image with a 128 block gives 129 * 129 = 16641.
        newBlockCount = m_imageSizes[newImageSize] - m_blockSizes[newBlockSize] + 1;
        newBlockCount *= newBlockCount;
      }
      // The value is lowered before the maximum, so it never lies above the new range.
      if (blockCountUpDown.Value > newBlockCount) blockCountUpDown.Value = newBlockCount;
      // Setting Maximum after any lowering of Value keeps the current value inside the range.
      blockCountUpDown.Maximum = newBlockCount;
    }
    /// <summary>
    /// Same adjustment as the image-size handler, run when the block size changes.
    /// </summary>
    private void blockSizeBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      // A block size above the current image size is pulled back here the same way as in the
      // image-size handler.
      int newBlockSize = blockSizeBox.SelectedIndex;
      int newImageSize = imageSizeBox.SelectedIndex;
      while (newBlockSize > 0)
      {
        if (m_imageSizes[newImageSize] >= m_blockSizes[newBlockSize])
          break;
        --newBlockSize;
      }
      if (newBlockSize < blockSizeBox.SelectedIndex)
      {
        // Detached so that assigning the index here does not call this handler again.
        blockSizeBox.SelectedIndexChanged -= new EventHandler(blockSizeBox_SelectedIndexChanged);
        blockSizeBox.SelectedIndex = newBlockSize;
        blockSizeBox.SelectedIndexChanged += new EventHandler(blockSizeBox_SelectedIndexChanged);
      }
      int newBlockCount;
      // The count and range update below repeat the image-size handler's steps, so a change to one
      // formula has to be made in both handlers.
      if (m_imageSizes[newImageSize] == m_blockSizes[newBlockSize])
        newBlockCount = 1;
      else
      {
        newBlockCount = m_imageSizes[newImageSize] - m_blockSizes[newBlockSize] + 1;
        newBlockCount *= newBlockCount;
      }
      if (blockCountUpDown.Value > newBlockCount) blockCountUpDown.Value = newBlockCount;
      blockCountUpDown.Maximum = newBlockCount;
    }

    #region Properties
    /// <summary>
    /// These are set only when OK succeeds. Until then they keep their default values.
    /// </summary>
    public string Folder { get { return m_folder; } }
    /// <summary>
    /// Stays null if the dialog was cancelled, so callers should check for DialogResult.OK before
    /// reading it.
    /// </summary>
    public List<string> ImageList { get { return m_imageList; } }
    public PixelType PixelFormat { get { return m_pixelFormat; } }
    public int ImageSize { get { return m_imageSize; } }
    public int BlockSize { get { return m_blockSize; } }
    public int BlockCount { get { return m_blockCount; } }
    public int ThumbnailSize { get { return m_thumbnailSize; } }
    #endregion

    #region Members
    /// <summary>
    /// The designer's container, used only to own the tooltip so Dispose can free it.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private Button browseButton;
    private TextBox browseBox;
    private FolderBrowserDialog browseDialog;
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
    /// The result fields are written together in okButton_Click, and only after at least one image
    /// file has been found.
    /// </summary>
    private string m_folder;
    private List<string> m_imageList;
    private PixelType m_pixelFormat;
    private int m_imageSize;
    private int m_blockSize;
    private int m_blockCount;
    private int m_thumbnailSize;
    #endregion

  }
}
