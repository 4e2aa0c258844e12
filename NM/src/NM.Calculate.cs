using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{
    public partial class NM
    {
        /// <summary>
        /// Worker for a first run: cuts m_blockCount random RGB blocks from every listed image,
        /// saves them as numbered block files with thumbnails and categories, computes each
        /// block's NLCH histogram and MPEG-7 features, then saves what Initialize loads.
        /// </summary>
        private void Calculate(ProgressForm form, ManualResetEvent stopEvent)
        {
            List<MatrixF> blockList = HmmdBlocks.Sample(m_imageList, m_imageSize, m_blockSize, m_blockCount, m_thumbnailSize,
                m_storageComponent, m_categoryManager, m_categoryImageNumbers, MatrixToBitmap, form, stopEvent);
            // Without any block the dialog closes with Abort (after a cancel Done does nothing).
            if (blockList == null || blockList.Count == 0)
            {
                form.Done(DialogResult.Abort);
                return;
            }

            // The stored images are the blocks from here on.
            m_imageCount = blockList.Count;
            m_imageSize = m_blockSize;

            form.SetText(ProgressForm.ProgressBar.FIRST, "determining NLCH and MPEG-7 features...");
            form.PerformStep(ProgressForm.ProgressBar.FIRST);
            form.Reset(ProgressForm.ProgressBar.LAST);
            form.SetMaximum(ProgressForm.ProgressBar.LAST, m_imageCount);
            m_featureMatrix = new MatrixF(m_imageCount, m_nlchFeatures + m_mpeg7Features);
            float[] mpeg7Features = new float[m_mpeg7Features];
            byte[] rgb = new byte[m_imageSize * m_imageSize * 3];
            byte[] grayscale = new byte[m_imageSize * m_imageSize];
            for (int index = 0; index < m_imageCount; index++)
            {
                form.SetText(ProgressForm.ProgressBar.LAST, "processing block " + (index + 1) + " of " + m_imageCount);
                MatrixF block = blockList[index];
                Histogram(block, index, HmmdBlocks.NbinsSum.Length, HmmdBlocks.NbinsSum, HmmdBlocks.NbinsHue, HmmdBlocks.CivDif, HmmdBlocks.BinsDif, HmmdBlocks.BinsHue);
                for (int k = 0; k < m_imageSize * m_imageSize; k++)
                {
                    rgb[k * 3] = (byte)block.Data[0, k];
                    rgb[k * 3 + 1] = (byte)block.Data[1, k];
                    rgb[k * 3 + 2] = (byte)block.Data[2, k];
                    grayscale[k] = (byte)(0.299f * block.Data[0, k] + 0.587f * block.Data[1, k] + 0.114f * block.Data[2, k]);
                }
                MPEG7.GetFeatures(rgb, grayscale, m_imageSize, m_imageSize, mpeg7Features);
                // The MPEG-7 values follow the NLCH columns of row index.
                Buffer.BlockCopy(mpeg7Features, 0, m_featureMatrix.Data, (index * (m_nlchFeatures + m_mpeg7Features) + m_nlchFeatures) * sizeof(float), m_mpeg7Features * sizeof(float));
                if (!form.PerformStep(ProgressForm.ProgressBar.LAST) && stopEvent.WaitOne(0, false))
                    return;
            }

            // Nothing is saved after a cancel, so the next start asks for a collection again.
            if (stopEvent.WaitOne(0, false))
                return;

            MatrixI blockSize = new MatrixI(1, 5);
            blockSize.Data[0, 0] = m_imageSize;
            blockSize.Data[0, 1] = m_thumbnailSize;
            blockSize.Data[0, 2] = m_nlchFeatures;
            blockSize.Data[0, 3] = m_mpeg7Features;
            blockSize.Data[0, 4] = m_categoryManager.CategoryList.Count;
            if (m_storageComponent.SaveObject("features", "blocks.dat", blockSize).Code != 0u ||
                m_storageComponent.SaveObject("features", "features.dat", m_featureMatrix).Code != 0u ||
                m_storageComponent.SaveObject("categories", "categories.dat", m_categoryManager).Code != 0u)
            {
                form.Done(DialogResult.Abort);
                return;
            }

            form.Done(DialogResult.OK);
        }
    }
}
