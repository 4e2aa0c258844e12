/*
 * Builds each offline part's database from a small generated collection of six images in the
 * categories Red, Blue and Stripes. It then checks the stored files, reloading, nearest-image
 * ranking, image synthesis and error codes. Each theory row gives the part name, the type of
 * settings dialog its first Initialize opens, its first error code, and the feature files it
 * writes under db/features. Built answers the dialog through Offline.Build, with SmallKlt as an
 * extra settings step that changes only the KLT dialog. A later Offline can reopen an earlier
 * profile folder, which the reload and corruption checks rely on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TaldeRo.RelevanceFeedback.Tests
{
    /// <summary>
    /// The offline parts, each with its settings dialog, the files it stores and its first error
    /// code: "MPEG-7" (010), "DCT and MPEG-7" (005) and "NLCH and MPEG-7" (012), all with the
    /// MPEG-7.dll stand-in.
    /// </summary>
    public class OfflineTests
    {
        /// <summary>
        /// The stored names also drive the error test, which puts a folder where the last name
        /// should be so that writing that file fails.
        /// </summary>
        public static readonly object[][] Parts =
        {
            new object[] { "MPEG-7", "MForm", 3600u, new[] { "mpeg7.dat" } },
            new object[] { "DCT and MPEG-7", "DMForm", 3200u, new[] { "table.dat", "transformation.dat", "mpeg7.dat" } },
            new object[] { "NLCH and MPEG-7", "MForm", 3500u, new[] { "features.dat" } },
            new object[] { "KLT", "KLTForm", 3000u, new[] { "meanimage.dat", "eigenvectors.dat", "eigenvalues.dat", "eigenspace.dat" } },
            new object[] { "KLT and MPEG-7", "KMForm", 3300u, new[] { "meanimage.dat", "eigenvectors.dat", "eigenvalues.dat", "eigenspace.dat", "mpeg7.dat" } },
            new object[] { "NLCH", "MForm", 3400u, new[] { "histogram.dat" } },
        };

        /// <summary>KLT's dialog: one 16x16 RGB block of each 16x16 picture, and 4 eigenvectors.</summary>
        private static void SmallKlt(Form settings)
        {
            // Dialogs of other types keep their defaults.
            if (settings.GetType().Name != "KLTForm") return;
            Ui.Field<ComboBox>(settings, "imageSizeBox").SelectedIndex = 1;
            Ui.Field<ComboBox>(settings, "blockSizeBox").SelectedIndex = 4;
            // One block per picture keeps the number of images at six, which the other tests
            // assume.
            Ui.Field<NumericUpDown>(settings, "blockCountUpDown").Value = 1;
            Ui.Field<NumericUpDown>(settings, "vectorUpDown").Value = 4;
            Ui.Field<RadioButton>(settings, "imageFormatRGB").Checked = true;
        }

        private static Offline Built(string part, string settings)
        {
            var offline = new Offline(part);
            // Any nonzero build code fails the test here, so every caller of Built starts from a
            // complete database.
            Assert.Equal(0u, offline.Build(settings, Collection.Make(), SmallKlt).Code);
            return offline;
        }

        [Theory, MemberData(nameof(Parts))]
        public void FirstRunBuildsAndStoresTheDatabase(string part, string settings, uint errors, string[] stored)
        {
            var offline = Built(part, settings);
            string db = Path.Combine(offline.ProfileDir, "db");

            Assert.Equal(6, offline.Component.ImageCount);
            Assert.True(offline.Component.FeatureCount > 0);
            // Besides its own feature files, every part writes blocks.dat, the category file, and
            // the _s and _t images; these are checked for the first and the last identifier.
            foreach (string file in stored.Select(f => "features/" + f).Concat(new[] { "features/blocks.dat", "categories/categories.dat", "images/0_s.jpg", "images/5_t.jpg" }))
                Assert.True(File.Exists(Path.Combine(db, file)), file);
            // Both sides are sorted, because the order of CategoryList is not under test.
            Assert.Equal(new[] { "Red", "Blue", "Stripes" }.OrderBy(n => n), offline.Component.CategoryList.Select(c => c.Name).OrderBy(n => n));
        }

        [Theory, MemberData(nameof(Parts))]
        public void LaterRunReloadsTheStoredDatabase(string part, string settings, uint errors, string[] stored)
        {
            // The profile holds a block file of an earlier, larger build.
            var first = new Offline(part);
            // The extra 6_t.jpg lies beyond the six images of this collection. The reload below
            // must still report six images.
            Directory.CreateDirectory(Path.Combine(first.ProfileDir, "db", "images"));
            File.WriteAllBytes(Path.Combine(first.ProfileDir, "db", "images", "6_t.jpg"), new byte[1]);
            Assert.Equal(0u, first.Build(settings, Collection.Make(), SmallKlt).Code);
            float[] features = first.Features(3);
            // The first component is terminated before a second Offline opens the same profile
            // folder.
            first.Component.Terminate();

            var second = new Offline(part, first.ProfileDir);
            bool asked = false;
            // If the reload opened the settings dialog, the handler would note it and close it.
            // asked stays false when the stored files are used instead.
            using (Ui.When(settings, form => { asked = true; form.Close(); }))
                Assert.Equal(0u, second.Component.Initialize(second.Storage).Code);
            Assert.False(asked);
            Assert.Equal(6, second.Component.ImageCount);
            // The features of image 3 must come back identical, not just the image count.
            Assert.Equal(features, second.Features(3));
        }

        [Theory, MemberData(nameof(Parts))]
        public void NearestImagesRankTheBlockItselfThenItsCategory(string part, string settings, uint errors, string[] stored)
        {
            var offline = Built(part, settings).Component;
            // With a result list of capacity 2, the first hit is the image itself at distance 0.
            // The second hit must share its single category, which needs at least two images per
            // category in the collection.
            for (int id = 0; id < offline.ImageCount; id++)
            {
                var own = new List<Category>();
                offline.GetImageCategories(id, own);
                float[] features;
                offline.GetImageFeatures(id, out features);
                var nearest = new List<ImageDistance>(2);
                Assert.Equal(0u, offline.GetNearestImages(features, nearest).Code);

                Assert.Equal(2, nearest.Count);
                Assert.Equal(id, nearest[0].Identifier);
                Assert.Equal(0f, nearest[0].Distance);
                var next = new List<Category>();
                offline.GetImageCategories(nearest[1].Identifier, next);
                Assert.Equal(own.Single().Name, next.Single().Name);
            }
        }

        [Theory, MemberData(nameof(Parts))]
        public void SynthesizedImageGetsANegativeIdentifierAndFeatures(string part, string settings, uint errors, string[] stored)
        {
            var offline = Built(part, settings).Component;
            // Features of the right length, all zero, are synthesized. The first synthesized image
            // gets identifier -1 and a thumbnail 96 pixels wide.
            float[] features = new float[offline.FeatureCount];
            int identifier;
            Bitmap thumbnail;

            Assert.Equal(0u, offline.SynthesizeImage(features, out identifier, out thumbnail).Code);
            Assert.Equal(-1, identifier);
            Assert.Equal(96, thumbnail.Width);
            Representation representation;
            // The synthesized image can be looked up by its negative identifier like a stored one,
            // and its distance to itself is 0.
            Assert.Equal(0u, offline.GetImageRepresentation(identifier, out representation).Code);
            Assert.Equal(offline.FeatureCount, representation.Features.Length);
            float distance;
            Assert.Equal(0u, offline.GetDistance(representation.Features, representation.Features, out distance).Code);
            Assert.Equal(0f, distance);
        }

        [Fact]
        public void DctPartKeepsTheMpeg7FeaturesOfThePixels()
        {
            string collection = Collection.Make();
            var dm = new Offline("DCT and MPEG-7");
            // The combined dialog is answered here with RGB format and the collection folder,
            // because Offline.Build is not used for this part.
            using (Ui.When("DMForm", f => { Ui.Field<RadioButton>(f, "imageFormatRGB").Checked = true; Ui.ChooseFolder(f, collection); }))
                Assert.Equal(0u, dm.Component.Initialize(dm.Storage).Code);
            Ui.Check();
            var mpeg7 = new Offline("MPEG-7");
            Assert.Equal(0u, mpeg7.Build("MForm", collection).Code);

            // MPEG-7 features of each image are built separately. The last entries of each
            // combined vector, as many as MPEG-7 alone yields, must equal one of them; for 100
            // combined and 40 MPEG-7 features, entries 60 to 99 are compared. Contains keeps the
            // check independent of how the two builds number the images.
            var fromPixels = Enumerable.Range(0, 6).Select(id => mpeg7.Features(id)).ToList();
            for (int id = 0; id < 6; id++)
            {
                float[] part = dm.Features(id).Skip(dm.Component.FeatureCount - mpeg7.Component.FeatureCount).ToArray();
                Assert.Contains(fromPixels, f => f.SequenceEqual(part));
            }
        }

        [Fact]
        public void NlchHistogramCountsEveryPixelOfTheBlockOnce()
        {
            var nm = Built("NLCH and MPEG-7", "MForm");
            for (int id = 0; id < 6; id++)
                Assert.Equal(128 * 128, nm.Features(id).Take(152).Sum());
        }

        [Fact]
        public void KltSynthesizesTheMeanImageForZeroCoefficients()
        {
            var klt = Built("KLT", "KLTForm").Component;
            int identifier;
            // All-zero coefficients should give the mean image. Its average colour must lie within
            // 8 of the average over the six blocks, in each of R, G and B.
            Assert.Equal(0u, klt.SynthesizeImage(new float[klt.FeatureCount], out identifier).Code);

            Bitmap image;
            Func<int, double[]> meanColour = id =>
            {
                Assert.Equal(0u, klt.GetImageStandard(id, out image).Code);
                // Pixels are walked row by row: p % Width is x and p / Width is y. For example, p
                // = 130 with a width of 128 gives (2, 1).
                var pixels = Enumerable.Range(0, image.Width * image.Height).Select(p => image.GetPixel(p % image.Width, p / image.Width)).ToList();
                return new double[] { pixels.Average(c => c.R), pixels.Average(c => c.G), pixels.Average(c => c.B) };
            };
            var blocks = Enumerable.Range(0, 6).Select(meanColour).ToList();
            double[] synthesized = meanColour(identifier);
            for (int channel = 0; channel < 3; channel++)
                Assert.InRange(synthesized[channel], blocks.Average(b => b[channel]) - 8, blocks.Average(b => b[channel]) + 8);
        }

        [Fact]
        public void KltDistanceUsesEveryFeatureWhenThereAreFewerThanThree()
        {
            var offline = new Offline("KLT");
            Assert.Equal(0u, offline.Build("KLTForm", Collection.Make(), settings =>
            {
                SmallKlt(settings);
                // Keeping only two eigenvectors gives vectors of length 2. The distance must then
                // equal the sum of absolute differences over both entries, to 3 decimals.
                Ui.Field<NumericUpDown>(settings, "vectorUpDown").Value = 2;
            }).Code);
            float[] first = offline.Features(0), second = offline.Features(1);
            Assert.Equal(2, first.Length);
            float distance;
            Assert.Equal(0u, offline.Component.GetDistance(first, second, out distance).Code);
            Assert.Equal(Math.Abs(first[0] - second[0]) + Math.Abs(first[1] - second[1]), distance, 3);
        }

        [Fact]
        public void KltSamplesAsManyBlocksAsTheDialogAllows()
        {
            var offline = new Offline("KLT");
            Assert.Equal(0u, offline.Build("KLTForm", Collection.Make(), settings =>
            {
                Ui.Field<ComboBox>(settings, "imageSizeBox").SelectedIndex = 1;
                Ui.Field<ComboBox>(settings, "blockSizeBox").SelectedIndex = 3;
                var count = Ui.Field<NumericUpDown>(settings, "blockCountUpDown");
                // With the block count at its allowed maximum, each picture yields 9 * 9 blocks,
                // so six pictures give 486 images.
                count.Value = count.Maximum;
                Ui.Field<NumericUpDown>(settings, "vectorUpDown").Value = 4;
            }).Code);
            Assert.Equal(6 * 9 * 9, offline.Component.ImageCount);
        }

        [Theory, MemberData(nameof(Parts))]
        public void ReportsTheErrorsItChecks(string part, string settings, uint errors, string[] stored)
        {
            var offline = new Offline(part);
            Bitmap image;
            // Before Initialize, a thumbnail request gives the base code, and Initialize(null)
            // gives base + 2.
            Assert.Equal(errors, offline.Component.GetImageThumbnail(0, out image).Code);
            Assert.Equal(errors + 2, offline.Component.Initialize(null).Code);

            string collection = Collection.Make();
            // A category file holding only an id makes parsing fail. The code is base + 10 for KLT
            // and NLCH and base + 12 for the other parts; for MPEG-7 that is 3612.
            File.WriteAllText(Path.Combine(collection, "categories", "broken.xml"), "<category><id>9</id></category>");
            uint parseCategoriesError = errors + (part == "KLT" || part == "NLCH" ? 10u : 12u);
            Assert.Equal(parseCategoriesError, offline.Build(settings, collection, SmallKlt).Code);

            var blocked = new Offline(part);
            // A folder named like the last feature file blocks writing it, which gives base + 4.
            Directory.CreateDirectory(Path.Combine(blocked.ProfileDir, "db", "features", stored.Last()));
            Assert.Equal(errors + 4, blocked.Build(settings, Collection.Make(), SmallKlt).Code);

            var built = Built(part, settings);
            // Initializing a built component again gives base + 1. A distance between one-element
            // vectors gives base + 2.
            Assert.Equal(errors + 1, built.Component.Initialize(built.Storage).Code);
            float distance;
            Assert.Equal(errors + 2, built.Component.GetDistance(new float[1], new float[1], out distance).Code);

            built.Component.Terminate();
            // Deleting the last thumbnail leaves the stored database incomplete, so reopening it
            // gives base + 5, which is 3605 for MPEG-7.
            File.Delete(Path.Combine(built.ProfileDir, "db", "images", "5_t.jpg"));
            var corrupt = new Offline(part, built.ProfileDir);
            Assert.Equal(errors + 5, corrupt.Component.Initialize(corrupt.Storage).Code);
        }
    }
}
