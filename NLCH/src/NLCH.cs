/*
 * Builds and serves a colour-histogram image index over a storage component. The index holds a
 * 152-column histogram per stored image, plus categories and image files. Initialize either loads
 * and checks an existing database or asks the user for source images and runs Calculate on a
 * background thread to build a new one. After that, the public methods answer lookups: pictures,
 * features, categories and nearest-neighbour lists. Identifiers are shared across these methods. A
 * non-negative identifier names a stored image. A negative identifier n names synthetic entry
 * -(n+1), which SynthesizeImage creates and the next Initialize deletes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{
    public partial class NLCH : Profile.IOfflineComponent, Profile.IGenericComponent
    {
        /// <summary>
        /// Checked by nearly every public method. Set only after a database has been loaded and
        /// verified or fully calculated, and cleared by Terminate.
        /// </summary>
        private bool m_initialized;

        private Guid m_guid;
        private Assembly m_assembly;
        private Profile.IStorageComponent m_storageComponent;
        /// <summary>
        /// One shared Success object, returned by every method on success so callers can compare
        /// Code against zero.
        /// </summary>
        private IError m_success;

        /// <summary>
        /// Image paths chosen in the setup form when a new database is built. Set to null when an
        /// existing database is loaded.
        /// </summary>
        private List<string> m_imageList;

        /// <summary>
        /// m_blockSize and m_blockCount come from the setup form and are reset to zero once the
        /// calculation ends. Histogram reads m_blockSize squared pixels per block.
        /// </summary>
        private int m_imageSize, m_blockSize, m_blockCount;
        private int m_thumbnailSize;
        private int m_nlchFeatures;
        /// <summary>
        /// One row per stored image and m_nlchFeatures columns. GetImageFeatures copies a row out
        /// of it, and GetNearestImages scans all of it.
        /// </summary>
        private MatrixF m_nlchHistogram;

        /// <summary>
        /// m_syntheticCount is the file number the next synthetic image will use. It grows only
        /// when all three synthetic files are saved.
        /// </summary>
        private int m_imageCount, m_syntheticCount;

        private CategoryManager m_categoryManager;
        /// <summary>
        /// Filled by ParseCategories while a new database is built, then set to null after the
        /// calculation.
        /// </summary>
        private List<ImageNumber> m_categoryImageNumbers;

        // Adds the HMMD histogram of one block to the histogram row of the given image
        private void Histogram(MatrixF image, int index, int nbinsDif, int[] nbinsSum, int[] nbinsHue, int[] civDif, float[] binsDif, float[] binsHue)
        {
            int maxChannel, difBin, sumBin, hueBin, sumCount, hueCount;
            float maxValue, minValue, red, green, blue, hue, difference;
            // Pixels are read in column order from 0, so the matrix is expected to hold exactly
            // one block of m_blockSize by m_blockSize pixels.
            int pixel = 0;

            for (int row = 0; row < m_blockSize; row++)
            {
                for (int column = 0; column < m_blockSize; column++)
                {
                    red = image.Data[0, pixel];
                    green = image.Data[1, pixel];
                    blue = image.Data[2, pixel];
                    pixel++;

                    // Tracks which channel is largest, because the hue formula below depends on
                    // it.
                    maxValue = minValue = red;
                    maxChannel = 0;

                    if (maxValue < green)
                    {
                        maxValue = green;
                        maxChannel = 1;
                    }

                    if (maxValue < blue)
                    {
                        maxValue = blue;
                        maxChannel = 2;
                    }

                    if (minValue > green)
                        minValue = green;

                    if (minValue > blue)
                        minValue = blue;

                    // The max-minus-min difference picks one of five bins through the thresholds
                    // in binsDif, which must be ascending. For example, a difference of 150 lands
                    // in bin 4 if binsDif[3] is at most 150.
                    difference = maxValue - minValue;

                    // difference quantization
                    if (difference >= binsDif[2])
                    {
                        if (difference >= binsDif[3])
                            difBin = 4;
                        else
                            difBin = 3;
                    }
                    else if (difference < binsDif[1])
                    {
                        if (difference < binsDif[0])
                            difBin = 0;
                        else
                            difBin = 1;
                    }
                    else
                    {
                        difBin = 2;
                    }

                    // sum quantization
                    sumCount = nbinsSum[difBin];
                    // The sum max+min ranges from 0 to 510, so it is scaled to the bin count. The
                    // top value 510 would give sumBin == sumCount, so it is pulled back into the
                    // last bin. Example: max 200, min 50 with 4 bins gives floor(250/510*4) = 1.
                    sumBin = (int)Math.Floor((maxValue + minValue) / 510f * sumCount);
                    if (sumBin == sumCount)
                        sumBin--;

                    // hue quantization
                    hueCount = nbinsHue[difBin];

                    // A single hue bin needs no hue, so the division by the difference is skipped.
                    if (hueCount == 1)
                    {
                        hueBin = 0;
                    }
                    else
                    {
                        // Standard hexagonal hue in sixths of a turn. Example: red 200, green 125,
                        // blue 50 has red as the largest, giving (125-50)/150 = 0.5, which becomes
                        // 30 degrees after scaling.
                        if (maxChannel == 0)
                            hue = (green - blue) / difference;
                        else if (maxChannel == 1)
                            hue = 2f + (blue - red) / difference;
                        else
                            hue = 4f + (red - green) / difference;

                        hue *= 60f;

                        // A negative result comes only from the red-largest case and is wrapped
                        // into 0..360.
                        if (hue < 0f)
                            hue += 360f;

                        // Difference bin 1 uses evenly spaced hue bins. The other bins use the
                        // ascending thresholds in binsHue, searched as a small decision tree.
                        if (difBin == 1)
                        {
                            hueBin = (int)Math.Floor(hue / 360f * hueCount);
                            if (hueBin == hueCount)
                                hueBin--;
                        }
                        else if (hue < binsHue[5])
                        {
                            if (hue < binsHue[2])
                            {
                                if (hue < binsHue[0])
                                    hueBin = 0;
                                else if (hue < binsHue[1])
                                    hueBin = 1;
                                else
                                    hueBin = 2;
                            }
                            else if (hue < binsHue[3])
                            {
                                hueBin = 3;
                            }
                            else if (hue < binsHue[4])
                            {
                                hueBin = 4;
                            }
                            else
                            {
                                hueBin = 5;
                            }
                        }
                        else if (hue < binsHue[8])
                        {
                            if (hue < binsHue[6])
                                hueBin = 6;
                            else if (hue < binsHue[7])
                                hueBin = 7;
                            else
                                hueBin = 8;
                        }
                        else if (hue < binsHue[9])
                        {
                            hueBin = 9;
                        }
                        else
                        {
                            // Hues at or above binsHue[9] wrap around into bin 0, so the first bin
                            // covers both ends of the circle.
                            hueBin = 0;
                        }
                    }

                    if (difBin < 0 || sumBin < 0 || hueBin < 0)
                        throw new Exception("HMMD index is too small!");

                    if (difBin >= nbinsDif || sumBin >= nbinsSum[difBin] || hueBin >= nbinsHue[difBin])
                        throw new Exception("HMMD index is too large!");

                    // civDif gives the first column of each difference bin's group. Within a
                    // group, columns run by sum and then by hue. Example: sumBin 1, hueCount 4,
                    // hueBin 2 lands at civDif[difBin] + 6.
                    m_nlchHistogram.Data[index, civDif[difBin] + sumBin * hueCount + hueBin] += 1f;
                }
            }
        }

        /// <summary>
        /// Only sets identity fields. Database state stays unset until Initialize.
        /// </summary>
        public NLCH()
        {
            m_initialized = false;

            m_guid = new Guid("{B36770F4-AA5C-4D1B-9DDB-5D25216C7016}");
            m_assembly = Assembly.GetExecutingAssembly();
            m_success = new Success();
        }

        public Guid Guid
        {
            get
            {
                return m_guid;
            }
        }

        public Assembly Assembly
        {
            get
            {
                return m_assembly;
            }
        }

        public override string ToString()
        {
            return "NLCH";
        }

        public int FeatureCount
        {
            get
            {
                return m_nlchFeatures;
            }
        }

        public int ImageCount
        {
            get
            {
                return m_imageCount;
            }
        }

        public List<Category> CategoryList
        {
            get
            {
                return m_categoryManager.CategoryList;
            }
        }

        /// <summary>
        /// First tries to load and verify a saved database. A failed load throws, which falls
        /// through to building a new database. A database that loads but fails verification returns
        /// CorruptDatabase instead. Each synthetic file left from a previous session is deleted
        /// along the way.
        /// </summary>
        public IError Initialize(Profile.IStorageComponent storageComponent)
        {
            if (storageComponent == null)
                return new NLCHError(NLCHError.InvalidParameter);

            if (m_initialized)
                return new NLCHError(NLCHError.AlreadyInitialized);

            m_imageSize = 0;
            m_imageCount = 0;
            m_syntheticCount = 0;

            m_thumbnailSize = 0;

            m_blockSize = 0;
            m_blockCount = 0;
            m_nlchFeatures = 152;

            m_nlchHistogram = null;

            m_categoryManager = null;
            m_categoryImageNumbers = null;

            m_storageComponent = storageComponent;

            // Attempt to load an existing database
            try
            {
                bool fileExists = false;
                IError error;

                // load the histogram properties
                MatrixI histogramProperties = new MatrixI(0, 0);

                // blocks.dat must be a 1x4 matrix holding image size, thumbnail size, feature
                // count and category count, in that order.
                error = m_storageComponent.LoadObject("features", "blocks.dat", histogramProperties);
                if (error.Code != 0)
                    throw new Exception(error.ToString());

                if (histogramProperties.Rows != 1 || histogramProperties.Columns != 4)
                    return new NLCHError(NLCHError.CorruptDatabase);

                m_imageSize = histogramProperties.Data[0, 0];
                m_thumbnailSize = histogramProperties.Data[0, 1];

                int nlchFeatures = histogramProperties.Data[0, 2];
                int categories = histogramProperties.Data[0, 3];

                // load the histograms
                m_nlchHistogram = new MatrixF(0, 0);

                error = m_storageComponent.LoadObject("features", "histogram.dat", m_nlchHistogram);
                if (error.Code != 0)
                    throw new Exception(error.ToString());

                // Load the categories
                m_categoryManager = new CategoryManager();

                error = m_storageComponent.LoadObject("categories", "categories.dat", m_categoryManager);
                if (error.Code != 0)
                    throw new Exception(error.ToString());

                // try to verify the integrity of the database
                // -- count the images that are there
                m_imageCount = 0;

                // Images are numbered from 0 without gaps. Counting stops at the first missing
                // thumbnail, so a gap hides every later image.
                while (true)
                {
                    m_storageComponent.ExistsFile("images", m_imageCount + "_t.jpg", out fileExists);
                    if (!fileExists)
                        break;

                    m_imageCount++;
                }

                // -- destroy all synthetic images
                m_syntheticCount = 0;
                int image = 0;

                // Synthetic files are also numbered from 0, so numbering can restart at zero once
                // they are gone.
                while (true)
                {
                    error = m_storageComponent.ExistsFile("synthetic", image + "_s.jpg", out fileExists);
                    if (error.Code != 0)
                        return new NLCHError(NLCHError.CorruptDatabase);

                    if (!fileExists)
                        break;

                    error = m_storageComponent.DeleteFile("synthetic", image + "_s.jpg");
                    if (error.Code != 0)
                        return new NLCHError(NLCHError.CorruptDatabase);
                    // Only deleting the standard file is checked. Results for the thumbnail and
                    // .dat files are not looked at.
                    m_storageComponent.DeleteFile("synthetic", image + "_t.jpg");
                    m_storageComponent.DeleteFile("synthetic", image + ".dat");

                    image++;
                }

                // -- next comes the actual verification
                if (m_imageCount <= 0 ||
                    m_imageSize <= 0 ||
                    m_thumbnailSize <= 0 ||
                    nlchFeatures != m_nlchFeatures ||
                    m_nlchHistogram.Rows != m_imageCount ||
                    m_nlchHistogram.Columns != m_nlchFeatures ||
                    m_categoryManager.CategoryList.Count != categories)
                {
                    return new NLCHError(NLCHError.CorruptDatabase);
                }

                m_imageList = null;
                m_initialized = true;

                return m_success;
            }
            catch (Exception)
            {
                // invalidate
                m_imageSize = 0;
                m_imageCount = 0;
                m_syntheticCount = 0;

                m_thumbnailSize = 0;

                m_blockSize = 0;
                m_blockCount = 0;

                m_nlchHistogram = null;

                m_categoryManager = null;
                m_categoryImageNumbers = null;
            }

            // Initialize a new database
            string folder;

            // Reached when any load above threw. The form supplies the image list, sizes and
            // source folder.
            using (MForm initializeForm = new MForm("D:\\Media\\Image Databases"))
            {
                if (initializeForm.ShowDialog() != DialogResult.OK)
                    return new NLCHError(NLCHError.Cancel);

                m_imageList = initializeForm.ImageList;

                m_imageSize = initializeForm.ImageSize;

                m_blockSize = initializeForm.BlockSize;
                m_blockCount = initializeForm.BlockCount;

                m_thumbnailSize = initializeForm.ThumbnailSize;

                folder = initializeForm.Folder;
            }

            m_categoryManager = new CategoryManager();
            m_categoryImageNumbers = new List<ImageNumber>();

            // Fills both the category manager and m_categoryImageNumbers from the chosen folder
            // before the calculation starts.
            if (!m_categoryManager.ParseCategories(folder, m_categoryImageNumbers))
                return new NLCHError(NLCHError.ParseCategoriesError);

            using (ProgressForm progressForm = new ProgressForm("Performing NLCH..."))
            {
                using ManualResetEvent stopEvent = new ManualResetEvent(false);
                // Calculate runs on a background thread and receives the progress form and the
                // stop event.
                ThreadStart threadJob = delegate
                {
                    Calculate(progressForm, stopEvent);
                };
                Thread thread = new Thread(threadJob);

                thread.IsBackground = true;
                thread.Start();

                // The modal progress dialog blocks here until it closes with a result.
                DialogResult result = progressForm.ShowDialog();

                if (result != DialogResult.OK)
                {
                    // On any result other than OK, the worker is signalled to stop and joined
                    // before returning, so it no longer uses the fields afterwards. Cancel maps to
                    // the Cancel code, and anything else maps to Error.
                    stopEvent.Set();
                    thread.Join();

                    if (result == DialogResult.Cancel)
                        return new NLCHError(NLCHError.Cancel);

                    return new NLCHError(NLCHError.Error);
                }

                // The block sizes and category image numbers are cleared only after a successful
                // calculation.
                m_blockSize = 0;
                m_blockCount = 0;

                m_categoryImageNumbers = null;
            }

            m_initialized = true;

            return m_success;
        }

        public IError Terminate()
        {
            // Only clears the flag. Loaded data stays in the fields, and a later Initialize call
            // is accepted again.
            if (!m_initialized)
                return new NLCHError(NLCHError.NotYetInitialized);

            m_initialized = false;

            return m_success;
        }

        /// <summary>
        /// Adds no menu items.
        /// </summary>
        public IError GetMenuItems(params List<ToolStripMenuItem>[] menuitemLists)
        {
            return m_success;
        }

        public IError GetImageOriginal(int identifier, out Bitmap image)
        {
            return GetImageStandard(identifier, out image);
        }

        public IError GetImageStandard(int identifier, out Bitmap image)
        {
            image = null;

            if (!m_initialized)
                return new NLCHError(NLCHError.NotYetInitialized);

            byte[] buffer;
            IError error;

            // A negative identifier maps to synthetic file -(identifier+1). For example, -1 reads
            // 0_s.jpg and -3 reads 2_s.jpg.
            if (identifier >= 0)
                error = m_storageComponent.LoadFile("images", identifier + "_s.jpg", out buffer);
            else
                error = m_storageComponent.LoadFile("synthetic", -(identifier + 1) + "_s.jpg", out buffer);

            if (error.Code != 0)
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
                // Decode failures come back as an error carrying the exception text rather than
                // being thrown.
                return new NLCHError(ex.ToString());
            }

            return m_success;
        }

        public IError GetImageThumbnail(int identifier, out Bitmap image)
        {
            image = null;

            if (!m_initialized)
                return new NLCHError(NLCHError.NotYetInitialized);

            byte[] buffer;
            IError error;

            // Uses the same identifier mapping as GetImageStandard but reads the _t thumbnail
            // files.
            if (identifier >= 0)
                error = m_storageComponent.LoadFile("images", identifier + "_t.jpg", out buffer);
            else
                error = m_storageComponent.LoadFile("synthetic", -(identifier + 1) + "_t.jpg", out buffer);

            if (error.Code != 0)
                return error;

            try
            {
                using (MemoryStream stream = new MemoryStream(buffer))
                {
                    using (Image loaded = Image.FromStream(stream))
                        image = new Bitmap(loaded);
                }
            }
            catch (Exception ex)
            {
                return new NLCHError(ex.ToString());
            }

            return m_success;
        }

        public IError GetImageFeatures(int identifier, out float[] features)
        {
            features = null;

            if (!m_initialized)
                return new NLCHError(NLCHError.NotYetInitialized);

            if (identifier >= 0)
            {
                features = new float[m_nlchFeatures];
                // BlockCopy counts bytes, so offsets are multiplied by 4 per float. With 152
                // features, image 2 starts at byte 2*152*4 = 1216 in the row-major data.
                Buffer.BlockCopy(m_nlchHistogram.Data, identifier * m_nlchFeatures * 4, features, 0, m_nlchFeatures * 4);
            }
            else
            {
                MatrixF histogram = new MatrixF(0, 0);
                IError error;

                error = m_storageComponent.LoadObject("synthetic", (-(identifier + 1)) + ".dat", histogram);
                if (error.Code != 0)
                    return error;

                // A saved synthetic histogram must have the same width as the database rows.
                if (histogram.Columns != m_nlchFeatures)
                    return new NLCHError(NLCHError.CorruptSynthetic);

                features = new float[histogram.Columns];
                Buffer.BlockCopy(histogram.Data, 0, features, 0, histogram.Columns * 4);
            }

            return m_success;
        }

        public IError GetImageCategories(int identifier, List<Category> categories)
        {
            if (!m_initialized)
                return new NLCHError(NLCHError.NotYetInitialized);

            // Synthetic identifiers have no categories. They return success with nothing added,
            // and the caller's list is appended to, not cleared.
            if (identifier >= 0)
            {
                if (identifier >= m_imageCount)
                    return new NLCHError(NLCHError.InvalidParameter);

                foreach (Category cat in m_categoryManager.IdentifierMap[identifier])
                {
                    categories.Add(cat);
                }
            }

            return m_success;
        }

        public IError GetImageRepresentation(int identifier, out Representation representation)
        {
            representation = null;

            Bitmap thumbnail = null;
            IError error;

            // Each piece is fetched through the public getters, so the same identifier mapping and
            // checks apply. The first failure is returned as it is.
            error = GetImageThumbnail(identifier, out thumbnail);
            if (error.Code != 0)
                return error;

            List<Category> categories = new List<Category>();

            error = GetImageCategories(identifier, categories);
            if (error.Code != 0)
                return error;

            float[] features;

            error = GetImageFeatures(identifier, out features);
            if (error.Code != 0)
                return error;

            representation = new Representation(identifier, thumbnail, categories, features);

            return m_success;
        }

        public IError GetNearestImages(float[] features, List<ImageDistance> distanceList)
        {
            if (!m_initialized)
                return new NLCHError(NLCHError.NotYetInitialized);

            // The list's Capacity carries the number of results wanted. Zero, or more than the
            // number of images, means all images.
            int totalCount = distanceList.Capacity;

            if (totalCount == 0 || totalCount > m_imageCount)
                totalCount = m_imageCount;

            // Every stored image is scored, so room is reserved for all of them before truncating.
            distanceList.Capacity = m_imageCount;

            for (int image = 0; image < m_imageCount; image++)
            {
                double distance = 0;

                // Sqrt of a square is the absolute value, so this is the sum of absolute
                // differences (L1 distance). The features array must have at least m_nlchFeatures
                // entries.
                for (int function = 0; function < m_nlchFeatures; function++)
                {
                    double temp = m_nlchHistogram.Data[image, function] - features[function];
                    distance += Math.Sqrt(temp * temp);
                }

                distanceList.Add(new ImageDistance(image, (float)distance));
            }

            // After sorting with ImageDistance.Sort, only the first totalCount entries are kept.
            // Example: Capacity 10 with 500 images scores 500 and keeps 10.
            distanceList.Sort(ImageDistance.Sort);

            if (totalCount != m_imageCount)
            {
                distanceList.RemoveRange(totalCount, distanceList.Count - totalCount);
                distanceList.Capacity = totalCount;
            }

            return m_success;
        }

        public IError GetDistance(float[] features1, float[] features2, out float distance)
        {
            // float.MaxValue is left in place whenever an error code is returned.
            distance = float.MaxValue;

            if (!m_initialized)
                return new NLCHError(NLCHError.NotYetInitialized);

            if (features1 == null || features2 == null)
                return new NLCHError(NLCHError.InvalidParameter);

            // Both arrays must have exactly the database feature count.
            if (features1.Length != m_nlchFeatures ||
                features1.Length != features2.Length)
            {
                return new NLCHError(NLCHError.InvalidParameter);
            }

            double sum = 0;

            for (int function = 0; function < m_nlchFeatures; function++)
            {
                double temp = features1[function] - features2[function];
                // Uses the same L1 measure as GetNearestImages.
                sum += Math.Sqrt(temp * temp);
            }

            distance = (float)sum;

            return m_success;
        }

        public IError SynthesizeImage(float[] features, out int identifier)
        {
            Bitmap thumbnail = null;
            IError error = SynthesizeImage(features, out identifier, out thumbnail);

            // This overload does not hand the thumbnail to the caller, so it disposes it.
            if (thumbnail != null)
                thumbnail.Dispose();

            return error;
        }

        public IError SynthesizeImage(float[] features, out int identifier, out Bitmap thumbnail)
        {
            identifier = 0;
            thumbnail = null;

            if (!m_initialized)
                return new NLCHError(NLCHError.NotYetInitialized);

            if (features == null)
                return new NLCHError(NLCHError.InvalidParameter);

            if (features.Length != m_nlchFeatures)
                return new NLCHError(NLCHError.InvalidParameter);

            IError error;

            // *** create the image
            MatrixF image = new MatrixF(3, m_imageSize * m_imageSize);
            // The full-size picture is built from a fresh 3-row matrix with m_imageSize squared
            // pixel columns.
            Bitmap sim = MatrixToBitmap(image, m_imageSize);

            using (MemoryStream imageStream = new MemoryStream())
            {
                sim.Save(imageStream, System.Drawing.Imaging.ImageFormat.Jpeg);

                // Files are written in order: standard, then thumbnail, then .dat. Each failure
                // tries to delete the files already written before returning.
                error = m_storageComponent.SaveFile("synthetic", m_syntheticCount + "_s.jpg", imageStream.ToArray());
                if (error.Code != 0)
                {
                    sim.Dispose();
                    return error;
                }
            }

            // The thumbnail is a square of the stored thumbnail size, drawn scaled from the full
            // picture.
            Bitmap thumb = new Bitmap(m_thumbnailSize, m_thumbnailSize);

            using (Graphics graphics = Graphics.FromImage(thumb))
            {
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                graphics.DrawImage(sim, 0, 0, m_thumbnailSize, m_thumbnailSize);
            }

            sim.Dispose();

            using (MemoryStream thumbStream = new MemoryStream())
            {
                thumb.Save(thumbStream, System.Drawing.Imaging.ImageFormat.Jpeg);

                error = m_storageComponent.SaveFile("synthetic", m_syntheticCount + "_t.jpg", thumbStream.ToArray());
                if (error.Code != 0)
                {
                    m_storageComponent.DeleteFile("synthetic", m_syntheticCount + "_s.jpg");
                    thumb.Dispose();
                    return error;
                }
            }

            // *** create the histogram
            MatrixF histogram = new MatrixF(1, m_nlchFeatures);

            // Every feature of the saved histogram is set to zero. The features argument is only
            // checked for length.
            for (int function = 0; function < m_nlchFeatures; function++)
            {
                histogram.Data[0, function] = 0;
            }

            error = m_storageComponent.SaveObject("synthetic", m_syntheticCount + ".dat", histogram);
            if (error.Code != 0)
            {
                m_storageComponent.DeleteFile("synthetic", m_syntheticCount + "_s.jpg");
                m_storageComponent.DeleteFile("synthetic", m_syntheticCount + "_t.jpg");
                thumb.Dispose();
                return error;
            }

            // The new entry's identifier uses the negative mapping that the getters decode. The
            // counter advances only after all three files are saved, so a failed attempt reuses
            // the same number.
            identifier = -(m_syntheticCount + 1);
            // The caller owns the returned thumbnail and must dispose it.
            thumbnail = thumb;

            m_syntheticCount++;

            return m_success;
        }

        /// <summary>
        /// Matrix rows 0, 1 and 2 hold red, green and blue, with one column per pixel in row-major
        /// order. Values are expected to fit a byte.
        /// </summary>
        private Bitmap MatrixToBitmap(MatrixF m, int imageSize)
        {
            Bitmap bitmap = new Bitmap(imageSize, imageSize);
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, imageSize, imageSize), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

            for (int i = 0; i < imageSize; i++)
            {
                unsafe
                {
                    // Each row starts at Scan0 plus Stride, because Stride can include padding
                    // beyond 3 bytes per pixel.
                    byte* row = (byte*)bitmapData.Scan0 + (i * bitmapData.Stride);

                    // Format24bppRgb stores each pixel as blue, green, red, so red goes to byte 2
                    // and blue to byte 0.
                    for (int k = 0; k < imageSize; k++)
                    {
                        *(row + 2) = (byte)m.Data[0, (i * imageSize) + k];
                        *(row + 1) = (byte)m.Data[1, (i * imageSize) + k];
                        *(row) = (byte)m.Data[2, (i * imageSize) + k];

                        row += 3;
                    }
                }
            }

            // The bits must be unlocked before the bitmap is saved or drawn.
            bitmap.UnlockBits(bitmapData);

            return bitmap;
        }
    }
}
