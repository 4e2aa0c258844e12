/*
 * Declares the entry points of a native image-feature library: setup and teardown, the
 * feature-vector length, feature extraction from RGB and grayscale pixel buffers of a given size,
 * and a distance between two feature vectors.
 */
using System;
using System.Runtime.InteropServices;

namespace TaldeRo.RelevanceFeedback
{
    class MPEG7
    {
        #region External library calls
        [DllImport("MPEG-7.dll")]
        public static extern bool Initialize();
        [DllImport("MPEG-7.dll")]
        public static extern bool Terminate();
        [DllImport("MPEG-7.dll")]
        public static extern int GetFeatureCount();
        [DllImport("MPEG-7.dll")]
        public static extern bool GetFeatures(Byte[] pixelsRGB, Byte[] pixelsGrayscale, int width, int height, Single[] features);
        [DllImport("MPEG-7.dll")]
        public unsafe static extern double GetDistance(float* features1, float* features2);
        #endregion
    }
}
