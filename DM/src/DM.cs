/*
 * Builds and serves a feature database for an image collection. Random square blocks are cut from
 * each source image and stored as JPEG files, and a 2-D DCT per channel, of which the leading
 * coefficients are kept in zigzag order, is combined with MPEG-7 features from the MPEG7 wrapper.
 * Initialize reloads the saved parameters and matrices from the storage component, or else asks
 * the user through DMForm and runs Calculate on a worker thread behind a ProgressForm.
 * Non-negative identifiers address stored blocks, and negative ones address synthetic images that
 * SynthesizeImage creates by inverting the DCT. Distances compare only the MPEG-7 part of a
 * feature vector.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using static TaldeRo.RelevanceFeedback.Profile;

namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// The DCT and MPEG-7 feature extraction technique. Produces one list of features.
    /// </summary>
    public class DM : IOfflineComponent, IGenericComponent
    {
        /// <summary>
        /// Set to true only at the end of a successful Initialize and cleared by Terminate; the
        /// public methods check it before touching any matrix or storage.
        /// </summary>
        private bool m_initialized;

        /// <summary>
        /// Fixed identifier reported through the Guid property; it is the same for every instance.
        /// </summary>
        private Guid m_guid;
        private Assembly m_assembly;

        /// <summary>
        /// All persistent data goes through this component, in the folders "features",
        /// "categories", "images" and "synthetic".
        /// </summary>
        private IStorageComponent m_storageComponent;
        private IError m_success;

        /// <summary>
        /// Source file paths chosen in DMForm, read only by Calculate; set to null when the stored
        /// parameters load.
        /// </summary>
        private List<string> m_imageList;
        /// <summary>
        /// The channel count decides the feature layout: coefficients of channel 0, then of channel
        /// 1 and so on, followed by the MPEG-7 features.
        /// </summary>
        private PixelType m_pixelFormat;
        /// <summary>
        /// Side length that Calculate first resizes source images to; once blocks are cut it is
        /// replaced by the block side, so afterwards it is the side of every stored block and
        /// synthesized image, and that is the value saved in blocks.dat.
        /// </summary>
        private int m_imageSize;
        /// <summary>
        /// Side and count of the blocks cut from each image; these are needed only while Calculate
        /// runs and are reset to 0 afterwards.
        /// </summary>
        private int m_blockSize;
        private int m_blockCount;
        private int m_thumbnailSize;
        /// <summary>
        /// Number of DCT coefficients kept per channel, taken from the front of the zigzag order.
        /// </summary>
        private int m_coefficientsPerChannel;
        /// <summary>
        /// One row of flat indices (row * side + column) into a side x side coefficient grid,
        /// listed in zigzag order; coefficient k of a channel is the grid cell at column k of this
        /// row.
        /// </summary>
        private MatrixI m_quantizationTable;
        /// <summary>
        /// One row per stored block, with coefficients-per-channel times channel-count columns; the
        /// row index is the block identifier.
        /// </summary>
        private MatrixF m_transformationMatrix;
        /// <summary>
        /// Feature count reported by the MPEG7 library; a stored database must have been built with
        /// the same count.
        /// </summary>
        private int m_mpeg7Features;
        /// <summary>
        /// One row per stored block with one column per MPEG-7 feature; this matrix alone drives
        /// the distance calculations.
        /// </summary>
        private MatrixF m_mpeg7Matrix;

        /// <summary>
        /// Number of stored blocks; valid non-negative identifiers are 0 to this value minus 1.
        /// </summary>
        private int m_imageCount;
        /// <summary>
        /// Number given to the next synthetic image; it starts at 0 for each Initialize and
        /// advances only after a synthesis has saved all of its files.
        /// </summary>
        private int m_syntheticCount;
        private CategoryManager m_categoryManager;
        /// <summary>
        /// Name and number pairs filled by ParseCategories and used by Calculate to attach each
        /// block to its categories; null outside a calculation.
        /// </summary>
        private List<ImageNumber> m_categoryImageNumbers;

/******************
 * generic interface methods
 ******************/

        public DM()
        {
            // The constructor touches neither storage nor the MPEG7 library, so Initialize must
            // run before any other call succeeds.
            m_initialized = false;

            m_guid = new Guid("{2D22C593-3CC8-4a57-8959-C245E1854011}");
            m_assembly = Assembly.GetExecutingAssembly();

            // A single success object is shared and returned by every successful call.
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
            return "DCT and MPEG-7";
        }

/******************
 * offline component interface methods
 ******************/

        public int FeatureCount
        {
            // Length of every feature vector. For example, RGB with 20 coefficients per channel
            // and M MPEG-7 features gives 3 * 20 + M.
            get { return m_coefficientsPerChannel * m_pixelFormat.Channels + m_mpeg7Features; }
        }

        public int ImageCount
        {
            get { return m_imageCount; }
        }

        public List<Category> CategoryList
        {
            // Reads through the category manager that Initialize loads or builds.
            get { return m_categoryManager.CategoryList; }
        }

        /// <summary>
        /// Needs a storage component and can succeed only once until Terminate. It starts MPEG-7,
        /// then tries to load a saved database. If any load throws, it resets the state and builds
        /// a new database from user input on a worker thread. A stored database whose dimensions
        /// disagree returns CorruptDatabase directly and is not rebuilt.
        /// </summary>
        public IError Initialize(IStorageComponent storageComponent)
        {
            // check initialized flag
            if(storageComponent == null)
                return new DMError(DMError.InvalidParameter);
            // A second call is rejected while initialized; Terminate clears the flag so that
            // Initialize can run again.
            if(m_initialized)
                return new DMError(DMError.AlreadyInitialized);

            // initialize member variables
            m_pixelFormat = new PixelType(PixelType.ColorSpace.GRAYSCALE);
            // Every parameter is reset before loading so that values from an earlier session
            // cannot mix with newly loaded ones.
            m_imageSize = 0;
            m_syntheticCount = 0;
            m_thumbnailSize = 0;
            m_blockSize = 0;
            m_blockCount = 0;
            m_coefficientsPerChannel = 0;
            m_transformationMatrix = null;
            m_mpeg7Features=0;
            m_mpeg7Matrix=null;
            m_categoryManager = null;
            m_categoryImageNumbers = null;

            // set storage component
            m_storageComponent = storageComponent;

            // initialize MPEG-7
            try
            {
                // A false result maps to InitializeDLL and any exception, such as a library that
                // cannot be loaded, maps to MissingDLL.
                if(MPEG7.Initialize() == false)
                    return new DMError(DMError.InitializeDLL);
            }
            catch(Exception)
            {
                return new DMError(DMError.MissingDLL);
            }

            // get number of MPEG-7 features
            m_mpeg7Features = MPEG7.GetFeatureCount();


            // try to use stored parameters
            try
            {
                // load transformation parameters
                MatrixI matrixI = new MatrixI(0, 0);
                // blocks.dat is a 1 x 6 row: color space, block side, thumbnail side, coefficients
                // per channel, MPEG-7 count and category count, the same layout Calculate saves. A
                // failed load throws into the catch below, which leads to recalculation.
                IError error = m_storageComponent.LoadObject("features", "blocks.dat", matrixI);
                if(error.Code != 0u)
                    throw new Exception(error.ToString());

                // A return inside the try is not caught, so a wrongly shaped parameter row ends
                // Initialize with CorruptDatabase rather than starting a rebuild.
                if(matrixI.Rows != 1 || matrixI.Columns != 6)
                    return new DMError(DMError.CorruptDatabase);

                // The color space was saved as its integer value and is cast back to the enum
                // here.
                m_pixelFormat = new PixelType((PixelType.ColorSpace)matrixI.Data[0, 0]);
                m_imageSize = matrixI.Data[0, 1];
                m_thumbnailSize = matrixI.Data[0, 2];
                m_coefficientsPerChannel = matrixI.Data[0, 3];
                // The stored MPEG-7 count is compared with the library's count further down, so a
                // database built with a different feature count is rejected.
                int mpeg7Features = matrixI.Data[0, 4];
                int categoryCount = matrixI.Data[0, 5];

                // load quantization table
                m_quantizationTable = new MatrixI(0, 0);
                // Each further load follows the same rule: a storage error becomes an exception
                // that leads to recalculation.
                error = m_storageComponent.LoadObject("features", "table.dat", m_quantizationTable);
                if(error.Code != 0u)
                    throw new Exception(error.ToString());

                // load transformation matrix
                m_transformationMatrix = new MatrixF(0, 0);
                error = m_storageComponent.LoadObject("features", "transformation.dat", m_transformationMatrix);
                if(error.Code != 0u)
                    throw new Exception(error.ToString());

                // load MPEG-7 features
                m_mpeg7Matrix = new MatrixF(0, 0);
                error = m_storageComponent.LoadObject("features", "mpeg7.dat", m_mpeg7Matrix);
                if(error.Code != 0u)
                    throw new Exception(error.ToString());

                // load categories
                m_categoryManager = new CategoryManager();
                // The category manager loads itself from categories.dat; its category count is
                // checked against the stored one below.
                error = m_storageComponent.LoadObject("categories", "categories.dat", m_categoryManager);
                if(error.Code != 0u)
                    throw new Exception(error.ToString());

                // count number of stored images and synthetic images
                m_imageCount = 0;
                // Stored blocks are counted by probing 0_t.jpg, 1_t.jpg and so on; the count ends
                // at the first missing number, so with files 0 to 4 present it becomes 5.
                bool exists = false;
                while(true)
                {
                    m_storageComponent.ExistsFile("images", m_imageCount + "_t.jpg", out exists);
                    if(exists == false)
                        break;
                    ++m_imageCount;
                }
                m_syntheticCount = 0;
                int syntheticCount = 0;
                // Synthetic images of an earlier session are removed by deleting consecutive
                // "_s.jpg" files from 0 upward, so new synthetic numbering can restart at 0. A
                // storage error here returns CorruptDatabase.
                while(true)
                {
                    error = m_storageComponent.ExistsFile("synthetic", syntheticCount + "_s.jpg", out exists);
                    if(error.Code != 0u)
                        return new DMError(DMError.CorruptDatabase);
                    if(exists == false)
                        break;
                    error = m_storageComponent.DeleteFile("synthetic", syntheticCount + "_s.jpg");
                    if(error.Code != 0u)
                        return new DMError(DMError.CorruptDatabase);
                    ++syntheticCount;
                }

                // check if all parameters are set
                if(m_imageCount <= 0 || m_imageSize <= 0 || m_thumbnailSize <= 0 || m_coefficientsPerChannel <= 0 ||
                   m_quantizationTable.Rows != 1 || m_quantizationTable.Columns != m_coefficientsPerChannel ||
                   m_transformationMatrix.Rows != m_imageCount || m_transformationMatrix.Columns != m_coefficientsPerChannel * m_pixelFormat.Channels ||
                   m_mpeg7Matrix.Rows != m_imageCount || m_mpeg7Matrix.Columns != m_mpeg7Features ||
                   m_categoryManager.CategoryList.Count != categoryCount || mpeg7Features != m_mpeg7Features)
                    return new DMError(DMError.CorruptDatabase);

                // set image list to null since no longer needed
                m_imageList = null;

                // success
                m_initialized = true;
                // Reaching this point means every dimension check passed: the table width equals
                // the coefficient count, both feature matrices have one row per counted image with
                // the expected widths, and the category and MPEG-7 counts match.
                return m_success;
            }
            catch(Exception)
            {
                // Any load failure lands here. The partly loaded values are cleared and control
                // falls through to the interactive build.
                m_pixelFormat = new PixelType(PixelType.ColorSpace.GRAYSCALE);
                m_imageCount = 0;
                m_syntheticCount = 0;
                m_imageSize = 0;
                m_thumbnailSize = 0;
                m_blockSize = 0;
                m_blockCount = 0;
                m_coefficientsPerChannel = 0;
                m_transformationMatrix = null;
                m_mpeg7Matrix = null;
                m_categoryManager = null;
                m_categoryImageNumbers = null;
            }

            // parameters not stored, calculate
            string categoryRoot;
            // Cancelling the dialog returns DMError.Cancel with m_initialized still false.
            using(DMForm dialog = new DMForm("D:\\Media\\Image Databases"))
                if(dialog.ShowDialog() == DialogResult.OK)
                {
                    // The dialog's choices are copied into the members before the dialog is
                    // disposed; Calculate reads them from there.
                    m_imageList = dialog.ImageList;
                    m_pixelFormat = dialog.PixelFormat;
                    m_imageSize = dialog.ImageSize;
                    m_blockSize = dialog.BlockSize;
                    m_blockCount = dialog.BlockCount;
                    m_thumbnailSize = dialog.ThumbnailSize;
                    m_coefficientsPerChannel = dialog.CoefficientCount;
                    categoryRoot = dialog.Folder;
                }
                else
                    return new DMError(DMError.Cancel);

            // load category descriptions from file
            m_categoryManager = new CategoryManager();
            // ParseCategories fills both the manager and the name and number list from the chosen
            // folder; a false result ends Initialize with ParseCategoriesError.
            m_categoryImageNumbers = new List<ImageNumber>();
            if(m_categoryManager.ParseCategories(categoryRoot, m_categoryImageNumbers) == false)
                return new DMError(DMError.ParseCategoriesError);


            // perform DCT and MPEG-7
            using(ProgressForm progressForm = new ProgressForm("Performing DCT and MPEG-7..."))
            {
                // This thread sets the event on cancel; the worker polls it between steps.
                ManualResetEvent stopEvent = new ManualResetEvent(false);
                // The anonymous delegate captures the form and the event, so the worker reports to
                // the same dialog that blocks below.
                ThreadStart threadStart = delegate { Calculate(progressForm, stopEvent); };
                Thread thread = new Thread(threadStart);
                // A background thread does not keep the process alive if the application exits
                // during the calculation.
                thread.IsBackground = true;
                thread.Start();

                // ShowDialog blocks this thread until the worker closes the form with Done(OK) or
                // Done(Abort), or the user cancels.
                DialogResult dialogResult = progressForm.ShowDialog();
                if(dialogResult != DialogResult.OK)
                {
                    // On cancel, the worker is signalled and joined so it no longer touches
                    // members before the error is returned. Abort comes from a failed save or from a
                    // collection without any block.
                    stopEvent.Set();
                    thread.Join();
                    return new DMError(dialogResult == DialogResult.Abort ? DMError.Error : DMError.Cancel);
                }

                // process successful, remove members
                m_blockSize = 0;
                // The block parameters and the name and number list matter only during the
                // calculation; clearing them leaves just the values that describe the saved
                // database.
                m_blockCount = 0;
                m_categoryImageNumbers = null;
            }

            // success
            m_initialized = true;
            // Both the loading path and the build path end here with the flag set, so each of them
            // leaves the component ready for queries.
            return m_success;
        }

        /// <summary>
        /// The flag is cleared before MPEG-7 shuts down, and exceptions from MPEG7.Terminate are
        /// swallowed, so the call succeeds and later calls report NotYetInitialized. Stored files
        /// and loaded matrices are left untouched.
        /// </summary>
        public IError Terminate()
        {
            if(m_initialized == false)
                return new DMError(DMError.NotYetInitialized);

            m_initialized = false;

            // terminate MPEG-7
            try
            {
                MPEG7.Terminate();
            }
            catch(Exception)
            {}

            return m_success;
        }

/******************
 * offline component interface methods
 ******************/

        public IError GetMenuItems(params List<ToolStripMenuItem>[] menuitemLists)
        {
            // No menu items are added; the call always succeeds.
            return m_success;
        }

/******************
 * offline image retrieval interface methods
 ******************/

        public IError GetImageOriginal(int identifier, out Bitmap image)
        {
            // Only one full-size version of each image is stored, so the original is the standard
            // image.
            return GetImageStandard(identifier, out image);
        }

        public IError GetImageStandard(int identifier, out Bitmap image)
        {
            image = null;

            // check initialized flag
            if(m_initialized == false)
                return new DMError(DMError.NotYetInitialized);

            // load image into byte array
            byte[] buffer;
            IError error;
            // Non-negative identifiers read images/<id>_s.jpg. Negative ones map to synthetic
            // numbers by -(id + 1), so -1 reads synthetic/0_s.jpg and -3 reads synthetic/2_s.jpg.
            if(identifier >= 0)
                error = m_storageComponent.LoadFile("images", identifier + "_s.jpg", out buffer);
            else
                error = m_storageComponent.LoadFile("synthetic", (-(identifier + 1)) + "_s.jpg", out buffer);
            // The storage error is passed back unchanged, and image stays null.
            if(error.Code != 0u)
                return error;

            // try to read image from byte array
            try
            {
                // The image is copied, for a loaded image needs its stream, which closes here.
                using(MemoryStream memoryStream = new MemoryStream(buffer))
                    using(Image loaded = Image.FromStream(memoryStream))
                        image = new Bitmap(loaded);
            }
            catch(Exception exception)
            {
                // A decoding failure returns the exception text inside a DMError, and image stays
                // null.
                return new DMError(exception.ToString());
            }

            // success
            return m_success;
        }

        /// <summary>
        /// Same identifier mapping as GetImageStandard, with the "_t.jpg" thumbnail files.
        /// </summary>
        public IError GetImageThumbnail(int identifier, out Bitmap image)
        {
            image = null;

            // check initialized flag
            if(m_initialized == false)
                return new DMError(DMError.NotYetInitialized);

            // load image into byte array
            byte[] buffer;
            IError error;
            if(identifier >= 0)
                error = m_storageComponent.LoadFile("images", identifier + "_t.jpg", out buffer);
            else
                error = m_storageComponent.LoadFile("synthetic", (-(identifier + 1)) + "_t.jpg", out buffer);
            if(error.Code != 0u)
                return error;

            // try to read image from byte array
            try
            {
                // Copied into a new Bitmap for the same stream reason as in GetImageStandard.
                using(MemoryStream memoryStream = new MemoryStream(buffer))
                    using(Image loaded = Image.FromStream(memoryStream))
                        image = new Bitmap(loaded);
            }
            catch(Exception exception)
            {
                return new DMError(exception.ToString());
            }

            // success
            return m_success;
        }

        /// <summary>
        /// Stored blocks read their row from the two in-memory matrices. Synthetic images read the
        /// one-row matrix that SynthesizeImage saved. Either way the result has FeatureCount
        /// values.
        /// </summary>
        public IError GetImageFeatures(int identifier, out float[] features)
        {
            features = null;

            // check initialized flag
            if(m_initialized == false)
                return new DMError(DMError.NotYetInitialized);

            // if this is not a synthetic image
            if(identifier >= 0)
            {
                // A stored identifier must be below m_imageCount, because it indexes the matrix
                // rows directly. Layout example: grayscale with 30 coefficients puts the DCT
                // values at 0 to 29 and the MPEG-7 values from 30 on.
                features = new float[FeatureCount];

                // get features from current matrices
                for(int channel = 0; channel < m_pixelFormat.Channels; ++channel)
                    for(int coefficient = 0; coefficient < m_coefficientsPerChannel; ++coefficient)
                        features[channel * m_coefficientsPerChannel + coefficient] = m_transformationMatrix.Data[identifier, channel * m_coefficientsPerChannel + coefficient];
                for (int mpeg7Feature = 0; mpeg7Feature < m_mpeg7Features; ++mpeg7Feature)
                    features[m_coefficientsPerChannel * m_pixelFormat.Channels + mpeg7Feature] = m_mpeg7Matrix.Data[identifier, mpeg7Feature];
            }
            // if this is a synthetic image
            else
            {
                // synthetic/<n>.dat holds the 1 x FeatureCount matrix written by SynthesizeImage;
                // -1 reads 0.dat.
                MatrixF matrix = new MatrixF(0, 0);
                IError error = m_storageComponent.LoadObject("synthetic", (-(identifier + 1)) + ".dat", matrix);
                if(error.Code != 0u)
                    return error;

                // check number of columns
                if(matrix.Columns != FeatureCount)
                    return new DMError(DMError.CorruptSynthetic);

                // get features from matrix
                features = new float[matrix.Columns];
                // Buffer.BlockCopy treats the 2-D float array as contiguous row-major bytes, so
                // Columns * 4 bytes from offset 0 is exactly row 0.
                Buffer.BlockCopy(matrix.Data, 0, features, 0, matrix.Columns * sizeof(float));
            }

            // success
            return m_success;
        }

        /// <summary>
        /// Categories are appended to the caller's list. Negative identifiers add nothing and still
        /// succeed, and identifiers at or above m_imageCount give InvalidParameter.
        /// </summary>
        public IError GetImageCategories(int identifier, List<Category> categories)
        {
            // check initialized flag
            if(m_initialized == false)
                return new DMError(DMError.NotYetInitialized);

            // only implemented for non-synthetic images
            if(identifier >= 0)
            {
                if(identifier >= m_imageCount)
                    return new DMError(DMError.InvalidParameter);

                // IdentifierMap is indexed by block identifier; it is filled by AddIdentifier in
                // Calculate or loaded from categories.dat.
                foreach(Category category in m_categoryManager.IdentifierMap[identifier])
                    categories.Add(category);
            }

            // success
            return m_success;
        }

        /// <summary>
        /// Gathers the thumbnail, categories and features. The initialization check is left to
        /// GetImageThumbnail. If a later step fails, the thumbnail is disposed before the error
        /// returns, so no bitmap is left open.
        /// </summary>
        public IError GetImageRepresentation(int identifier, out Representation representation)
        {
            representation = null;

            // get image
            Bitmap image;
            IError error = GetImageThumbnail(identifier, out image);
            if(error.Code != 0u)
                return error;

            // get categories
            List<Category> categories = new List<Category>();
            error = GetImageCategories(identifier, categories);
            if(error.Code != 0u)
            {
                image.Dispose();
                return error;
            }

            // get features
            float[] features;
            error = GetImageFeatures(identifier, out features);
            if(error.Code != 0u)
            {
                image.Dispose();
                return error;
            }

            representation = new Representation(identifier, image, categories, features);

            // success
            return m_success;
        }

/******************
 * offline search interface methods
 ******************/
        public unsafe IError GetNearestImages(float[] features, List<ImageDistance> distanceList)
        {
            // check initialized flag
            if(m_initialized == false)
                return new DMError(DMError.NotYetInitialized);

            // calculate maximum number of distances to return
            int max = distanceList.Capacity;
            // The list's capacity on entry is the number of results wanted; 0 or more than the
            // image count means all of them. For example, capacity 10 with 500 images keeps the 10
            // nearest.
            if(max == 0 || max > m_imageCount)
                max = m_imageCount;
            // The list is expected to be empty on entry. Raising the capacity to the image count
            // lets every Add below fit without regrowing.
            distanceList.Capacity = m_imageCount;

            // for each image
            for(int image = 0; image < m_imageCount; ++image)
            {
                // Only the MPEG-7 part contributes to the distance; the DCT coefficients are not
                // compared.
                float distance = 0.0f;

                // get MPEG-7 distance
                fixed(float* stored = &m_mpeg7Matrix.Data[image, 0], key = features)
                    distance += (float)MPEG7.GetDistance(stored, key + m_coefficientsPerChannel * m_pixelFormat.Channels);

                // Every image gets an entry before sorting, so the trim below can keep the nearest
                // ones.
                distanceList.Add(new ImageDistance(image, distance));
            }

            // sort distances and keep the nearest images
            distanceList.Sort(new Comparison<ImageDistance>(ImageDistance.Sort));
            // After sorting in the order ImageDistance.Sort defines, entries past max are removed
            // and the capacity is shrunk to match, so the capacity again equals the number
            // returned.
            if(max != m_imageCount)
            {
                distanceList.RemoveRange(max, distanceList.Count - max);
                distanceList.Capacity = max;
            }

            // success
            return m_success;
        }

        /// <summary>
        /// distance stays float.MaxValue on every error return.
        /// </summary>
        public unsafe IError GetDistance(float[] features1, float[] features2, out float distance)
        {
            distance = float.MaxValue;

            // check initialized flag
            if(m_initialized == false)
                return new DMError(DMError.NotYetInitialized);

            // check feature vectors
            if(features1 == null || features2 == null)
                return new DMError(DMError.InvalidParameter);
            // Both vectors must have FeatureCount values.
            if(features1.Length != FeatureCount || features1.Length != features2.Length)
                return new DMError(DMError.InvalidParameter);
            
            // As in GetNearestImages, only the MPEG-7 tails of the two vectors, past the DCT
            // values, are compared.
            distance = 0.0f;

            // calculate MPEG-7 distance
            fixed(float* features1Ptr = features1, features2Ptr = features2)
                distance += (float)MPEG7.GetDistance(features1Ptr + m_coefficientsPerChannel * m_pixelFormat.Channels, features2Ptr + m_coefficientsPerChannel * m_pixelFormat.Channels);

            return m_success;
        }

/******************
 * offline synthesis interface methods
 ******************/

        public IError SynthesizeImage(float[] features, out int identifier)
        {
            // Synthesizes and disposes the thumbnail, since this overload returns only the
            // identifier.
            Bitmap thumbnail = null;
            IError error = SynthesizeImage(features, out identifier, out thumbnail);
            if(thumbnail != null)
                thumbnail.Dispose();

            return error;
        }

        /// <summary>
        /// Rebuilds pixels from the DCT part of features by placing each coefficient at its zigzag
        /// cell and applying a separable inverse DCT. It saves the image, its thumbnail and its
        /// features under the next synthetic number, and returns that as a negative identifier. The
        /// MPEG-7 part of the caller's features array is overwritten with values computed from the
        /// new image.
        /// </summary>
        public IError SynthesizeImage(float[] features, out int identifier, out Bitmap thumbnail)
        {
            identifier = 0;
            thumbnail = null;

            if(m_initialized == false)
                return new DMError(DMError.NotYetInitialized);

            // check feature list
            if(features == null)
                return new DMError(DMError.InvalidParameter);
            if(features.Length != FeatureCount)
                return new DMError(DMError.InvalidParameter);

            // initialize data arrays
            MatrixF data = new MatrixF(m_pixelFormat.Channels, m_imageSize * m_imageSize);
            // Both matrices start at zero. Only the kept coefficients are written into matrixT at
            // their zigzag cells, so every dropped high-frequency coefficient is treated as 0.
            MatrixF matrixT = new MatrixF(m_pixelFormat.Channels, m_imageSize * m_imageSize);

            // for each channel
            for(int channel = 0; channel < m_pixelFormat.Channels; ++channel)
            {
                // recreate transformed data
                for(int coefficient = 0; coefficient < m_coefficientsPerChannel; ++coefficient)
                    matrixT.Data[channel, m_quantizationTable.Data[0, coefficient]] = features[channel * m_coefficientsPerChannel + coefficient];

                // inverse T
                for(int i = 0; i < m_imageSize; ++i)
                    for(int j = 0; j < m_imageSize; ++j)
                    {
                        // First pass, along each row i: output column j sums alpha(u) *
                        // coefficient(i, u) * cos((2j + 1) * pi * u / 2N) over u and goes into
                        // data.
                        double value = 0.0;
                        for (int u = 0; u < m_imageSize; ++u)
                            value += Alpha(u, m_imageSize) * matrixT.Data[channel, i * m_imageSize + u] * Math.Cos(((2 * j + 1) * Math.PI * u) / (2 * m_imageSize));

                        // data holds the row-transformed values that the column pass below reads,
                        // so the two passes must run in this order.
                        data.Data[channel, i * m_imageSize + j] = (float)value;
                    }

                // inverse DCT
                for(int j = 0; j < m_imageSize; ++j)
                    for(int i = 0; i < m_imageSize; ++i)
                    {
                        // Second pass, along each column j: it sums alpha(v) * data(v, j) *
                        // cos((2i + 1) * pi * v / 2N) over v and writes the pixel at (i, j) back
                        // into matrixT.
                        double value = 0.0;
                        for(int v = 0; v < m_imageSize; ++v)
                            value += Alpha(v, m_imageSize) * data.Data[channel, v * m_imageSize + j] * Math.Cos(((2 * i + 1) * Math.PI * v) / (2 * m_imageSize));

                        matrixT.Data[channel, i * m_imageSize + j] = (float)value;
                    }

                // recreate data matrix
                for (int index = 0; index < m_imageSize * m_imageSize; ++index)
                {
                    // Adding 128 undoes the centering done in Transform, and clamping keeps the
                    // later byte casts from wrapping. For example, -140 becomes -12 and then 0,
                    // and 150 becomes 278 and then 255.
                    matrixT.Data[channel, index] += 128.0f;
                    if (matrixT.Data[channel, index] < 0)
                        matrixT.Data[channel, index] = 0;
                    else if (matrixT.Data[channel, index] > 255)
                        matrixT.Data[channel, index] = 255;
                }
            }

            // convert data matrix to bitmap
            Bitmap image = MatrixToBitmap(matrixT, m_imageSize);

            // store image
            using(MemoryStream memoryStream = new MemoryStream())
            {
                // The full-size image is saved first; if that fails, no synthetic file has been
                // written and the counter is unchanged.
                image.Save(memoryStream, ImageFormat.Jpeg);
                IError error = m_storageComponent.SaveFile("synthetic", m_syntheticCount + "_s.jpg", memoryStream.ToArray());
                if(error.Code != 0u)
                {
                    image.Dispose();
                    return error;
                }
            }

            // create thumbnail
            Bitmap image2 = new Bitmap(m_thumbnailSize, m_thumbnailSize);
            // The thumbnail is scaled from the uncompressed bitmap, not from the saved JPEG.
            using(Graphics thumbnailGraphics = Graphics.FromImage(image2))
            {
                thumbnailGraphics.CompositingQuality = CompositingQuality.HighQuality;
                thumbnailGraphics.SmoothingMode = SmoothingMode.HighQuality;
                thumbnailGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                thumbnailGraphics.DrawImage(image, 0, 0, m_thumbnailSize, m_thumbnailSize);
            }

            // store thumbnail
            using(MemoryStream memoryStream = new MemoryStream())
            {
                image2.Save(memoryStream, ImageFormat.Jpeg);
                // If the thumbnail cannot be saved, the image file just written is deleted so the
                // number is not left half used.
                IError error = m_storageComponent.SaveFile("synthetic", m_syntheticCount + "_t.jpg", memoryStream.ToArray());
                if(error.Code != 0u)
                {
                    // remove file
                    m_storageComponent.DeleteFile("synthetic", m_syntheticCount + "_s.jpg");

                    image.Dispose();
                    image2.Dispose();
                    return error;
                }
            }


            // convert image to luminance array
            BitmapData imageData = image.LockBits(new Rectangle(0, 0, m_imageSize, m_imageSize), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            // MPEG-7 features come from the in-memory bitmap before JPEG compression.
            // Format24bppRgb keeps blue, green and red in memory, so ptr[2] is red and the array
            // receives R, G, B order.
            byte[] imageRgb = new byte[m_imageSize * m_imageSize * 3];
            byte[] imageLum = new byte[m_imageSize * m_imageSize];
            int pos1 = 0, pos2 = 0;
            for(int i = 0; i < m_imageSize; ++i)
            {
                unsafe
                {
                    // Each row starts at Scan0 plus row times Stride, because rows may be padded
                    // beyond side * 3 bytes.
                    byte* ptr = (byte*)imageData.Scan0 + i * imageData.Stride;
                    for(int j = 0; j < m_imageSize; ++j)
                    {
                        imageRgb[pos1++] = ptr[2];
                        imageRgb[pos1++] = ptr[1];
                        imageRgb[pos1++] = ptr[0];

                        // Luminance uses the weights 0.299, 0.587 and 0.114, the same weights that
                        // Calculate uses for grayscale blocks.
                        imageLum[pos2++] = (byte)(0.299f * ptr[2] + 0.587f * ptr[1] + 0.114f * ptr[0]);
                        ptr += 3;
                    }
                }
            }
            // The bitmap is released here, as only the thumbnail is returned.
            image.UnlockBits(imageData);
            image.Dispose();

            // calculate mpeg-7 features
            float[] features2 = new float[m_mpeg7Features];
            // The library fills features2 from the RGB and luminance arrays of this side x side
            // image.
            MPEG7.GetFeatures(imageRgb, imageLum, m_imageSize, m_imageSize, features2);
            // Offsets are in bytes. With one channel of 30 coefficients the copy starts at float
            // 30, byte 120, and overwrites the caller's array in place.
            Buffer.BlockCopy(features2, 0, features, m_coefficientsPerChannel * m_pixelFormat.Channels * sizeof(float), m_mpeg7Features * sizeof(float));

            // create matrix from features
            MatrixF matrix = new MatrixF(1, features.Length);
            // SaveObject stores a matrix, so the vector becomes a single row; GetImageFeatures
            // reads it back as that row.
            for(int i = 0; i < features.Length; ++i)
                matrix.Data[0, i] = features[i];

            // store features
            IError error2 = m_storageComponent.SaveObject("synthetic", m_syntheticCount + ".dat", matrix);
            // A failed feature save deletes both image files, so the synthetic number holds all
            // three files or none.
            if(error2.Code != 0u)
            {
                // remove files
                m_storageComponent.DeleteFile("synthetic", m_syntheticCount + "_s.jpg");
                m_storageComponent.DeleteFile("synthetic", m_syntheticCount + "_t.jpg");

                image2.Dispose();
                return error2;
            }

            // Synthetic number n becomes identifier -(n + 1), so 0 gives -1; the counter advances
            // only after all three files were saved.
            identifier = -(m_syntheticCount + 1);
            // The thumbnail goes to the caller, who disposes it; the other overload does so
            // itself.
            thumbnail = image2;
            ++m_syntheticCount;

            // success
            return m_success;
        }

/******************
 * private methods
 ******************/

        private unsafe Bitmap MatrixToBitmap(MatrixF m, int imageSize)
        {
            // create image
            Bitmap bitmap = new Bitmap(imageSize, imageSize);
            // Each matrix row is a channel and each column a pixel in row-major order. Values are
            // cast to byte, so they must already lie in 0 to 255. Color spaces other than RGB and
            // grayscale write no pixels.
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, imageSize, imageSize), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

            switch(m_pixelFormat.Color)
            {
                case PixelType.ColorSpace.RGB:
                    for(int row = 0; row < imageSize; ++row)
                    {
                        byte* ptr = (byte*)bitmapData.Scan0 + row * bitmapData.Stride;
                        for(int column = 0; column < imageSize; ++column)
                        {
                            // Channel 0 holds red and goes to ptr[2], because Format24bppRgb
                            // stores blue, green, red in memory.
                            ptr[2] = (byte)m.Data[0, row * imageSize + column];
                            ptr[1] = (byte)m.Data[1, row * imageSize + column];
                            ptr[0] = (byte)m.Data[2, row * imageSize + column];
                            ptr += 3;
                        }
                    }
                    break;
                case PixelType.ColorSpace.GRAYSCALE:
                    for(int row = 0; row < imageSize; ++row)
                    {
                        byte* ptr = (byte*)bitmapData.Scan0 + row * bitmapData.Stride;
                        for(int column = 0; column < imageSize; ++column)
                        {
                            // A grayscale value is written to all three bytes, which gives a gray
                            // pixel.
                            byte value = (byte)m.Data[0, row * imageSize + column];
                            ptr[2] = value;
                            ptr[1] = value;
                            ptr[0] = value;
                            ptr += 3;
                        }
                    }
                    break;
            }

            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }

        /// <summary>
        /// Normalization factor of the orthonormal DCT: sqrt(1/N) for u = 0 and sqrt(2/N) for 0
        /// &lt; u &lt; N, so N = 8 gives about 0.354 and 0.5. Indexes outside that range give 0.
        /// </summary>
        private double Alpha(int u, int N)
        {
            if(u == 0)
                return Math.Sqrt(1.0 / N);
            if(u > 0 && u < N)
                return Math.Sqrt(2.0 / N);

            return 0.0;
        }

        /// <summary>
        /// Runs on the worker thread. It cuts and saves blocks from every source image, builds the
        /// zigzag table, computes DCT coefficients and then MPEG-7 features with one thread per
        /// processor, and saves the matrices. It closes the dialog with OK or Abort; on cancel it
        /// returns without closing it.
        /// </summary>
        private unsafe void Calculate(ProgressForm form, ManualResetEvent stopEvent)
        {
            // set progress bar 1
            form.SetText(ProgressForm.ProgressBar.FIRST, "processing images...");
            form.SetMinimum(ProgressForm.ProgressBar.FIRST, 0);
            // The first bar counts the three stages after block extraction: the table, the
            // coefficients and the MPEG-7 features.
            form.SetMaximum(ProgressForm.ProgressBar.FIRST, 3);
            form.SetStep(ProgressForm.ProgressBar.FIRST, 1);
            form.SetStyle(ProgressForm.ProgressBar.FIRST, ProgressBarStyle.Blocks);

            // set progress bar 2
            form.SetText(ProgressForm.ProgressBar.LAST, "");
            form.SetMinimum(ProgressForm.ProgressBar.LAST, 0);
            form.SetMaximum(ProgressForm.ProgressBar.LAST, m_imageList.Count);
            form.SetStep(ProgressForm.ProgressBar.LAST, 1);
            form.SetStyle(ProgressForm.ProgressBar.LAST, ProgressBarStyle.Blocks);

            // create samplification list
            List<MatrixF> samplificationList = new List<MatrixF>(m_imageList.Count * m_blockCount);

            // for each image
            m_imageCount = 0;
            // m_imageCount stays 0 during extraction and is set once the final block count is
            // known.
            for(int imageIndex = 0; imageIndex < m_imageList.Count; ++imageIndex)
            {
                // set progress bar text
                form.SetText(ProgressForm.ProgressBar.LAST, "image " + (imageIndex + 1) + " of " + m_imageList.Count);

                try
                {
                    // load image
                    string filename = m_imageList[imageIndex];
                    // The file name without extension is the key matched against the category
                    // names. Files without an extension or with an empty name are skipped before
                    // anything is saved for them.
                    string categoryDirectory = Path.GetFileNameWithoutExtension(filename);
                    if(!Path.HasExtension(filename) || categoryDirectory.Length == 0)
                        continue;

                    // FromStream is called with embedded color management on and image data
                    // validation off.
                    using(FileStream fileStream = new FileStream(m_imageList[imageIndex], FileMode.Open, FileAccess.Read))

                    using(Bitmap imageIn = (Bitmap)Bitmap.FromStream(fileStream, true, false))

                    using(Bitmap imageIn2 = new Bitmap(m_imageSize, m_imageSize))
                    {
                        // resize image
                        using(Graphics resizedGraphics = Graphics.FromImage(imageIn2))
                        {
                            resizedGraphics.CompositingQuality = CompositingQuality.HighQuality;
                            resizedGraphics.SmoothingMode = SmoothingMode.HighQuality;
                            resizedGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            // The source is stretched to side x side, so its aspect ratio is not
                            // kept and blocks are cut from the stretched image.
                            resizedGraphics.DrawImage(imageIn, 0, 0, m_imageSize, m_imageSize);
                        }

                        // make block locations list
                        List<Point> blockLocationList = new List<Point>(m_blockCount);
                        // A block's identifier is the list count when it is saved, so identifiers
                        // run on without gaps across images. The same number names its files, its
                        // category links and later its matrix rows. It gets every category whose
                        // name equals the file's key.
                        for(int blockIndex = 0; blockIndex < m_blockCount; ++blockIndex)
                        {
                            Point blockLocation = new Point();
                            do
                            {
                                // Next(imageSize - blockSize + 1) keeps X and Y in 0..imageSize -
                                // blockSize, so the whole block lies inside the resized image.
                                // The retry loop ends because blockCount does not exceed the
                                // (imageSize - blockSize + 1)^2 distinct positions.
                                blockLocation.X = StaticRandom.Next(m_imageSize - m_blockSize + 1);
                                blockLocation.Y = StaticRandom.Next(m_imageSize - m_blockSize + 1);
                            }
                            while(blockLocationList.Contains(blockLocation));
                            blockLocationList.Add(blockLocation);

                            // lock image
                            BitmapData data = imageIn2.LockBits(new Rectangle(0, 0, m_imageSize, m_imageSize), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

                            // load samplification part of the image into a matrix
                            MatrixF samplification = null;
                            // Grayscale blocks store the weighted luminance as a float, and RGB
                            // blocks store three rows of channel values in R, G, B order.
                            if(m_pixelFormat.Color == PixelType.ColorSpace.GRAYSCALE)
                            {
                                int pos = 0;
                                samplification = new MatrixF(1, m_blockSize * m_blockSize);
                                for(int row = 0; row < m_blockSize; ++row)
                                {
                                    // The row pointer starts at the block's top-left pixel: Y +
                                    // row lines down, and X pixels of 3 bytes across.
                                    byte* ptr = (byte*)data.Scan0 + (blockLocation.Y + row) * data.Stride + (blockLocation.X) * 3;
                                    for(int column = 0; column < m_blockSize; ++column)
                                    {
                                        samplification.Data[0, pos++] = 0.299f * ptr[2] + 0.587f * ptr[1] + 0.114f * ptr[0];
                                        ptr += 3;
                                    }
                                }
                            }
                            else if(m_pixelFormat.Color == PixelType.ColorSpace.RGB)
                            {
                                int pos = 0;
                                samplification = new MatrixF(3, m_blockSize * m_blockSize);
                                for(int row = 0; row < m_blockSize; ++row)
                                {
                                    byte* ptr = (byte*)data.Scan0 + (blockLocation.Y + row) * data.Stride + (blockLocation.X) * 3;
                                    for(int column = 0; column < m_blockSize; ++column)
                                    {
                                        samplification.Data[0, pos] = ptr[2];
                                        samplification.Data[1, pos] = ptr[1];
                                        samplification.Data[2, pos] = ptr[0];
                                        ++pos;
                                        ptr += 3;
                                    }
                                }
                            }

                            // unlock image
                            imageIn2.UnlockBits(data);

                            // convert matrix to bitmap
                            using(Bitmap matrixImage = MatrixToBitmap(samplification, m_blockSize))
                            using(MemoryStream memoryStream = new MemoryStream())
                            {
                                // store image
                                matrixImage.Save(memoryStream, ImageFormat.Jpeg);
                                // The images folder thus holds one full-size file and one
                                // thumbnail per block, which Initialize later counts through the
                                // thumbnails.
                                IError error = m_storageComponent.SaveFile("images", samplificationList.Count + "_s.jpg", memoryStream.ToArray());
                                if(error.Code != 0u)
                                    throw new Exception(error.ToString());

                                // create thumbnail
                                using(Bitmap matrixThumbnail = new Bitmap(m_thumbnailSize, m_thumbnailSize))
                                {
                                    using(Graphics thumbnailGraphics = Graphics.FromImage(matrixThumbnail))
                                    {
                                        thumbnailGraphics.CompositingQuality = CompositingQuality.HighQuality;
                                        thumbnailGraphics.SmoothingMode = SmoothingMode.HighQuality;
                                        thumbnailGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                        thumbnailGraphics.DrawImage(matrixImage, 0, 0, m_thumbnailSize, m_thumbnailSize);
                                    }
                                    using(MemoryStream memoryStream2 = new MemoryStream())
                                    {
                                        // store thumbnail
                                        matrixThumbnail.Save(memoryStream2, ImageFormat.Jpeg);
                                        error = m_storageComponent.SaveFile("images", samplificationList.Count + "_t.jpg", memoryStream2.ToArray());
                                        if(error.Code != 0u)
                                            throw new Exception(error.ToString());
                                    }
                                }
                            }

                            // parse image-category relationships
                            foreach(ImageNumber imageNumber in m_categoryImageNumbers)
                                if(imageNumber.Name == categoryDirectory)
                                    m_categoryManager.AddIdentifier(samplificationList.Count, imageNumber.Number);

                            // add block
                            samplificationList.Add(samplification);
                        }
                    }
                }
                catch(Exception)
                {
                    // Any failure in this image, such as a decode error or a failed save, deletes
                    // the files of the block number in progress and moves on to the next image.
                    // Blocks already added from this image stay in the list.
                    Console.Out.WriteLine("exception!");
                    // remove files
                    m_storageComponent.DeleteFile("images", samplificationList.Count + "_s.jpg");
                    m_storageComponent.DeleteFile("images", samplificationList.Count + "_t.jpg");
                }

                // The loop is left only when PerformStep reports false and the stop event is set.
                // The form is not closed then, because the cancelled dialog has already returned.
                if(form.PerformStep(ProgressForm.ProgressBar.LAST) == false && stopEvent.WaitOne(0, false) == true)
                    return;
            }

            // A run that produced no block closes the dialog with Abort, which Initialize turns
            // into DMError.Error.
            if(samplificationList.Count == 0)
            {
                form.Done(DialogResult.Abort);
                return;
            }
            // Block files of an earlier, larger build are removed.
            BlockFiles.DeleteFrom(m_storageComponent, samplificationList.Count);

            // From here on m_imageSize means the block side, because the DCT, the table and MPEG-7
            // all work on blocks.
            m_imageCount = samplificationList.Count;
            m_imageSize = m_blockSize;

            // fill quantization table
            form.SetText(ProgressForm.ProgressBar.FIRST, "filling quantization table...");
            form.PerformStep(ProgressForm.ProgressBar.FIRST);
            // Walks the side x side grid in zigzag order. For side 3 the flat indices come out as
            // 0, 1, 3, 6, 4, 2, 5, 7, 8, and only the first m_coefficientsPerChannel are kept.
            int col = 0;
            int tableRow = 0;
            bool dir = false;
            form.Reset(ProgressForm.ProgressBar.LAST);
            form.SetMaximum(ProgressForm.ProgressBar.LAST, m_coefficientsPerChannel);
            form.SetText(ProgressForm.ProgressBar.LAST, "");
            m_quantizationTable = new MatrixI(1, m_coefficientsPerChannel);
            for(int coefficientIndex = 0; coefficientIndex < m_coefficientsPerChannel; ++coefficientIndex)
            {
                form.SetText(ProgressForm.ProgressBar.LAST, "calculating element " + (coefficientIndex + 1) + " of " + m_coefficientsPerChannel);
                // The entry is a flat index, tableRow * side + col, matching the row-major layout
                // of the coefficient grid in Transform.
                m_quantizationTable.Data[0, coefficientIndex] = tableRow * m_imageSize + col;
                if(dir == true)
                {
                    ++tableRow;
                    --col;
                    if(tableRow == m_imageSize)
                    {
                        // Leaving the grid at the bottom edge moves one step right and turns the
                        // walk upward.
                        col += 2;
                        --tableRow;
                        dir = false;
                    }
                    else if(col < 0)
                    {
                        ++col;
                        dir = false;
                    }
                }
                else
                {
                    --tableRow;
                    ++col;
                    if(col == m_imageSize)
                    {
                        // Leaving the grid at the right edge moves one step down and turns the
                        // walk downward.
                        --col;
                        tableRow += 2;
                        dir = true;
                    }
                    else if(tableRow < 0)
                    {
                        ++tableRow;
                        dir = true;
                    }
                }

                // Same stop rule as the extraction loop.
                if(form.PerformStep(ProgressForm.ProgressBar.LAST) == false && stopEvent.WaitOne(0, false) == true)
                    return;
            }

            // start multiple threads that transform grayscale and color images
            form.SetText(ProgressForm.ProgressBar.FIRST, "determining coefficients...");
            form.PerformStep(ProgressForm.ProgressBar.FIRST);
            form.Reset(ProgressForm.ProgressBar.LAST);
            form.SetMaximum(ProgressForm.ProgressBar.LAST, samplificationList.Count);
            form.SetText(ProgressForm.ProgressBar.LAST, "");
            // Allocated before the threads start; each thread writes only the rows of its own
            // range, so their writes do not overlap.
            m_transformationMatrix = new MatrixF(samplificationList.Count, m_coefficientsPerChannel * m_pixelFormat.Channels);

            // create samplification part
            int increment = samplificationList.Count / Environment.ProcessorCount;

            // create threads
            Thread[] threads = new Thread[Environment.ProcessorCount];
            // increment = blocks / processors. For example, 10 blocks on 4 processors gives 2, so
            // the ranges are 0-1, 2-3, 4-5 and 6-9. With fewer blocks than processors, the first
            // threads get empty ranges and the last takes all.
            for(int i = 0; i < Environment.ProcessorCount; ++i)
            {
                // start and end are declared inside the loop, so each delegate captures its own
                // pair and not values shared across iterations.
                int start = i * increment;
                int end;
                if (i < Environment.ProcessorCount - 1)
                    end = (i + 1) * increment - 1;
                else
                    end = samplificationList.Count - 1;

                // start thread
                ThreadStart threadStart = delegate { Transform(samplificationList, start, end, form); };
                threads[i] = new Thread(threadStart);
                threads[i].IsBackground = true;
                threads[i].Start();
            }

            // wait for completion
            for(int i = 0; i < Environment.ProcessorCount; ++i)
                threads[i].Join();
            // After all threads are joined, a cancel stops the stage sequence here; the workers
            // themselves stop when PerformStep reports false.
            if(stopEvent.WaitOne(0, false) == true)
                return;





            // determine MPEG-7 features
            form.SetText(ProgressForm.ProgressBar.FIRST, "determining MPEG-7 features...");
            form.PerformStep(ProgressForm.ProgressBar.FIRST);
            form.Reset(ProgressForm.ProgressBar.LAST);
            form.SetMaximum(ProgressForm.ProgressBar.LAST, samplificationList.Count);
            form.SetText(ProgressForm.ProgressBar.LAST, "");
            // One row per block, filled by the threads below, again one range per thread.
            m_mpeg7Matrix = new MatrixF(samplificationList.Count, m_mpeg7Features);

            // create threads
            for(int i = 0; i < Environment.ProcessorCount; ++i)
            {
                int start = i * increment;
                int end;
                if(i < Environment.ProcessorCount - 1)
                    end = (i + 1) * increment - 1;
                else
                    end = samplificationList.Count - 1;

                // start thread
                ThreadStart threadStart = delegate
                                              {
                                                  // Each thread reuses one feature buffer across its
                                                  // blocks, and every block gets new pixel arrays.
                                                  float[] features = new float[m_mpeg7Features];
                                                  for(int index = start; index <= end; ++index)
                                                  {
                                                      // The text is built from the bar's current value,
                                                      // which all threads advance.
                                                      int progress = form.GetValue(ProgressForm.ProgressBar.LAST);
                                                      if (m_blockCount == 1)
                                                          form.SetText(ProgressForm.ProgressBar.LAST, "processing image " + (progress + 1) + " of " + samplificationList.Count);
                                                      else
                                                          form.SetText(ProgressForm.ProgressBar.LAST, "processing block " + (progress + 1) + " of " + samplificationList.Count);

                                                      byte[] imageRgb = new byte[m_imageSize * m_imageSize * 3];
                                                      byte[] imageLum = new byte[m_imageSize * m_imageSize];
                                                      if(m_pixelFormat.Color == PixelType.ColorSpace.GRAYSCALE)
                                                          for(int i2 = 0; i2 < m_imageSize * m_imageSize; ++i2)
                                                          {
                                                              // A grayscale block repeats its single value in all
                                                              // three RGB bytes and uses it directly as luminance.
                                                              imageRgb[i2 * 3] = (byte)samplificationList[index].Data[0, i2];
                                                              imageRgb[i2 * 3 + 1] = (byte)samplificationList[index].Data[0, i2];
                                                              imageRgb[i2 * 3 + 2] = (byte)samplificationList[index].Data[0, i2];
                                                              imageLum[i2] = (byte)samplificationList[index].Data[0, i2];
                                                          }
                                                      else if(m_pixelFormat.Color == PixelType.ColorSpace.RGB)
                                                          for(int i2 = 0; i2 < m_imageSize * m_imageSize; ++i2)
                                                          {
                                                              // RGB blocks keep R, G, B order, and their luminance
                                                              // uses the same weights as the extraction step.
                                                              imageRgb[i2 * 3] = (byte)samplificationList[index].Data[0, i2];
                                                              imageRgb[i2 * 3 + 1] = (byte)samplificationList[index].Data[1, i2];
                                                              imageRgb[i2 * 3 + 2] = (byte)samplificationList[index].Data[2, i2];
                                                              imageLum[i2] = (byte)(0.299f * imageRgb[i2 * 3] + 0.587f * imageRgb[i2 * 3 + 1] + 0.114f * imageRgb[i2 * 3 + 2]);
                                                          }

                                                      // calculate mpeg-7 features
                                                      MPEG7.GetFeatures(imageRgb, imageLum, m_imageSize, m_imageSize, features);
                                                      // Byte offset of row index: for example, with 10
                                                      // features, index 3 starts at byte 120, which is row
                                                      // 3, column 0.
                                                      Buffer.BlockCopy(features, 0, m_mpeg7Matrix.Data, index * m_mpeg7Features * sizeof(float), m_mpeg7Features * sizeof(float));

                                                      // A false PerformStep ends this thread's range
                                                      // early.
                                                      if(form.PerformStep(ProgressForm.ProgressBar.LAST) == false)
                                                          return;
                                                  }
                                              };
                threads[i] = new Thread(threadStart);
                threads[i].IsBackground = true;
                threads[i].Start();
            }

            // wait for completion
            for(int i = 0; i < Environment.ProcessorCount; ++i)
                threads[i].Join();
            if(stopEvent.WaitOne(0, false) == true)
                return;

            // collect samplification list
            GC.Collect(GC.GetGeneration(samplificationList));

            // save parameters
            try
            {
                // The parameter row uses the same column layout that Initialize checks when it
                // loads.
                MatrixI matrixI = new MatrixI(1, 6);
                matrixI.Data[0, 0] = (int)m_pixelFormat.Color;
                matrixI.Data[0, 1] = m_imageSize;
                matrixI.Data[0, 2] = m_thumbnailSize;
                matrixI.Data[0, 3] = m_coefficientsPerChannel;
                matrixI.Data[0, 4] = m_mpeg7Features;
                // The category count is saved so that Initialize can check it against the loaded
                // category manager.
                matrixI.Data[0, 5] = m_categoryManager.CategoryList.Count;

                // The first failed save ends the calculation, and the dialog closes with Abort.
                if(m_storageComponent.SaveObject("features", "blocks.dat", matrixI).Code != 0u ||
                   m_storageComponent.SaveObject("features", "table.dat", m_quantizationTable).Code != 0u ||
                   m_storageComponent.SaveObject("features", "transformation.dat", m_transformationMatrix).Code != 0u ||
                   m_storageComponent.SaveObject("features", "mpeg7.dat", m_mpeg7Matrix).Code != 0u ||
                   m_storageComponent.SaveObject("categories", "categories.dat", m_categoryManager).Code != 0u)
                {
                    // Any failed save gives Abort, so Initialize returns an error and
                    // m_initialized stays false.
                    form.Done(DialogResult.Abort);
                    return;
                }
            }
            catch(Exception)
            {
                // An exception during saving is handled the same way, with Abort.
                form.Done(DialogResult.Abort);
                return;
            }

            // close window
            form.Done(DialogResult.OK);
        }

        /// <summary>
        /// Computes the orthonormal 2-D DCT of each block in [start, end] and writes the kept
        /// coefficients into m_transformationMatrix. m_imageSize is the block side here. The result
        /// buffer is private to this thread and reused for each block.
        /// </summary>
        private void Transform(List<MatrixF> samplificationList, int start, int end, ProgressForm form)
        {
            // prepare arrays
            MatrixF result = new MatrixF(m_pixelFormat.Channels, m_imageSize * m_imageSize);

            // for each sample
            for(int index = start; index <= end; ++index)
            {
                // set progress bar text
                int progress = form.GetValue(ProgressForm.ProgressBar.LAST);
                // The wording depends on whether each image gave one block or several.
                if(m_blockCount == 1)
                    form.SetText(ProgressForm.ProgressBar.LAST, "processing image " + (progress + 1) + " of " + samplificationList.Count);
                else
                    form.SetText(ProgressForm.ProgressBar.LAST, "processing block " + (progress + 1) + " of " + samplificationList.Count);

                // The DCT works on a copy, so the MPEG-7 step still reads the block's pixels.
                MatrixF block = new MatrixF(samplificationList[index]);

                // for each channel
                for(int channel = 0; channel < m_pixelFormat.Channels; ++channel)
                {
                    // center image around zero
                    for(int i = 0; i < m_imageSize * m_imageSize; ++i)
                        block.Data[channel, i] -= 128;

                    // DCT
                    for(int i = 0; i < m_imageSize; ++i)
                        for(int u = 0; u < m_imageSize; ++u)
                        {
                            // First pass, along each row i: frequency u sums pixel(i, j) * cos((2j
                            // + 1) * pi * u / 2N) over j, unscaled, into result.
                            double value = 0.0;
                            for(int j = 0; j < m_imageSize; ++j)
                                value += block.Data[channel, i * m_imageSize + j] * Math.Cos(((2 * j + 1) * Math.PI * u) / (2 * m_imageSize));

                            result.Data[channel, i * m_imageSize + u] = (float)value;
                        }

                    // DCT
                    for(int u = 0; u < m_imageSize; ++u)
                        for(int v = 0; v < m_imageSize; ++v)
                        {
                            // Second pass, down each column u: frequency v sums over rows, and
                            // alpha(u) * alpha(v) scales it once. For example, a constant block of
                            // 138 becomes 10 after centering, and its DC value is (1/N) * 10 * N^2
                            // = 80 for N = 8.
                            double value = 0.0;
                            for (int i = 0; i < m_imageSize; ++i)
                                value += result.Data[channel, i * m_imageSize + u] * Math.Cos(((2 * i + 1) * Math.PI * v) / (2 * m_imageSize));

                            // Storing at v * side + u puts vertical frequency in the row and
                            // horizontal frequency in the column, the layout that the zigzag table
                            // and the inverse in SynthesizeImage expect.
                            block.Data[channel, v * m_imageSize + u] = (float)(Alpha(u, m_imageSize) * Alpha(v, m_imageSize) * value);
                        }

                    // The copy is overwritten in place with its coefficients. The kept ones are
                    // copied out in zigzag order, channel after channel, so row index of
                    // m_transformationMatrix equals the block identifier.
                    for(int i = 0; i < m_coefficientsPerChannel; ++i)
                        m_transformationMatrix.Data[index, channel * m_coefficientsPerChannel + i] = block.Data[channel, m_quantizationTable.Data[0, i]];
                }

                // A false PerformStep ends this thread's range early, leaving later rows of its
                // range unfilled.
                if(form.PerformStep(ProgressForm.ProgressBar.LAST) == false)
                    return;
            }
        }
    }
}
