using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace TaldeRo.RelevanceFeedback.Tests
{
    /// <summary>The offline part "MPEG-7" (010) with the MPEG-7.fn stand-in.</summary>
    public class Mpeg7Tests
    {
        private static Offline Built()
        {
            var offline = new Offline("MPEG-7");
            Assert.Equal(0u, offline.Build("MForm", Collection.Make()).Code);
            return offline;
        }

        [Fact]
        public void FirstRunBuildsAndStoresTheDatabase()
        {
            var offline = Built();
            string db = Path.Combine(offline.ProfileDir, "db");

            Assert.Equal(6, offline.Component.ImageCount);
            Assert.True(offline.Component.FeatureCount > 0);
            foreach (string file in new[] { "features/blocks.dat", "features/mpeg7.dat", "categories/categories.dat", "images/0_s.jpg", "images/5_t.jpg" })
                Assert.True(File.Exists(Path.Combine(db, file)), file);
            Assert.Equal(new[] { "Red", "Blue", "Stripes" }.OrderBy(n => n), offline.Component.CategoryList.Select(c => c.Name).OrderBy(n => n));
        }

        [Fact]
        public void LaterRunReloadsTheStoredDatabase()
        {
            var first = Built();
            float[] features = first.Features(3);
            first.Component.Terminate();

            var second = new Offline("MPEG-7", first.ProfileDir);
            bool asked = false;
            using (Ui.When("MForm", form => { asked = true; form.Close(); }))
                Assert.Equal(0u, second.Component.Initialize(second.Storage).Code);
            Assert.False(asked);
            Assert.Equal(6, second.Component.ImageCount);
            Assert.Equal(features, second.Features(3));
        }

        [Fact]
        public void NearestImagesRankTheBlockItselfThenItsCategory()
        {
            var offline = Built().Component;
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

        [Fact]
        public void SynthesizedImageGetsANegativeIdentifierAndFeatures()
        {
            var offline = Built().Component;
            float[] features = new float[offline.FeatureCount];
            int identifier;
            Bitmap thumbnail;

            Assert.Equal(0u, offline.SynthesizeImage(features, out identifier, out thumbnail).Code);
            Assert.Equal(-1, identifier);
            Assert.Equal(96, thumbnail.Width);
            Representation representation;
            Assert.Equal(0u, offline.GetImageRepresentation(identifier, out representation).Code);
            Assert.Equal(offline.FeatureCount, representation.Features.Length);
            float distance;
            Assert.Equal(0u, offline.GetDistance(representation.Features, representation.Features, out distance).Code);
            Assert.Equal(0f, distance);
        }

        [Fact]
        public void ReportsTheErrorsItChecks()
        {
            var offline = new Offline("MPEG-7");
            Bitmap image;
            Assert.Equal(3600u, offline.Component.GetImageThumbnail(0, out image).Code);
            Assert.Equal(3602u, offline.Component.Initialize(null).Code);

            string collection = Collection.Make();
            File.WriteAllText(Path.Combine(collection, "categories", "broken.xml"), "<category><id>9</id></category>");
            Assert.Equal(3612u, offline.Build("MForm", collection).Code);

            var built = Built();
            Assert.Equal(3601u, built.Component.Initialize(built.Storage).Code);
            float distance;
            Assert.Equal(3602u, built.Component.GetDistance(new float[1], new float[1], out distance).Code);
        }
    }
}
