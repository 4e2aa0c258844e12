using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{
    public partial class NLCH
    {
        /// <summary>
        /// Worker for a first run: cuts m_blockCount random RGB blocks from every listed image,
        /// saves them as numbered block files with thumbnails and categories, computes each
        /// block's NLCH histogram, then saves what Initialize loads.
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

            form.SetText(ProgressForm.ProgressBar.FIRST, "determining NLCH histograms...");
            form.PerformStep(ProgressForm.ProgressBar.FIRST);
            form.Reset(ProgressForm.ProgressBar.LAST);
            form.SetMaximum(ProgressForm.ProgressBar.LAST, m_imageCount);
            m_nlchHistogram = new MatrixF(m_imageCount, m_nlchFeatures);
            for (int index = 0; index < m_imageCount; index++)
            {
                form.SetText(ProgressForm.ProgressBar.LAST, "processing block " + (index + 1) + " of " + m_imageCount);
                Histogram(blockList[index], index, HmmdBlocks.NbinsSum.Length, HmmdBlocks.NbinsSum, HmmdBlocks.NbinsHue, HmmdBlocks.CivDif, HmmdBlocks.BinsDif, HmmdBlocks.BinsHue);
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
            {
                form.Done(DialogResult.Abort);
                return;
            }

            form.Done(DialogResult.OK);
        }
    }
}
