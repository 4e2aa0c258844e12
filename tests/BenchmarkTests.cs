/*
 * xUnit tests that run the two Benchmark interface parts in a profile over a shared KLT database
 * and drive their forms through the Ui helpers. Benchmark builds the database once. Each form test
 * then opens BenchmarkForm and checks the fixed starting screens, marking, the Search! message
 * boxes and the context menu. Parts pairs each part with a base error code, which
 * ReportsTheErrorsItChecks expects back before initialization, plus 1 on repeated initialization
 * and plus 2 for a null argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static TaldeRo.RelevanceFeedback.Profile;

namespace TaldeRo.RelevanceFeedback.Tests
{
    /// <summary>The interface parts "BenchmarkClubs" (003) and "BenchmarkSpades" (004).</summary>
    public class BenchmarkTests
    {
        /// <summary>
        /// Each row feeds a Theory with the part name followed by its base error code.
        /// </summary>
        public static readonly object[][] Parts =
        {
            new object[] { "BenchmarkClubs", 2200u },
            new object[] { "BenchmarkSpades", 2100u },
        };

        /// <summary>The images of starting screens 1 and 2: 15 ids each, drawn from 0..2999 with the screen as seed.</summary>
        private static readonly int[] Screen1 = { 746, 332, 1401, 2314, 1972, 1298, 1062, 2831, 303, 1927, 85, 744, 960, 2969, 2046 };
        private static readonly int[] Screen2 = { 2313, 1212, 497, 2955, 327, 920, 2406, 1336, 674, 33, 2296, 86, 22, 1530, 1146 };

        private static string database;

        /// <summary>
        /// A profile on a KLT database of 3750 blocks (625 8x8 blocks of each 32x32 picture), so
        /// that every id a starting screen draws exists. It is built once and reloaded by each run.
        /// </summary>
        private static Profile Benchmark(string part, Guid online)
        {
            // The static field makes later calls skip the build and only wrap the existing
            // directory in a new Profile. The build must return code 0, and its component and
            // storage are terminated before the directory is reused.
            if (database == null)
            {
                var offline = new Offline("KLT");
                Assert.Equal(0u, offline.Build("KLTForm", Collection.Make(), settings =>
                {
                    Ui.Field<ComboBox>(settings, "imageSizeBox").SelectedIndex = 2;
                    Ui.Field<ComboBox>(settings, "blockSizeBox").SelectedIndex = 3;
                    Ui.Field<ComboBox>(settings, "thumbnailSizeBox").SelectedIndex = 0;
                    var count = Ui.Field<NumericUpDown>(settings, "blockCountUpDown");
                    // Setting the block count to its maximum keeps every block of each picture in
                    // the database.
                    count.Value = count.Maximum;
                    Ui.Field<NumericUpDown>(settings, "vectorUpDown").Value = 4;
                    Ui.Field<RadioButton>(settings, "imageFormatRGB").Checked = true;
                }).Code);
                offline.Component.Terminate();
                offline.Storage.Terminate();
                database = offline.ProfileDir;
            }
            return new Profile("benchmark", database, Layout.Component<IInterfaceComponent>("interface", part),
                Layout.Component<IOfflineComponent>("offline", "KLT"), Layout.Component<IOnlineComponent>("online", online),
                Layout.Component<IStorageComponent>("storage", "Default File System"));
        }

        /// <summary>
        /// The form's thumbnail list view, found by field name.
        /// </summary>
        private static ListView View(Form form) { return Ui.Field<ListView>(form, "imageListView"); }

        private static int[] Shown(Form form)
        {
            // Identifiers of the shown images in item order, for comparing with Screen1 and
            // Screen2.
            return Enumerable.Range(0, View(form).Items.Count).Select(i => Ui.Shown(View(form), i).Identifier).ToArray();
        }

        private static string ScreenLabel(Form form)
        {
            // Single throws unless exactly one label starts with that text, so the test fails if
            // the form shows none or several.
            return form.Controls.OfType<Label>().Single(l => l.Text.StartsWith("Initial Screen")).Text;
        }

        /// <summary>Presses Search!, answering each box that opens; gives their texts, or null for none.</summary>
        private static string Search(Form form)
        {
            var boxes = new List<string>();
            var timers = new List<Timer>();
            Action<Form> answer = null;
            // Each answered box arms a fresh watcher before pressing OK, so a box that opens after
            // the first one is also answered. All watchers are disposed once Search! returns, and
            // the box texts are joined with newlines.
            answer = box => { boxes.Add(Ui.Text(box)); timers.Add(Ui.When("MessageBoxForm", answer)); Ui.Press(box, "OK"); };
            timers.Add(Ui.When("MessageBoxForm", answer));
            Ui.Press(form, "Search!");
            timers.ForEach(t => t.Dispose());
            return boxes.Count == 0 ? null : string.Join("\n", boxes);
        }

        [Theory, MemberData(nameof(Parts))]
        public void StartingScreensShowTheirFixedImages(string part, uint errors)
        {
            Profiles.Run(Benchmark(part, Online.Rocchio001), "BenchmarkForm", f =>
            {
                Assert.Equal(Screen1, Shown(f));
                Assert.Equal("Initial Screen 1", ScreenLabel(f));

                Ui.Press(f, "Proceed to next initial starting screen");
                Assert.Equal(Screen2, Shown(f));
                Assert.Equal("Initial Screen 2", ScreenLabel(f));
                // With nothing marked on the second screen, the search button stays disabled.
                Assert.False(Ui.Field<Button>(f, "searchButton").Enabled);
            }, "KLTForm");
        }

        [Theory, MemberData(nameof(Parts))]
        public void MarkedImagesGiveBetterImagesAndACheckpoint(string part, uint errors)
        {
            Profiles.Run(Benchmark(part, Online.Rocchio001), "BenchmarkForm", f =>
            {
                var view = View(f);
                // Indexes of the shown images whose single category is Red. The test needs at
                // least one of them on screen 1.
                var red = Enumerable.Range(0, 15).Where(i => Ui.Shown(view, i).Categories.Single().Name == "Red").ToList();
                Assert.NotEmpty(red);
                foreach (int i in red) Ui.Mark(view, i, true);
                Assert.True(Ui.Field<Button>(f, "searchButton").Enabled);

                // The first search reports a checkpoint at iteration 1, still shows 15 images and
                // puts a red image first.
                string checkpoint = Search(f);
                Assert.StartsWith("Checkpoint", checkpoint);
                Assert.Contains("Iteration = 1", checkpoint);
                Assert.Equal(15, view.Items.Count);
                Assert.Equal("Red", Ui.Shown(view, 0).Categories.Single().Name);

                // Labelling every unlabeled image negative gives all 15 a non-zero relevance, and
                // the next search opens no box.
                Ui.Field<ContextMenuStrip>(f, "m_contextMenu").Items.Cast<ToolStripItem>().Single(i => i.Text == "Set all unlabeled images to negative").PerformClick();
                Assert.All(Enumerable.Range(0, 15), i => Assert.NotEqual(0f, Ui.Shown(view, i).Relevance));
                Assert.Null(Search(f));
            }, "KLTForm");
        }

        [Fact]
        public void EveryRowFitsTheListAndTheLastRowCanBeMarked()
        {
            Profiles.Run(Benchmark("BenchmarkClubs", Online.Rocchio001), "BenchmarkForm", f =>
            {
                var view = View(f);
                // Each item, taken as a 96 by 116 rectangle at its position, must lie inside the
                // list's client area, so the last item at index 14 can be reached and marked to
                // relevance 1.
                Assert.All(Enumerable.Range(0, 15), i => Assert.True(view.ClientRectangle.Contains(
                    new System.Drawing.Rectangle(view.Items[i].Position, new System.Drawing.Size(96, 116)))));
                Ui.Mark(view, 14, true);
                Assert.Equal(1f, Ui.Shown(view, 14).Relevance);
            }, "KLTForm");
        }

        [Fact]
        public void ClubsKeepsItsImagesAfterAFailedSearch()
        {
            Profiles.Run(Benchmark("BenchmarkClubs", Online.Rocchio001), "BenchmarkForm", f =>
            {
                var view = View(f);
                // A search with only negative marks must report a failure and leave screen 1 as it
                // was.
                Ui.Field<ContextMenuStrip>(f, "m_contextMenu").Items.Cast<ToolStripItem>().Single(i => i.Text == "Set all unlabeled images to negative").PerformClick();
                Assert.StartsWith("Search failed", Search(f));
                Assert.Equal(Screen1, Shown(f));

                int red = Enumerable.Range(0, 15).First(i => Ui.Shown(view, i).Categories.Single().Name == "Red");
                // Marking the same red image twice still leaves a search that opens no box and
                // shows a red image first.
                Ui.Mark(view, red, true);
                Ui.Mark(view, red, true);
                Assert.Null(Search(f));
                Assert.Equal("Red", Ui.Shown(view, 0).Categories.Single().Name);
            }, "KLTForm");
        }

        [Fact]
        public void SpadesMixesSynthesizedImagesOf014BetweenCheckpoints()
        {
            Profiles.Run(Benchmark("BenchmarkSpades", Online.Rocchio014), "BenchmarkForm", f =>
            {
                var view = View(f);
                // The first three images are marked and searched. Any of them left at relevance 0
                // afterwards is marked again, so the second search opens no box.
                for (int i = 0; i < 3; i++) Ui.Mark(view, i, true);
                Search(f);
                for (int i = 0; i < 3; i++)
                    if (Ui.Shown(view, i).Relevance == 0) Ui.Mark(view, i, true);
                Assert.Null(Search(f));

                int[] shown = Shown(f);
                Assert.Equal(15, shown.Length);
                // Negative identifiers are the synthesized images, and between 1 and 3 of them
                // must appear among the 15 shown.
                Assert.InRange(shown.Count(id => id < 0), 1, 3);
            }, "KLTForm");
        }

        [Theory, MemberData(nameof(Parts))]
        public void SmallCollectionGivesAnEmptyStartingScreen(string part, uint errors)
        {
            // With the collection from Profiles.Create, BenchmarkForm shows no images on its
            // starting screen.
            Profiles.Run(Profiles.Create(part, Online.Rocchio001), "BenchmarkForm", f => Assert.Empty(Shown(f)));
        }

        [Theory, MemberData(nameof(Parts))]
        public void ReportsTheErrorsItChecks(string part, uint errors)
        {
            var component = Layout.Component<IInterfaceComponent>("interface", part);
            var online = new Online(Online.Rocchio001);
            // Before Initialize, Run and Terminate both return the base code. A null storage gives
            // the base plus 2, a full call succeeds, a second full call gives the base plus 1, and
            // then Terminate succeeds.
            Assert.Equal(errors, component.Run().Code);
            Assert.Equal(errors, component.Terminate().Code);
            Assert.Equal(errors + 2, component.Initialize(null, online.Offline.Component, online.Component).Code);
            Assert.Equal(0u, component.Initialize(online.Offline.Storage, online.Offline.Component, online.Component).Code);
            Assert.Equal(errors + 1, component.Initialize(online.Offline.Storage, online.Offline.Component, online.Component).Code);
            Assert.Equal(0u, component.Terminate().Code);
        }
    }
}
