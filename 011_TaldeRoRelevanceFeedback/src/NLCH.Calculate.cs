using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{
    public partial class NLCH
    {
        /// <summary>
        /// The same HMMD quantization as NM's ("NLCH and MPEG-7"), after the 152-cell HMMD space of the MPEG-7
        /// colour structure descriptor: four rising Max - Min thresholds give five difference
        /// bins; difference bin d has nbinsSum[d] sum bins times nbinsHue[d] hue bins, starting at
        /// cell civDif[d]. binsHue holds the ten rising hue boundaries of the 10-hue bins.
        /// </summary>
        private static readonly float[] m_binsDif = { 6, 20, 60, 110 };
        private static readonly int[] m_nbinsSum = { 16, 4, 4, 4, 4 };
        private static readonly int[] m_nbinsHue = { 1, 4, 10, 10, 10 };
        private static readonly int[] m_civDif = { 0, 16, 32, 72, 112 };
        private static readonly float[] m_binsHue = { 18, 54, 90, 126, 162, 198, 234, 270, 306, 342 };

        /// <summary>
        /// Worker for a first run: cuts m_blockCount random RGB blocks from every listed image,
        /// saves them as numbered block files with thumbnails and categories, computes each
        /// block's NLCH histogram, then saves what Initialize loads.
        /// </summary>
        private void Calculate(ProgressForm form, ManualResetEvent stopEvent)
        {
            IError error;

            form.SetText(ProgressForm.ProgressBar.FIRST, "processing images...");
            form.SetMinimum(ProgressForm.ProgressBar.FIRST, 0);
            form.SetMaximum(ProgressForm.ProgressBar.FIRST, 2);
            form.SetStep(ProgressForm.ProgressBar.FIRST, 1);
            form.SetText(ProgressForm.ProgressBar.LAST, "");
            form.SetMinimum(ProgressForm.ProgressBar.LAST, 0);
            form.SetMaximum(ProgressForm.ProgressBar.LAST, m_imageList.Count);
            form.SetStep(ProgressForm.ProgressBar.LAST, 1);

            // Block i is saved as images/i_s.jpg and i_t.jpg and becomes feature row i.
            List<MatrixF> blockList = new List<MatrixF>(m_imageList.Count * m_blockCount);
            for (int i = 0; i < m_imageList.Count; i++)
            {
                form.SetText(ProgressForm.ProgressBar.LAST, "image " + (i + 1) + " of " + m_imageList.Count);
                try
                {
                    string file = m_imageList[i];
                    // Categories name their images by file name without folder and extension.
                    string filename = Path.GetFileNameWithoutExtension(file);
                    using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
                    using (Bitmap original = (Bitmap)Image.FromStream(stream, true, false))
                    using (Bitmap bitmap = new Bitmap(m_imageSize, m_imageSize))
                    {
                        using (Graphics graphics = Graphics.FromImage(bitmap))
                        {
                            graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            graphics.DrawImage(original, 0, 0, m_imageSize, m_imageSize);
                        }
                        List<Point> positionList = new List<Point>(m_blockCount);
                        for (int j = 0; j < m_blockCount; j++)
                        {
                            // A block corner lies in 0..m_imageSize - m_blockSize, so the block stays
                            // inside the image and MForm's (image - block + 1)^2 positions exist.
                            Point position = new Point();
                            do
                            {
                                position.X = StaticRandom.Next(m_imageSize - m_blockSize + 1);
                                position.Y = StaticRandom.Next(m_imageSize - m_blockSize + 1);
                            }
                            while (positionList.Contains(position));
                            positionList.Add(position);

                            MatrixF block = new MatrixF(3, m_blockSize * m_blockSize);
                            BitmapData bmd = bitmap.LockBits(new Rectangle(0, 0, m_imageSize, m_imageSize), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                            unsafe
                            {
                                int index = 0;
                                for (int y = 0; y < m_blockSize; y++)
                                {
                                    byte* pixel = (byte*)bmd.Scan0 + (position.Y + y) * bmd.Stride + position.X * 3;
                                    for (int x = 0; x < m_blockSize; x++)
                                    {
                                        block.Data[0, index] = *(pixel + 2);
                                        block.Data[1, index] = *(pixel + 1);
                                        block.Data[2, index] = *(pixel + 0);
                                        index++;
                                        pixel += 3;
                                    }
                                }
                            }
                            bitmap.UnlockBits(bmd);

                            using (Bitmap blockBitmap = MatrixToBitmap(block, m_blockSize))
                            using (Bitmap thumbnail = new Bitmap(m_thumbnailSize, m_thumbnailSize))
                            {
                                using (MemoryStream blockStream = new MemoryStream())
                                {
                                    blockBitmap.Save(blockStream, ImageFormat.Jpeg);
                                    error = m_storageComponent.SaveFile("images", blockList.Count + "_s.jpg", blockStream.ToArray());
                                    if (error.Code != 0u)
                                        throw new Exception(error.ToString());
                                }
                                using (Graphics graphics = Graphics.FromImage(thumbnail))
                                {
                                    graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                    graphics.DrawImage(blockBitmap, 0, 0, m_thumbnailSize, m_thumbnailSize);
                                }
                                using (MemoryStream thumbnailStream = new MemoryStream())
                                {
                                    thumbnail.Save(thumbnailStream, ImageFormat.Jpeg);
                                    error = m_storageComponent.SaveFile("images", blockList.Count + "_t.jpg", thumbnailStream.ToArray());
                                    if (error.Code != 0u)
                                        throw new Exception(error.ToString());
                                }
                            }

                            foreach (ImageNumber imageNumber in m_categoryImageNumbers)
                                if (imageNumber.Name == filename)
                                    m_categoryManager.AddIdentifier(blockList.Count, imageNumber.Number);
                            blockList.Add(block);
                        }
                    }
                }
                catch (Exception)
                {
                    // The files of the block being written are removed; finished blocks stay.
                    m_storageComponent.DeleteFile("images", blockList.Count + "_s.jpg");
                    m_storageComponent.DeleteFile("images", blockList.Count + "_t.jpg");
                }
                if (!form.PerformStep(ProgressForm.ProgressBar.LAST) && stopEvent.WaitOne(0, false))
                    return;
            }
            if (blockList.Count == 0)
                return;

            // The stored images are the blocks from here on.
            m_imageCount = blockList.Count;
            m_imageSize = m_blockSize;

            form.SetText(ProgressForm.ProgressBar.FIRST, "determining NLCH histograms...");
            form.PerformStep(ProgressForm.ProgressBar.FIRST);
            form.Reset(ProgressForm.ProgressBar.LAST);
            form.SetMaximum(ProgressForm.ProgressBar.LAST, m_imageCount);
            m_nlchHistogram = new MatrixF(m_imageCount, m_nlchFeatures);
            for (int index = 0; index < m_imageCount; index++)
            {
                form.SetText(ProgressForm.ProgressBar.LAST, "processing block " + (index + 1) + " of " + m_imageCount);
                Histogram(blockList[index], index, m_nbinsSum.Length, m_nbinsSum, m_nbinsHue, m_civDif, m_binsDif, m_binsHue);
                if (!form.PerformStep(ProgressForm.ProgressBar.LAST) && stopEvent.WaitOne(0, false))
                    return;
            }

            // Nothing is saved after a cancel, so the next start asks for a collection again.
            if (stopEvent.WaitOne(0, false))
                return;

            MatrixI histogramProperties = new MatrixI(1, 4);
            histogramProperties.Data[0, 0] = m_imageSize;
            histogramProperties.Data[0, 1] = m_thumbnailSize;
            histogramProperties.Data[0, 2] = m_nlchFeatures;
            histogramProperties.Data[0, 3] = m_categoryManager.CategoryList.Count;
            if (m_storageComponent.SaveObject("features", "blocks.dat", histogramProperties).Code != 0u ||
                m_storageComponent.SaveObject("features", "histogram.dat", m_nlchHistogram).Code != 0u ||
                m_storageComponent.SaveObject("categories", "categories.dat", m_categoryManager).Code != 0u)
                return;

            form.Done(DialogResult.OK);
        }
    }
}
