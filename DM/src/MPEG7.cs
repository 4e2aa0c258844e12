using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// Static P/Invoke wrapper over the native descriptor library; every member loads "MPEG-7.dll"
    /// on first call. The default marshalling maps each bool return from a 4-byte Win32 BOOL.
    /// GetFeatures fills the caller's float[] in place, so it must hold at least GetFeatureCount()
    /// values. GetDistance takes raw pointers, so callers need an unsafe context and must pin both
    /// arrays (fixed) for the call, each sized to GetFeatureCount(). A result of -1 signals
    /// failure, not a distance.
    /// </summary>
    class MPEG7
    {
        /// <summary>
        /// Initialize MPEG-7 library
        /// Call ONLY once in the entire program!
        /// </summary>
        /// <returns>true on success, false on failure</returns>
        [DllImport("MPEG-7.dll")]
        public static extern bool Initialize();
        /// <summary>
        /// Terminate MPEG-7 library
        /// Call ONLY once in the entire program!
        /// </summary>
        /// <returns>true on success, false on failure</returns>
        [DllImport("MPEG-7.dll")]
        public static extern bool Terminate();
        /// <summary>
        /// Get the total number of features computed by the MPEG-7 library
        /// </summary>
        /// <returns>total number of features</returns>
        [DllImport("MPEG-7.dll")]
        public static extern int GetFeatureCount();
        /// <summary>
        /// Compute MPEG-7 features on a raw image
        /// You must always supply pixelsRGB[], but pixelsGrayscale[] is optional.  If you do not want to provide pixelsGrayscale[], specify null for this argument.
        /// Pixels must be stores using the format prescribed in the header file.
        /// The features variable must be preallocated and have enough space to store all the features.
        /// </summary>
        /// <param name="pixelsRGB">Array of raw RGB pixels</param>
        /// <param name="pixelsGrayscale">Array of raw grayscale pixels</param>
        /// <param name="width">Image width</param>
        /// <param name="height">Image height</param>
        /// <param name="features">Result features</param>
        /// <returns>true on success, false on failure</returns>
        [DllImport("MPEG-7.dll")]
        public static extern bool GetFeatures(byte[] pixelsRGB, byte[] pixelsGrayscale, int width, int height, float[] features);
        /// <summary>
        /// Compute distance between two feature lists
        /// </summary>
        /// <param name="features1">Array containing first set of features</param>
        /// <param name="features2">Array containing second set of features</param>
        /// <returns>Returns distance.  The value -1 means failure.</returns>
        [DllImport("MPEG-7.dll")]
        public unsafe static extern double GetDistance(float* features1, float* features2);
    }
}
