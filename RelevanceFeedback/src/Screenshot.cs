using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback
{
    public class Screenshot
    {
        public static Image CaptureScreen()
        {
            return CaptureWindow(Win32.GetDesktopWindow());
        }

        /// <summary>
        /// The size taken from GetWindowRect includes the non-client area, which suits the window
        /// DC that covers the whole window.
        /// </summary>
        public static Image CaptureWindow(IntPtr handle)
        {
            // Get the DC of the relevant screen (window)
            IntPtr hdcSrc = Win32.GetWindowDC(handle);

            // Get the size
            Win32.RECT windowRect = new Win32.RECT();
            // The return value is not checked; if the call fails the rect stays zero and the
            // bitmap gets zero width and height.
            Win32.GetWindowRect(handle, ref windowRect);
            int width = windowRect.right - windowRect.left;
            int height = windowRect.bottom - windowRect.top;

            // Create a device context in memory, bitmap and select
            IntPtr hdcDest = Win32.CreateCompatibleDC(hdcSrc);
            IntPtr hBitmap = Win32.CreateCompatibleBitmap(hdcSrc, width, height);
            IntPtr hOld = Win32.SelectObject(hdcDest, hBitmap);

            // Copy the picture
            Win32.BitBlt(hdcDest, 0, 0, width, height, hdcSrc, 0, 0, Win32.TernaryRasterOperations.SRCCOPY);

            // Clearing
            Win32.SelectObject(hdcDest, hOld);
            Win32.DeleteDC(hdcDest);
            Win32.ReleaseDC(handle, hdcSrc);

            // Create an Image, delete bitmap resource and return the object
            Image img = Image.FromHbitmap(hBitmap);
            // FromHbitmap makes a GDI+ copy, so the GDI bitmap can be deleted right after while
            // the returned Image stays usable.
            Win32.DeleteObject(hBitmap);
            return img;
        }

        /// <summary>
        /// Captures a screen-shot form the current screen or a given window
        /// and saves the image under the specified file-name and i
        /// mage-format.
        /// </summary>
        /// <param name="handle">The handle to window to capture. Use 'GetDesktopWindow()'
        /// to capture full screen-shot!</param>
        /// <param name="filename">Path, name and extension where the image is to be saved.</param>
        /// <param name="format">Target ImageFormat.</param>
        public static void CaptureWindowToFile(IntPtr handle, string filename,
                 ImageFormat format)
        {
            // Capture the screen/window and save it to the specified file-name
            // and format:
            using (Image img = CaptureWindow(handle))
                img.Save(filename, format);
        }

        /// <summary>
        /// Captures a full screen-shot on the primary screen
        /// and saves the image under the specified file-name and
        /// image-format.
        /// </summary>
        /// <param name="filename">Path, name and extension where the image is to be saved.</param>
        /// <param name="format">Target ImageFormat.</param>
        public static void CaptureScreenToFile(string filename, ImageFormat format)
        {
            // Capture the primary screen and save it to the specified file-name
            // and format:
            using (Image img = CaptureScreen())
                img.Save(filename, format);
        }
    }
}
