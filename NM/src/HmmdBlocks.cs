using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;

namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// What "NLCH and MPEG-7" (NM) and "NLCH" build their databases with, so that both use the
    /// same values: the HMMD quantization of the 152-bin NLCH histogram and the sampling of RGB
    /// blocks from an image collection.
    /// </summary>
    internal static class HmmdBlocks
    {
        /// <summary>
        /// HMMD quantization, after the 152-cell HMMD space of the MPEG-7 colour structure
        /// descriptor: four rising Max - Min thresholds give five difference bins; difference bin
        /// d has NbinsSum[d] sum bins times NbinsHue[d] hue bins, starting at cell CivDif[d].
        /// BinsHue holds the ten rising hue boundaries of the 10-hue bins.
        /// </summary>
        public static readonly float[] BinsDif = { 6, 20, 60, 110 };
        public static readonly int[] NbinsSum = { 16, 4, 4, 4, 4 };
        public static readonly int[] NbinsHue = { 1, 4, 10, 10, 10 };
        public static readonly int[] CivDif = { 0, 16, 32, 72, 112 };
        public static readonly float[] BinsHue = { 18, 54, 90, 126, 162, 198, 234, 270, 306, 342 };

        /// <summary>
        /// Cuts blockCount random RGB blocks of blockSize² pixels from every listed image (scaled
        /// to imageSize), saves block i as images/i_s.jpg and i_t.jpg and links it to the
        /// categories of its file. Returns the blocks (3 x blockSize² matrices, block i as feature
        /// row i), or null when stopped.
        /// </summary>
        public static List<MatrixF> Sample(List<string> imageList, int imageSize, int blockSize, int blockCount, int thumbnailSize,
            Profile.IStorageComponent storage, CategoryManager categoryManager, List<ImageNumber> categoryImageNumbers,
            Func<MatrixF, int, Bitmap> matrixToBitmap, ProgressForm form, ManualResetEvent stopEvent)
        {
            IError error;

            form.SetText(ProgressForm.ProgressBar.FIRST, "processing images...");
            form.SetMinimum(ProgressForm.ProgressBar.FIRST, 0);
            form.SetMaximum(ProgressForm.ProgressBar.FIRST, 2);
            form.SetStep(ProgressForm.ProgressBar.FIRST, 1);
            form.SetText(ProgressForm.ProgressBar.LAST, "");
            form.SetMinimum(ProgressForm.ProgressBar.LAST, 0);
            form.SetMaximum(ProgressForm.ProgressBar.LAST, imageList.Count);
            form.SetStep(ProgressForm.ProgressBar.LAST, 1);

            // Block i is saved as images/i_s.jpg and i_t.jpg and becomes feature row i.
            List<MatrixF> blockList = new List<MatrixF>(imageList.Count * blockCount);
            for (int i = 0; i < imageList.Count; i++)
            {
                form.SetText(ProgressForm.ProgressBar.LAST, "image " + (i + 1) + " of " + imageList.Count);
                try
                {
                    string file = imageList[i];
                    // Categories name their images by file name without folder and extension.
                    string filename = Path.GetFileNameWithoutExtension(file);
                    using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
                    using (Bitmap original = (Bitmap)Image.FromStream(stream, true, false))
                    using (Bitmap bitmap = new Bitmap(imageSize, imageSize))
                    {
                        using (Graphics graphics = Graphics.FromImage(bitmap))
                        {
                            graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            graphics.DrawImage(original, 0, 0, imageSize, imageSize);
                        }
                        List<Point> positionList = new List<Point>(blockCount);
                        for (int j = 0; j < blockCount; j++)
                        {
                            // A block corner lies in 0..imageSize - blockSize, so the block stays
                            // inside the image and MForm's (image - block + 1)^2 positions exist.
                            Point position = new Point();
                            do
                            {
                                position.X = StaticRandom.Next(imageSize - blockSize + 1);
                                position.Y = StaticRandom.Next(imageSize - blockSize + 1);
                            }
                            while (positionList.Contains(position));
                            positionList.Add(position);

                            MatrixF block = new MatrixF(3, blockSize * blockSize);
                            BitmapData bmd = bitmap.LockBits(new Rectangle(0, 0, imageSize, imageSize), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                            unsafe
                            {
                                int index = 0;
                                for (int y = 0; y < blockSize; y++)
                                {
                                    byte* pixel = (byte*)bmd.Scan0 + (position.Y + y) * bmd.Stride + position.X * 3;
                                    for (int x = 0; x < blockSize; x++)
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

                            using (Bitmap blockBitmap = matrixToBitmap(block, blockSize))
                            using (Bitmap thumbnail = new Bitmap(thumbnailSize, thumbnailSize))
                            {
                                using (MemoryStream blockStream = new MemoryStream())
                                {
                                    blockBitmap.Save(blockStream, ImageFormat.Jpeg);
                                    error = storage.SaveFile("images", blockList.Count + "_s.jpg", blockStream.ToArray());
                                    if (error.Code != 0u)
                                        throw new Exception(error.ToString());
                                }
                                using (Graphics graphics = Graphics.FromImage(thumbnail))
                                {
                                    graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                    graphics.DrawImage(blockBitmap, 0, 0, thumbnailSize, thumbnailSize);
                                }
                                using (MemoryStream thumbnailStream = new MemoryStream())
                                {
                                    thumbnail.Save(thumbnailStream, ImageFormat.Jpeg);
                                    error = storage.SaveFile("images", blockList.Count + "_t.jpg", thumbnailStream.ToArray());
                                    if (error.Code != 0u)
                                        throw new Exception(error.ToString());
                                }
                            }

                            foreach (ImageNumber imageNumber in categoryImageNumbers)
                                if (imageNumber.Name == filename)
                                    categoryManager.AddIdentifier(blockList.Count, imageNumber.Number);
                            blockList.Add(block);
                        }
                    }
                }
                catch (Exception)
                {
                    // The files of the block being written are removed; finished blocks stay.
                    storage.DeleteFile("images", blockList.Count + "_s.jpg");
                    storage.DeleteFile("images", blockList.Count + "_t.jpg");
                }
                if (!form.PerformStep(ProgressForm.ProgressBar.LAST) && stopEvent.WaitOne(0, false))
                    return null;
            }
            // Block files of an earlier, larger build are removed.
            BlockFiles.DeleteFrom(storage, blockList.Count);
            return blockList;

        }
    }
}
