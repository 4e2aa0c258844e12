/*
 * Builds and serves a principal-component (eigenimage) index of square image blocks. Initialize
 * first tries to load a stored model through the storage component: header, mean image,
 * eigenvectors, eigenvalues, per-image projections and categories. It checks their sizes against
 * each other. If loading throws, the user picks source images and settings in KLTForm, and
 * Calculate builds a new model on a background thread while a ProgressForm waits modally.
 * Calculate samples random blocks, saves them as the indexed images, centres them on their mean,
 * forms a covariance matrix on several threads, takes eigenvectors with ARPACK, projects the
 * blocks and saves everything. Afterwards most query methods need the component initialized;
 * non-negative identifiers name indexed images, and negative ones name synthetic images that
 * SynthesizeImage reconstructs from feature vectors.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using static TaldeRo.RelevanceFeedback.Profile;

namespace TaldeRo.RelevanceFeedback {
    /// <summary>
    /// Holds one model at a time, and m_initialized gates the queries. The model fields are written
    /// either by loading in Initialize or by Calculate on a worker thread while Initialize waits on
    /// the progress dialog.
    /// </summary>
    public class KLT : IOfflineComponent, IGenericComponent {
        #region Portable

        // the number of features to use when calculating the distance between two feature vectors
        // only the last m_featuresToUse features are used
        private const int m_featuresToUse = 3;

        /// <summary>
        /// Paths of the source files chosen in KLTForm. Only Calculate reads them, and the field is
        /// set to null when a stored model loads.
        /// </summary>
        private List<string> m_imageList;
        /// <summary>
        /// Channel layout of every stored matrix: one channel for grayscale, three (R, G, B) for
        /// RGB. Its Channels count sets the width of the mean image and the row count of the
        /// eigenvectors.
        /// </summary>
        private PixelType m_pixelFormat;
        /// <summary>
        /// Side length in pixels of each indexed image. After a build it equals m_blockSize, since
        /// the sampled blocks become the images.
        /// </summary>
        private int m_imageSize;
        /// <summary>
        /// Side of the square blocks cut from each source file. Used only while building and reset
        /// to zero afterwards.
        /// </summary>
        private int m_blockSize;
        /// <summary>
        /// Blocks sampled per source file. Build-only, like m_blockSize.
        /// </summary>
        private int m_blockCount;
        private int m_thumbnailSize;
        /// <summary>
        /// Number of eigenvectors, which is also the length of every feature vector.
        /// </summary>
        private int m_vectorCount;
        /// <summary>
        /// Eigenvectors as columns: Channels × imageSize² rows with pixel values interleaved (row =
        /// pixel·Channels + channel), and m_vectorCount columns.
        /// </summary>
        private MatrixF m_eigenVectors;
        /// <summary>
        /// One column holding m_vectorCount eigenvalues.
        /// </summary>
        private MatrixF m_eigenValues;
        /// <summary>
        /// Feature vectors of the indexed images: row j is the projection of mean-centred image j
        /// onto each eigenvector. GetImageFeatures and GetNearestImages read their rows from here.
        /// </summary>
        private MatrixF m_eigenSpace;
        /// <summary>
        /// One row with the per-pixel mean in the same interleaved layout as the eigenvector rows.
        /// During Calculate it first accumulates sums and is divided by the block count in step 3.
        /// </summary>
        private MatrixF m_meanImage;
        /// <summary>
        /// Indexed images are numbered 0 to m_imageCount − 1, both as files in the images folder
        /// and as rows of m_eigenSpace.
        /// </summary>
        private int m_imageCount;
        /// <summary>
        /// Synthetic images made this session. It is also the file number the next SynthesizeImage
        /// writes.
        /// </summary>
        private int m_syntheticCount;
        private CategoryManager m_categoryManager;
        /// <summary>
        /// Name and category-number pairs parsed from the source folder. Used only during a build,
        /// to tag each block with the categories of its source file.
        /// </summary>
        private List<ImageNumber> m_categoryImageNumbers;

        #region Interface IComponent

        private bool m_initialized;
        private Guid m_guid;
        private System.Reflection.Assembly m_assembly;

        /// <summary>
        /// Leaves the component uninitialized. m_success is one shared success result returned by
        /// every call that succeeds.
        /// </summary>
        public KLT() {
            m_initialized = false;
            m_guid = new Guid("{666CC23B-6722-40ec-9CD8-3E70E45CE240}");
            m_assembly = System.Reflection.Assembly.GetExecutingAssembly();
            m_success = new Success();
        }

        public Guid Guid {
            get {
                return m_guid;
            }
        }
        public System.Reflection.Assembly Assembly {
            get {
                return m_assembly;
            }
        }
        public override string ToString() {
            return "KLT";
        }

        #endregion

        #region Interface IGenericComponent

        /// <summary>
        /// Every load and save goes through this storage. Initialize sets it before anything is
        /// read.
        /// </summary>
        IStorageComponent m_storageComponent;
        /// <summary>
        /// Shared success result, created once in the constructor.
        /// </summary>
        IError m_success;

        public int FeatureCount {
            get {
                return m_vectorCount;
            }
        }
        public int ImageCount {
            get {
                return m_imageCount;
            }
        }
        /// <summary>
        /// Reads through to the category manager, which stays null until Initialize loads or builds
        /// one.
        /// </summary>
        public List<Category> CategoryList {
            get {
                return m_categoryManager.CategoryList;
            }
        }
        /// <summary>
        /// Tries to load a stored model first and falls back to building one interactively. Any
        /// exception while loading, and every failed LoadObject is turned into one, discards
        /// partial state and leads to the build. A malformed header, a failing synthetic-folder
        /// call or failed size checks return CorruptDatabase without building. A second call
        /// without Terminate is refused.
        /// </summary>
        public IError Initialize(IStorageComponent storageComponent) {
            if (storageComponent == null) {
                return new KLTError(KLTError.InvalidParameter);
            }
            if (m_initialized) {
                return new KLTError(KLTError.AlreadyInitialized);
            }

            // Fields are reset first so a failed load leaves no values from an earlier model.
            m_pixelFormat = new PixelType(PixelType.ColorSpace.GRAYSCALE);
            m_imageSize = 0;
            m_imageCount = 0;
            m_syntheticCount = 0;
            m_thumbnailSize = 0;
            m_blockSize = 0;
            m_blockCount = 0;
            m_vectorCount = 0;
            m_meanImage = null;
            m_eigenVectors = null;
            m_eigenValues = null;
            m_eigenSpace = null;
            m_categoryManager = null;
            m_categoryImageNumbers = null;
            m_storageComponent = storageComponent;

            try {
                // 1. load "features/blocks.dat", "features/meanimage.dat", "features/eigenvectors.dat" and "features/eigenvalues.dat"
                MatrixI blocks = new MatrixI(0, 0);
                // Each failed load is thrown as an exception, so the catch below starts the build
                // path instead of returning.
                IError error = m_storageComponent.LoadObject("features", "blocks.dat", blocks);
                if (error.Code != 0) {
                    throw new Exception(error.ToString());
                }
                // A header that is not one row of five values is rejected; the full consistency
                // checks run in step 4 below.
                if (blocks.Rows != 1 || blocks.Columns != 5) {
                    return new KLTError(KLTError.CorruptDatabase);
                }
                // Header columns in order: color space, image side, thumbnail side, vector count,
                // category count. Calculate writes them in the same order.
                m_pixelFormat = new PixelType((PixelType.ColorSpace)(blocks.Data[0, 0])); // 0 = color, 1 = greyscale
                m_imageSize = blocks.Data[0, 1]; // for example 64, 128, or 512 ; "meanimage.dat" must have m_imageSize * m_imageSize * m_pixelFormat.Channels columns
                m_thumbnailSize = blocks.Data[0, 2]; // for example 64, 128
                m_vectorCount = blocks.Data[0, 3]; // "eigenvectors.dat" must have m_vectorCount columns     "eigenvalues.dat" must have m_vectorCount rows
                int categoryCount = blocks.Data[0, 4]; // amount of categories, "offline.dat" must contain exactly categoryCount categories

                m_meanImage = new MatrixF(0, 0);
                error = m_storageComponent.LoadObject("features", "meanimage.dat", m_meanImage);
                if (error.Code != 0) {
                    throw new Exception(error.ToString());
                }

                // Step 4 checks this for Channels × imageSize² rows and m_vectorCount columns,
                // which is the layout SynthesizeImage indexes.
                m_eigenVectors = new MatrixF(0, 0); // stored transposed!
                error = m_storageComponent.LoadObject("features", "eigenvectors.dat", m_eigenVectors);
                if (error.Code != 0) {
                    throw new Exception(error.ToString());
                }

                m_eigenValues = new MatrixF(0, 0);
                error = m_storageComponent.LoadObject("features", "eigenvalues.dat", m_eigenValues);
                if (error.Code != 0) {
                    throw new Exception(error.ToString());
                }

                // One row of m_vectorCount features per indexed image.
                m_eigenSpace = new MatrixF(0, 0);
                error = m_storageComponent.LoadObject("features", "eigenspace.dat", m_eigenSpace);
                if (error.Code != 0) {
                    throw new Exception(error.ToString());
                }

                m_categoryManager = new CategoryManager();
                error = m_storageComponent.LoadObject("categories", "categories.dat", m_categoryManager);
                if (error.Code != 0) {
                    throw new Exception(error.ToString());
                }

                // 2. calculate the amount of images in the images folder, "images/x_t.jpg" must exist for the storage component
                m_imageCount = 0;
                bool exists = false;
                // Counts thumbnails from 0 upward and stops at the first missing number. With 0_t
                // to 4_t present and 5_t missing, m_imageCount is 5 whatever files follow.
                while (true) {
                    m_storageComponent.ExistsFile("images", m_imageCount + "_t.jpg", out exists);
                    if (!exists) {
                        break;
                    }
                    ++m_imageCount;
                }

                // 3. remove the synthetic images of a previous session
                m_syntheticCount = 0;
                int n = 0;
                // Searches and deletes only the full-size synthetic files, stopping at the first
                // gap. m_syntheticCount was reset to 0, so this session's synthetic images start
                // at file number 0 again.
                while (true) {
                    error = m_storageComponent.ExistsFile("synthetic", n + "_s.jpg", out exists);
                    if (error.Code != 0) {
                        return new KLTError(KLTError.CorruptDatabase);
                    }
                    if (!exists) {
                        break;
                    }
                    error = m_storageComponent.DeleteFile("synthetic", n + "_s.jpg");
                    if (error.Code != 0) {
                        return new KLTError(KLTError.CorruptDatabase);
                    }
                    ++n;
                }

                // 4. check whether the data is valid
                if (m_imageCount <= 0 ||
                   m_imageSize <= 0 ||
                   m_thumbnailSize <= 0 ||
                   m_vectorCount <= 0 ||
                   m_meanImage.Rows != 1 ||
                   m_meanImage.Columns != m_imageSize * m_imageSize * m_pixelFormat.Channels ||
                   m_eigenValues.Rows != m_vectorCount ||
                   m_eigenValues.Columns != 1 ||
                   m_eigenVectors.Columns != m_vectorCount ||
                   m_eigenVectors.Rows != m_pixelFormat.Channels * m_imageSize * m_imageSize ||
                   m_eigenVectors.Columns != m_eigenValues.Rows ||
                   m_eigenSpace.Columns != m_vectorCount ||
                   m_categoryManager.CategoryList.Count != categoryCount ||
                   m_eigenSpace.Rows != m_imageCount) {
                    // Reached when any size disagrees. For example, a 64-pixel RGB model needs a
                    // mean image of 64·64·3 = 12288 columns and eigenvectors with 12288 rows.
                    return new KLTError(KLTError.CorruptDatabase);
                }

                // A loaded model has no source list; only a build needs m_imageList.
                m_imageList = null;
                m_initialized = true;
                return m_success;
            }
            catch (Exception) {
                // The load failed, so everything is cleared again and control falls through to the
                // interactive build.
                m_pixelFormat = new PixelType(PixelType.ColorSpace.GRAYSCALE);
                m_imageSize = 0;
                m_imageCount = 0;
                m_syntheticCount = 0;
                m_thumbnailSize = 0;
                m_blockSize = 0;
                m_blockCount = 0;
                m_vectorCount = 0;
                m_meanImage = null;
                m_eigenVectors = null;
                m_eigenValues = null;
                m_eigenSpace = null;
                m_categoryManager = null;
                m_categoryImageNumbers = null;
            }

            // 1. let the user select the images and perform the Karhunen Loeve Transform
            string directoryName;
            // The dialog supplies all build settings. Cancel ends Initialize with m_initialized
            // still false.
            using (var form = new KLTForm(@"D:\Media\Image Databases")) {
                if (form.ShowDialog() != DialogResult.OK) {
                    return new KLTError(KLTError.Cancel);
                }
                m_imageList = form.ImageList;
                m_pixelFormat = form.PixelFormat;
                m_imageSize = form.ImageSize;
                m_blockSize = form.BlockSize;
                m_blockCount = form.BlockCount;
                m_thumbnailSize = form.ThumbnailSize;
                m_vectorCount = form.VectorCount;
                directoryName = form.Folder;
            }

            // 2. calculate the categories used for this feature vector
            m_categoryManager = new CategoryManager();
            // ParseCategories fills this with the image names and category numbers found under the
            // chosen folder. Calculate matches these names against each source file name.
            m_categoryImageNumbers = new List<ImageNumber>();
            if (!m_categoryManager.ParseCategories(directoryName, m_categoryImageNumbers)) {
                return new KLTError(KLTError.ParseCategoriesError);
            }

            // 3. run the task in an thread
            using (var form = new ProgressForm("Performing KLT...")) {
                // Set only when the dialog closes without OK, to tell Calculate and the eigen
                // solver to stop.
                var stopEvent = new ManualResetEvent(false);
                // Calculate ends by calling form.Done(DialogResult.OK) on success, which closes
                // the dialog below with OK, or Done(DialogResult.Abort) when no block was sampled
                // or saving fails. Every other early return in Calculate leaves the dialog open
                // until the user cancels.
                ThreadStart threadStart = delegate {
                    Calculate(form, stopEvent);
                };
                // Being a background thread, it does not keep the process alive if the application
                // exits during a build.
                var thread = new Thread(threadStart) {
                    IsBackground = true
                };
                thread.Start();

                // 4. let the user see how far the task has progressed
                DialogResult result = form.ShowDialog();

                // 5. check if the task has been completed succesfully
                if (result != DialogResult.OK) {
                    // Calculate is joined before returning, so it no longer writes the model
                    // fields once Initialize reports failure. Abort means Calculate gave up
                    // itself; any other result counts as Cancel.
                    stopEvent.Set();
                    thread.Join();
                    return new KLTError(result == DialogResult.Abort ? KLTError.Error : KLTError.Cancel);
                }
                // Build-only settings are cleared. The computed model stays in the fields
                // Calculate wrote.
                m_blockSize = 0;
                m_blockCount = 0;
                m_categoryImageNumbers = null;
            }

            m_initialized = true;
            return m_success;
        }
        /// <summary>
        /// Only clears the flag. The model stays in memory, and a later Initialize resets it before
        /// loading.
        /// </summary>
        public IError Terminate() {
            if (!m_initialized) {
                return new KLTError(KLTError.NotYetInitialized);
            }
            m_initialized = false;
            return m_success;
        }

        #endregion

        #region Interface IOnlineComponent

        /// <summary>
        /// Adds no menu items.
        /// </summary>
        public IError GetMenuItems(params List<ToolStripMenuItem>[] menuitemLists) {
            return m_success;
        }
        /// <summary>
        /// No separate original is kept, so the full-size block image is returned.
        /// </summary>
        public IError GetImageOriginal(int identifier, out Bitmap image) {
            return GetImageStandard(identifier, out image);
        }
        /// <summary>
        /// Identifiers map to files: 3 reads images/3_s.jpg, while -1 reads synthetic/0_s.jpg and
        /// -2 reads synthetic/1_s.jpg, the inverse of the numbering SynthesizeImage hands out. The
        /// caller owns and disposes the returned bitmap.
        /// </summary>
        public IError GetImageStandard(int identifier, out Bitmap image) {
            image = null;

            if (!m_initialized) {
                return new KLTError(KLTError.NotYetInitialized);
            }
            IError error;
            byte[] bytes;
            if (identifier >= 0) {
                error = m_storageComponent.LoadFile("images", identifier + "_s.jpg", out bytes);
            }
            else {
                error = m_storageComponent.LoadFile("synthetic", (-(identifier + 1)) + "_s.jpg", out bytes);
            }
            if (error.Code != 0) {
                return error;
            }
            try {
                using (var stream = new MemoryStream(bytes)) {
                    // The image is copied, for a loaded image needs its stream, which closes here.
                    using (Image loaded = Image.FromStream(stream))
                        image = new Bitmap(loaded);
                }
            }
            catch (Exception exception) {
                // Bytes that cannot be decoded are reported as an error carrying the exception
                // text rather than thrown.
                return new KLTError(exception.ToString());
            }
            return m_success;
        }
        /// <summary>
        /// Same identifier mapping as GetImageStandard, but reading the _t thumbnail files.
        /// </summary>
        public IError GetImageThumbnail(int identifier, out Bitmap image) {
            image = null;

            if (!m_initialized) {
                return new KLTError(KLTError.NotYetInitialized);
            }
            IError error;
            byte[] bytes;
            if (identifier >= 0) {
                error = m_storageComponent.LoadFile("images", identifier + "_t.jpg", out bytes);
            }
            else {
                error = m_storageComponent.LoadFile("synthetic", (-(identifier + 1)) + "_t.jpg", out bytes);
            }
            if (error.Code != 0) {
                return error;
            }
            try {
                using (var stream = new MemoryStream(bytes)) {
                    using (Image loaded = Image.FromStream(stream))
                        image = new Bitmap(loaded);
                }
            }
            catch (Exception exception) {
                return new KLTError(exception.ToString());
            }
            return m_success;
        }
        /// <summary>
        /// Indexed images read their row from m_eigenSpace; synthetic ones reload the one-row
        /// matrix SynthesizeImage saved.
        /// </summary>
        public IError GetImageFeatures(int identifier, out float[] features) {
            features = null;

            if (!m_initialized) {
                return new KLTError(KLTError.NotYetInitialized);
            }
            if (identifier >= 0) {
                features = new float[m_vectorCount];
                // Buffer.BlockCopy treats the two-dimensional float array as its row-major bytes,
                // so row identifier starts at identifier·m_vectorCount·4 bytes. With 10 features,
                // identifier 2 starts at byte 80.
                Buffer.BlockCopy(m_eigenSpace.Data, identifier * m_vectorCount * sizeof(float), features, 0, m_vectorCount * sizeof(float));
            }
            else { // identifier < 0
                var features2 = new MatrixF(0, 0);
                IError error = m_storageComponent.LoadObject("synthetic", (-(identifier + 1)) + ".dat", features2);
                if (error.Code != 0) {
                    return error;
                }
                // A saved vector of a different length, such as one from a model with another
                // vector count, is rejected.
                if (features2.Columns != m_vectorCount) {
                    return new KLTError(KLTError.CorruptSynthetic);
                }
                features = new float[features2.Columns];
                Buffer.BlockCopy(features2.Data, 0, features, 0, features2.Columns * sizeof(float));
            }

            return m_success;
        }
        /// <summary>
        /// Appends the categories of an indexed image to the caller's list. Negative (synthetic)
        /// identifiers add nothing and still succeed.
        /// </summary>
        public IError GetImageCategories(int identifier, List<Category> categories) {
            if (!m_initialized) {
                return new KLTError(KLTError.NotYetInitialized);
            }
            if (identifier >= 0) {
                if (identifier >= m_imageCount) {
                    return new KLTError(KLTError.InvalidParameter);
                }
                foreach (Category c in m_categoryManager.IdentifierMap[identifier]) {
                    categories.Add(c);
                }
            }
            return m_success;
        }
        /// <summary>
        /// Gathers thumbnail, categories and features in that order and returns the first error
        /// met.
        /// </summary>
        public IError GetImageRepresentation(int identifier, out Representation representation) {
            representation = null;

            Bitmap thumbnail;
            IError error = GetImageThumbnail(identifier, out thumbnail);
            if (error.Code != 0) {
                return error;
            }
            var categories = new List<Category>();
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
        /// Scores every indexed image against the given vector and leaves the closest in
        /// distanceList. The list's incoming Capacity is the requested count, and 0 or more than
        /// the image count means all. With 100 images and capacity 5, all 100 distances are
        /// computed, sorted and cut to the first 5.
        /// </summary>
        public IError GetNearestImages(float[] features, List<ImageDistance> distanceList) {
            if (!m_initialized) {
                return new KLTError(KLTError.NotYetInitialized);
            }
            int actualCapacity = distanceList.Capacity;
            if (actualCapacity == 0 || actualCapacity > m_imageCount) { // get all images sorted
                actualCapacity = m_imageCount;
            }
            distanceList.Capacity = m_imageCount; // set capacity to amount of images, because this is faster than adding any amount of new entries
            for (int j = 0; j < m_imageCount; ++j) { // calculate the distance between feature and the eigenspace images
                // z is the exclusive lower index, so the loop covers features.Length − 1 down to z
                // + 1: indices 9, 8 and 7 when there are 10 features. When z is clamped to 0, the
                // loop stops above index 0.
                int z = features.Length - 1 - m_featuresToUse;
                if (z < 0) {
                    z = 0;
                }
                double dist = 0;
                for (int i = features.Length - 1; i > z; --i) {
                    double d = m_eigenSpace.Data[j, i] - features[i];
                    // Math.Sqrt(d·d) is |d|, so dist is the sum of absolute differences over those
                    // components.
                    dist += Math.Sqrt(d * d);
                }
                distanceList.Add(new ImageDistance(j, (float)dist));
            }
            distanceList.Sort(ImageDistance.Sort); // sort to get "actualCapacity" images with minimal distance
            if (actualCapacity != m_imageCount) { // remove unnecessary entries
                // Entries past the requested count are dropped and the capacity is shrunk to
                // match.
                distanceList.RemoveRange(actualCapacity, distanceList.Count - actualCapacity);
                distanceList.Capacity = actualCapacity;
            }
            return m_success;
        }
        /// <summary>
        /// Both vectors must have the model's length. On any error the distance stays
        /// float.MaxValue.
        /// </summary>
        public IError GetDistance(float[] features1, float[] features2, out float distance) {
            distance = float.MaxValue;

            if (!m_initialized) {
                return new KLTError(KLTError.NotYetInitialized);
            }
            if (features1 == null || features2 == null) {
                return new KLTError(KLTError.InvalidParameter);
            }
            if (features1.Length != m_vectorCount || features1.Length != features2.Length) {
                return new KLTError(KLTError.InvalidParameter);
            }
            double dist = 0;
            // Compares the last m_featuresToUse components, for example indices 9, 8 and 7 when
            // there are 10 features, or all of them when there are fewer.
            for (int i = features1.Length - 1; i > features1.Length - 1 - m_featuresToUse && i >= 0; --i) {
                double d = features1[i] - features2[i];
                // Sum of absolute differences, the same measure GetNearestImages uses: [.., 1, 2,
                // 3] against [.., 0, 2, 5] gives 1 + 0 + 2 = 3.
                dist += Math.Sqrt(d * d);
            }
            distance = (float)dist;
            return m_success;
        }
        /// <summary>
        /// Same as the three-argument overload, but the thumbnail is disposed instead of handed
        /// back.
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
        /// Reconstructs an image as the mean image plus each eigenvector scaled by its feature. It
        /// then stores the full image, its thumbnail and the vector under the next synthetic
        /// number. On a failed save, files already written for that number are deleted and
        /// m_syntheticCount is not advanced, so the next call reuses the number.
        /// </summary>
        public IError SynthesizeImage(float[] features, out int identifier, out Bitmap thumbnail) {
            identifier = 0;
            thumbnail = null;
            if (!m_initialized) {
                return new KLTError(KLTError.NotYetInitialized);
            }
            if (features == null) {
                return new KLTError(KLTError.InvalidParameter);
            }
            if (features.Length != m_vectorCount) {
                return new KLTError(KLTError.InvalidParameter);
            }
            // Rows are channels and columns are pixels in row-major order, the layout
            // MatrixToBitmap expects. The matrix starts at zero and collects the sum.
            var samplingMatrix = new MatrixF(m_pixelFormat.Channels, m_imageSize * m_imageSize);
            // calculate mean image
            for (int j = 0; j < m_pixelFormat.Channels; ++j) {
                for (int i = 0; i < m_imageSize * m_imageSize; ++i) {
                    // Index i·Channels + j splits the interleaved mean row into per-channel rows.
                    // For RGB, pixel 5 channel 1 reads column 16.
                    samplingMatrix.Data[j, i] += m_meanImage.Data[0, (i * m_pixelFormat.Channels) + j];
                }
            }
            // calculate image
            for (int c = 0; c < m_vectorCount; ++c) {
                for (int j = 0; j < m_pixelFormat.Channels; ++j) {
                    for (int i = 0; i < m_imageSize * m_imageSize; ++i) {
                        // Adds eigenvector c, weighted by feature c, to every channel of every
                        // pixel.
                        samplingMatrix.Data[j, i] += m_eigenVectors.Data[(i * m_pixelFormat.Channels) + j, c] * features[c];
                    }
                }
            }
            for (int j = 0; j < m_pixelFormat.Channels; ++j) {
                for (int i = 0; i < m_imageSize * m_imageSize; ++i) {
                    // Clamped to 0..255 because MatrixToBitmap casts each value straight to a
                    // byte.
                    if (samplingMatrix.Data[j, i] < 0) {
                        samplingMatrix.Data[j, i] = 0;
                    }
                    else if (samplingMatrix.Data[j, i] > 255) {
                        samplingMatrix.Data[j, i] = 255;
                    }
                }
            }
            Bitmap output = MatrixToBitmap(samplingMatrix, m_imageSize);
            IError error;
            using (var stream = new MemoryStream()) {
                // The full-size image goes to synthetic/<n>_s.jpg, which GetImageStandard reads
                // for identifier -(n+1).
                output.Save(stream, ImageFormat.Jpeg);
                error = m_storageComponent.SaveFile("synthetic", m_syntheticCount + "_s.jpg", stream.ToArray());
                if (error.Code != 0) {
                    output.Dispose();
                    return error;
                }
            }
            // The thumbnail is drawn from the full image with bicubic scaling to an
            // m_thumbnailSize square.
            var outputThumbnail = new Bitmap(m_thumbnailSize, m_thumbnailSize);
            using (Graphics graphics = Graphics.FromImage(outputThumbnail)) {
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(output, 0, 0, m_thumbnailSize, m_thumbnailSize);
            }
            output.Dispose();
            using (var stream = new MemoryStream()) {
                outputThumbnail.Save(stream, ImageFormat.Jpeg);
                error = m_storageComponent.SaveFile("synthetic", m_syntheticCount + "_t.jpg", stream.ToArray());
                if (error.Code != 0) {
                    m_storageComponent.DeleteFile("synthetic", m_syntheticCount + "_s.jpg");
                    outputThumbnail.Dispose();
                    return error;
                }
            }
            // Features are saved as a one-row matrix, which GetImageFeatures checks against
            // m_vectorCount when reloading.
            var featureMatrix = new MatrixF(1, features.Length);
            for (int i = 0; i < features.Length; ++i) {
                featureMatrix.Data[0, i] = features[i];
            }
            error = m_storageComponent.SaveObject("synthetic", m_syntheticCount + ".dat", featureMatrix);
            if (error.Code != 0) {
                m_storageComponent.DeleteFile("synthetic", m_syntheticCount + "_s.jpg");
                m_storageComponent.DeleteFile("synthetic", m_syntheticCount + "_t.jpg");
                outputThumbnail.Dispose();
                return error;
            }
            // Computed before the increment: with m_syntheticCount at 0, the identifier is -1 and
            // the count becomes 1.
            identifier = (-(m_syntheticCount + 1));
            // The caller now owns the thumbnail.
            thumbnail = outputThumbnail;
            ++m_syntheticCount;
            return m_success;
        }
        #endregion
        #endregion

        #region Fundamental functions

        /// <summary>
        /// Runs on the worker thread and fills the model fields in stages. It samples blocks and
        /// stores them as indexed images, averages and centres them, computes covariance on several
        /// threads, takes eigenvectors, projects each block onto them and saves the model. Progress
        /// goes to the dialog, and stopEvent is checked inside the loops and between later stages.
        /// Reaching the end calls form.Done(DialogResult.OK).
        /// </summary>
        private void Calculate(ProgressForm form, ManualResetEvent stopEvent) {
            // 1. load the images into main memory
            form.SetText(ProgressForm.ProgressBar.FIRST, "processing images...");
            form.SetMinimum(ProgressForm.ProgressBar.FIRST, 0);
            // Maximum 4 matches the four later PerformStep calls on the first bar: merging,
            // covariance, eigenvectors and eigenspace.
            form.SetMaximum(ProgressForm.ProgressBar.FIRST, 4);
            form.SetStep(ProgressForm.ProgressBar.FIRST, 1);
            form.SetStyle(ProgressForm.ProgressBar.FIRST, ProgressBarStyle.Blocks);
            form.SetText(ProgressForm.ProgressBar.LAST, "");
            form.SetMinimum(ProgressForm.ProgressBar.LAST, 0);
            form.SetMaximum(ProgressForm.ProgressBar.LAST, m_imageList.Count);
            form.SetStep(ProgressForm.ProgressBar.LAST, 1);
            form.SetStyle(ProgressForm.ProgressBar.LAST, ProgressBarStyle.Blocks);
            // One matrix per sampled block, each with Channels rows and blockSize² columns. Its
            // Count is also the number given to the next block saved.
            var sampleImages = new List<MatrixF>(m_imageList.Count * m_blockCount);
            // Sized for a block, not the full image, because the mean is taken over blocks. It
            // accumulates sums until step 3.
            m_meanImage = new MatrixF(1, m_blockSize * m_blockSize * m_pixelFormat.Channels);
            m_imageCount = 0;
            for (int i = 0; i < m_imageList.Count; ++i) {
                form.SetText(ProgressForm.ProgressBar.LAST, "image " + (i + 1) + " of " + m_imageList.Count);
                try {
                    string path = m_imageList[i];
                    string name = Path.GetFileNameWithoutExtension(path);
                    if (!Path.HasExtension(path) || name.Length == 0) {
                        // A path without an extension or a name is passed over.
                        continue;
                    }
                    // Each file is scaled to an m_imageSize square before sampling, so block
                    // positions refer to the scaled image.
                    using (var file = new FileStream(path, FileMode.Open, FileAccess.Read)) {
                        using (var image = (Bitmap)Image.FromStream(file, true, false)) {
                            using (var newImage = new Bitmap(m_imageSize, m_imageSize)) {
                                using (Graphics graphics = Graphics.FromImage(newImage)) {
                                    graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                    graphics.DrawImage(image, 0, 0, m_imageSize, m_imageSize);
                                }
                                var blockLocations = new List<Point>(m_blockCount);
                                // m_blockCount must not exceed the number of distinct origins,
                                // (m_imageSize − m_blockSize + 1)², or the search below cannot
                                // end. A 64-pixel image with 16-pixel blocks allows 49² = 2401.
                                for (int j = 0; j < m_blockCount; ++j) {
                                    Point location = new Point();
                                    do {
                                        // Random.Next(n) returns 0..n-1, so a block always fits:
                                        // with an image size of 64 and a block size of 16, X is
                                        // between 0 and 48. The Contains loop only prevents
                                        // duplicate origins; blocks may still overlap, and a block
                                        // as large as the image makes Next receive 1.
                                        location.X = StaticRandom.Next(m_imageSize - m_blockSize + 1);
                                        location.Y = StaticRandom.Next(m_imageSize - m_blockSize + 1);
                                    } while (blockLocations.Contains(location));
                                    blockLocations.Add(location);
                                    // Locked as 24-bit RGB, so each pixel is three bytes in B, G,
                                    // R order and rows lie Stride bytes apart.
                                    BitmapData data = newImage.LockBits(new Rectangle(0, 0, m_imageSize, m_imageSize), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                                    MatrixF sampleImage = null;
                                    if (m_pixelFormat.Color == PixelType.ColorSpace.GRAYSCALE) { // luminance = 0.299f * red + 0.587f * green + 0.114f * blue
                                        // A grayscale block is one row of luminance values.
                                        // ptrRow[2] is red and ptrRow[0] blue because of the B, G,
                                        // R byte order.
                                        sampleImage = new MatrixF(1, m_blockSize * m_blockSize);
                                        int l = 0;
                                        unsafe {
                                            for (int y = 0; y < m_blockSize; ++y) {
                                                byte* ptrRow = ((byte*)data.Scan0) + ((location.Y + y) * data.Stride) + (location.X * 3);
                                                for (int x = 0; x < m_blockSize; ++x) {
                                                    float luminance = 0.299f * ptrRow[2] + 0.587f * ptrRow[1] + 0.114f * ptrRow[0];
                                                    sampleImage.Data[0, l] = luminance;
                                                    // Same index l in the mean, because grayscale has
                                                    // one channel.
                                                    m_meanImage.Data[0, l] += luminance;
                                                    ++l;
                                                    ptrRow += 3;
                                                }
                                            }
                                        }
                                    }
                                    else if (m_pixelFormat.Color == PixelType.ColorSpace.RGB) {
                                        // RGB blocks keep red, green and blue in rows 0, 1 and 2,
                                        // while the mean stores them interleaved at l·3 + channel.
                                        sampleImage = new MatrixF(3, m_blockSize * m_blockSize);
                                        int l = 0;
                                        unsafe {
                                            for (int y = 0; y < m_blockSize; ++y) {
                                                byte* ptrRow = ((byte*)data.Scan0) + ((location.Y + y) * data.Stride) + (location.X * 3);
                                                for (int x = 0; x < m_blockSize; ++x) {
                                                    sampleImage.Data[0, l] = ptrRow[2];
                                                    sampleImage.Data[1, l] = ptrRow[1];
                                                    sampleImage.Data[2, l] = ptrRow[0];
                                                    m_meanImage.Data[0, l * 3 + 0] += ptrRow[2];
                                                    m_meanImage.Data[0, l * 3 + 1] += ptrRow[1];
                                                    m_meanImage.Data[0, l * 3 + 2] += ptrRow[0];
                                                    ++l;
                                                    ptrRow += 3;
                                                }
                                            }
                                        }
                                    }
                                    newImage.UnlockBits(data);
                                    // The block is written as images/<n>_s.jpg and its thumbnail
                                    // as <n>_t.jpg, where n is its position in sampleImages. That
                                    // number becomes its identifier and its row in m_eigenSpace.
                                    using (var output = MatrixToBitmap(sampleImage, m_blockSize)) {
                                        using (var stream = new MemoryStream()) {
                                            output.Save(stream, ImageFormat.Jpeg);
                                            IError error = m_storageComponent.SaveFile("images", sampleImages.Count + "_s.jpg", stream.ToArray());
                                            if (error.Code != 0) {
                                                throw new Exception(error.ToString());
                                            }
                                        }
                                        using (var outputThumbnail = new Bitmap(m_thumbnailSize, m_thumbnailSize)) {
                                            using (Graphics graphics = Graphics.FromImage(outputThumbnail)) {
                                                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                                graphics.DrawImage(output, 0, 0, m_thumbnailSize, m_thumbnailSize);
                                            }
                                            using (var stream = new MemoryStream()) {
                                                outputThumbnail.Save(stream, ImageFormat.Jpeg);
                                                IError error = m_storageComponent.SaveFile("images", sampleImages.Count + "_t.jpg", stream.ToArray());
                                                if (error.Code != 0) {
                                                    throw new Exception(error.ToString());
                                                }
                                            }
                                        }
                                    }
                                    // Each block takes every category whose name equals its source
                                    // file name without extension, so all blocks of one file share
                                    // categories.
                                    foreach (ImageNumber numbers in m_categoryImageNumbers) {
                                        if (numbers.Name == name) {
                                            m_categoryManager.AddIdentifier(sampleImages.Count, numbers.Number);
                                        }
                                    }
                                    // Added last, so a block whose save threw gets no number.
                                    sampleImages.Add(sampleImage);
                                }
                            }
                        }
                    }
                }
                catch (Exception) { // image references to invalid image file
                    // Files of the block in progress are removed. Blocks of the same source file
                    // saved before the failure remain indexed.
                    m_storageComponent.DeleteFile("images", sampleImages.Count + "_s.jpg");
                    m_storageComponent.DeleteFile("images", sampleImages.Count + "_t.jpg");
                }
                // Leaves only when PerformStep returns false and stopEvent is already set.
                if (!form.PerformStep(ProgressForm.ProgressBar.LAST) && stopEvent.WaitOne(0, false)) {
                    return;
                }
            }

            // 2. make sure there is at least one image
            if (sampleImages.Count == 0) {
                // With no block, Abort closes the dialog and Initialize returns an error.
                form.Done(DialogResult.Abort);
                return;
            }
            // Block files of an earlier, larger build are removed.
            BlockFiles.DeleteFrom(m_storageComponent, sampleImages.Count);

            // 3. calculate the mean image
            m_imageCount = sampleImages.Count;
            // From here the blocks are the images, so m_imageSize becomes the block side and is
            // saved as the image size.
            m_imageSize = m_blockSize;
            for (int i = 0; i < m_imageSize * m_imageSize * m_pixelFormat.Channels; ++i) {
                // Sums become averages: a pixel summing to 2550 over 10 blocks gets 255.
                m_meanImage.Data[0, i] /= sampleImages.Count;
            }

            // 4. determine the difference between the mean image and the sample images
            form.SetText(ProgressForm.ProgressBar.FIRST, "merging image data...");
            form.PerformStep(ProgressForm.ProgressBar.FIRST);
            form.Reset(ProgressForm.ProgressBar.LAST);
            form.SetMaximum(ProgressForm.ProgressBar.LAST, sampleImages.Count);
            form.SetText(ProgressForm.ProgressBar.LAST, "");
            // Matrix A of mean-centred data has one column per block, with rows interleaved as
            // pixel·Channels + channel like the mean and eigenvectors.
            MatrixF samplificationMatrix = new MatrixF(m_imageSize * m_imageSize * m_pixelFormat.Channels, sampleImages.Count);
            for (int i = 0; i < sampleImages.Count; ++i) {
                if (m_blockCount == 1) {
                    form.SetText(ProgressForm.ProgressBar.LAST, "processing image " + (i + 1) + " of " + sampleImages.Count);
                }
                else {
                    form.SetText(ProgressForm.ProgressBar.LAST, "processing block " + (i + 1) + " of " + sampleImages.Count);
                }
                for (int j = 0; j < m_pixelFormat.Channels; ++j) {
                    for (int k = 0; k < m_imageSize * m_imageSize; ++k) {
                        // Block values are read per channel row, written to interleaved rows, and
                        // reduced by the mean of the same pixel and channel.
                        samplificationMatrix.Data[(k * m_pixelFormat.Channels) + j, i] = sampleImages[i].Data[j, k] - m_meanImage.Data[0, k * m_pixelFormat.Channels + j];
                    }
                }
                if (!form.PerformStep(ProgressForm.ProgressBar.LAST) && stopEvent.WaitOne(0, false)) {
                    return;
                }
            }

            // 5. liberate main memory
            GC.Collect(GC.GetGeneration(sampleImages));

            // 6. calculate the covariance matrix            
            MatrixF covariance;
            bool shorter = false;
            // With at least as many samples as pixel values, the covariance is the full Rows×Rows
            // matrix A·Aᵀ/N. Otherwise the smaller N×N matrix Aᵀ·A/N is used (shorter), because
            // Aᵀ·A·v = λv gives A·Aᵀ·(A·v) = λ(A·v); step 9 maps its eigenvectors back. For
            // 256-value blocks and 50 samples, that is 50×50 instead of 256×256.
            if (samplificationMatrix.Rows <= samplificationMatrix.Columns) {
                covariance = new MatrixF(samplificationMatrix.Rows, samplificationMatrix.Rows);
            }
            else { // rows > columns
                covariance = new MatrixF(samplificationMatrix.Columns, samplificationMatrix.Columns);
                shorter = true;
            }
            form.SetText(ProgressForm.ProgressBar.FIRST, "calculating covariance...");
            form.PerformStep(ProgressForm.ProgressBar.FIRST);
            form.Reset(ProgressForm.ProgressBar.LAST);
            // Maximum Rows², because Covariance advances the bar twice per computed entry, once
            // for each cell of the symmetric pair.
            form.SetMaximum(ProgressForm.ProgressBar.LAST, covariance.Rows * covariance.Columns);
            // Splits the upper triangle of (n² + n)/2 entries by work, since row r holds n − r
            // entries. Each thread counts rows until it reaches rowsPerThread and also computes
            // the row where counting stopped, because Covariance runs to end inclusive. For n = 4
            // and two processors, 10/2 = 5: thread 0 counts rows 0 and 1 and computes rows 0 to 2,
            // and thread 1 starts at row 3.
            int rowsPerThread = ((((covariance.Rows * covariance.Rows) + covariance.Rows) / 2) / Environment.ProcessorCount);
            var threads = new Thread[Environment.ProcessorCount];
            for (int t = 0, last = -1; t < Environment.ProcessorCount; ++t) {
                int startRow = last + 1;
                int endRow = startRow;
                int count = 0;
                while (endRow < covariance.Rows && count < rowsPerThread) {
                    count += (covariance.Rows - endRow);
                    ++endRow;
                }
                last = endRow;
                // startRow and endRow are declared inside the loop, so each delegate captures its
                // own pair.
                ThreadStart threadStart = delegate {
                    Covariance(samplificationMatrix, shorter, startRow, endRow, covariance, form);
                };
                threads[t] = new Thread(threadStart) {
                    IsBackground = true
                };
                threads[t].Start();
            }
            // All workers finish before the matrix is used. Each writes only the rows in its range
            // and their mirrored cells, so the writes never overlap.
            for (int t = 0; t < Environment.ProcessorCount; ++t) {
                threads[t].Join();
            }
            if (stopEvent.WaitOne(0, false)) {
                return;
            }

            // 7. calculate the eigenvectors and eigenvalues
            form.SetText(ProgressForm.ProgressBar.FIRST, "calculating eigenvalues and eigenvectors...");
            form.PerformStep(ProgressForm.ProgressBar.FIRST);
            form.Reset(ProgressForm.ProgressBar.LAST);
            form.SetText(ProgressForm.ProgressBar.LAST, "running ARPACK");
            form.SetStyle(ProgressForm.ProgressBar.LAST, ProgressBarStyle.Marquee);
            MatrixF tempVectors = null;
            MatrixF tempValues = null;
            // The eigen solver is asked for fewer vectors than the matrix order, so a 3×3
            // covariance allows at most 2.
            if (covariance.Rows - 1 < m_vectorCount) {
                m_vectorCount = covariance.Rows - 1;
            }
            // Eig receives stopEvent so it can stop early; a false return ends the build.
            if (!ARPACK.Eig(covariance, m_vectorCount, out tempVectors, out tempValues, stopEvent)) {
                return;
            }
            if (stopEvent.WaitOne(0, false)) {
                return;
            }

            // 8. liberate main memory
            GC.Collect(GC.GetGeneration(covariance));            
            form.SetStyle(ProgressForm.ProgressBar.LAST, ProgressBarStyle.Blocks);
            // Same test as step 6. Eigenvectors of the full covariance are already in pixel space.
            if (samplificationMatrix.Rows <= samplificationMatrix.Columns) {
                m_eigenVectors = tempVectors;
                m_eigenValues = tempValues;
            }
            else {
                // 9.1 calculate the eigenvectors
                form.Reset(ProgressForm.ProgressBar.LAST);
                form.SetText(ProgressForm.ProgressBar.LAST, "adjusting eigenvectors");
                form.SetMaximum(ProgressForm.ProgressBar.LAST, samplificationMatrix.Rows);
                // Each column j becomes A·v_j, which turns an eigenvector of Aᵀ·A into one of A·Aᵀ
                // with the same eigenvalue.
                var fullVectors = new MatrixF(samplificationMatrix.Rows, tempVectors.Columns);
                for (int i = 0; i < fullVectors.Rows; ++i) {
                    for (int j = 0; j < fullVectors.Columns; ++j) {
                        float value = 0;
                        for (int k = 0; k < samplificationMatrix.Columns; ++k) {
                            value += samplificationMatrix.Data[i, k] * tempVectors.Data[k, j];
                        }
                        fullVectors.Data[i, j] = value;
                    }
                    if (!form.PerformStep(ProgressForm.ProgressBar.LAST) && stopEvent.WaitOne(0, false)) {
                        return;
                    }
                }
                GC.Collect(GC.GetGeneration(tempVectors));

                // 9.2 normalize the eigenvectors
                form.Reset(ProgressForm.ProgressBar.LAST);
                form.SetText(ProgressForm.ProgressBar.LAST, "normalizing eigenvectors");
                form.SetMaximum(ProgressForm.ProgressBar.LAST, fullVectors.Columns);
                for (int j = 0; j < fullVectors.Columns; ++j) {
                    // A·v has length √(λ·N) instead of 1, so each column is scaled back to unit
                    // length. A zero column is left as it is to avoid dividing by zero.
                    float length = 0;
                    for (int i = 0; i < fullVectors.Rows; ++i) {
                        length += fullVectors.Data[i, j] * fullVectors.Data[i, j];
                    }
                    length = (float)Math.Sqrt(length);
                    if (length > 0) {
                        float divideBy = 1 / length;
                        for (int i = 0; i < fullVectors.Rows; ++i) {
                            fullVectors.Data[i, j] *= divideBy;
                        }
                    }
                    if (!form.PerformStep(ProgressForm.ProgressBar.LAST) && stopEvent.WaitOne(0, false)) {
                        return;
                    }
                }
                m_eigenVectors = fullVectors;
                m_eigenValues = tempValues;
            }
            // Taken from the solver's result, so the stored sizes agree with what came back.
            m_vectorCount = m_eigenValues.Rows;

            // 10. convert the images to eigenspace
            form.SetText(ProgressForm.ProgressBar.FIRST, "converting images to eigenspace...");
            form.PerformStep(ProgressForm.ProgressBar.FIRST);
            form.Reset(ProgressForm.ProgressBar.LAST);
            form.SetMaximum(ProgressForm.ProgressBar.LAST, samplificationMatrix.Columns);
            form.SetText(ProgressForm.ProgressBar.LAST, "");
            // One row per block and one column per eigenvector: entry [i, j] is the dot product of
            // centred block i with eigenvector j.
            m_eigenSpace = new MatrixF(samplificationMatrix.Columns, m_eigenVectors.Columns);
            for (int i = 0; i < m_eigenSpace.Rows; ++i) {
                if (m_blockCount == 1) {
                    form.SetText(ProgressForm.ProgressBar.LAST, "processing image " + (i + 1) + " of " + samplificationMatrix.Columns);
                }
                else {
                    form.SetText(ProgressForm.ProgressBar.LAST, "processing block " + (i + 1) + " of " + samplificationMatrix.Columns);
                }
                for (int j = 0; j < m_vectorCount; ++j) {
                    for (int k = 0; k < samplificationMatrix.Rows; ++k) {
                        m_eigenSpace.Data[i, j] += samplificationMatrix.Data[k, i] * m_eigenVectors.Data[k, j];
                    }
                }
                if (!form.PerformStep(ProgressForm.ProgressBar.LAST) && stopEvent.WaitOne(0, false)) {
                    return;
                }
            }
            GC.Collect(GC.GetGeneration(samplificationMatrix));

            // 12. write data to the harddrive (eigenvectors, eigenvalues and eigenspace)
            try {
                // 12.1 first write features/blocks.dat
                var blocks = new MatrixI(1, 5); // 5 integers (representing pixelformat, imagesize, thumbnailsize, number of eigenimages and number of categories)
                // Written in the order Initialize reads the header back.
                blocks.Data[0, 0] = (int)m_pixelFormat.Color;
                blocks.Data[0, 1] = m_imageSize;
                blocks.Data[0, 2] = m_thumbnailSize;
                blocks.Data[0, 3] = m_vectorCount;
                blocks.Data[0, 4] = m_categoryManager.CategoryList.Count;
                // The first failed save ends the method, and the dialog closes with Abort.
                if (m_storageComponent.SaveObject("features", "blocks.dat", blocks).Code != 0 ||
                    // 12.2 write features/meanimage.dat (one row with pixelformat.channels * piximagesize * m_imagesize floats)
                    m_storageComponent.SaveObject("features", "meanimage.dat", m_meanImage).Code != 0 ||
                    // 12.3 write features/eigenvalues.dat (one column with m_vectorCount floats)
                    m_storageComponent.SaveObject("features", "eigenvalues.dat", m_eigenValues).Code != 0 ||
                    // 12.4 write features/eigenvectors.dat (pixelformat.channels * imagesize * imagesize rows with m_vectorCount floats)
                    m_storageComponent.SaveObject("features", "eigenvectors.dat", m_eigenVectors).Code != 0 ||
                    // 12.5 write features/eigenspace.dat
                    m_storageComponent.SaveObject("features", "eigenspace.dat", m_eigenSpace).Code != 0 ||
                    // 12.6 write categories/categories.dat
                    m_storageComponent.SaveObject("categories", "categories.dat", m_categoryManager).Code != 0) {
                    form.Done(DialogResult.Abort);
                    return;
                }
            }
            catch (Exception) {
                form.Done(DialogResult.Abort);
                return;
            }

            // Closes the dialog with OK, so Initialize marks the component initialized.
            form.Done(DialogResult.OK);
        }
        /// <summary>
        /// Fills rows start to end inclusive of the upper triangle, mirrors each entry and divides
        /// by the sample count. Without transpose, entry [i, j] is the dot product of pixel rows i
        /// and j of data; with transpose, it is the dot product of sample columns i and j. A row
        /// index equal to the matrix size does no work because the j loop is empty.
        /// </summary>
        private void Covariance(MatrixF data, bool transpose, int start, int end, MatrixF covariance, ProgressForm form) {
            if (!transpose) {
                for (int i = start; i <= end; ++i) {
                    // The dimension shown comes from shared bar progress that all workers advance,
                    // so it is approximate: a value of 130 on a 64-row matrix shows dimension 3.
                    int progress = (form.GetValue(ProgressForm.ProgressBar.LAST) / covariance.Rows) + 1;
                    form.SetText(ProgressForm.ProgressBar.LAST, "processing dimension " + progress + " of " + covariance.Rows);
                    for (int j = i; j < data.Rows; ++j) {
                        float value = 0;
                        for (int k = 0; k < data.Columns; ++k) {
                            value += data.Data[i, k] * data.Data[j, k];
                        }
                        covariance.Data[i, j] = value / data.Columns;
                        covariance.Data[j, i] = covariance.Data[i, j];
                        // Two steps per entry because two cells were filled. A false result from
                        // PerformStep ends this worker.
                        if (!form.PerformStep(ProgressForm.ProgressBar.LAST) || !form.PerformStep(ProgressForm.ProgressBar.LAST)) {
                            return;
                        }
                    }
                }
            }
            else { // transpose
                for (int i = start; i <= end; ++i) {
                    int progress = (form.GetValue(ProgressForm.ProgressBar.LAST) / covariance.Rows) + 1;
                    form.SetText(ProgressForm.ProgressBar.LAST, "processing dimension " + progress + " of " + covariance.Rows);
                    for (int j = i; j < data.Columns; ++j) {
                        float value = 0;
                        for (int k = 0; k < data.Rows; ++k) {
                            value += data.Data[k, i] * data.Data[k, j];
                        }
                        // Also divided by data.Columns, the number of samples, as in the other
                        // branch.
                        covariance.Data[i, j] = value / data.Columns;
                        covariance.Data[j, i] = covariance.Data[i, j];
                        if (!form.PerformStep(ProgressForm.ProgressBar.LAST) || !form.PerformStep(ProgressForm.ProgressBar.LAST)) {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a matrix of 0..255 values with Channels rows as a new 24-bit bitmap, which the
        /// caller must dispose. Column y·imageSize + x is pixel (x, y).
        /// </summary>
        private unsafe Bitmap MatrixToBitmap(MatrixF m, int imageSize) {
            Bitmap output = new Bitmap(imageSize, imageSize);
            BitmapData data = output.LockBits(new Rectangle(0, 0, imageSize, imageSize), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            switch (m_pixelFormat.Color) {
                case PixelType.ColorSpace.RGB: // bgr format
                    // Matrix rows 0, 1 and 2 (red, green, blue) go to byte offsets 2, 1 and 0 of
                    // each pixel.
                    for (int y = 0; y < imageSize; ++y) {
                        // Rows start Stride bytes apart because each row is padded to a multiple
                        // of four: a 15-pixel row uses 45 bytes but Stride is 48.
                        byte* ptrOutputRow = (byte*)data.Scan0 + y * data.Stride;
                        for (int x = 0; x < imageSize; ++x) {
                            (*(ptrOutputRow + 2)) = (byte)m.Data[0, (y * imageSize) + x];
                            (*(ptrOutputRow + 1)) = (byte)m.Data[1, (y * imageSize) + x];
                            (*(ptrOutputRow + 0)) = (byte)m.Data[2, (y * imageSize) + x];
                            ptrOutputRow += 3;
                        }
                    }
                    break;
                case PixelType.ColorSpace.GRAYSCALE:
                    for (int y = 0; y < imageSize; ++y) {
                        byte* ptrOutputRow = (byte*)data.Scan0 + y * data.Stride;
                        for (int x = 0; x < imageSize; ++x) {
                            // The cast drops the fraction, so 127.9 becomes 127. All three bytes
                            // get the same value to give gray.
                            byte luminance = (byte)m.Data[0, y * imageSize + x];
                            (*(ptrOutputRow + 2)) = luminance;
                            (*(ptrOutputRow + 1)) = luminance;
                            (*(ptrOutputRow + 0)) = luminance;
                            ptrOutputRow += 3;
                        }
                    }
                    break;
            }
            // Unlocked before return so the bitmap can be saved or drawn.
            output.UnlockBits(data);
            return output;
        }

        #endregion
    }
}
