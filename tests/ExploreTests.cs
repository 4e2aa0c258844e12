/*
 * xUnit tests of the Explore_ISPA2009 interface part, each run in a profile with ExploreForm open
 * and its thumbnail list view passed in. They check the six random images and how marking and the
 * circular view set the explore data stored in UserData under ExploreGuid. They also cover the
 * informative and best lists after Search!, the image-info menu, the simulation's result files and
 * the part's error codes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static TaldeRo.RelevanceFeedback.Profile;

namespace TaldeRo.RelevanceFeedback.Tests
{
    /// <summary>The interface part "Explore_ISPA2009" (006) in a whole profile.</summary>
    public class ExploreTests
    {
        /// <summary>
        /// Key under which the part stores its data in each Representation's UserData.
        /// </summary>
        private static readonly Guid ExploreGuid = new Guid("{3539F0E9-5D13-4692-AC20-F7B65E5029A2}");

        private static void Run(Action<Form, ListView> inForm, Profile profile = null)
        {
            // Without a profile argument, a fresh one is created with the Rocchio001 online
            // component.
            Profiles.Run(profile ?? Profiles.Create("Explore_ISPA2009", Online.Rocchio001), "ExploreForm", f => inForm(f, Ui.Field<ListView>(f, "thumbnailListView")));
        }

        private static int Range(Representation r)
        {
            object data = r.UserData[ExploreGuid];
            // The data's type is not referenced here, so its Range property is read through
            // reflection.
            return (int)data.GetType().GetProperty("Range").GetValue(data);
        }

        /// <summary>A key as the circular view's keyboard filter sees it.</summary>
        private static void Key(Form circular, Keys key)
        {
            // 0x100 is WM_KEYDOWN. Handing it straight to the form's m_keyboardHelper filter acts
            // as a keypress without real input.
            var message = Message.Create(circular.Handle, 0x100, (IntPtr)(int)key, IntPtr.Zero);
            Ui.Field<IMessageFilter>(circular, "m_keyboardHelper").PreFilterMessage(ref message);
        }

        [Fact]
        public void ShowsRandomImagesAndStartsOver()
        {
            Run((f, view) =>
            {
                Assert.Equal(6, view.Items.Count);
                Ui.Mark(view, 0, true);
                // New Session replaces the images and clears every mark, so the search button is
                // disabled again.
                Ui.Press(f, "New Session");
                Assert.Equal(6, view.Items.Count);
                Assert.All(Enumerable.Range(0, 6), i => Assert.Equal(0f, Ui.Shown(view, i).Relevance));
                Assert.False(Ui.Field<Button>(f, "searchButton").Enabled);
            });
        }

        [Fact]
        public void MarkingBuildsTheExploreData()
        {
            Run((f, view) =>
            {
                var r = Ui.Shown(view, 0);
                // An image carries no explore data until it is marked. A negative mark sets
                // relevance -1 and range 0 and enables search.
                Assert.Null(r.UserData[ExploreGuid]);
                Ui.Mark(view, 0, false);
                Assert.Equal(-1f, r.Relevance);
                Assert.Equal(0, Range(r));
                Assert.True(Ui.Field<Button>(f, "searchButton").Enabled);
            });
        }

        [Fact]
        public void CircularViewChangesTheRangeAndEnterMarksTheImage()
        {
            Run((f, view) =>
            {
                var r = Ui.Shown(view, 0);
                int[] ranges = new int[3];
                bool pictured = false;
                // The watcher acts once the double-click opens the circular view.
                using (Ui.When("CircularForm", c =>
                {
                    pictured = c.BackgroundImage != null;
                    Key(c, Keys.Add); ranges[0] = Range(r);
                    Key(c, Keys.Add); ranges[1] = Range(r);
                    Key(c, Keys.Subtract); ranges[2] = Range(r);
                    Key(c, Keys.Add);
                    Key(c, Keys.Enter);
                }))
                    Ui.DoubleClick(view, 0);
                Assert.True(pictured);
                // The first Add sets range 4, a second Add leaves it at 4, and Subtract returns it
                // to 0. After one more Add, Enter marks the image relevant with range 4.
                Assert.Equal(new[] { 4, 4, 0 }, ranges);
                Assert.Equal(1f, r.Relevance);
                Assert.Equal(4, Range(r));

                // Subtract followed by Escape leaves the stored range at 4.
                using (Ui.When("CircularForm", c => { Key(c, Keys.Subtract); Key(c, Keys.Escape); }))
                    Ui.DoubleClick(view, 0);
                Assert.Equal(4, Range(r));
            });
        }

        [Fact]
        public void SearchFillsTheInformativeAndBestLists()
        {
            Run((f, view) =>
            {
                var marked = Ui.Shown(view, 0);
                Ui.Mark(view, 0, true);
                Ui.Press(f, "Search!");
                var informative = Ui.Field<System.Collections.Generic.List<Representation>>(f, "m_informativeList");
                var best = Ui.Field<System.Collections.Generic.List<Representation>>(f, "m_bestList");
                // After one search, the informative list holds six distinct images and is what the
                // view shows, while the best list holds only the marked image.
                Assert.Equal(6, informative.Select(x => x.Identifier).Distinct().Count());
                Assert.Equal(new[] { marked }, best);
                Assert.Equal(informative, Enumerable.Range(0, view.Items.Count).Select(i => Ui.Shown(view, i)));

                // Clicking the best box switches the view to the best list; clicking the
                // informative box later switches it back.
                Ui.Call(f, "bestBox_MouseClick", null, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
                Assert.Equal(best, Enumerable.Range(0, view.Items.Count).Select(i => Ui.Shown(view, i)));

                // Exploring a marked image after a Search and leaving with Esc keeps the next Search
                // working.
                Ui.Call(f, "informativeBox_MouseClick", null, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
                int index = Enumerable.Range(0, view.Items.Count).First(i => Ui.Shown(view, i) == marked);
                using (Ui.When("CircularForm", c => Key(c, Keys.Escape)))
                    Ui.DoubleClick(view, index);
                // An image that Search added at random keeps its mark through the next Search.
                var random = Ui.Shown(view, index == 0 ? 1 : 0);
                Ui.Mark(view, index == 0 ? 1 : 0, true);
                Ui.Press(f, "Search!");
                Assert.Equal(6, informative.Select(x => x.Identifier).Distinct().Count());
                Assert.Equal(1f, informative.Single(x => x.Identifier == random.Identifier).Relevance);
            });
        }

        [Fact]
        public void ImageInfoShowsTheImageAndIsOffAwayFromImages()
        {
            Run((f, view) =>
            {
                var menu = Ui.Field<ContextMenuStrip>(f, "m_contextMenu");
                var info = menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Image info");
                Ui.Call(f, "ThumbnailContextMenu", null, 1, 1);
                Assert.False(info.Enabled);
                menu.Close();

                var r = Ui.Shown(view, 0);
                Ui.Call(f, "ThumbnailContextMenu", r, 1, 1);
                Assert.True(info.Enabled);
                string text = null;
                using (Ui.When("MessageBoxForm", box => { text = Ui.Text(box); Ui.Press(box, "OK"); }))
                    info.PerformClick();
                menu.Close();
                Assert.StartsWith("Image info", text);
                Assert.Contains("identifier = " + r.Identifier, text);
                Assert.Contains("category = " + r.Categories.Single().Name, text);
            });
        }

        [Fact]
        public void SimulateSavesPrecisionAndRecallFiles()
        {
            var profile = Profiles.Create("Explore_ISPA2009", Online.Rocchio001);
            Run((f, view) =>
            {
                Ui.Mark(view, 0, true);
                Ui.Press(f, "Search!");
                using (Ui.When("SimulateForm", s =>
                {
                    // Sets one test of two iterations with both Rocchio and Explore checked.
                    Ui.Field<NumericUpDown>(s, "testUpDown").Value = 1;
                    Ui.Field<NumericUpDown>(s, "iterationUpDown").Value = 2;
                    Ui.Field<CheckBox>(s, "rocchioCheckBox").Checked = true;
                    Ui.Field<CheckBox>(s, "exploreCheckBox").Checked = true;
                    Ui.Press(s, "Simulate");
                }))
                    Ui.Press(f, "Simulate");

                // The simulation leaves a new session: a mark and Search work on it.
                int index = Enumerable.Range(0, view.Items.Count).First(i => Ui.Shown(view, i).Relevance == 0);
                var marked = Ui.Shown(view, index);
                Ui.Mark(view, index, true);
                Ui.Press(f, "Search!");
                Assert.Equal(6, Ui.Field<System.Collections.Generic.List<Representation>>(f, "m_informativeList").Select(x => x.Identifier).Distinct().Count());
                Assert.Equal(new[] { marked }, Ui.Field<System.Collections.Generic.List<Representation>>(f, "m_bestList"));
            }, profile);
            // The run leaves two result folders, each with a file per category plus average.txt.
            // The ordinal sort places names starting with capitals before average.txt.
            var folders = Directory.GetDirectories(Path.Combine(profile.Location, "db", "results"));
            Assert.Equal(2, folders.Length);
            Assert.All(folders, folder => Assert.Equal(new[] { "Blue.txt", "Red.txt", "Stripes.txt", "average.txt" },
                Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal)));
        }

        [Fact]
        public void ReportsTheErrorsItChecks()
        {
            var component = Layout.Component<IInterfaceComponent>("interface", "Explore_ISPA2009");
            var online = new Online(Online.Rocchio001);
            // The codes are 2100 before Initialize, 2102 for a null online component, 0 on success
            // and 2101 when already initialized.
            Assert.Equal(2100u, component.Run().Code);
            Assert.Equal(2102u, component.Initialize(online.Offline.Storage, online.Offline.Component, null).Code);
            Assert.Equal(0u, component.Initialize(online.Offline.Storage, online.Offline.Component, online.Component).Code);
            Assert.Equal(2101u, component.Initialize(online.Offline.Storage, online.Offline.Component, online.Component).Code);
        }
    }
}
