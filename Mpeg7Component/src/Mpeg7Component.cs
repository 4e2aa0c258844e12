/*
 * Builds or loads an image feature database and answers queries against it. Initialize first tries
 * to load a stored database from the storage component. If that load throws, it asks the user for
 * a source collection, cuts random square blocks from each picture, and stores them as JPEG images
 * with thumbnails. It then computes one MPEG-7 feature row per block on several threads and saves
 * the result. Stored blocks are addressed by identifiers from zero upward; synthesized images use
 * negative identifiers, mapped to storage names through -(identifier + 1). Feature lookups,
 * distances and nearest-image ranking all go through the MPEG7 class and the shared feature
 * matrix. The image, feature and distance methods refuse work until Initialize has succeeded.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

using static TaldeRo.RelevanceFeedback.Profile;

namespace TaldeRo.RelevanceFeedback {
    /// <summary>
    /// Holds one feature database at a time. Fields set by Initialize are read by the query methods
    /// and, during a build, by the worker threads of Calculate.
    /// </summary>
    public class Mpeg7Component : IOfflineComponent, IGenericComponent {
        /// <summary>
        /// Set only after a load or a build finishes. It guards the query methods and makes a
        /// second Initialize return AlreadyInitialized.
        /// </summary>
        private bool m_initialized;
        private Guid m_guid;
        private Assembly m_assembly;
        private IStorageComponent m_storageComponent;
        /// <summary>
        /// The success value returned by every successful call, shared across calls.
        /// </summary>
        private IError m_success;
        /// <summary>
        /// File paths picked in the dialog and walked by Calculate; set to null after a load from
        /// storage.
        /// </summary>
        private List<string> m_imageList;
        private PixelType m_pixelFormat;
        /// <summary>
        /// Side of the square pictures in pixels. During a build it is the side each source picture
        /// is scaled to; afterwards it is the block side, which is the value blocks.dat stores.
        /// </summary>
        private int m_imageSize;
        /// <summary>
        /// Side of each random block and number of blocks cut per picture. Both are set only for a
        /// build and cleared to zero after it.
        /// </summary>
        private int m_blockSize, m_blockCount;
        private int m_thumbnailSize;
        private int m_imageCount;
        /// <summary>
        /// Index of the next synthetic image. It restarts at zero in each Initialize, after the
        /// loop there deletes the earlier synthetic _s.jpg files.
        /// </summary>
        private int m_syntheticCount;
        private int m_mpeg7Features;
        /// <summary>
        /// One row per stored block, indexed by non-negative identifier, with m_mpeg7Features
        /// columns.
        /// </summary>
        private MatrixF m_mpeg7Matrix;
        private CategoryManager m_categoryManager;
        /// <summary>
        /// Name-to-category pairs filled by ParseCategories, used by Calculate to tag blocks, and
        /// dropped after a build.
        /// </summary>
        private List<ImageNumber> m_categoryImageNumbers;

        public Mpeg7Component() {
            m_initialized = false;
            // The identifier is a constant, so every instance reports the same Guid.
            m_guid = new Guid("{46C60E93-E2AA-4735-AFEF-40AE4E8839A7}");
            m_assembly = Assembly.GetExecutingAssembly();
            m_success = new Success();
        }

        public Guid Guid {
            get { return m_guid; }
        }

        public Assembly Assembly {
            get { return m_assembly; }
        }

        public override string ToString() {
            return "MPEG-7";
        }

        public int FeatureCount {
            get { return m_mpeg7Features; }
        }

        public int ImageCount {
            get { return m_imageCount; }
        }

        public List<Category> CategoryList {
            get { return m_categoryManager.CategoryList; }
        }

        /// <summary>
        /// Tries the stored database first. Only an exception inside the load block leads to a
        /// rebuild. A mismatch found by the final checks, or a failed probe of synthetic files,
        /// returns CorruptDatabase without rebuilding.
        /// </summary>
        public IError Initialize(IStorageComponent storageComponent) {
            if (storageComponent == null) {
                return new MError(MError.InvalidParameter);
            }
            if (m_initialized) {
                return new MError(MError.AlreadyInitialized);
            }
            // Fields are reset first, so a failure before the load leaves no values from an
            // earlier session.
            m_pixelFormat = new PixelType(PixelType.ColorSpace.RGB);
            m_imageSize = 0;
            m_syntheticCount = 0;
            m_thumbnailSize = 0;
            m_blockSize = 0;
            m_blockCount = 0;
            m_mpeg7Features = 0;
            m_mpeg7Matrix = null;
            m_categoryManager = null;
            m_categoryImageNumbers = null;
            m_storageComponent = storageComponent;
            try {
                if (!MPEG7.Initialize()) {
                    return new MError(MError.InitializeDLL);
                }
            }
            catch (Exception e) {
                return new MError(e.ToString());
            }
            // The feature count comes from MPEG7 after its initialization. It sizes every feature
            // vector and is checked against the stored data below.
            m_mpeg7Features = MPEG7.GetFeatureCount();
            try {
                MatrixI blockDatMatrix = new MatrixI(0, 0);
                // A failed load is turned into an exception, so control jumps to the catch below
                // and the collection is rebuilt rather than the error reported.
                IError error = m_storageComponent.LoadObject("features", "blocks.dat", blockDatMatrix);
                if (error.Code != 0) {
                    throw new Exception(error.ToString());
                }
                // blocks.dat holds one row of five integers: color space, image side, thumbnail
                // side, feature count and category count, in the order Calculate writes them.
                if (blockDatMatrix.Rows != 1 || blockDatMatrix.Columns != 5) {
                    return new MError(MError.CorruptDatabase);
                }
                m_pixelFormat = new PixelType((PixelType.ColorSpace)blockDatMatrix.Data[0, 0]);
                m_imageSize = blockDatMatrix.Data[0, 1];
                m_thumbnailSize = blockDatMatrix.Data[0, 2];
                int mpeg7FeatureCount = blockDatMatrix.Data[0, 3];
                int categoryCount = blockDatMatrix.Data[0, 4];
                m_mpeg7Matrix = new MatrixF(0, 0);
                error = m_storageComponent.LoadObject("features", "mpeg7.dat", m_mpeg7Matrix);
                if (error.Code != 0) {
                    throw new Exception(error.ToString());
                }
                m_categoryManager = new CategoryManager();
                error = m_storageComponent.LoadObject("categories", "categories.dat", m_categoryManager);
                if (error.Code != 0) {
                    throw new Exception(error.ToString());
                }
                bool exists = false;
                m_imageCount = 0;
                // Images are counted by probing thumbnails 0_t.jpg, 1_t.jpg and so on until the
                // first missing one; with thumbnails 0 to 499 present the count is 500. The error
                // returned by ExistsFile is not read here, so only the flag decides.
                while (true) {
                    m_storageComponent.ExistsFile("images", m_imageCount + "_t.jpg", out exists);
                    if (exists == false) {
                        break;
                    }
                    m_imageCount++;
                }
                m_syntheticCount = 0;
                // The _s.jpg files of earlier synthetic images are deleted from index 0 upward,
                // stopping at the first missing one. Any storage error here returns
                // CorruptDatabase.
                for (int i = 0; ; i++) {
                    error = m_storageComponent.ExistsFile("synthetic", i + "_s.jpg", out exists);
                    if (error.Code != 0) {
                        return new MError(MError.CorruptDatabase);
                    }
                    if (exists == false) {
                        break;
                    }
                    error = m_storageComponent.DeleteFile("synthetic", i + "_s.jpg");
                    if (error.Code != 0) {
                        return new MError(MError.CorruptDatabase);
                    }
                }
                // All stored parts must agree. The matrix needs one row per counted image and one
                // column per feature, and both the category count and the feature count must match
                // blocks.dat.
                if (m_imageCount <= 0 ||
                    m_imageSize <= 0 ||
                    m_thumbnailSize <= 0 ||
                    m_mpeg7Matrix.Rows != m_imageCount ||
                    m_mpeg7Matrix.Columns != m_mpeg7Features ||
                    m_categoryManager.CategoryList.Count != categoryCount ||
                    mpeg7FeatureCount != m_mpeg7Features) {
                    return new MError(MError.CorruptDatabase);
                }
                m_imageList = null;
                m_initialized = true;
                return m_success;
            }
            catch (Exception) {
                // Any exception from the load, including failed LoadObject calls, clears the
                // partial state and falls through to a fresh build.
                m_pixelFormat = new PixelType(PixelType.ColorSpace.RGB);
                m_imageCount = 0;
                m_syntheticCount = 0;
                m_imageSize = 0;
                m_thumbnailSize = 0;
                m_blockSize = 0;
                m_blockCount = 0;
                m_mpeg7Matrix = null;
                m_categoryManager = null;
                m_categoryImageNumbers = null;
            }
            string folder;
            // The user picks the source pictures and the sizes. Cancelling returns Cancel and
            // leaves the component uninitialized.
            using (MForm form = new MForm("D:\\Media\\Image Databases")) {
                if (form.ShowDialog() != DialogResult.OK) {
                    return new MError(MError.Cancel);
                }
                m_imageList = form.ImageList;
                m_pixelFormat = form.PixelFormat;
                m_imageSize = form.ImageSize;
                m_blockSize = form.BlockSize;
                m_blockCount = form.BlockCount;
                m_thumbnailSize = form.ThumbnailSize;
                folder = form.Folder;
            }
            m_categoryManager = new CategoryManager();
            m_categoryImageNumbers = new List<ImageNumber>();
            // Categories from the chosen folder go into m_categoryManager, and the name list that
            // Calculate uses to tag blocks is filled as well.
            if (!m_categoryManager.ParseCategories(folder, m_categoryImageNumbers)) {
                return new MError(MError.ParseCategoriesError);
            }
            // Calculate runs on a background thread while the progress dialog is shown modally.
            // The worker reports its outcome through form.Done with OK or Abort, and that result
            // is compared below.
            using (ProgressForm form = new ProgressForm("Performing MPEG-7...")) {
                ManualResetEvent stopEvent = new ManualResetEvent(false);
                ThreadStart threadStart = delegate {
                    Calculate(form, stopEvent);
                };
                Thread thread = new Thread(threadStart);
                thread.IsBackground = true;
                thread.Start();
                DialogResult result = form.ShowDialog();
                if (result != DialogResult.OK) {
                    // On cancel the stop event is raised and the worker is awaited before
                    // returning, so it no longer touches this component's fields afterwards.
                    // Abort comes from a failed save or from a collection without any block.
                    stopEvent.Set();
                    thread.Join();
                    return new MError(result == DialogResult.Abort ? MError.Error : MError.Cancel);
                }
                // The block settings are only needed by the build. m_imageSize already holds the
                // block side, set in Calculate.
                m_blockSize = 0;
                m_blockCount = 0;
                m_categoryImageNumbers = null;
            }
            m_initialized = true;
            return m_success;
        }

        /// <summary>
        /// Clears the flag before shutting down MPEG7 and ignores any exception from it, so the
        /// component can be initialized again. Loaded data stays in the fields until the next
        /// Initialize resets them.
        /// </summary>
        public IError Terminate() {
            if (!m_initialized) {
                return new MError(MError.NotYetInitialized);
            }
            m_initialized = false;
            try {
                MPEG7.Terminate();
            }
            catch (Exception) {
            }

            return m_success;
        }

        /// <summary>
        /// Adds no menu items and always succeeds.
        /// </summary>
        public IError GetMenuItems(params List<ToolStripMenuItem>[] menuitemLists) {
            return m_success;
        }

        /// <summary>
        /// There is no separate original image, so the standard image is returned.
        /// </summary>
        public IError GetImageOriginal(int identifier, out Bitmap image) {
            return GetImageStandard(identifier, out image);
        }

        /// <summary>
        /// Loads JPEG bytes from storage and decodes them. A storage error is passed back
        /// unchanged; a decoding failure becomes an MError carrying the exception text.
        /// </summary>
        public IError GetImageStandard(int identifier, out Bitmap image) {
            image = null;

            if (!m_initialized) {
                return new MError(MError.NotYetInitialized);
            }

            byte[] imageData;
            IError error;
            // Non-negative identifiers name stored blocks and negative ones name synthetic images.
            // For example, -1 loads synthetic 0_s.jpg and -3 loads 2_s.jpg, since -(-3 + 1) is 2.
            if (identifier >= 0) {
                error = m_storageComponent.LoadFile("images", identifier + "_s.jpg", out imageData);
            }
            else {
                error = m_storageComponent.LoadFile("synthetic", (-(identifier + 1)) + "_s.jpg", out imageData);
            }

            if (error.Code != 0) {
                return error;
            }

            try {
                using (MemoryStream ms = new MemoryStream(imageData)) {
                    // The image is copied, for a loaded image needs its stream, which closes here.
                    using (Image loaded = Image.FromStream(ms))
                        image = new Bitmap(loaded);
                }
            }
            catch (Exception e) {
                return new MError(e.ToString());
            }

            return m_success;
        }

        /// <summary>
        /// Same lookup and identifier mapping as GetImageStandard, but on the _t.jpg thumbnail
        /// files.
        /// </summary>
        public IError GetImageThumbnail(int identifier, out Bitmap image) {
            image = null;

            if (!m_initialized) {
                return new MError(MError.NotYetInitialized);
            }

            byte[] imageData;
            IError error;
            if (identifier >= 0) {
                error = m_storageComponent.LoadFile("images", identifier + "_t.jpg", out imageData);
            }
            else {
                error = m_storageComponent.LoadFile("synthetic", (-(identifier + 1)) + "_t.jpg", out imageData);
            }

            if (error.Code != 0) {
                return error;
            }

            try {
                using (MemoryStream ms = new MemoryStream(imageData)) {
                    using (Image loaded = Image.FromStream(ms))
                        image = new Bitmap(loaded);
                }
            }
            catch (Exception e) {
                return new MError(e.ToString());
            }

            return m_success;
        }

        public IError GetImageFeatures(int identifier, out float[] features) {
            features = null;

            if (!m_initialized) {
                return new MError(MError.NotYetInitialized);
            }

            if (identifier >= 0) {
                // The row of m_mpeg7Matrix is copied element by element, so changes to the
                // returned array do not reach the matrix.
                features = new float[m_mpeg7Features];
                for (int i = 0; i < m_mpeg7Features; i++) {
                    features[i] = m_mpeg7Matrix.Data[identifier, i];
                }
            }
            else {
                // Synthetic features are stored in N.dat as a one-row matrix. The column check
                // rejects files with another feature count, and the block copy takes the first
                // row, which is the start of the matrix storage.
                MatrixF matrix = new MatrixF(0, 0);
                IError error = m_storageComponent.LoadObject("synthetic", (-(identifier + 1)) + ".dat", matrix);
                if (error.Code != 0) {
                    return error;
                }
                if (matrix.Columns != FeatureCount) {
                    return new MError(MError.CorruptSynthetic);
                }
                features = new float[matrix.Columns];
                Buffer.BlockCopy(matrix.Data, 0, features, 0, matrix.Columns * sizeof(float));
            }

            return m_success;
        }

        /// <summary>
        /// Appends the categories of a stored block to the caller's list without clearing it.
        /// Synthetic identifiers add nothing and still succeed; a block index at or above the image
        /// count is rejected.
        /// </summary>
        public IError GetImageCategories(int identifier, List<Category> categories) {
            if (!m_initialized) {
                return new MError(MError.NotYetInitialized);
            }

            if (identifier >= 0) {
                if (identifier >= m_imageCount) {
                    return new MError(MError.InvalidParameter);
                }
                foreach (Category category in m_categoryManager.IdentifierMap[identifier]) {
                    categories.Add(category);
                }
            }

            return m_success;
        }

        /// <summary>
        /// Gathers the thumbnail, categories and features in that order and stops at the first
        /// error. The thumbnail call also performs the initialization check.
        /// </summary>
        public IError GetImageRepresentation(int identifier, out Representation representation) {
            representation = null;

            Bitmap thumbnail;
            IError error = GetImageThumbnail(identifier, out thumbnail);
            if (error.Code != 0) {
                return error;
            }
            List<Category> categories = new List<Category>();
            error = GetImageCategories(identifier, categories);
            if (error.Code != 0) {
                return error;
            }
            float[] features;
            error = GetImageFeatures(identifier, out features);
            if (error.Code != 0) {
                return error;
            }
            representation = new Representation(identifier, thumbnail, categories, features);
            return m_success;
        }

        /// <summary>
        /// The list's Capacity on entry is the number of results wanted, where 0 or more than the
        /// collection means all. Every stored block is scored, the list is sorted with
        /// ImageDistance.Sort and then cut to that many. With capacity 10 and 500 blocks, 500
        /// distances are computed and the first 10 of the sorted order are kept.
        /// </summary>
        public IError GetNearestImages(float[] features, List<ImageDistance> distanceList) {
            if (!m_initialized) {
                return new MError(MError.NotYetInitialized);
            }
            int count = distanceList.Capacity;
            if (count == 0 || count > m_imageCount) {
                count = m_imageCount;
            }
            // Capacity is raised to hold one entry per block before any are added, since the
            // requested count has already been read from it.
            distanceList.Capacity = m_imageCount;
            for (int i = 0; i < m_imageCount; i++) {
                double distance = 0;
                unsafe {
                    // The pinned matrix is addressed as one flat buffer, so row i starts at i *
                    // m_mpeg7Features. With 150 features, row 2 starts at element 300.
                    fixed (float* buffer1 = m_mpeg7Matrix.Data) {
                        fixed (float* buffer2 = features) {
                            distance += MPEG7.GetDistance(&buffer1[i * m_mpeg7Features], buffer2);
                        }
                    }
                }
                distanceList.Add(new ImageDistance(i, (float)distance));
            }
            distanceList.Sort(ImageDistance.Sort);
            if (count != m_imageCount) {
                // Entries past the requested count are removed, and Capacity is lowered to match
                // so it again reflects the result size.
                distanceList.RemoveRange(count, distanceList.Count - count);
                distanceList.Capacity = count;
            }

            return m_success;
        }

        /// <summary>
        /// Both vectors must have exactly m_mpeg7Features values. On any rejection the output stays
        /// float.MaxValue.
        /// </summary>
        public IError GetDistance(float[] features1, float[] features2, out float distance) {
            distance = float.MaxValue;

            if (!m_initialized) {
                return new MError(MError.NotYetInitialized);
            }
            if (features1 == null || features2 == null) {
                return new MError(MError.InvalidParameter);
            }
            if (features1.Length != m_mpeg7Features || features1.Length != features2.Length) {
                return new MError(MError.InvalidParameter);
            }

            double tdistance = 0;
            unsafe {
                fixed (float* featureBuffer1 = features1, featureBuffer2 = features2) {
                    tdistance += (float)MPEG7.GetDistance(featureBuffer1, featureBuffer2);
                }
            }
            distance = (float)tdistance;

            return m_success;
        }

        /// <summary>
        /// For callers that need no thumbnail: the thumbnail is disposed here, while the identifier
        /// and the error pass through.
        /// </summary>
        public IError SynthesizeImage(float[] features, out int identifier) {
            Bitmap thumbnail = null;
            IError error = SynthesizeImage(features, out identifier, out thumbnail);
            if (thumbnail != null) {
                thumbnail.Dispose();
            }
            return error;
        }

        /// <summary>
        /// Stores a new synthetic image as _s.jpg, _t.jpg and .dat under the next synthetic index,
        /// and returns it as identifier -(index + 1), so the first one is -1. A failed thumbnail or
        /// feature save deletes the JPEG files already written for that index. m_syntheticCount
        /// advances only on success, so a failed call leaves the same index for the next one.
        /// </summary>
        public IError SynthesizeImage(float[] features, out int identifier, out Bitmap thumbnail) {
            identifier = 0;
            thumbnail = null;

            if (!m_initialized) {
                return new MError(MError.NotYetInitialized);
            }
            if (features == null) {
                return new MError(MError.InvalidParameter);
            }
            if (features.Length != m_mpeg7Features) {
                return new MError(MError.InvalidParameter);
            }

            IError error;

            // A three-row matrix with one column per pixel is rendered through MatrixToBitmap as a
            // square of side m_imageSize.
            MatrixF imageMatrix = new MatrixF(3, m_imageSize * m_imageSize);
            Bitmap image = MatrixToBitmap(imageMatrix, m_imageSize);
            using (MemoryStream stream = new MemoryStream()) {
                image.Save(stream, ImageFormat.Jpeg);
                error = m_storageComponent.SaveFile("synthetic", m_syntheticCount + "_s.jpg", stream.ToArray());
                if (error.Code != 0) {
                    image.Dispose();
                    return error;
                }
            }

            // The thumbnail is drawn from the full image with high-quality bicubic scaling to an
            // m_thumbnailSize square.
            Bitmap thumbnailImage = new Bitmap(m_thumbnailSize, m_thumbnailSize);
            using (Graphics graphics = Graphics.FromImage(thumbnailImage)) {
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(image, 0, 0, m_thumbnailSize, m_thumbnailSize);
            }
            using (MemoryStream stream = new MemoryStream()) {
                thumbnailImage.Save(stream, ImageFormat.Jpeg);
                error = m_storageComponent.SaveFile("synthetic", m_syntheticCount + "_t.jpg", stream.ToArray());
                if (error.Code != 0) {
                    m_storageComponent.DeleteFile("synthetic", m_syntheticCount + "_s.jpg");
                    thumbnailImage.Dispose();
                    image.Dispose();
                    return error;
                }
            }

            // Features are read from the bitmap in memory, not from the saved JPEG, so JPEG
            // compression does not affect them.
            BitmapData imageData = image.LockBits(new Rectangle(0, 0, m_imageSize, m_imageSize), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            byte[] colorFeatureData = new byte[m_imageSize * m_imageSize * 3];
            byte[] intensityFeatureData = new byte[m_imageSize * m_imageSize];
            int containerIndex = 0, containerIteratorIndex = 0;
            for (int y = 0; y < m_imageSize; y++) {
                unsafe {
                    // Each row starts at Scan0 plus y times Stride, because rows can be padded
                    // beyond 3 * m_imageSize bytes.
                    byte* pixel = (byte*)imageData.Scan0 + (y * imageData.Stride);
                    for (int x = 0; x < m_imageSize; x++) {
                        // 24-bit pixels are stored as blue, green, red, so offset 2 is written
                        // first as red.
                        colorFeatureData[containerIndex++] = *(pixel + 2);
                        colorFeatureData[containerIndex++] = *(pixel + 1);
                        colorFeatureData[containerIndex++] = *(pixel + 0);
                        // Intensity is the weighted sum 0.299 R + 0.587 G + 0.114 B, truncated to
                        // a byte. Pure red 255 gives 76, from 76.245.
                        intensityFeatureData[containerIteratorIndex++] = (byte)(0.299f * *(pixel + 2) + 0.587f * *(pixel + 1) + 0.114f * *(pixel + 0));
                        pixel += 3;
                    }
                }
            }
            image.UnlockBits(imageData);
            image.Dispose();

            float[] featureVector = new float[m_mpeg7Features];
            MPEG7.GetFeatures(colorFeatureData, intensityFeatureData, m_imageSize, m_imageSize, featureVector);
            // The computed features overwrite the caller's array, which has just been checked to
            // hold m_mpeg7Features values.
            Buffer.BlockCopy(featureVector, 0, features, 0, m_mpeg7Features * sizeof(float));

            // Saved as a one-row matrix, the shape GetImageFeatures reads back.
            MatrixF featureMatrix = new MatrixF(1, features.Length);
            for (int i = 0; i < features.Length; i++) {
                featureMatrix.Data[0, i] = features[i];
            }
            error = m_storageComponent.SaveObject("synthetic", m_syntheticCount + ".dat", featureMatrix);
            if (error.Code != 0) {
                m_storageComponent.DeleteFile("synthetic", m_syntheticCount + "_s.jpg");
                m_storageComponent.DeleteFile("synthetic", m_syntheticCount + "_t.jpg");
                thumbnailImage.Dispose();
                return error;
            }

            // With m_syntheticCount 4, the files are 4_s.jpg, 4_t.jpg and 4.dat, the identifier is
            // -5, and the next call uses index 5.
            identifier = -(m_syntheticCount + 1);
            thumbnail = thumbnailImage;
            m_syntheticCount++;

            return m_success;
        }

        /// <summary>
        /// Builds a square 24-bit bitmap from a channel-by-pixel matrix, where column i * imageSize
        /// + j is the pixel in row i, column j. With side 64, row 1, column 2 is column 66. The
        /// channel layout follows m_pixelFormat, not the matrix shape: RGB reads rows 0 to 2 as
        /// red, green and blue, grayscale repeats row 0 in all three channels, and other color
        /// spaces leave the new bitmap's pixels as they are.
        /// </summary>
        private Bitmap MatrixToBitmap(MatrixF m, int imageSize) {
            Bitmap image = new Bitmap(imageSize, imageSize);
            BitmapData data = image.LockBits(new Rectangle(0, 0, imageSize, imageSize), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            switch (m_pixelFormat.Color) {
                case PixelType.ColorSpace.RGB:
                    for (int i = 0; i < imageSize; i++) {
                        unsafe {
                            byte* pixel = (byte*)data.Scan0 + (i * data.Stride);
                            // Values are cast to byte, and the blue, green, red byte order of
                            // 24-bit pixels puts red at offset 2.
                            for (int j = 0; j < imageSize; j++) {
                                *(pixel + 2) = (byte)m.Data[0, i * imageSize + j];
                                *(pixel + 1) = (byte)m.Data[1, i * imageSize + j];
                                *(pixel + 0) = (byte)m.Data[2, i * imageSize + j];
                                pixel += 3;
                            }
                        }
                    }
                    break;
                case PixelType.ColorSpace.GRAYSCALE:
                    for (int i = 0; i < imageSize; i++) {
                        unsafe {
                            byte* pixel = (byte*)data.Scan0 + (i * data.Stride);
                            for (int j = 0; j < imageSize; j++) {
                                byte c = (byte)m.Data[0, i * imageSize + j];
                                *(pixel + 2) = c;
                                *(pixel + 1) = c;
                                *(pixel + 0) = c;
                                pixel += 3;
                            }
                        }
                    }
                    break;
            }
            image.UnlockBits(data);
            return image;
        }

        /// <summary>
        /// Runs on the worker thread started by Initialize and builds the database in two phases
        /// tracked by the FIRST bar. First it cuts blocks from every chosen picture; then it
        /// computes features for all blocks in parallel and saves everything. Blocks get
        /// consecutive identifiers across all pictures, taken from the list length just before each
        /// one is added.
        /// </summary>
        private void Calculate(ProgressForm form, ManualResetEvent stopEvent) {
            IError error;

            form.SetText(ProgressForm.ProgressBar.FIRST, "processing images...");
            form.SetMinimum(ProgressForm.ProgressBar.FIRST, 0);
            form.SetMaximum(ProgressForm.ProgressBar.FIRST, 2);
            form.SetStep(ProgressForm.ProgressBar.FIRST, 1);
            form.SetStyle(ProgressForm.ProgressBar.FIRST, ProgressBarStyle.Blocks);
            form.SetText(ProgressForm.ProgressBar.LAST, "");
            form.SetMinimum(ProgressForm.ProgressBar.LAST, 0);
            form.SetMaximum(ProgressForm.ProgressBar.LAST, m_imageList.Count);
            form.SetStep(ProgressForm.ProgressBar.LAST, 1);
            form.SetStyle(ProgressForm.ProgressBar.LAST, ProgressBarStyle.Blocks);

            // Each entry is one block's pixel matrix, and its position in the list is the block's
            // identifier and file index.
            List<MatrixF> samplificationList = new List<MatrixF>(m_imageList.Count * m_blockCount);
            for (int i = 0; i < m_imageList.Count; i++) {
                form.SetText(ProgressForm.ProgressBar.LAST, "image " + (i + 1) + " of " + m_imageList.Count);

                try {
                    string file = m_imageList[i];
                    string filename = Path.GetFileNameWithoutExtension(file);
                    // A path without an extension, or with an empty name, is passed over.
                    if (!Path.HasExtension(file) || filename.Length == 0) {
                        continue;
                    }
                    // The picture is first scaled to an m_imageSize square, so block corners are
                    // chosen in that scaled frame.
                    using (FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read)) {
                        using (Bitmap originalImage = (Bitmap)Image.FromStream(fileStream, true, false)) {
                            using (Bitmap bitmap = new Bitmap(m_imageSize, m_imageSize)) {
                                using (Graphics graphics = Graphics.FromImage(bitmap)) {
                                    graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                    graphics.DrawImage(originalImage, 0, 0, m_imageSize, m_imageSize);
                                }
                                // Corners already used for this picture are remembered and a
                                // repeated draw is retried, so one picture yields m_blockCount
                                // blocks with distinct corners.
                                List<Point> positionList = new List<Point>(m_blockCount);
                                for (int j = 0; j < m_blockCount; j++)
                                {
                                    Point position = new Point();
                                    do {
                                        // Positions range from 0 to m_imageSize - m_blockSize,
                                        // keeping each block inside the image; with 256 and 64 the
                                        // corner ranges up to 192.
                                        position.X = StaticRandom.Next(m_imageSize - m_blockSize + 1);
                                        position.Y = StaticRandom.Next(m_imageSize - m_blockSize + 1);
                                    }
                                    while (positionList.Contains(position));
                                    positionList.Add(position);
                                    BitmapData imageData = bitmap.LockBits(new Rectangle(0, 0, m_imageSize, m_imageSize), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                                    MatrixF matrix = null;

                                    unsafe {
                                        if (m_pixelFormat.Color == PixelType.ColorSpace.GRAYSCALE) {
                                            matrix = new MatrixF(1, m_blockSize * m_blockSize);
                                            int index = 0;
                                            for (int y = 0; y < m_blockSize; y++) {
                                                // Each block row starts at the block corner: Scan0,
                                                // plus (Y + y) rows of Stride bytes, plus 3 bytes
                                                // for each pixel of X.
                                                byte* pixel = (byte*)imageData.Scan0 + ((position.Y + y) * imageData.Stride) + position.X * 3;
                                                for (int x = 0; x < m_blockSize; x++) {
                                                    // Grayscale blocks keep only the weighted intensity
                                                    // in a single row; RGB blocks keep three rows.
                                                    matrix.Data[0, index] = 0.299f * *(pixel + 2) + 0.587f * *(pixel + 1) + 0.114f * *(pixel + 0);
                                                    index++;
                                                    pixel += 3;
                                                }
                                            }
                                        }
                                        else if (m_pixelFormat.Color == PixelType.ColorSpace.RGB) {
                                            matrix = new MatrixF(3, m_blockSize * m_blockSize);
                                            int index = 0;
                                            for (int y = 0; y < m_blockSize; y++) {
                                                byte* pixel = (byte*)imageData.Scan0 + ((position.Y + y) * imageData.Stride) + position.X * 3;
                                                for (int x = 0; x < m_blockSize; x++) {
                                                    matrix.Data[0, index] = *(pixel + 2);
                                                    matrix.Data[1, index] = *(pixel + 1);
                                                    matrix.Data[2, index] = *(pixel + 0);
                                                    index++;
                                                    pixel += 3;
                                                }
                                            }
                                        }
                                    }
                                    bitmap.UnlockBits(imageData);
                                    // The block is saved as a JPEG and a thumbnail under the
                                    // current block index. A failed save throws to the catch
                                    // below.
                                    using (Bitmap sampleBitmap = MatrixToBitmap(matrix, m_blockSize)) {
                                        using (MemoryStream sampleStream = new MemoryStream()) {
                                            sampleBitmap.Save(sampleStream, ImageFormat.Jpeg);
                                            error = m_storageComponent.SaveFile("images", samplificationList.Count + "_s.jpg", sampleStream.ToArray());
                                            if (error.Code != 0) {
                                                throw new Exception(error.ToString());
                                            }
                                        }
                                        using (Bitmap thumbnailBitmap = new Bitmap(m_thumbnailSize, m_thumbnailSize)) {
                                            using (Graphics graphics = Graphics.FromImage(thumbnailBitmap)) {
                                                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                                graphics.DrawImage(sampleBitmap, 0, 0, m_thumbnailSize, m_thumbnailSize);
                                            }
                                            using (MemoryStream thumbnailStream = new MemoryStream()) {
                                                thumbnailBitmap.Save(thumbnailStream, ImageFormat.Jpeg);
                                                error = m_storageComponent.SaveFile("images", samplificationList.Count + "_t.jpg", thumbnailStream.ToArray());
                                                if (error.Code != 0) {
                                                    throw new Exception(error.ToString());
                                                }
                                            }
                                        }
                                    }
                                    // Every category entry whose name matches the picture's file
                                    // name without extension tags this block, so all blocks of one
                                    // picture share its categories.
                                    foreach (ImageNumber imageNumber in m_categoryImageNumbers) {
                                        if (imageNumber.Name == filename) {
                                            m_categoryManager.AddIdentifier(samplificationList.Count, imageNumber.Number);
                                        }
                                    }
                                    samplificationList.Add(matrix);
                                }
                            }
                        }
                    }
                }
                catch (Exception) {
                    // A failure removes the files of the block being written and skips the rest of
                    // that picture. Blocks of that picture already added stay, and the next block
                    // reuses the freed index.
                    m_storageComponent.DeleteFile("images", samplificationList.Count + "_s.jpg");
                    m_storageComponent.DeleteFile("images", samplificationList.Count + "_t.jpg");
                }
                // Cancelling in Initialize sets the stop event. Waiting with a zero timeout polls
                // it without blocking, and the loop ends only when the step is refused and the
                // event is set.
                if (!form.PerformStep(ProgressForm.ProgressBar.LAST) && stopEvent.WaitOne(0, false)) {
                    return;
                }
            }
            if (samplificationList.Count == 0) {
                form.Done(DialogResult.Abort);
                return;
            }
            // Block files of an earlier, larger build are removed.
            BlockFiles.DeleteFrom(m_storageComponent, samplificationList.Count);

            // From here m_imageSize means the block side, since the features and the stored
            // database describe blocks.
            m_imageCount = samplificationList.Count;
            m_imageSize = m_blockSize;
            form.SetText(ProgressForm.ProgressBar.FIRST, "determining MPEG-7 features...");
            form.PerformStep(ProgressForm.ProgressBar.FIRST);
            form.Reset(ProgressForm.ProgressBar.LAST);
            form.SetMaximum(ProgressForm.ProgressBar.LAST, samplificationList.Count);
            form.SetText(ProgressForm.ProgressBar.LAST, "");
            m_mpeg7Matrix = new MatrixF(samplificationList.Count, m_mpeg7Features);

            Thread[] threads = new Thread[Environment.ProcessorCount];
            // Blocks are split into contiguous chunks, with the last thread taking the remainder.
            // With 10 blocks and 4 processors the chunk size is 2, giving 0–1, 2–3, 4–5 and 6–9.
            // With fewer blocks than processors the chunk size is 0, so every thread but the last
            // gets an empty range.
            int chunkSize = samplificationList.Count / Environment.ProcessorCount;
            for (int i = 0; i < Environment.ProcessorCount; i++) {
                int start = i * chunkSize;
                int end;
                if (i < Environment.ProcessorCount - 1) {
                    end = ((i + 1) * chunkSize) - 1;
                }
                else {
                    end = samplificationList.Count - 1;
                }
                // start and end are declared inside the loop, so each delegate captures its own
                // pair. Threads write disjoint rows of m_mpeg7Matrix, one per block, at byte
                // offset j * m_mpeg7Features * 4.
                ThreadStart threadStart = delegate {
                    float[] features = new float[m_mpeg7Features];
                    for (int j = start; j <= end; j++) {
                        // The label reads the shared bar's value, so with several threads it shows
                        // overall progress rather than j.
                        int index = form.GetValue(ProgressForm.ProgressBar.LAST);
                        if (m_blockCount == 1) {
                            form.SetText(ProgressForm.ProgressBar.LAST, "processing image " + (index + 1) + " of " + samplificationList.Count);
                        }
                        else {
                            form.SetText(ProgressForm.ProgressBar.LAST, "processing block " + (index + 1) + " of " + samplificationList.Count);
                        }

                        // The feature call takes interleaved R, G, B bytes plus a separate
                        // intensity plane; grayscale blocks repeat their one value in all three
                        // channels.
                        byte[] imageFeatureData = new byte[m_imageSize * m_imageSize * 3];
                        byte[] intensityFeatureData = new byte[m_imageSize * m_imageSize];
                        if (m_pixelFormat.Color == PixelType.ColorSpace.GRAYSCALE) {
                            for (int k = 0; k < m_imageSize * m_imageSize; k++) {
                                imageFeatureData[k * 3] = (byte)samplificationList[j].Data[0, k];
                                imageFeatureData[k * 3 + 1] = (byte)samplificationList[j].Data[0, k];
                                imageFeatureData[k * 3 + 2] = (byte)samplificationList[j].Data[0, k];
                                intensityFeatureData[k] = (byte)samplificationList[j].Data[0, k];
                            }
                        }
                        else if (m_pixelFormat.Color == PixelType.ColorSpace.RGB) {
                            for (int k = 0; k < m_imageSize * m_imageSize; k++) {
                                imageFeatureData[k * 3] = (byte)samplificationList[j].Data[0, k];
                                imageFeatureData[k * 3 + 1] = (byte)samplificationList[j].Data[1, k];
                                imageFeatureData[k * 3 + 2] = (byte)samplificationList[j].Data[2, k];
                                intensityFeatureData[k] = (byte)(0.299f * imageFeatureData[k * 3] + 0.587f * imageFeatureData[k * 3 + 1] + 0.114f * imageFeatureData[k * 3 + 2]);
                            }
                        }
                        MPEG7.GetFeatures(imageFeatureData, intensityFeatureData, m_imageSize, m_imageSize, features);
                        Buffer.BlockCopy(features, 0, m_mpeg7Matrix.Data, j * m_mpeg7Features * sizeof(float), m_mpeg7Features * sizeof(float));
                        // A refused step ends this thread's share early.
                        if (!form.PerformStep(ProgressForm.ProgressBar.LAST)) {
                            break;
                        }
                    }
                };
                threads[i] = new Thread(threadStart);
                threads[i].IsBackground = true;
                threads[i].Start();
            }
            // All feature threads are joined before the stop check and the saves, so no thread is
            // still writing the matrix when it is checked or saved.
            for (int i = 0; i < Environment.ProcessorCount; i++) {
                threads[i].Join();
            }

            // After a cancel nothing is saved; Initialize is waiting in Join and then returns
            // Cancel.
            if (stopEvent.WaitOne(0, false)) {
                return;
            }

            try {
                // The row matches what Initialize reads back: color space, block side, thumbnail
                // side, feature count and category count.
                MatrixI blockDatMatrix = new MatrixI(1, 5);
                blockDatMatrix.Data[0, 0] = (int)m_pixelFormat.Color;
                blockDatMatrix.Data[0, 1] = m_imageSize;
                blockDatMatrix.Data[0, 2] = m_thumbnailSize;
                blockDatMatrix.Data[0, 3] = m_mpeg7Features;
                blockDatMatrix.Data[0, 4] = m_categoryManager.CategoryList.Count;
                // The first failed save ends the method, and the dialog closes with Abort.
                if (m_storageComponent.SaveObject("features", "blocks.dat", blockDatMatrix).Code != 0 ||
                    m_storageComponent.SaveObject("features", "mpeg7.dat", m_mpeg7Matrix).Code != 0 ||
                    m_storageComponent.SaveObject("categories", "categories.dat", m_categoryManager).Code != 0) {
                    form.Done(DialogResult.Abort);
                    return;
                }
            }
            catch (Exception) {
                form.Done(DialogResult.Abort);
                return;
            }
            // Only this result lets Initialize mark the component as ready.
            form.Done(DialogResult.OK);
        }
    }
}
