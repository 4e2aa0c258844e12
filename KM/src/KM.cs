/*
 * Builds and serves an image feature database: it samples square blocks from a chosen set of
 * images, computes a mean block, a principal-component basis and a per-block MPEG-7 descriptor,
 * and stores them so later runs can reload those matrices. Initialize either loads the stored
 * matrices and checks their shapes, or, if loading throws, asks for build parameters in a dialog
 * and runs Calculate on a worker thread behind a progress dialog. Once initialized, the getters
 * return block images, thumbnails, categories and feature vectors by identifier. Non-negative
 * identifiers are stored blocks and negative ones are synthetic images made by SynthesizeImage.
 * Each feature vector holds the eigen coordinates first and the MPEG-7 descriptor after them, and
 * distances are computed from the MPEG-7 part only.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ProgressForm = TaldeRo.RelevanceFeedback.ProgressForm;

namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// Offline profile component. Initialize must succeed before any getter, search or synthesis
    /// call; each of those returns NotYetInitialized until then. Terminate clears the flag and
    /// shuts down the MPEG7 wrapper.
    /// </summary>
    public class KM : TaldeRo.RelevanceFeedback.Profile.IOfflineComponent, TaldeRo.RelevanceFeedback.Profile.IGenericComponent
    {
        private const int	m_featuresToUse = 3;

        /// <summary>
        /// Gates every public operation. It is set only at the end of a successful load or a
        /// successful build.
        /// </summary>
        private bool							m_initialized;
        private Guid							m_guid;
        private Assembly						m_assembly;
        private Profile.IStorageComponent		m_storageComponent;
        /// <summary>
        /// One shared success object, returned by every call that succeeds.
        /// </summary>
        private IError							m_success;
        /// <summary>
        /// Paths of the source images picked in the build dialog. Only Calculate reads them, and
        /// the load path sets this to null.
        /// </summary>
        private List<string>					m_imageList;
        /// <summary>
        /// The channel count drives every pixel layout: 1 for grayscale, 3 for RGB. The mean image
        /// and eigenvector rows interleave channels per pixel as pixel * Channels + channel.
        /// </summary>
        private PixelType						m_pixelFormat;
        /// <summary>
        /// Side length of the square images the basis covers. After a build it equals the block
        /// size, because the stored images are the blocks.
        /// </summary>
        private int								m_imageSize;
        /// <summary>
        /// Block size and block count are build parameters used only while Calculate runs. Both are
        /// zero outside a build.
        /// </summary>
        private int								m_blockSize;
        private int								m_blockCount;
        private int								m_thumbnailSize;
        /// <summary>
        /// Number of eigen coordinates at the front of each feature vector. Calculate may lower it
        /// to what the eigen solver returned.
        /// </summary>
        private int								m_vectorCount;
        /// <summary>
        /// Rows are Channels * m_imageSize^2 interleaved pixel values, and there is one column per
        /// eigen coordinate.
        /// </summary>
        private MatrixF							m_eigenVectors;
        private MatrixF							m_eigenValues;
        /// <summary>
        /// One row per stored block, holding that block's projection onto the eigenvectors.
        /// </summary>
        private MatrixF							m_eigenSpace;
        /// <summary>
        /// A single row with the per-pixel, per-channel mean of all blocks, in the same interleaved
        /// layout as the eigenvector rows.
        /// </summary>
        private MatrixF							m_meanImage;
        private int								m_mpeg7Features;
        /// <summary>
        /// One row of m_mpeg7Features floats per stored block, used by the nearest-image search.
        /// </summary>
        private MatrixF							m_mpeg7Matrix;
        private int								m_imageCount;
        /// <summary>
        /// Index of the next synthetic image. It restarts at 0 on load, after old synthetic files
        /// are deleted, so new files never collide with stale ones.
        /// </summary>
        private int								m_syntheticCount;
        private CategoryManager					m_categoryManager;
        /// <summary>
        /// Name/number pairs parsed from the image folder. Calculate uses them to give each block
        /// its categories, and Initialize clears them once the build is done.
        /// </summary>
        private List<ImageNumber>				m_categoryImageNumbers;

		/// <summary>
		/// Only sets the identity and the shared success object. All database state is set up by
		/// Initialize.
		/// </summary>
		public KM()
		{
			m_initialized = false;
			m_guid = new Guid("{CCA7FC5B-A01D-464b-AD4E-4653B68C6548}");
			m_assembly = Assembly.GetExecutingAssembly();
			m_success = new Success();
		}

		public Guid Guid												
		{
			get { return m_guid; }
		}

		public Assembly Assembly
		{
			get { return m_assembly; }
		}

		public override string ToString()
		{
            return "KLT and MPEG-7";
		}

        public int FeatureCount
        {
            // Length of every feature vector. For example, 20 eigen coordinates plus a 64-value
            // MPEG-7 descriptor gives 84, with the descriptor starting at index 20.
            get { return (m_vectorCount + m_mpeg7Features); }
        }

        public int ImageCount
        {
            get { return m_imageCount; }
        }

        public List<Category> CategoryList
        {
            get { return m_categoryManager.CategoryList; }
        }

		/// <summary>
		/// Loading takes priority. Any exception while reading the stored matrices falls through to
		/// an interactive rebuild, while an inconsistent but readable database returns
		/// CorruptDatabase without rebuilding.
		/// </summary>
		public IError Initialize(TaldeRo.RelevanceFeedback.Profile.IStorageComponent storageComponent)
		{
			IError error;

			if (storageComponent == null)
				return new KMError(KMError.InvalidParameter);
			if (m_initialized == true)
				return new KMError(KMError.AlreadyInitialized);

			// Fields are reset first, so a load that returns early leaves defaults rather than
			// values from an earlier session.
			m_pixelFormat = new PixelType(PixelType.ColorSpace.GRAYSCALE);
            m_imageSize = 0;
            m_syntheticCount = 0;
            m_thumbnailSize = 0;
            m_blockSize = 0;
            m_blockCount = 0;
            m_vectorCount = 0;
            m_meanImage = null;
            m_eigenVectors = null;
            m_eigenValues = null;
            m_eigenSpace = null;
            m_mpeg7Features = 0;
            m_mpeg7Matrix = null;
            m_categoryManager = null;
            m_categoryImageNumbers = null;

			m_storageComponent = storageComponent;

            try
            {
                // The MPEG7 wrapper must be initialized before its feature count is read and
                // before any descriptor is computed.
                if (MPEG7.Initialize() == false)
                    return new KMError(KMError.InitializeDLL);
            }
            catch (Exception ex)
            {
                return new KMError(ex.ToString());
            }

            // This live descriptor length must match the length recorded in blocks.dat, or the
            // stored matrices are rejected below.
            m_mpeg7Features = MPEG7.GetFeatureCount();

			try
			{
                int mpeg7Features;
                int categoryCount;
                int syntheticIndex;
                MatrixI dataMatrix;
                bool fileFound = false;
                dataMatrix = new MatrixI(0, 0);
                // blocks.dat is a 1×6 integer row holding color space, image size, thumbnail size,
                // vector count, MPEG-7 feature count and category count, in the order Calculate
                // writes them.
                error = m_storageComponent.LoadObject("features", "blocks.dat", dataMatrix);
                // Storage errors are turned into exceptions so that the catch below resets state
                // and falls through to building a new database.
                if (error.Code != 0)
                    throw new Exception(error.ToString());
                // A header of the wrong shape is treated as corruption, not as a missing database,
                // so no rebuild is offered.
                if (dataMatrix.Rows != 1 || dataMatrix.Columns != 6)
                    return new KMError(KMError.CorruptDatabase);
                m_pixelFormat = new PixelType((PixelType.ColorSpace)dataMatrix.Data[0, 0]);
                m_imageSize = dataMatrix.Data[0, 1];
                m_thumbnailSize = dataMatrix.Data[0, 2];
                m_vectorCount = dataMatrix.Data[0, 3];
                mpeg7Features = dataMatrix.Data[0, 4];
                categoryCount = dataMatrix.Data[0, 5];

                m_mpeg7Matrix = new MatrixF(0, 0);
                error = m_storageComponent.LoadObject("features", "mpeg7.dat", m_mpeg7Matrix);
                if (error.Code != 0)
                    throw new Exception(error.ToString());

                m_meanImage = new MatrixF(0, 0);
                error = m_storageComponent.LoadObject("features", "meanimage.dat", m_meanImage);
                if (error.Code != 0)
                    throw new Exception(error.ToString());
                m_eigenVectors = new MatrixF(0, 0);
                error = m_storageComponent.LoadObject("features", "eigenvectors.dat", m_eigenVectors);
                if (error.Code != 0)
                    throw new Exception(error.ToString());
                m_eigenValues = new MatrixF(0, 0);
                error = m_storageComponent.LoadObject("features", "eigenvalues.dat", m_eigenValues);
                if (error.Code != 0)
                    throw new Exception(error.ToString());
                m_eigenSpace = new MatrixF(0, 0);
                error = m_storageComponent.LoadObject("features", "eigenspace.dat", m_eigenSpace);
                if (error.Code != 0)
                    throw new Exception(error.ToString());

                m_categoryManager = new CategoryManager();
                error = m_storageComponent.LoadObject("categories", "categories.dat", m_categoryManager);
                if (error.Code != 0)
                    throw new Exception(error.ToString());

                // Stored images are counted as consecutive thumbnails from 0 up to the first gap.
                // For example, if 0_t.jpg to 99_t.jpg exist and 100_t.jpg does not, the count is
                // 100.
                m_imageCount = 0;
                while (true)
                {
                    m_storageComponent.ExistsFile("images", m_imageCount.ToString() + "_t.jpg", out fileFound);
                    if (fileFound == false)
                        break;
                    m_imageCount++;
                }
                // Synthetic files from earlier sessions are deleted because m_syntheticCount
                // restarts at 0. A failed check or delete counts as corruption.
                m_syntheticCount = 0;
                syntheticIndex = 0;
                while (true)
                {
                    error = m_storageComponent.ExistsFile("synthetic", syntheticIndex.ToString() + "_s.jpg", out fileFound);
                    if (error.Code != 0)
                        return new KMError(KMError.CorruptDatabase);
                    if (fileFound == false)
                        break;
                    error = m_storageComponent.DeleteFile("synthetic", syntheticIndex.ToString() + "_s.jpg");
                    if (error.Code != 0)
                        return new KMError(KMError.CorruptDatabase);
                    syntheticIndex++;
                }

                // Cross-checks every loaded matrix against the header and the image count. For
                // example, grayscale with image size 16 needs a 1×256 mean image, 256×vectorCount
                // eigenvectors, a vectorCount×1 eigenvalue column, and eigenspace and MPEG-7
                // matrices with one row per stored image.
                if (m_imageCount <= 0 || m_imageSize <= 0 || m_thumbnailSize <= 0 || m_vectorCount <= 0 ||
                     m_meanImage.Rows != 1 || m_meanImage.Columns != m_imageSize * m_imageSize * m_pixelFormat.Channels ||
                     m_eigenValues.Rows != m_vectorCount || m_eigenValues.Columns != 1 ||
                     m_eigenVectors.Columns != m_vectorCount || m_eigenVectors.Rows != m_pixelFormat.Channels * m_imageSize * m_imageSize ||
                     m_eigenVectors.Columns != m_eigenValues.Rows || m_eigenSpace.Columns != m_vectorCount || m_eigenSpace.Rows != m_imageCount || 
                     m_mpeg7Matrix.Rows != m_imageCount || m_mpeg7Matrix.Columns != m_mpeg7Features ||
                     m_categoryManager.CategoryList.Count != categoryCount || mpeg7Features != m_mpeg7Features)
                    return new KMError(KMError.CorruptDatabase);

                // The source image list is only needed for a build, so it is dropped when a
                // database loads.
                m_imageList = null;
                m_initialized = true;
				return m_success;
			}
			catch (Exception)
			{
                // Returns state to its defaults after a failed load, then continues to the build
                // dialog below.
                m_pixelFormat = new PixelType(PixelType.ColorSpace.GRAYSCALE);
                m_imageCount = 0;
                m_syntheticCount = 0;
                m_imageSize = 0;
                m_thumbnailSize = 0;
                m_blockSize = 0;
                m_blockCount = 0;
                m_vectorCount = 0;
                m_meanImage = null;
                m_eigenVectors = null;
                m_eigenValues = null;
                m_eigenSpace = null;
                m_mpeg7Matrix = null;
                m_categoryManager = null;
                m_categoryImageNumbers = null;
			}

            String folder;
            // The dialog supplies every build parameter. If it is closed without OK, Initialize
            // ends with Cancel and the component stays uninitialized.
            using (KMForm kmForm = new KMForm(@"D:\Media\Image Databases"))
            {
                if (kmForm.ShowDialog() != DialogResult.OK)
                    return new KMError(KMError.Cancel);
                m_imageList = kmForm.ImageList;
                m_pixelFormat = kmForm.PixelFormat;
                m_imageSize = kmForm.ImageSize;
                m_blockSize = kmForm.BlockSize;
                m_blockCount = kmForm.BlockCount;
                m_thumbnailSize = kmForm.ThumbnailSize;
                m_vectorCount = kmForm.VectorCount;
                folder = kmForm.Folder;
            }

            // Categories are parsed before the calculation starts, because Calculate links each
            // block to categories by file name as it saves the block.
            m_categoryManager = new CategoryManager();
            m_categoryImageNumbers = new List<ImageNumber>();
            if (m_categoryManager.ParseCategories(folder, m_categoryImageNumbers) == false)
                return new KMError(KMError.ParseCategoriesError);

            using (ProgressForm form = new ProgressForm("Performing KLT and MPEG-7..."))
            {
                // Shared with the worker thread. Calculate polls it to learn that the dialog was
                // cancelled.
                ManualResetEvent stopEvent = new ManualResetEvent(false);
                ThreadStart threadStart;
                Thread thread;
                // Calculate runs on a background thread while ShowDialog blocks this thread. The
                // worker closes the dialog through form.Done with OK or Abort.
                threadStart = delegate() { this.Calculate(form, stopEvent); };
                thread = new Thread(threadStart);
                thread.IsBackground = true;
                thread.Start();
                DialogResult dialogResult = form.ShowDialog();
                if (dialogResult != DialogResult.OK)
                {
                    // The worker is signalled and joined before returning, so it stops touching
                    // the component's fields after cancellation. Abort comes from a failed save or
                    // from a collection without any block.
                    stopEvent.Set();
                    thread.Join();
                    return new KMError(dialogResult == DialogResult.Abort ? KMError.Error : KMError.Cancel);
                }
            }

            // Block parameters and parsed name/number pairs only matter during a build. The other
            // fields now describe the stored database, as a later load would.
            m_blockSize = 0;
            m_blockCount = 0;
            m_categoryImageNumbers = null;
            m_initialized = true;
			return m_success;
		}

		/// <summary>
		/// Clears the flag before shutting down the MPEG7 wrapper. Any exception from that shutdown
		/// is swallowed, and the call still reports success.
		/// </summary>
		public IError Terminate()
		{
			if (m_initialized == false)
				return new KMError(KMError.NotYetInitialized);

            m_initialized = false;
            try
            {
                MPEG7.Terminate();
            }
            catch (Exception)
            {
            }
			return m_success;
		}

		public IError GetMenuItems(params List<ToolStripMenuItem>[] menuitemLists) 
		{
			return m_success;
		}

		/// <summary>
		/// Only one stored size exists, so the original image is the standard image.
		/// </summary>
		public IError GetImageOriginal(int identifier, out Bitmap image) 
		{
			return GetImageStandard(identifier, out image);
		}

		/// <summary>
		/// Non-negative identifiers read images/{id}_s.jpg. A negative identifier n reads
		/// synthetic/{-(n+1)}_s.jpg, so -1 maps to synthetic 0 and -3 to synthetic 2.
		/// </summary>
		public IError GetImageStandard(int identifier, out Bitmap image)
		{
			image = null;
			if (m_initialized == false)
				return new KMError(KMError.NotYetInitialized);

            byte[] data;
            IError error;

            if (identifier >= 0)
                error = m_storageComponent.LoadFile("images", identifier.ToString() + "_s.jpg", out data);
            else
                error = m_storageComponent.LoadFile("synthetic", (-(identifier + 1)).ToString() + "_s.jpg", out data);
            if (error.Code != 0)
                return error;

            try
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    // The image is copied, for a loaded image needs its stream, which closes here.
                    using (Image loaded = Image.FromStream(ms))
                        image = new Bitmap(loaded);
                }
            }
            catch (Exception ex)
            {
                return new KMError(ex.ToString());
            }

            return m_success;
		}

		/// <summary>
		/// Uses the same identifier mapping as GetImageStandard, with the _t.jpg thumbnail files.
		/// </summary>
		public IError GetImageThumbnail(int identifier, out Bitmap image)
		{
			image = null;
			if (m_initialized == false)
				return new KMError(KMError.NotYetInitialized);

            byte[] data;
            IError error;

            if (identifier >= 0)
                error = m_storageComponent.LoadFile("images", identifier.ToString() + "_t.jpg", out data);
            else
                error = m_storageComponent.LoadFile("synthetic", (-(identifier + 1)).ToString() + "_t.jpg", out data);
            if (error.Code != 0)
                return error;

            try
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    using (Image loaded = Image.FromStream(ms))
                        image = new Bitmap(loaded);
                }
            }
            catch (Exception ex)
            {
                return new KMError(ex.ToString());
            }

            return m_success;
		}

		/// <summary>
		/// Stored blocks are assembled from the eigenspace row and the MPEG-7 row. Synthetic images
		/// are read back from the .dat row that SynthesizeImage saved.
		/// </summary>
		public IError GetImageFeatures(int identifier, out float[] features)
		{
			features = null;
			if (m_initialized == false)
				return new KMError(KMError.NotYetInitialized);

            if (identifier >= 0)
            {
                features = new float[FeatureCount];
                // Buffer.BlockCopy counts bytes, hence the factor of 4 per float. For example,
                // identifier 3 with 20 vectors starts at byte 3*20*4 = 240 of the eigenspace data,
                // which is row 3 of the row-major array.
                Buffer.BlockCopy(m_eigenSpace.Data, identifier * m_vectorCount * 4, features, 0, m_vectorCount * 4);
                for (int i = 0; i < m_mpeg7Features; i++)
                    features[m_vectorCount + i] = m_mpeg7Matrix.Data[identifier, i];
            }
            else
            {
                MatrixF fm;
                IError error;
                fm = new MatrixF(0, 0);
                // Synthetic identifiers map as in GetImageStandard: -1 loads synthetic/0.dat.
                error = m_storageComponent.LoadObject("synthetic", (-(identifier + 1)).ToString() + ".dat", fm);
                if (error.Code != 0)
                    return error;
                // A stored row whose width differs from the current FeatureCount is rejected as
                // corrupt.
                if (fm.Columns != FeatureCount)
                    return new KMError(KMError.CorruptSynthetic);
                features = new float[fm.Columns];
                Buffer.BlockCopy(fm.Data, 0, features, 0, fm.Columns * 4);
            }

			return m_success;
		}

        /// <summary>
        /// Appends to the caller's list without clearing it. Negative (synthetic) identifiers have
        /// no categories, and they succeed with nothing added.
        /// </summary>
        public IError GetImageCategories(int identifier, List<Category> categories)
        {
            if (m_initialized == false)
                return new KMError(KMError.NotYetInitialized);

            if (identifier >= 0)
            {
                if (identifier >= m_imageCount)
                    return new KMError(KMError.InvalidParameter);
                foreach (Category category in m_categoryManager.IdentifierMap[identifier])
                    categories.Add(category);
            }

            return m_success;
        }

		/// <summary>
		/// Combines thumbnail, categories and features, in that order. The first failing call's
		/// error is returned, and representation stays null.
		/// </summary>
		public IError GetImageRepresentation(int identifier, out Representation representation)
		{
            Bitmap bitmap;
            List<Category> categories;
            float[] features;

			representation = null;

			IError error = GetImageThumbnail(identifier, out bitmap);
            if (error.Code != 0)
                return error;

            categories = new List<Category>();
            error = GetImageCategories(identifier, categories);
            if (error.Code != 0)
                return error;


            error = GetImageFeatures(identifier, out features);
            if (error.Code != 0)
                return error;

            representation = new Representation(identifier, bitmap, categories, features);

			return m_success;
		}

        /// <summary>
        /// The list's Capacity on entry is read as the number of results wanted, with 0 or too
        /// large meaning all. For example, Capacity 10 with 500 images returns the 10 closest.
        /// </summary>
        public IError GetNearestImages(float[] features, List<ImageDistance> distanceList)
        {
            if (m_initialized == false)
                return new KMError(KMError.NotYetInitialized);

            int maxImages;
            maxImages = distanceList.Capacity;
            if (maxImages == 0 || maxImages > m_imageCount)
                maxImages = m_imageCount;
            // Capacity is raised to hold a distance for every stored image before the list is
            // trimmed back.
            distanceList.Capacity = m_imageCount;

            unsafe
            {
                fixed (float* pFeatures = features)
                {
                    for (int i = 0; i < m_imageCount; i++)
                    {
                        float fd;
                        fd = 0;
                        // A rectangular array is stored row-major, so pinning element [i, 0] gives
                        // a pointer to row i's MPEG-7 descriptor.
                        fixed (float* pMpeg7 = &m_mpeg7Matrix.Data[i, 0])
                        {
                            // The query pointer skips the first m_vectorCount floats, so only the
                            // MPEG-7 part of the query is compared, and the eigen coordinates do
                            // not affect the ranking.
                            fd += (float)MPEG7.GetDistance(pMpeg7, pFeatures + m_vectorCount);
                        }
                        distanceList.Add(new ImageDistance(i, fd));
                    }
                }
            }

            // Sorting by the ImageDistance comparer comes before trimming, so the entries kept are
            // the first ones in that order.
            distanceList.Sort(ImageDistance.Sort);

            if (maxImages != m_imageCount)
            {
                // Removes everything after the first maxImages entries and shrinks Capacity to
                // match.
                distanceList.RemoveRange(maxImages, distanceList.Count - maxImages);
                distanceList.Capacity = maxImages;
            }

            return m_success;
        }

        /// <summary>
        /// Both vectors must have exactly FeatureCount entries. As in GetNearestImages, only the
        /// MPEG-7 parts, which start at index m_vectorCount, are compared. On error the distance
        /// stays at float.MaxValue.
        /// </summary>
        public IError GetDistance(float[] features1, float[] features2, out float distance)
        {
            distance = float.MaxValue;
            if (m_initialized == false)
                return new KMError(KMError.NotYetInitialized);
            if (features1 == null || features2 == null)
                return new KMError(KMError.InvalidParameter);
            if (features1.Length != this.FeatureCount || features1.Length != features2.Length)
                return new KMError(KMError.InvalidParameter);
            distance = 0;
            unsafe
            {
                fixed (float* pFeatures1 = features1, pFeatures2 = features2)
                {
                    distance += (float)MPEG7.GetDistance(pFeatures1 + m_vectorCount, pFeatures2 + m_vectorCount);
                }
            }
            return m_success;
        }

        /// <summary>
        /// For callers that do not want the thumbnail: it is disposed here, and only the new
        /// identifier is returned.
        /// </summary>
        public IError SynthesizeImage(float[] features, out int identifier)
        {
            Bitmap thumbnail = null;
            IError error = this.SynthesizeImage(features, out identifier, out thumbnail);
            if (thumbnail != null)
                thumbnail.Dispose();
            return error;
        }

        /// <summary>
        /// Rebuilds an image as the mean plus the eigenvectors weighted by the first m_vectorCount
        /// features. It saves the image, a thumbnail and a feature row under the next synthetic
        /// index. The MPEG-7 part of the caller's array is overwritten with the descriptor of the
        /// rendered image.
        /// </summary>
        public IError SynthesizeImage(float[] features, out int identifier, out Bitmap thumbnail)
        {
            identifier = 0;
            thumbnail = null;
            if (m_initialized == false)
                return new KMError(KMError.NotYetInitialized);
            if (features == null)
                return new KMError(KMError.InvalidParameter);
            if (features.Length != this.FeatureCount)
                return new KMError(KMError.InvalidParameter);

            MatrixF image;
            // This matrix is planar, with one row per channel and one column per pixel, while the
            // mean and the eigenvectors interleave channels, hence the index conversions below.
            image = new MatrixF(m_pixelFormat.Channels, m_imageSize * m_imageSize);
            for (int i = 0; i < m_pixelFormat.Channels; i++)
                for (int j = 0; j < m_imageSize * m_imageSize; j++)
                    image.Data[i, j] += m_meanImage.Data[0, j * m_pixelFormat.Channels + i];
            // Adds features[i] times eigenvector column i to every channel and pixel. Feature
            // values at index m_vectorCount and above are not used here.
            for (int i = 0; i < m_vectorCount; i++)
                for (int j = 0; j < m_pixelFormat.Channels; j++)
                    for (int k = 0; k < m_imageSize * m_imageSize; k++)
                        image.Data[j, k] += m_eigenVectors.Data[k * m_pixelFormat.Channels + j, i] * features[i];

            // Clamping to 0..255 keeps the byte casts in MatrixToBitmap from wrapping.
            for (int i = 0; i < m_pixelFormat.Channels; i++)
                for (int j = 0; j < m_imageSize * m_imageSize; j++)
                    if (image.Data[i, j] < 0)
                        image.Data[i, j] = 0;
                    else if (image.Data[i, j] > 255)
                        image.Data[i, j] = 255;

            Bitmap mimg = MatrixToBitmap(image, m_imageSize);

            IError error;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                mimg.Save(memoryStream, ImageFormat.Jpeg);
                // Files use the current m_syntheticCount, which is advanced only after all three
                // saves succeed, so a failed synthesis leaves the index free for the next attempt.
                error = m_storageComponent.SaveFile("synthetic", m_syntheticCount.ToString() + "_s.jpg", memoryStream.ToArray());
                if (error.Code != 0)
                {
                    mimg.Dispose();
                    return error;
                }
            }

            // The thumbnail is the full image scaled to the square thumbnail size.
            Bitmap bitmap = new Bitmap(m_thumbnailSize, m_thumbnailSize);

            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(mimg, 0, 0, m_thumbnailSize, m_thumbnailSize);
            }

            using (MemoryStream memoryStream = new MemoryStream())
            {
                bitmap.Save(memoryStream, ImageFormat.Jpeg);
                error = m_storageComponent.SaveFile("synthetic", m_syntheticCount.ToString() + "_t.jpg", memoryStream.ToArray());
                if (error.Code != 0)
                {
                    // A failed thumbnail save removes the image already saved under this index.
                    m_storageComponent.DeleteFile("synthetic", m_syntheticCount.ToString() + "_s.jpg");
                    mimg.Dispose();
                    bitmap.Dispose();
                    return error;
                }
            }

            BitmapData bitmapData;
            // In 24bpp rows the bytes run blue, green, red, so t[2] is red. Stride may exceed
            // imageSize*3, so each row is addressed from Scan0 separately.
            bitmapData = mimg.LockBits(new Rectangle(0, 0, m_imageSize, m_imageSize), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            byte[] oneChannel;
            byte[] threeChannels;
            threeChannels = new byte[m_imageSize * m_imageSize * 3];
            oneChannel = new byte[m_imageSize * m_imageSize];
            unsafe
            {
                int t3, t1;
                t3 = 0;
                t1 = 0;
                for (int i = 0; i < m_imageSize; i++)
                {
                    byte* t = (byte*)bitmapData.Scan0 + i * bitmapData.Stride;
                    for (int j = 0; j < m_imageSize; j++)
                    {
                        threeChannels[t3++] = t[2];
                        threeChannels[t3++] = t[1];
                        threeChannels[t3++] = t[0];
                        // Grayscale uses the 0.299/0.587/0.114 luma weights on red, green and
                        // blue, the same weights Calculate uses.
                        oneChannel[t1++] = (byte)(0.299f * t[2] + 0.587f * t[1] + 0.114f * t[0]);
                        t += 3;
                    }
                }
            }
            mimg.UnlockBits(bitmapData);
            mimg.Dispose();

            float[] mpeg7Descriptor;
            mpeg7Descriptor = new float[m_mpeg7Features];
            // The descriptor is measured on the clamped, rendered image rather than taken from the
            // input, so it matches how stored blocks were described.
            MPEG7.GetFeatures(threeChannels, oneChannel, m_imageSize, m_imageSize, mpeg7Descriptor);
            // The byte offset m_vectorCount*4 places the descriptor right after the eigen
            // coordinates in the caller's array.
            Buffer.BlockCopy(mpeg7Descriptor, 0, features, m_vectorCount * 4, m_mpeg7Features * 4);

            MatrixF fm;
            fm = new MatrixF(1, features.Length);
            for (int i = 0; i < features.Length; i++)
                fm.Data[0, i] = features[i];
            // The saved row is what GetImageFeatures returns for this synthetic identifier. On
            // failure both image files are removed again.
            error = m_storageComponent.SaveObject("synthetic", m_syntheticCount.ToString() + ".dat", fm);
            if (error.Code != 0)
            {
                m_storageComponent.DeleteFile("synthetic", m_syntheticCount.ToString() + "_s.jpg");
                m_storageComponent.DeleteFile("synthetic", m_syntheticCount.ToString() + "_t.jpg");
                bitmap.Dispose();
                return error;
            }

            // Index 0 becomes identifier -1, index 4 becomes -5, matching the mapping in the
            // getters.
            identifier = -(m_syntheticCount + 1);
            thumbnail = bitmap;
            m_syntheticCount++;
	
            return m_success;
        }

        /// <summary>
        /// Writes a planar channel-by-pixel matrix into a 24bpp bitmap. For RGB, matrix rows 0, 1
        /// and 2 are red, green and blue. For grayscale, the single row is copied to all three
        /// bytes. Values are cast to byte, so callers keep them within 0..255.
        /// </summary>
        private unsafe Bitmap MatrixToBitmap(MatrixF m, int imageSize)
        {
            Bitmap bitmap = new Bitmap(imageSize, imageSize);
            BitmapData bd = bitmap.LockBits(new Rectangle(0, 0, imageSize, imageSize), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            switch (m_pixelFormat.Color)
            {
                case PixelType.ColorSpace.RGB:
                    for (int j = 0; j < imageSize; j++)
                    {
                        // Each row starts at Scan0 plus j * Stride, because rows can be padded
                        // past imageSize*3 bytes.
                        byte* x = (byte*)bd.Scan0 + j * bd.Stride;
                        for (int k = 0; k < imageSize; k++)
                        {
                            x[2] = (byte)m.Data[0, j * imageSize + k];
                            x[1] = (byte)m.Data[1, j * imageSize + k];
                            x[0] = (byte)m.Data[2, j * imageSize + k];
                            x += 3;
                        }
                    }
                    break;
                case PixelType.ColorSpace.GRAYSCALE:
                    for (int j = 0; j < imageSize; j++)
                    {
                        byte* x = (byte*)bd.Scan0 + j * bd.Stride;
                        for (int k = 0; k < imageSize; k++)
                        {
                            byte v = (byte)m.Data[0, j * imageSize + k];
                            x[2] = v;
                            x[1] = v;
                            x[0] = v;
                            x += 3;
                        }
                    }
                    break;
            }
            bitmap.UnlockBits(bd);
            return bitmap;
        }

        /// <summary>
        /// Worker for a build. It cuts random blocks from each source image and saves them as the
        /// stored images, subtracts the mean block, finds principal components through a covariance
        /// matrix, projects every block, computes MPEG-7 descriptors in parallel, and saves all
        /// matrices. It polls stopEvent between steps to stop early.
        /// </summary>
        private void Calculate(ProgressForm form, ManualResetEvent stopEvent)
        {
            IError error;

            form.SetText(ProgressForm.ProgressBar.FIRST, "processing images...");
            form.SetMinimum(ProgressForm.ProgressBar.FIRST, 0);
            form.SetMaximum(ProgressForm.ProgressBar.FIRST, 5);
            form.SetStep(ProgressForm.ProgressBar.FIRST, 1);
            form.SetStyle(ProgressForm.ProgressBar.FIRST, ProgressBarStyle.Blocks);
            form.SetText(ProgressForm.ProgressBar.LAST, "");
            form.SetMinimum(ProgressForm.ProgressBar.LAST, 0);
            form.SetMaximum(ProgressForm.ProgressBar.LAST, m_imageList.Count);
            form.SetStep(ProgressForm.ProgressBar.LAST, 1);
            form.SetStyle(ProgressForm.ProgressBar.LAST, ProgressBarStyle.Blocks);

            // One planar channel-by-pixel matrix per saved block. Its position in this list is the
            // block's identifier.
            List<MatrixF> samplificationList = new List<MatrixF>(m_imageList.Count * m_blockCount);
            // Holds running sums per interleaved pixel and channel, which are divided by the block
            // count once all images are read.
            m_meanImage = new MatrixF(1, m_blockSize * m_blockSize * m_pixelFormat.Channels);
            m_imageCount = 0;

            for (int i = 0; i < m_imageList.Count; i++)
            {
                form.SetText(ProgressForm.ProgressBar.LAST, "image " + (i + 1) + " of " + m_imageList.Count);
                try
                {
                    string fileName = m_imageList[i];
                    // shortName is the file name without folder and extension, and is what
                    // category entries are matched against.
                    string shortName = Path.GetFileNameWithoutExtension(fileName);
                    // Files without an extension or with an empty base name are skipped before
                    // anything is saved.
                    if (!Path.HasExtension(fileName) || shortName.Length == 0)
                        continue;
                    using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    using (Bitmap isrc = (Bitmap)Image.FromStream(fileStream, true, false))
                    using (Bitmap imgs = new Bitmap(m_imageSize, m_imageSize))
                    {
                        using (Graphics graphics = Graphics.FromImage(imgs))
                        {
                            graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            // Stretches the source to an m_imageSize square without keeping its
                            // aspect ratio, so every block is cut from the same grid.
                            graphics.DrawImage(isrc, 0, 0, m_imageSize, m_imageSize);
                        }
                        List<Point> points = new List<Point>(m_blockCount);
                        // Each image gives m_blockCount blocks at distinct random positions.
                        for (int j = 0; j < m_blockCount; j++)
                        {
                            Point t = new Point();
                            do
                            {
                                // Offsets are drawn from 0 to imageSize - blockSize, so a block
                                // always fits inside the resized image. Duplicate positions are
                                // redrawn, which needs m_blockCount to be at most (imageSize -
                                // blockSize + 1)^2.
                                t.X = StaticRandom.Next(m_imageSize - m_blockSize + 1);
                                t.Y = StaticRandom.Next(m_imageSize - m_blockSize + 1);
                            } while (points.Contains(t));
                            points.Add(t);
                            BitmapData bitmapData;
                            // LockBits converts to 24bpp, so the B, G, R byte reading below holds
                            // for any source format.
                            bitmapData = imgs.LockBits(new Rectangle(0, 0, m_imageSize, m_imageSize), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                            MatrixF current = null;
                            unsafe
                            {
                                switch (m_pixelFormat.Color)
                                {
                                    case PixelType.ColorSpace.GRAYSCALE:
                                        {
                                            current = new MatrixF(1, m_blockSize * m_blockSize);
                                            int l = 0;
                                            for (int k = 0; k < m_blockSize; k++)
                                            {
                                                // Pointer to the block's top-left pixel on row t.Y +
                                                // k. Each pixel is 3 bytes, so t.X = 4 starts 12
                                                // bytes into the row.
                                                byte* x = (byte*)bitmapData.Scan0 + (t.Y + k) * bitmapData.Stride + t.X * 3;
                                                for (int z = 0; z < m_blockSize; z++)
                                                {
                                                    // Grayscale blocks store luma computed from red
                                                    // (x[2]), green (x[1]) and blue (x[0]).
                                                    float xt = 0.299f * x[2] + 0.587f * x[1] + 0.114f * x[0];
                                                    current.Data[0, l] = xt;
                                                    m_meanImage.Data[0, l] += xt;
                                                    l++;
                                                    x += 3;
                                                }
                                            }
                                            break;
                                        }
                                    case PixelType.ColorSpace.RGB:
                                        {
                                            current = new MatrixF(3, m_blockSize * m_blockSize);
                                            int l = 0;
                                            for (int k = 0; k < m_blockSize; k++)
                                            {
                                                byte* x = (byte*)bitmapData.Scan0 + (t.Y + k) * bitmapData.Stride + t.X * 3;
                                                for (int z = 0; z < m_blockSize; z++)
                                                {
                                                    current.Data[0, l] = x[2];
                                                    current.Data[1, l] = x[1];
                                                    current.Data[2, l] = x[0];
                                                    // The mean is accumulated in interleaved order (l*3
                                                    // + channel) while the block matrix stays planar.
                                                    m_meanImage.Data[0, l * 3] += x[2];
                                                    m_meanImage.Data[0, l * 3 + 1] += x[1];
                                                    m_meanImage.Data[0, l * 3 + 2] += x[0];
                                                    l++;
                                                    x += 3;
                                                }
                                            }
                                            break;
                                        }
                                }
                            }
                            imgs.UnlockBits(bitmapData);
                            using (Bitmap mimg = MatrixToBitmap(current, m_blockSize))
                            {
                                using (MemoryStream memoryStream = new MemoryStream())
                                {
                                    mimg.Save(memoryStream, ImageFormat.Jpeg);
                                    // The running block count is the file index, so block n is
                                    // saved as images/n_s.jpg and later served as identifier n.
                                    error = m_storageComponent.SaveFile("images", samplificationList.Count.ToString() + "_s.jpg", memoryStream.ToArray());
                                    if (error.Code != 0)
                                        throw new Exception(error.ToString());
                                }
                                using (Bitmap bitmap = new Bitmap(m_thumbnailSize, m_thumbnailSize))
                                {
                                    using (Graphics graphics2 = Graphics.FromImage(bitmap))
                                    {
                                        graphics2.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                        graphics2.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                        graphics2.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                        graphics2.DrawImage(mimg, 0, 0, m_thumbnailSize, m_thumbnailSize);
                                    }
                                    using (MemoryStream memoryStream = new MemoryStream())
                                    {
                                        bitmap.Save(memoryStream, ImageFormat.Jpeg);
                                        error = m_storageComponent.SaveFile("images", samplificationList.Count.ToString() + "_t.jpg", memoryStream.ToArray());
                                        if (error.Code != 0)
                                            throw new Exception(error.ToString());
                                    }
                                }
                            }

                            // Every block of a source image gets the categories of each parsed
                            // entry whose name equals the file's base name.
                            foreach (ImageNumber imageNumber in m_categoryImageNumbers)
                                if (imageNumber.Name == shortName)
                                    m_categoryManager.AddIdentifier(samplificationList.Count, imageNumber.Number);

                            // Added only after both files are saved, so the list count stays equal
                            // to the number of blocks fully on disk.
                            samplificationList.Add(current);
                        }
                    }
                }
                catch (Exception)
                {
                    // Removes any files written for the block that failed. Blocks of the same
                    // image added before the failure stay in the list, and their sums stay in the
                    // mean.
                    m_storageComponent.DeleteFile("images", samplificationList.Count.ToString() + "_s.jpg");
                    m_storageComponent.DeleteFile("images", samplificationList.Count.ToString() + "_t.jpg");
                }
                // Stops only if the progress step reports false and the stop event is set.
                if (form.PerformStep(ProgressForm.ProgressBar.LAST) == false && stopEvent.WaitOne(0, false) == true)
                    return;
            }
            // With no usable block there is nothing to analyze, so the dialog closes with Abort,
            // which Initialize turns into an error.
            if (samplificationList.Count == 0)
            {
                form.Done(DialogResult.Abort);
                return;
            }
            // Block files of an earlier, larger build are removed.
            BlockFiles.DeleteFrom(m_storageComponent, samplificationList.Count);

            // From here on the stored images are the blocks: the image count is the block count,
            // and the image size is the block size.
            m_imageCount = samplificationList.Count;
            m_imageSize = m_blockSize;
            // Turns the summed values into the mean over all blocks.
            for (int i = 0; i < m_imageSize * m_imageSize * m_pixelFormat.Channels; i++)
                m_meanImage.Data[0, i] /= samplificationList.Count;

            MatrixF samplificationMatrix;
            form.SetText(ProgressForm.ProgressBar.FIRST, "merging image data...");
            form.PerformStep(ProgressForm.ProgressBar.FIRST);
            form.Reset(ProgressForm.ProgressBar.LAST);
            form.SetMaximum(ProgressForm.ProgressBar.LAST, samplificationList.Count);
            form.SetText(ProgressForm.ProgressBar.LAST, "");
            // Mean-subtracted data: one row per interleaved pixel/channel value and one column per
            // block, so each column is one centred block.
            samplificationMatrix = new MatrixF(m_imageSize * m_imageSize * m_pixelFormat.Channels, samplificationList.Count);
            for (int i = 0; i < samplificationList.Count; i++)
            {
                if (m_blockCount == 1)
                    form.SetText(ProgressForm.ProgressBar.LAST, "processing image " + (i + 1) + " of " + samplificationList.Count);
                else
                    form.SetText(ProgressForm.ProgressBar.LAST, "processing block " + (i + 1) + " of " + samplificationList.Count);
                for (int j = 0; j < m_pixelFormat.Channels; j++)
                    for (int k = 0; k < m_imageSize * m_imageSize; k++)
                        samplificationMatrix.Data[k * m_pixelFormat.Channels + j, i] = samplificationList[i].Data[j, k] - m_meanImage.Data[0, k * m_pixelFormat.Channels + j];
                if (form.PerformStep(ProgressForm.ProgressBar.LAST) == false && stopEvent.WaitOne(0, false) == true)
                    return;
            }
            // Requests a collection of the generation holding the block list after the large
            // matrix is built.
            GC.Collect(GC.GetGeneration(samplificationList));

            MatrixF covariance;
            bool transpose;
            // The covariance is built on the smaller side of the data. For example, 16×16
            // grayscale blocks give 256 rows; with 100 blocks the 100×100 matrix between blocks is
            // used instead of the 256×256 matrix between pixels.
            if (samplificationMatrix.Rows <= samplificationMatrix.Columns)
            {
                covariance = new MatrixF(samplificationMatrix.Rows, samplificationMatrix.Rows);
                transpose = false;
            }
            else
            {
                covariance = new MatrixF(samplificationMatrix.Columns, samplificationMatrix.Columns);
                transpose = true;
            }
            form.SetText(ProgressForm.ProgressBar.FIRST, "calculating covariance...");
            form.PerformStep(ProgressForm.ProgressBar.FIRST);
            form.Reset(ProgressForm.ProgressBar.LAST);
            form.SetMaximum(ProgressForm.ProgressBar.LAST, (covariance.Rows * covariance.Columns));
            // Splits the upper triangle, n(n+1)/2 entries, into equal quotas. Row r holds n - r
            // entries.
            int vectorsPerThread = (((covariance.Rows * covariance.Rows) + covariance.Rows) / 2) / Environment.ProcessorCount;
            Thread[] threads;
            threads = new Thread[Environment.ProcessorCount];
            int nextStart = -1;
            for (int i = 0; i < Environment.ProcessorCount; i++)
            {
                int start, end;
                start = nextStart + 1;
                end = start;
                int vectorCount = 0;
                // Worked example with n = 10 and 4 processors: the quota is 55/4 = 13. Rows are
                // then covered as 0-2, 3-5 and 6-9, and the fourth range starts past the last row
                // and computes nothing.
                while (end < covariance.Rows && vectorCount < vectorsPerThread)
                {
                    vectorCount += (covariance.Rows - end);
                    end++;
                }
                nextStart = end;
                ThreadStart threadStart;
                // start and end are declared inside the loop body, so each thread's delegate
                // captures its own pair.
                threadStart = delegate() { this.Covariance(samplificationMatrix, transpose, start, end, covariance, form); };
                threads[i] = new Thread(threadStart);
                threads[i].IsBackground = true;
                threads[i].Start();
            }
            // All threads must finish before the covariance is read. A cancel is checked only
            // after they are joined.
            for (int i = 0; i < Environment.ProcessorCount; i++)
                threads[i].Join();
            if (stopEvent.WaitOne(0, false) == true)
                return;

            MatrixF eigenVectors;
            MatrixF eigenValues;
            form.SetText(ProgressForm.ProgressBar.FIRST, "calculating eigenvalues and eigenvectors...");
            form.PerformStep(ProgressForm.ProgressBar.FIRST);
            form.Reset(ProgressForm.ProgressBar.LAST);
            form.SetText(ProgressForm.ProgressBar.LAST, "running ARPACK");
            form.SetStyle(ProgressForm.ProgressBar.LAST, ProgressBarStyle.Marquee);
            eigenVectors = null;
            eigenValues = null;
            // Asks the solver for at most n - 1 eigenvectors of the n×n covariance. For example,
            // 50 blocks in the transposed case allow at most 49.
            if (covariance.Rows - 1 < m_vectorCount)
                m_vectorCount = covariance.Rows - 1;
            // If the solver reports failure, Calculate returns without calling form.Done.
            if (ARPACK.Eig(covariance, m_vectorCount, out eigenVectors, out eigenValues, stopEvent) == false)
                return;
            if (stopEvent.WaitOne(0, false) == true)
                return;
            GC.Collect(GC.GetGeneration(covariance));
            form.SetStyle(ProgressForm.ProgressBar.LAST, ProgressBarStyle.Blocks);

            // When the covariance was built between pixels, its eigenvectors already have one
            // entry per pixel value.
            if (samplificationMatrix.Rows <= samplificationMatrix.Columns)
            {
                m_eigenVectors = eigenVectors;
                m_eigenValues = eigenValues;
            }
            else
            {
                form.Reset(ProgressForm.ProgressBar.LAST);
                form.SetText(ProgressForm.ProgressBar.LAST, "adjusting eigenvectors");
                form.SetMaximum(ProgressForm.ProgressBar.LAST, samplificationMatrix.Rows);
                MatrixF mtemp;
                // In the transposed case, an eigenvector v of the block-by-block matrix gives one
                // of the pixel-by-pixel matrix as A*v. This product forms those pixel-space
                // vectors, one column each.
                mtemp = new MatrixF(samplificationMatrix.Rows, eigenVectors.Columns);
                for (int i = 0; i < mtemp.Rows; i++)
                {
                    for (int j = 0; j < mtemp.Columns; j++)
                    {
                        float temp = 0;
                        for (int k = 0; k < samplificationMatrix.Columns; k++)
                            temp += samplificationMatrix.Data[i, k] * eigenVectors.Data[k, j];
                        mtemp.Data[i, j] = temp;
                    }
                    if (form.PerformStep(ProgressForm.ProgressBar.LAST) == false && stopEvent.WaitOne(0, false) == true)
                        return;
                }
                GC.Collect(GC.GetGeneration(eigenVectors));
                form.Reset(ProgressForm.ProgressBar.LAST);
                form.SetText(ProgressForm.ProgressBar.LAST, "normalizing eigenvectors");
                form.SetMaximum(ProgressForm.ProgressBar.LAST, mtemp.Columns);
                // Each column is scaled to unit length, since A*v is generally not unit length. A
                // zero column is left as it is.
                for (int i = 0; i < mtemp.Columns; i++)
                {
                    float temp = 0;
                    for (int j = 0; j < mtemp.Rows; j++)
                        temp += mtemp.Data[j, i] * mtemp.Data[j, i];
                    temp = (float)Math.Sqrt(temp);
                    if (temp > 0)
                    {
                        float tmp = 1 / temp;
                        for (int j = 0; j < mtemp.Rows; j++)
                            mtemp.Data[j, i] *= tmp;
                    }
                    if (form.PerformStep(ProgressForm.ProgressBar.LAST) == false && stopEvent.WaitOne(0, false) == true)
                        return;
                }

                m_eigenVectors = mtemp;
                m_eigenValues = eigenValues;
            }
            // The vector count becomes the number of eigenvalues actually returned, which can be
            // fewer than requested.
            m_vectorCount = m_eigenValues.Rows;

            form.SetText(ProgressForm.ProgressBar.FIRST, "converting images to eigenspace...");
            form.PerformStep(ProgressForm.ProgressBar.FIRST);
            form.Reset(ProgressForm.ProgressBar.LAST);
            form.SetMaximum(ProgressForm.ProgressBar.LAST, samplificationMatrix.Columns);
            form.SetText(ProgressForm.ProgressBar.LAST, "");
            // Row i is block i's coordinates: the dot product of its centred column with each
            // eigenvector.
            m_eigenSpace = new MatrixF(samplificationMatrix.Columns, m_eigenVectors.Columns);
            for (int i = 0; i < m_eigenSpace.Rows; i++)
            {
                if (m_blockCount == 1)
                    form.SetText(ProgressForm.ProgressBar.LAST, "processing image " + (i + 1) + " of " + samplificationMatrix.Columns);
                else
                    form.SetText(ProgressForm.ProgressBar.LAST, "processing block " + (i + 1) + " of " + samplificationMatrix.Columns);
                for (int j = 0; j < m_vectorCount; j++)
                    for (int k = 0; k < samplificationMatrix.Rows; k++)
                        m_eigenSpace.Data[i, j] += samplificationMatrix.Data[k, i] * m_eigenVectors.Data[k, j];
                if (form.PerformStep(ProgressForm.ProgressBar.LAST) == false && stopEvent.WaitOne(0, false) == true)
                    return;
            }
            GC.Collect(GC.GetGeneration(samplificationMatrix));

            form.SetText(ProgressForm.ProgressBar.FIRST, "determining MPEG-7 features...");
            form.PerformStep(ProgressForm.ProgressBar.FIRST);
            form.Reset(ProgressForm.ProgressBar.LAST);
            form.SetMaximum(ProgressForm.ProgressBar.LAST, samplificationList.Count);
            form.SetText(ProgressForm.ProgressBar.LAST, "");
            // One descriptor row per block, filled by several threads at disjoint rows.
            m_mpeg7Matrix = new MatrixF(samplificationList.Count, m_mpeg7Features);
            // Contiguous ranges, with the last thread taking the remainder. For example, 10 blocks
            // on 4 processors give 0-1, 2-3, 4-5 and 6-9. With fewer blocks than processors, only
            // the last thread has work.
            int vectorsPerThread2 = samplificationList.Count / Environment.ProcessorCount;
            for (int i = 0; i < Environment.ProcessorCount; i++)
            {
                int start, end;
                start = i * vectorsPerThread2;
                if (i < Environment.ProcessorCount - 1)
                    end = (i + 1) * vectorsPerThread2 - 1;
                else
                    end = samplificationList.Count - 1;
                ThreadStart threadStart;
                // Each thread has its own descriptor buffer and writes only rows start..end of the
                // shared matrix.
                threadStart = delegate()
                {
                    float[] features = new float[m_mpeg7Features];
                    for (int j = start; j <= end; j++)
                    {
                        // The label uses the shared progress value rather than j, so with several
                        // threads it counts finished blocks in total.
                        int value = form.GetValue(ProgressForm.ProgressBar.LAST);
                        if (m_blockCount == 1)
                            form.SetText(ProgressForm.ProgressBar.LAST, "processing image " + (value + 1) + " of " + samplificationList.Count);
                        else
                            form.SetText(ProgressForm.ProgressBar.LAST, "processing block " + (value + 1) + " of " + samplificationList.Count);
                        byte[] threeChannels;
                        byte[] oneChannel;
                        threeChannels = new byte[m_imageSize * m_imageSize * 3];
                        oneChannel = new byte[m_imageSize * m_imageSize];
                        if (m_pixelFormat.Color == PixelType.ColorSpace.GRAYSCALE)
                        {
                            for (int k = 0; k < m_imageSize * m_imageSize; k++)
                            {
                                // Grayscale blocks are repeated into all three channels, and the
                                // luma input is the value itself.
                                threeChannels[k * 3] = (byte)samplificationList[j].Data[0, k];
                                threeChannels[k * 3 + 1] = (byte)samplificationList[j].Data[0, k];
                                threeChannels[k * 3 + 2] = (byte)samplificationList[j].Data[0, k];
                                oneChannel[k] = (byte)samplificationList[j].Data[0, k];
                            }
                        }
                        else if (m_pixelFormat.Color == PixelType.ColorSpace.RGB)
                        {
                            for (int k = 0; k < m_imageSize * m_imageSize; k++)
                            {
                                // The three-channel buffer is filled red, green, blue per pixel,
                                // and luma is computed from those bytes with the usual weights.
                                threeChannels[k * 3] = (byte)samplificationList[j].Data[0, k];
                                threeChannels[k * 3 + 1] = (byte)samplificationList[j].Data[1, k];
                                threeChannels[k * 3 + 2] = (byte)samplificationList[j].Data[2, k];
                                oneChannel[k] = (byte)(0.299f * threeChannels[k * 3] + 0.587f * threeChannels[k * 3 + 1] + 0.114f * threeChannels[k * 3 + 2]);
                            }
                        }
                        MPEG7.GetFeatures(threeChannels, oneChannel, m_imageSize, m_imageSize, features);
                        // The byte offset j * m_mpeg7Features * 4 is the start of row j in the
                        // row-major matrix.
                        Buffer.BlockCopy(features, 0, m_mpeg7Matrix.Data, j * m_mpeg7Features * 4, m_mpeg7Features * 4);
                        // A false step ends only this thread. The stop event is checked once all
                        // threads are joined.
                        if (form.PerformStep(ProgressForm.ProgressBar.LAST) == false)
                            return;
                    }
                };
                threads[i] = new Thread(threadStart);
                threads[i].IsBackground = true;
                threads[i].Start();
            }
            for (int i = 0; i < Environment.ProcessorCount; i++)
                threads[i].Join();
            if (stopEvent.WaitOne(0, false) == true)
                return;
            GC.Collect(GC.GetGeneration(samplificationList));

            try
            {
                MatrixI dataMatrix;
                // The header order here must match the order Initialize reads from blocks.dat.
                dataMatrix = new MatrixI(1, 6);
                dataMatrix.Data[0, 0] = (int)m_pixelFormat.Color;
                dataMatrix.Data[0, 1] = m_imageSize;
                dataMatrix.Data[0, 2] = m_thumbnailSize;
                dataMatrix.Data[0, 3] = m_vectorCount;
                dataMatrix.Data[0, 4] = m_mpeg7Features;
                dataMatrix.Data[0, 5] = m_categoryManager.CategoryList.Count;
                // The first failed save ends the calculation, and the dialog closes with Abort.
                if (m_storageComponent.SaveObject("features", "blocks.dat", dataMatrix).Code != 0 ||
                    m_storageComponent.SaveObject("features", "meanimage.dat", m_meanImage).Code != 0 ||
                    m_storageComponent.SaveObject("features", "eigenvalues.dat", m_eigenValues).Code != 0 ||
                    m_storageComponent.SaveObject("features", "eigenvectors.dat", m_eigenVectors).Code != 0 ||
                    m_storageComponent.SaveObject("features", "eigenspace.dat", m_eigenSpace).Code != 0 ||
                    m_storageComponent.SaveObject("features", "mpeg7.dat", m_mpeg7Matrix).Code != 0 ||
                    m_storageComponent.SaveObject("categories", "categories.dat", m_categoryManager).Code != 0)
                {
                    form.Done(DialogResult.Abort);
                    return;
                }
            }
            catch (Exception)
            {
                form.Done(DialogResult.Abort);
                return;
            }

            // Reaching this point is the only way the progress dialog closes with OK. A failed
            // save closes it with Abort; every other early return leaves the outcome to the
            // dialog's own cancel path.
            form.Done(DialogResult.OK);
        }

        /// <summary>
        /// Fills rows start..end of the upper triangle of the covariance and mirrors each entry
        /// below the diagonal, so threads given different row ranges write different cells. Each
        /// sum is divided by the number of data columns (the block count). When transpose is set,
        /// columns rather than rows are multiplied.
        /// </summary>
        private void Covariance(MatrixF data, bool transpose, int start, int end, MatrixF covariance, ProgressForm form)
        {
            if (transpose == false)
            {
                for (int i = start; i <= end; i++)
                {
                    // Shows an approximate dimension number taken from the shared progress value,
                    // not from i.
                    int value = form.GetValue(ProgressForm.ProgressBar.LAST) / covariance.Rows + 1;
                    form.SetText(ProgressForm.ProgressBar.LAST, "processing dimension " + value + " of " + covariance.Rows);
                    for (int j = i; j < data.Rows; j++)
                    {
                        float temp = 0;
                        for (int k = 0; k < data.Columns; k++)
                            temp += data.Data[i, k] * data.Data[j, k];
                        covariance.Data[i, j] = temp / data.Columns;
                        covariance.Data[j, i] = covariance.Data[i, j];
                        // Two steps per entry, one for each cell written, so the steps match a bar
                        // whose maximum is Rows * Columns.
                        if (form.PerformStep(ProgressForm.ProgressBar.LAST) == false)
                            return;
                        if (form.PerformStep(ProgressForm.ProgressBar.LAST) == false)
                            return;
                    }
                }
            }
            else
            {
                for (int i = start; i <= end; i++)
                {
                    int value = form.GetValue(ProgressForm.ProgressBar.LAST) / covariance.Rows + 1;
                    form.SetText(ProgressForm.ProgressBar.LAST, "processing dimension " + value + " of " + covariance.Rows);
                    // Transposed case: dot products between blocks (data columns i and j) over all
                    // pixel values.
                    for (int j = i; j < data.Columns; j++)
                    {
                        float temp = 0;
                        for (int k = 0; k < data.Rows; k++)
                            temp += data.Data[k, i] * data.Data[k, j];
                        covariance.Data[i, j] = temp / data.Columns;
                        covariance.Data[j, i] = covariance.Data[i, j];
                        if (form.PerformStep(ProgressForm.ProgressBar.LAST) == false)
                            return;
                        if (form.PerformStep(ProgressForm.ProgressBar.LAST) == false)
                            return;
                    }
                }
            }
        }
	}
}
