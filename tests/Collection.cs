/*
 * Writes a throwaway image collection to a new temporary directory and returns that directory for
 * offline builds. It holds one categories XML file per entry of Categories and one 32 by 32 PNG
 * per image under pictures.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace TaldeRo.RelevanceFeedback.Tests
{
    /// <summary>A small image collection with its categories/*.xml, made at run time.</summary>
    static class Collection
    {
        /// <summary>Category name, then its images: red and blue pictures (the second half greener), and black/white stripes.</summary>
        public static readonly Dictionary<string, string[]> Categories = new Dictionary<string, string[]>
        {
            { "Red", new[] { "red1", "red2" } },
            { "Blue", new[] { "blue1", "blue2" } },
            { "Stripes", new[] { "stripes1", "stripes2" } },
        };

        public static string Make()
        {
            string dir = Layout.TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "categories"));
            Directory.CreateDirectory(Path.Combine(dir, "pictures"));
            // Category ids count up from 1 in the order the dictionary is enumerated. Each XML
            // file lists the category name, its id and image names without extensions.
            int id = 1;
            foreach (var category in Categories)
            {
                File.WriteAllText(Path.Combine(dir, "categories", category.Key.ToLower() + ".xml"),
                    "<category><name>" + category.Key + "</name><id>" + id++ + "</id>" +
                    string.Concat(category.Value.Select(i => "<image>" + i + "</image>")) + "</category>");
                // stripes2 has an upper-case extension, as cameras write.
                for (int n = 0; n < category.Value.Length; n++)
                    Picture(category.Value[n], n).Save(Path.Combine(dir, "pictures", category.Value[n] + (category.Value[n] == "stripes2" ? ".PNG" : ".png")), ImageFormat.Png);
            }
            return dir;
        }

        private static Bitmap Picture(string name, int variant)
        {
            var bitmap = new Bitmap(32, 32);
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    // Green is 30 except on the right half (x from 16 to 31) of the second image
                    // of a colour, where it is 90. Stripes are 4 pixels wide for variant 0 and 6
                    // for variant 1: at x = 6 with variant 1, 6 / 6 = 1 is odd, so the pixel is
                    // white.
                    int green = x < 16 || variant == 0 ? 30 : 90;
                    if (name.StartsWith("red")) bitmap.SetPixel(x, y, Color.FromArgb(210, green, 20));
                    else if (name.StartsWith("blue")) bitmap.SetPixel(x, y, Color.FromArgb(20, green, 210));
                    else bitmap.SetPixel(x, y, (x / (4 + 2 * variant)) % 2 == 0 ? Color.Black : Color.White);
                }
            return bitmap;
        }
    }
}
