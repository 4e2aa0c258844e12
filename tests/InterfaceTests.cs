/*
 * Drives the "Standard" and "Informative" interface components through their forms inside a whole
 * profile, using a Rocchio online part on an MPEG-7 offline database of six test images in the
 * categories Red, Blue and Stripes. Each theory row gives the part name, the form type it opens,
 * the name of the list view that shows the images, and the part's first error code. Profiles.Run
 * shows the form and passes it to a callback. The callback marks images, presses buttons and reads
 * what is shown through the Ui helpers. Ui.When sets a handler for a dialog of the named form type
 * that the following action opens.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static TaldeRo.RelevanceFeedback.Profile;

namespace TaldeRo.RelevanceFeedback.Tests
{
    /// <summary>The interface parts "Standard" (015) and "Informative" (007) in a whole profile.</summary>
    public class InterfaceTests
    {
        /// <summary>
        /// Both rows share every test body. The last value is the base code from which
        /// ReportsTheErrorsItChecks derives the others; for Standard these are 2300, 2301 and 2302.
        /// </summary>
        public static readonly object[][] Parts =
        {
            new object[] { "Standard", "StandardForm", "thumbnailListView", 2300u },
            new object[] { "Informative", "InformativeForm", "relevantListView", 2000u },
        };

        [Theory, MemberData(nameof(Parts))]
        public void ShowsRandomImagesOfANewSession(string part, string form, string list, uint errors)
        {
            Profiles.Run(Profiles.Create(part, Online.Rocchio001), form, f =>
            {
                // A new session fills all six slots with different images, and search stays
                // disabled until an image is marked.
                var view = Ui.Field<ListView>(f, list);
                Assert.Equal(6, view.Items.Count);
                Assert.Equal(6, Enumerable.Range(0, 6).Select(i => Ui.Shown(view, i).Identifier).Distinct().Count());
                Assert.False(Ui.Field<Button>(f, "searchButton").Enabled);
                // Only the Standard form has a simulate button, so this check is skipped for
                // Informative.
                if (part == "Standard") Assert.False(Ui.Field<Button>(f, "simulateButton").Visible);
            });
        }

        [Theory, MemberData(nameof(Parts))]
        public void MarkedImagesGiveBetterImagesOnSearch(string part, string form, string list, uint errors)
        {
            Profiles.Run(Profiles.Create(part, Online.Rocchio001), form, f =>
            {
                var view = Ui.Field<ListView>(f, list);
                // Red images are marked relevant and Blue images irrelevant. Stripes images are
                // left unmarked, so their relevance stays 0, which the next assertion expects
                // alongside 1 for Red and -1 for Blue.
                for (int i = 0; i < view.Items.Count; i++)
                {
                    string category = Ui.Shown(view, i).Categories.Single().Name;
                    if (category != "Stripes") Ui.Mark(view, i, category == "Red");
                }
                Assert.All(Enumerable.Range(0, 6).Select(i => Ui.Shown(view, i)), r =>
                    Assert.Equal(r.Categories.Single().Name == "Red" ? 1f : r.Categories.Single().Name == "Blue" ? -1f : 0f, r.Relevance));
                Assert.True(Ui.Field<Button>(f, "searchButton").Enabled);

                // After a search with this feedback, the first two shown images must be Red, and
                // search stays enabled for further rounds.
                Ui.Press(f, "Search!");
                Assert.Equal(new[] { "Red", "Red" }, Enumerable.Range(0, 2).Select(i => Ui.Shown(view, i).Categories.Single().Name));
                Assert.True(Ui.Field<Button>(f, "searchButton").Enabled);

                // A new session clears every mark back to relevance 0 and disables search again.
                Ui.Press(f, "New Session");
                Assert.All(Enumerable.Range(0, view.Items.Count), i => Assert.Equal(0f, Ui.Shown(view, i).Relevance));
                Assert.False(Ui.Field<Button>(f, "searchButton").Enabled);
            });
        }

        [Theory, MemberData(nameof(Parts))]
        public void DoubleClickShowsTheOriginal(string part, string form, string list, uint errors)
        {
            var profile = Profiles.Create(part, Online.Rocchio001);
            Profiles.Run(profile, form, f =>
            {
                var view = Ui.Field<ListView>(f, list);
                string title = null;
                // Double-clicking opens an ImageForm whose title includes the identifier. The
                // handler reads the title and closes the form so that the test can continue.
                using (Ui.When("ImageForm", image => { title = image.Text; image.Close(); }))
                    Ui.DoubleClick(view, 0);
                Assert.Equal("Original image (" + Ui.Shown(view, 0).Identifier + ")", title);

                // An original that cannot be read is reported.
                File.Delete(Path.Combine(profile.Location, "db", "images", Ui.Shown(view, 1).Identifier + "_s.jpg"));
                string message = null;
                // The deleted file is the stored _s.jpg of the second shown image. The resulting
                // message box must begin with "View image failed", and the handler dismisses it
                // with OK.
                using (Ui.When("MessageBoxForm", box => { message = Ui.Text(box); Ui.Press(box, "OK"); }))
                    Ui.DoubleClick(view, 1);
                Assert.StartsWith("View image failed", message);
            });
        }

        [Fact]
        public void InformativeShowsTheSynthesizedImagesOf014()
        {
            // Rocchio014 returns synthesized images, which the Informative form shows in a second
            // list.
            Profiles.Run(Profiles.Create("Informative", Online.Rocchio014), "InformativeForm", f =>
            {
                var view = Ui.Field<ListView>(f, "relevantListView");
                var informative = Ui.Field<ListView>(f, "informativeListView");
                for (int i = 0; i < 3; i++) Ui.Mark(view, i, true);
                Ui.Press(f, "Search!");

                Assert.True(informative.Visible);
                // Showing the informative list grows the client area from 664 to 794 pixels. A new
                // session hides the list and restores 664.
                Assert.Equal(794, f.ClientSize.Height);
                Assert.InRange(informative.Items.Count, 1, 5);
                // Synthesized images carry negative identifiers, which keeps them apart from the
                // collection's identifiers 0 to 5.
                Assert.All(Enumerable.Range(0, informative.Items.Count), i => Assert.True(Ui.Shown(informative, i).Identifier < 0));

                Ui.Press(f, "New Session");
                Assert.False(informative.Visible);
                Assert.Equal(664, f.ClientSize.Height);
            });
        }

        [Theory, MemberData(nameof(Parts))]
        public void ReportsTheErrorsItChecks(string part, string form, string list, uint errors)
        {
            var component = Layout.Component<IInterfaceComponent>("interface", part);
            var online = new Online(Online.Rocchio001);
            // Run and Terminate before Initialize both give the base code. Initialize without an
            // offline component gives base + 2, a complete Initialize gives 0, and a repeated one
            // gives base + 1. For Standard these are 2300, 2302, 0 and 2301.
            Assert.Equal(errors, component.Run().Code);
            Assert.Equal(errors, component.Terminate().Code);
            Assert.Equal(errors + 2, component.Initialize(online.Offline.Storage, null, online.Component).Code);
            Assert.Equal(0u, component.Initialize(online.Offline.Storage, online.Offline.Component, online.Component).Code);
            Assert.Equal(errors + 1, component.Initialize(online.Offline.Storage, online.Offline.Component, online.Component).Code);
        }
    }
}
