/*
 * Provides an image-retrieval component that describes each image by a fixed 152-value NLCH part
 * followed by MPEG-7 values from a native library, and answers image, feature, category, distance
 * and nearest-neighbour queries over that data. Initialize first tries to load block settings, a
 * feature matrix, categories and stored images through the storage component. If any of those
 * loads throws, it instead asks the user for an image folder and parameters through dialogs and
 * runs the build on a background thread behind a progress dialog. The query methods check the
 * initialized flag, so Initialize must succeed before they are used, and Terminate releases the
 * native library. Nonnegative identifiers name stored images, while negative ones name images
 * synthesized in this session, with -(k+1) standing for file index k.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.ComponentModel;
using static TaldeRo.RelevanceFeedback.Profile;

namespace TaldeRo.RelevanceFeedback
{
    #region Profile component
    public partial class NM : IOfflineComponent
    {
        /// <summary>
        /// Set only at the end of a successful Initialize and cleared by Terminate; the query
        /// methods return NotYetInitialized while it is false.
        /// </summary>
        private bool m_initialized;
        private Guid m_guid;
        private Assembly m_assembly;
        /// <summary>
        /// Source of every image, feature, category and synthetic file; set on each Initialize
        /// attempt that passes the argument checks.
        /// </summary>
        private IStorageComponent m_storageComponent;
        /// <summary>
        /// One shared success object returned by every method that succeeds, so callers compare its
        /// Code with zero rather than its identity.
        /// </summary>
        private IError m_success;

        private List<string> m_imageList;
        /// <summary>
        /// Side length in pixels of the square standard-size images; synthesized bitmaps use it as
        /// both width and height.
        /// </summary>
        private int m_imageSize;
        private int m_blockSize;
        private int m_blockCount;
        private int m_thumbnailSize;
        private int m_imageCount;
        /// <summary>
        /// Index the next synthesized image will be saved under, which also equals how many were
        /// saved since Initialize; identifiers handed out are -(m_syntheticCount+1).
        /// </summary>
        private int m_syntheticCount;
        /// <summary>
        /// Fixed at 152 by Initialize, and a stored database whose header says otherwise is
        /// rejected as corrupt.
        /// </summary>
        private int m_nlchFeatures;
        private int m_mpeg7Features;
        /// <summary>
        /// One row per stored image, holding the NLCH values in columns 0 to 151 and the MPEG-7
        /// values after them.
        /// </summary>
        private MatrixF m_featureMatrix;
        private CategoryManager m_categoryManager;
        private List<ImageNumber> m_categoryImageNumbers;
        
        /// <summary>
        /// Weight of the NLCH part in every distance; the MPEG-7 part gets the remaining 0.25.
        /// </summary>
        private float m_weightDistribution = 0.75f;

        public NM()
        {
            m_initialized = false;
            // Fixed identity reported through Guid, the same for every instance.
            m_guid = new Guid("{46EC063A-15A0-44f3-9756-3DA8D6392A0B}");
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
            return "NLCH and MPEG-7";
        }

        public int FeatureCount
        {
            // Total row width of the feature matrix; the MPEG-7 part is only known after
            // Initialize has asked the native library for its count.
            get { return m_nlchFeatures + m_mpeg7Features; }
        }

        public int ImageCount
        {
            get { return m_imageCount; }
        }

        public List<Category> CategoryList
        {
            // Reads through the category manager, so it fails before Initialize has loaded or
            // parsed categories.
            get { return m_categoryManager.CategoryList; }
        }

        public IError Initialize(IStorageComponent storageComponent)
        {
            // Rejects a null storage component and repeated initialization before any field is
            // touched.
            if (storageComponent == null)
                return new NMError(NMError.InvalidParameter);
            if (m_initialized)
                return new NMError(NMError.AlreadyInitialized);
            
            //clear
            m_imageSize = 0;
            m_syntheticCount = 0;
            m_thumbnailSize = 0;
            m_blockSize = 0;
            m_blockCount = 0;
            // The stored header must repeat this value and the MPEG-7 count reported by the
            // library, or the database counts as corrupt.
            m_nlchFeatures = 152;
            m_mpeg7Features = 0;
            m_featureMatrix = null;
            m_categoryManager = null;
            m_categoryImageNumbers = null;
            m_storageComponent = storageComponent;

            //load the C++ DLL for MPEG-7 calculations
            try
            {
                // The native library is started before the database is read because the MPEG-7
                // feature count taken from it is needed to validate the stored matrix.
                if (!MPEG7.Initialize())
                    return new NMError(NMError.InitializeDLL);
            }
            catch (Exception ex)
            {
                return new NMError(ex.ToString());
            }
            
            m_mpeg7Features = MPEG7.GetFeatureCount();

            //Load feature database
            IError error;
            try
            {
                MatrixI blockSize = new MatrixI(0, 0);
                error = m_storageComponent.LoadObject("features", "blocks.dat", blockSize);
                if (error.Code != 0u)
                    throw new Exception(error.ToString());
                // The header is a single row of five integers: image size, thumbnail size, NLCH
                // count, MPEG-7 count and category count.
                if (blockSize.Rows != 1 || blockSize.Columns != 5)
                    return new NMError(NMError.CorruptDatabase);
                
                m_imageSize = blockSize.Data[0, 0];
                m_thumbnailSize = blockSize.Data[0, 1];
                int nlchFeatures = blockSize.Data[0, 2];
                int mpeg7Features = blockSize.Data[0, 3];
                int categoryCount = blockSize.Data[0, 4];

                m_featureMatrix = new MatrixF(0, 0);
                error = m_storageComponent.LoadObject("features", "features.dat", m_featureMatrix);
                if (error.Code != 0u)
                    throw new Exception(error.ToString());

                m_categoryManager = new CategoryManager();
                error = m_storageComponent.LoadObject("categories", "categories.dat", m_categoryManager);
                if (error.Code != 0u)
                    throw new Exception(error.ToString());

                // Counts stored images by probing 0_t.jpg, 1_t.jpg and so on, stopping at the
                // first missing index, so the images must be numbered without gaps.
                m_imageCount = 0;
                while (true)
                {
                    bool exists = false;
                    m_storageComponent.ExistsFile("images", m_imageCount + "_t.jpg", out exists);
                    if (!exists)
                        break;
                    m_imageCount++;
                }
                // Synthetic files left from an earlier session are deleted from index 0 up to the
                // first gap, because m_syntheticCount restarts at zero and new files would
                // otherwise sit beside stale ones.
                m_syntheticCount = 0;
                int index = 0;
                while (true)
                {
                    bool exists = false;
                    error = m_storageComponent.ExistsFile("synthetic", index + "_s.jpg", out exists);
                    if (error.Code != 0u)
                        return new NMError(NMError.CorruptDatabase);
                    if (!exists)
                        break;
                    error = m_storageComponent.DeleteFile("synthetic", index + "_s.jpg");
                    if (error.Code != 0u)
                        return new NMError(NMError.CorruptDatabase);
                    index++;
                }
                
                // Cross-checks everything loaded; for example, 500 probed thumbnails require a
                // feature matrix of exactly 500 rows and 152 plus the MPEG-7 count columns.
                if (m_imageCount <= 0 || m_imageSize <= 0 || m_thumbnailSize <= 0 || nlchFeatures != m_nlchFeatures || mpeg7Features != m_mpeg7Features || m_featureMatrix.Rows != m_imageCount || m_featureMatrix.Columns != m_nlchFeatures + m_mpeg7Features || m_categoryManager.CategoryList.Count != categoryCount)
                    return new NMError(NMError.CorruptDatabase);

                m_imageList = null;
                m_categoryImageNumbers = null;

                m_initialized = true;
                return m_success;
            }
            catch (Exception)
            {
                // Only a thrown exception reaches this point, and it clears the partly loaded
                // state and falls through to rebuilding; the CorruptDatabase returns above end the
                // call instead.
                m_imageCount = 0;
                m_syntheticCount = 0;
                m_imageSize = 0;
                m_thumbnailSize = 0;
                m_blockSize = 0;
                m_blockCount = 0;
                m_featureMatrix = null;
                m_categoryManager = null;
                m_categoryImageNumbers = null;
            }

            string folder;
            // The folder dialog opens at a fixed start path, and its image list, sizes and block
            // settings feed the build that follows.
            using (MForm form = new MForm(@"D:\Media\Image Databases"))
            {
                if (form.ShowDialog() != DialogResult.OK)
                {
                    // The native library was started above, so every failure path after that point
                    // stops it again before returning.
                    MPEG7.Terminate();
                    return new NMError(NMError.Cancel);
                }

                m_imageList = form.ImageList;
                m_imageSize = form.ImageSize;
                m_blockSize = form.BlockSize;
                m_blockCount = form.BlockCount;
                m_thumbnailSize = form.ThumbnailSize;

                folder = form.Folder;
            }

            m_categoryManager = new CategoryManager();
            m_categoryImageNumbers = new List<ImageNumber>();
            // Fills m_categoryImageNumbers while parsing categories from the chosen folder, and
            // stops initialization when parsing fails.
            if (!m_categoryManager.ParseCategories(folder, m_categoryImageNumbers))
                return new NMError(NMError.ParseCategoriesError);

            // Calculate runs on a background thread while the progress dialog blocks this one; any
            // result other than OK sets stopEvent and waits for the thread to end before returning
            // Cancel, or Error when the worker closed the dialog with Abort.
            using (ProgressForm form = new ProgressForm("Performing NLCH and MPEG-7..."))
            {
                using ManualResetEvent stopEvent = new ManualResetEvent(false);
                ThreadStart threadStart = delegate() { Calculate(form, stopEvent); };
                Thread thread = new Thread(threadStart);
                thread.IsBackground = true;
                thread.Start();

                DialogResult result = form.ShowDialog();
                if (result != DialogResult.OK)
                {
                    stopEvent.Set();
                    thread.Join();
                    MPEG7.Terminate();
                    // Abort comes from a build without any block or from a failed save.
                    return new NMError(result == DialogResult.Abort ? NMError.Error : NMError.Cancel);
                }

                // The block settings and the category image numbers are reset once the build has
                // ended successfully; only the loaded or built feature data stays.
                m_blockSize = 0;
                m_blockCount = 0;
                m_categoryImageNumbers = null;
            }
            
            m_initialized = true;
            return m_success;
        }

        public IError Terminate()
        {
            // The flag is cleared before the native call, so a second Terminate reports
            // NotYetInitialized even if the library threw.
            if (!m_initialized)
                return new NMError(NMError.NotYetInitialized);
            m_initialized = false;
            try
            {
                // Errors from the native shutdown are swallowed so that Terminate still reports
                // success.
                MPEG7.Terminate();
            }
            catch (Exception )
            {
            }
            return m_success;
        }

        public IError GetMenuItems(params List<ToolStripMenuItem>[] menuitemLists)
        {
            // No menu items are added to any of the given lists.
            return m_success;
        }

        public IError GetImageOriginal(int identifier, out Bitmap image)
        {
            // Stored images exist only in one standard size, which therefore also serves as the
            // original.
            return this.GetImageStandard(identifier, out image);
        }

        public IError GetImageStandard(int identifier, out Bitmap image)
        {
            image = null;
            if (!m_initialized)
                return new NMError(NMError.NotYetInitialized);

            byte[] buffer;

            IError error;

            // Example mapping: identifier 4 loads images/4_s.jpg, while identifier -1 loads
            // synthetic/0_s.jpg and -3 loads synthetic/2_s.jpg.
            if (identifier >= 0)
                // Real Image
                error = m_storageComponent.LoadFile("images", identifier + "_s.jpg", out buffer);
            else
                // Synth image
                error = m_storageComponent.LoadFile("synthetic", -(identifier+1) + "_s.jpg", out buffer);
                

            // A storage error is passed back to the caller unchanged, and image stays null.
            if (error.Code != 0u)
                return error;

            try
            {
                using (MemoryStream stream = new MemoryStream(buffer))
                {
                    // The image is copied, for a loaded image needs its stream, which closes here.
                    using (Image loaded = Image.FromStream(stream))
                        image = new Bitmap(loaded);
                }
            }
            catch (Exception ex)
            {
                return new NMError(ex.ToString());
            }
            return m_success;
        }

        public IError GetImageThumbnail(int identifier, out Bitmap image)
        {
            // Mirrors GetImageStandard but reads the _t.jpg thumbnail files.
            image = null;
            if (!m_initialized)
                return new NMError(NMError.NotYetInitialized);

            byte[] buffer;
            IError error;
            if (identifier >= 0)
                // Real Image
                error = m_storageComponent.LoadFile("images", identifier + "_t.jpg", out buffer);
            else
                // Synth image
                error = m_storageComponent.LoadFile("synthetic", -(identifier + 1) + "_t.jpg", out buffer);
            
            if (error.Code != 0u)
                return error;

            try
            {
                using (MemoryStream stream = new MemoryStream(buffer))
                {
                    // The decoded image is copied into a new Bitmap before the stream is disposed,
                    // for the same reason as in GetImageStandard.
                    using (Image loaded = Image.FromStream(stream))
                        image = new Bitmap(loaded);
                }
            }
            catch (Exception ex)
            {
                return new NMError(ex.ToString());
            }
            return m_success;
        }

        public IError GetImageFeatures(int identifier, out float[] features)
        {
            features = null;

            if (!m_initialized)
                return new NMError(NMError.NotYetInitialized);
            // Stored images read their row straight from the matrix, while synthetic ones load the
            // one-row matrix written by SynthesizeImage.
            if (identifier >= 0)
            {
                features = new float[FeatureCount];
                // Copies one row of the rectangular float array, which is laid out row by row; for
                // example, with 200 features, identifier 3 starts at byte offset 3 * 200 * 4 =
                // 2400.
                Buffer.BlockCopy(m_featureMatrix.Data, identifier * FeatureCount * sizeof(float), features, 0, FeatureCount * sizeof(float));
            }
            else
            {
                MatrixF feature_matrix = new MatrixF(0, 0);
                IError error = m_storageComponent.LoadObject("synthetic", -(identifier + 1) + ".dat", feature_matrix);
                if (error.Code != 0u)
                    return error;
                // A synthetic matrix whose width differs from the current feature count is
                // rejected rather than partly copied.
                if (feature_matrix.Columns != FeatureCount)
                    return new NMError(NMError.CorruptSynthetic);
                
                features = new float[feature_matrix.Columns];
                Buffer.BlockCopy(feature_matrix.Data, 0, features, 0, feature_matrix.Columns * sizeof(float));
            }
            return m_success;
        }

        public IError GetImageCategories(int identifier, List<Category> categories)
        {
            if (!m_initialized)
                return new NMError(NMError.NotYetInitialized);
            // Synthetic images have no categories, so a negative identifier succeeds and adds
            // nothing.
            if (identifier >= 0)
            {
                if (identifier >= m_imageCount)
                    return new NMError(NMError.InvalidParameter);
                // Appends to the caller's list without clearing it first.
                foreach (Category category in m_categoryManager.IdentifierMap[identifier])
                    categories.Add(category);
            }
            return m_success;
        }

        /// <summary>
        /// Gathers thumbnail, categories and features in that order through the public getters,
        /// which do the initialization and identifier checks, and returns the first error met.
        /// </summary>
        public IError GetImageRepresentation(int identifier, out Representation representation)
        {
            representation = null;

            Bitmap thumbnail;
            IError error = GetImageThumbnail(identifier, out thumbnail);
            if (error.Code != 0u)
                return error;

            List<Category> categories = new List<Category>();
            error = GetImageCategories(identifier, categories);
            if (error.Code != 0u)
                return error;

            float[] features;
            error = GetImageFeatures(identifier, out features);
            if (error.Code != 0u)
                return error;

            representation = new Representation(identifier, thumbnail, categories, features);

            return m_success;
        }

        public IError GetNearestImages(float[] features, List<ImageDistance> distanceList)
        {
            if (!m_initialized)
                return new NMError(NMError.NotYetInitialized);

            // The caller's list capacity is used as the number of results wanted; 0, or more than
            // the number of stored images, means all of them.
            int capacity = distanceList.Capacity;
            if (capacity == 0 || capacity > m_imageCount)
                capacity = m_imageCount;
            // The capacity is raised to the image count so all distances can be added without the
            // list growing.
            distanceList.Capacity = m_imageCount;

            // The query array is read for the first FeatureCount entries, so it must be at least
            // that long.
            for (int i = 0; i < m_imageCount; i++)
            {
                // Mean absolute difference over the NLCH columns, weighted by 0.75; the MPEG-7
                // part below uses its own mean and weight 0.25, so both parts count the same
                // however many columns they have.
                float nlchDistance = 0;
                for (int j = 0; j < m_nlchFeatures; j++)
                    nlchDistance += Math.Abs(m_featureMatrix.Data[i, j] - features[j]);
                nlchDistance /= m_nlchFeatures;
                nlchDistance *= m_weightDistribution;

                float mpeg7Distance = 0;
                for (int j = m_nlchFeatures; j < m_nlchFeatures + m_mpeg7Features; j++)
                    mpeg7Distance += Math.Abs(m_featureMatrix.Data[i, j] - features[j]);
                mpeg7Distance /= m_mpeg7Features;
                mpeg7Distance *= 1 - m_weightDistribution;

                // Example: a mean NLCH difference of 0.2 and a mean MPEG-7 difference of 0.4 give
                // 0.75 * 0.2 + 0.25 * 0.4 = 0.25.
                distanceList.Add(new ImageDistance(i, nlchDistance + mpeg7Distance));
            }
            distanceList.Sort(ImageDistance.Sort);

            // Example: a capacity of 10 over 500 images keeps the first 10 entries after sorting
            // and shrinks the capacity to 10.
            if (capacity != m_imageCount)
            {
                distanceList.RemoveRange(capacity, distanceList.Count - capacity);
                distanceList.Capacity = capacity;
            }
            return m_success;
        }

        public IError GetDistance(float[] features1, float[] features2, out float distance)
        {
            // The distance starts at float.MaxValue, so a caller that ignores an error return
            // still sees the largest possible distance.
            distance = float.MaxValue;

            if (!m_initialized)
                return new NMError(NMError.NotYetInitialized);
            if (features1 == null || features2 == null)
                return new NMError(NMError.InvalidParameter);
            // Both arrays must have exactly FeatureCount entries; the formula matches
            // GetNearestImages.
            if (features1.Length != FeatureCount || features1.Length != features2.Length)
                return new NMError(NMError.InvalidParameter);

            float nlchDistance = 0;
            for (int i = 0; i < m_nlchFeatures; i++)
                nlchDistance += Math.Abs(features1[i] - features2[i]);
            nlchDistance /= m_nlchFeatures;
            nlchDistance *= m_weightDistribution;

            float mpeg7Distance = 0;
            for (int i = m_nlchFeatures; i < m_nlchFeatures + m_mpeg7Features; i++)
                mpeg7Distance += Math.Abs(features1[i] - features2[i]);
            mpeg7Distance /= m_mpeg7Features;
            mpeg7Distance *= 1 - m_weightDistribution;

            distance = nlchDistance + mpeg7Distance;

            return m_success;
        }

        public IError SynthesizeImage(float[] features, out int identifier)
        {
            // Convenience overload for callers that only need the identifier; the thumbnail
            // created by the full overload is disposed here.
            Bitmap image = null;
            IError error = this.SynthesizeImage(features, out identifier, out image);
            if (image != null)
                image.Dispose();
            return error;
        }

        public IError SynthesizeImage(float[] features, out int identifier, out Bitmap thumbnail)
        {
            identifier = 0;
            thumbnail = null;
            if (!m_initialized)
                return new NMError(NMError.NotYetInitialized);
            if (features == null)
                return new NMError(NMError.InvalidParameter);
            if (features.Length != FeatureCount)
                return new NMError(NMError.InvalidParameter);

            IError error;

            // The bitmap matrix has one row per colour channel and one column per pixel of a
            // square standard-size image.
            MatrixF bitmapMatrix = new MatrixF(3, m_imageSize * m_imageSize);
            Bitmap bitmap = MatrixToBitmap(bitmapMatrix, m_imageSize);

            // The standard-size JPEG is saved first, then the thumbnail, then the features; a
            // failed step deletes the files already written under this index.
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                error = m_storageComponent.SaveFile("synthetic", m_syntheticCount + "_s.jpg", stream.ToArray());
                if (error.Code != 0u)
                {
                    bitmap.Dispose();
                    return error;
                }
            }

            // The thumbnail is rendered from the full bitmap at the stored thumbnail size, using
            // high-quality bicubic scaling.
            Bitmap thumb = new Bitmap(m_thumbnailSize, m_thumbnailSize);
            using (Graphics graphics = Graphics.FromImage(thumb))
            {
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(bitmap, 0, 0, m_thumbnailSize, m_thumbnailSize);
            }
            using (MemoryStream stream = new MemoryStream())
            {
                thumb.Save(stream, ImageFormat.Jpeg);
                error = m_storageComponent.SaveFile("synthetic", m_syntheticCount + "_t.jpg", stream.ToArray());
                if (error.Code != 0u)
                {
                    m_storageComponent.DeleteFile("synthetic", m_syntheticCount + "_s.jpg");
                    thumb.Dispose();
                    bitmap.Dispose();
                    return error;
                }
            }

            // The saved bitmap is read back because the MPEG-7 library computes its values from
            // pixels rather than from the feature array.
            BitmapData bmd = bitmap.LockBits(new Rectangle(0, 0, m_imageSize, m_imageSize), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            
            byte[] buffer = new byte[m_imageSize * m_imageSize * 3];
            byte[] buffer1 = new byte[m_imageSize * m_imageSize];
            int indexRGB = 0;
            int indexGrayscale = 0;
            unsafe
            {
                for (int y = 0; y < m_imageSize; y++)
                {
                    // Rows are reached through Stride because 24-bit rows are padded to four
                    // bytes; for example, a side of 250 gives 750 bytes of pixels stored in a
                    // 752-byte row.
                    byte* pixel = (byte*)bmd.Scan0 + y * bmd.Stride;
                    for (int x = 0; x < m_imageSize; x++)
                    {
                        // GDI+ stores 24-bit pixels as blue, green, red, so offsets 2, 1, 0 give
                        // the interleaved RGB order passed to the native library.
                        buffer[indexRGB++] = *(pixel + 2);
                        buffer[indexRGB++] = *(pixel + 1);
                        buffer[indexRGB++] = *(pixel + 0);
                        // Grayscale uses the luma weights 0.299, 0.587 and 0.114; for example, the
                        // pixel (200, 100, 50) gives 59.8 + 58.7 + 5.7 = 124.2, stored as 124.
                        buffer1[indexGrayscale++] = (byte)(0.299f * *(pixel + 2) + 0.587f * *(pixel + 1) + 0.114f * *(pixel + 0));
                        pixel += 3;
                    }
                }
            }
            bitmap.UnlockBits(bmd);
            bitmap.Dispose();

            float[] mpeg7Features = new float[m_mpeg7Features];
            MPEG7.GetFeatures(buffer, buffer1, m_imageSize, m_imageSize, mpeg7Features);
            // The computed MPEG-7 values overwrite the tail of the caller's features array, so the
            // caller sees the values that were actually stored.
            Buffer.BlockCopy(mpeg7Features, 0, features, m_nlchFeatures * sizeof(float), m_mpeg7Features * sizeof(float));

            MatrixF featureMatrix = new MatrixF(1, features.Length);
            for (int i = 0; i < features.Length; i++)
                featureMatrix.Data[0, i] = features[i];
            // Features are stored as a one-row matrix under the same index, which GetImageFeatures
            // reads back for negative identifiers.
            error = m_storageComponent.SaveObject("synthetic", m_syntheticCount + ".dat", featureMatrix);
            if (error.Code != 0u)
            {
                m_storageComponent.DeleteFile("synthetic", m_syntheticCount + "_s.jpg");
                m_storageComponent.DeleteFile("synthetic", m_syntheticCount + "_t.jpg");
                thumb.Dispose();
                return error;
            }

            // The counter advances only after all three files are saved, so a failed attempt
            // leaves its index free for the next try.
            identifier = -(m_syntheticCount+1);
            thumbnail = thumb;
            m_syntheticCount++;

            return m_success;
        }

        /// <summary>
        /// Turns a three-row matrix (red, green, blue rows, one column per pixel in row-major
        /// order) into a square 24-bit bitmap that the caller owns and must dispose.
        /// </summary>
        unsafe private Bitmap MatrixToBitmap(MatrixF m, int imageSize)
        {
            Bitmap image = new Bitmap(imageSize, imageSize);
            BitmapData bmd = image.LockBits(new Rectangle(0, 0, imageSize, imageSize), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            unsafe
            {
                for (int y = 0; y < imageSize; y++)
                {
                    byte* pixel = (byte*)bmd.Scan0 + y * bmd.Stride;
                    for (int x = 0; x < imageSize; x++)
                    {
                        *(pixel + 2) = (byte)m.Data[0, y * imageSize + x];
                        *(pixel + 1) = (byte)m.Data[1, y * imageSize + x];
                        *(pixel + 0) = (byte)m.Data[2, y * imageSize + x];
                        pixel += 3;
                    }
                }
            }
            image.UnlockBits(bmd);
            return image;
        }

        /// <summary>
        /// Adds the HMMD colour bins of one block of m_blockSize squared pixels to row index of the
        /// feature matrix, reading the pixels in order from the three channel rows of image.
        /// </summary>
        unsafe private void Histogram(MatrixF image, int index, int nbinsDif, int[] nbinsSum, int[] nbinsHue, int[] civDif, float[] binsDif, float[] binsHue)
        {
            int i = 0;
            for (int x = 0; x < m_blockSize; x++)
            {
                for (int y = 0; y < m_blockSize; y++)
                {
                    float V, H;
                    float Max, Min, Dif;
                    float R = image.Data[0, i];
                    float G = image.Data[1, i];
                    float B = image.Data[2, i];
                    i++;
                    // Max and Min of the channels give the HMMD diff (Max - Min) and sum (Max +
                    // Min), and argMax records which channel is brightest for the hue formula.
                    V = Max = Min = R;
                    int argMax = 0;
                    // 'if' statements are better than shifting to find max and min, waaay better
                    if (V < G) { V = Max = G; argMax = 1; }
                    if (V < B) { V = Max = B; argMax = 2; }
                    if (Min > G) Min = G;
                    if (Min > B) Min = B;
                    Dif = Max - Min;

                    int bin1;
                    // The diff is split into five subspaces by the four ascending thresholds in
                    // binsDif, so for example a diff between binsDif[1] and binsDif[2] lands in
                    // subspace 2.
                    if (Dif < binsDif[2])
                    {
                        if (Dif < binsDif[1])
                        {
                            if (Dif < binsDif[0]) bin1 = 0;
                            else bin1 = 1;
                        }
                        else bin1 = 2;
                    }
                    else
                    {
                        if (Dif < binsDif[3]) bin1 = 3;
                        else bin1 = 4;
                    }

                    int bin2;
                    int nSum = nbinsSum[bin1], nHue = nbinsHue[bin1];
                    // The sum runs from 0 to 510, that is twice 255; for example, Max 200 and Min
                    // 100 with four sum bins give floor(300 / 510 * 4) = 2, and only pure white
                    // reaches nSum, which is clamped down.
                    bin2 = (int)Math.Floor((Max + Min) / 510.0f * nSum);
                    if (bin2 == nSum) bin2--;

                    int bin3;
                    if (nHue == 1) bin3 = 0;
                    else
                    {
                        // Hue is given in degrees [0, 360).
                        // 0 corresponds to the middle of red.
                        // 120 is pure green.  240 is pure blue.
                        float hue;
                        // Standard hue from the brightest channel; for example, R 255, G 128, B 0
                        // gives (128 / 255) * 60, about 30 degrees.
                        if (argMax == 0) hue = (G - B) / Dif;
                        else if (argMax == 1) hue = 2 + (B - R) / Dif;
                        else hue = 4 + (R - G) / Dif;
                        hue *= 60;
                        if (hue < 0) hue += 360;

                        // Subspace 1 splits hue evenly over 360 degrees, while the others use the
                        // ten thresholds in binsHue.
                        if (bin1 == 1)
                        {
                            bin3 = (int)Math.Floor((hue / 360.0f) * nHue);
                            if (bin3 == nHue) bin3--;
                        }
                        else
                        {
                            if (hue < binsHue[5])
                            {
                                if (hue < binsHue[2])
                                {
                                    if (hue < binsHue[0]) bin3 = 0;
                                    else if (hue < binsHue[1]) bin3 = 1;
                                    else bin3 = 2;
                                }
                                else
                                {
                                    if (hue < binsHue[3]) bin3 = 3;
                                    else if (hue < binsHue[4]) bin3 = 4;
                                    else bin3 = 5;
                                }
                            }
                            else
                            {
                                if (hue < binsHue[8])
                                {
                                    if (hue < binsHue[6]) bin3 = 6;
                                    else if (hue < binsHue[7]) bin3 = 7;
                                    else bin3 = 8;
                                }
                                else
                                {
                                    // Hues at or above binsHue[9] go back to bin 0, so reds on
                                    // both sides of 0 degrees share one bin.
                                    if (hue < binsHue[9]) bin3 = 9;
                                    else bin3 = 0;
                                }
                            }
                        }
                    }

                    // Guards the computed indexes against the per-subspace bin counts before the
                    // counter is touched.
                    if (bin1 < 0 || bin2 < 0 || bin3 < 0) throw new Exception("HMMD index is too small!");
                    if (bin1 >= nbinsDif || bin2 >= nbinsSum[bin1] || bin3 >= nbinsHue[bin1]) throw new Exception("HMMD index is too large!");

                    // civDif holds the first bin of each diff subspace; inside it, bins run by
                    // sum, then by hue.
                    int bin = civDif[bin1] + bin2 * nHue + bin3;

                    m_featureMatrix.Data[index, bin] += 1;
                }
            }
        }
    }
    #endregion

    #region MPEG-7 helper class
    /// <summary>
    /// P/Invoke bindings to the MPEG-7.dll native library.
    /// </summary>
    internal class MPEG7
    {
        /// <summary>
        /// Returns false when the native library could not start, which Initialize turns into an
        /// InitializeDLL error.
        /// </summary>
        [DllImport("MPEG-7.dll")]
        public extern static bool Initialize();

        [DllImport("MPEG-7.dll")]
        public extern static bool Terminate();

        /// <summary>
        /// Number of MPEG-7 values that GetFeatures writes; Initialize uses it to size the feature
        /// rows.
        /// </summary>
        [DllImport("MPEG-7.dll")]
        public extern static int GetFeatureCount();

        /// <summary>
        /// Takes interleaved RGB bytes and one grayscale byte per pixel for an image of the given
        /// size, and fills the caller-allocated features array.
        /// </summary>
        [DllImport("MPEG-7.dll")]
        public extern static bool GetFeatures(byte[] pixelsRGB, byte[] pixelsGrayscale, int width, int height, float[] features);

        /// <summary>
        /// Takes raw pointers, so callers must pin both float arrays, for example with fixed, for
        /// the duration of the call.
        /// </summary>
        [DllImport("MPEG-7.dll")]
        unsafe public extern static double GetDistance(float* features1, float* features2);
    }
    #endregion
}
