/*
 * Declares the user32 and gdi32 entry points, structures and constants that the program passes to
 * Windows for screen capture, list-view custom drawing and layered-window updates. The structures
 * use sequential layout, so their fields marshal in declaration order to match the native
 * definitions.
 */
using System;
using System.Runtime.InteropServices;

namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// The user32 and gdi32 calls, structures and constants used by Screenshot, ThumbnailListView
    /// and CircularForm.
    /// </summary>
    public static class Win32
    {
        /// <summary>
        /// AlphaFormat value for BLENDFUNCTION telling UpdateLayeredWindow that the source bitmap
        /// carries per-pixel alpha.
        /// </summary>
        public const byte AC_SRC_ALPHA = 1;

        /// <summary>
        /// Raster operation for BitBlt that copies source pixels to the destination unchanged.
        /// </summary>
        public enum TernaryRasterOperations { SRCCOPY = 0x00CC0020 }

        /// <summary>
        /// dwDrawStage values seen in NMCUSTOMDRAW: the whole-control prepaint stage and the
        /// per-item prepaint stage.
        /// </summary>
        public static class CustomDrawDrawingStage
        {
            public const int PrePaint = 1;
            public const int ItemPrePaint = 0x10001;
        }

        /// <summary>
        /// Values a custom-draw notification returns: let the control draw, skip its own drawing,
        /// or ask for per-item notifications.
        /// </summary>
        public static class ControlMessages
        {
            public const int CDRF_DODEFAULT = 0;
            public const int CDRF_SKIPDEFAULT = 4;
            public const int CDRF_NOTIFYITEMDRAW = 0x20;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT { public int left, top, right, bottom; }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x, y;
            public POINT(int x, int y) { this.x = x; this.y = y; }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SIZE
        {
            public int cx, cy;
            public SIZE(int cx, int cy) { this.cx = cx; this.cy = cy; }
        }

        /// <summary>
        /// Pack = 1 keeps the four bytes contiguous, so the struct marshals as a single 4-byte
        /// value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BLENDFUNCTION { public byte BlendOp, BlendFlags, SourceConstantAlpha, AlphaFormat; }

        [StructLayout(LayoutKind.Sequential)]
        public struct NMHDR { public IntPtr hwndFrom; public IntPtr idFrom; public int code; }

        /// <summary>
        /// Custom-draw data read through a notification's lParam. The IntPtr fields follow the
        /// process's pointer size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NMCUSTOMDRAW
        {
            public NMHDR hdr;
            public int dwDrawStage;
            public IntPtr hdc;
            public RECT rc;
            public IntPtr dwItemSpec;
            public uint uItemState;
            public IntPtr lItemlParam;
        }

        [DllImport("user32.dll")] public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// A DC from GetDC or GetWindowDC must be handed back with ReleaseDC for the same window.
        /// </summary>
        [DllImport("user32.dll")] public static extern IntPtr GetDC(IntPtr hWnd);
        [DllImport("user32.dll")] public static extern IntPtr GetWindowDC(IntPtr hWnd);
        [DllImport("user32.dll")] public static extern IntPtr GetDesktopWindow();
        [DllImport("user32.dll")] public static extern bool GetWindowRect(IntPtr hWnd, ref RECT rect);
        [DllImport("user32.dll")] public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
        [DllImport("user32.dll")] public static extern bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref POINT pptDst, ref SIZE psize, IntPtr hdcSrc, ref POINT pprSrc, int crKey, ref BLENDFUNCTION pblend, int dwFlags);

        /// <summary>
        /// Memory DCs from CreateCompatibleDC are freed with DeleteDC, and bitmaps from
        /// CreateCompatibleBitmap with DeleteObject once selected out. SelectObject returns the
        /// previously selected object, which is the one to select back.
        /// </summary>
        [DllImport("gdi32.dll")] public static extern IntPtr CreateCompatibleDC(IntPtr hDC);
        [DllImport("gdi32.dll")] public static extern IntPtr CreateCompatibleBitmap(IntPtr hDC, int width, int height);
        [DllImport("gdi32.dll")] public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);
        [DllImport("gdi32.dll")] public static extern bool BitBlt(IntPtr hdcDest, int xDest, int yDest, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, TernaryRasterOperations rop);
        [DllImport("gdi32.dll")] public static extern bool DeleteDC(IntPtr hDC);
        [DllImport("gdi32.dll")] public static extern bool DeleteObject(IntPtr hObject);
    }
}
