/*
 * Exposes the native MPEG-7.dll functions as static extern methods; the DLL is located and loaded
 * only at the first call.
 */
using System.Runtime.InteropServices;

namespace TaldeRo.RelevanceFeedback
{
  /// <summary>
  /// P/Invoke bindings to the native MPEG-7.dll library.
  /// </summary>
  internal class MPEG7
  {
    [DllImport("MPEG-7.dll", EntryPoint = "Initialize")]
    public static extern bool Initialize();
    [DllImport("MPEG-7.dll", EntryPoint = "Terminate")]
    public static extern bool Terminate();
    [DllImport("MPEG-7.dll", EntryPoint = "GetFeatureCount")]
    public static extern int GetFeatureCount();
    [DllImport("MPEG-7.dll", EntryPoint = "GetFeatures")]
    public static extern bool GetFeatures(byte[] pixelsRGB, byte[] pixelsGrayscale, int width, int height, float[] features);
    /// <summary>
    /// The raw pointer parameters require an unsafe context, and callers must pin their arrays, for
    /// example with fixed, for the duration of the call.
    /// </summary>
    [DllImport("MPEG-7.dll", EntryPoint = "GetDistance")]
    public unsafe static extern double GetDistance(float* features1, float* features2);
  }
}
