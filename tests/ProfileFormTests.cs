/*
 * Runs ProfileForm from bin/ as a user would. It creates a profile from chosen interface, offline
 * and online parts, loads it again, removes it, and refuses a name that is already taken. The
 * form's dialogs are answered by Ui.When handlers keyed by form type, and nested handlers cover a
 * dialog that opens from inside another. Profiles are made under bin/profiles with a unique test-
 * name, so only the folders made by these tests are affected.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static TaldeRo.RelevanceFeedback.Profile;

namespace TaldeRo.RelevanceFeedback.Tests
{
    /// <summary>ProfileForm's own jobs through its buttons and dialogs, from bin/.</summary>
    public class ProfileFormTests
    {
        private static ListBox List(ProfileForm form, string name) { return Ui.Field<ListBox>(form, name); }

        private static void Choose(ListBox list, Func<object, bool> which)
        {
            // FindIndex gives -1 when nothing matches, and that index leaves the list with no
            // selection.
            list.SelectedIndex = list.Items.Cast<object>().ToList().FindIndex(c => which(c));
        }

        /// <summary>Enter in the load or remove menu, which presses the shared load/remove button.</summary>
        private static void PressEnter(ProfileForm form)
        {
            form.AcceptButton.PerformClick();
        }

        [Fact]
        public void NewProfileRunsIsListedLoadsAgainAndIsRemoved()
        {
            // The form is used from bin/, so the current directory is set there first.
            Layout.EnterBin();
            string name = "test-" + Guid.NewGuid().ToString("N");
            using (var form = new ProfileForm())
            {
                form.Show();
                Ui.Field<Button>(form, "newProfileButton").PerformClick();
                Choose(List(form, "interfaceList"), c => c.ToString() == "Standard");
                Choose(List(form, "offlineList"), c => c.ToString() == "MPEG-7");
                Choose(List(form, "onlineList"), c => ((IOnlineComponent)c).Guid == Online.Rocchio001);
                bool shown = false;
                // Creating chains three dialogs: the profile name, the MPEG-7 settings pointed at
                // a new collection, and the Standard form, which is closed at once.
                using (Ui.When("ProfileNameForm", f => { Ui.Field<TextBox>(f, "nameBox").Text = name; Ui.Press(f, "OK"); }))
                using (Ui.When("MForm", f => Ui.ChooseFolder(f, Collection.Make())))
                using (Ui.When("StandardForm", f => { shown = true; f.Close(); }))
                    Ui.Field<Button>(form, "createButton").PerformClick();
                Ui.Check();
                Assert.True(shown);
                string folder = Path.Combine(Layout.Bin, "profiles", name);
                // The feature file inside the new profile shows that the database was written.
                Assert.True(File.Exists(Path.Combine(folder, "db", "features", "mpeg7.dat")));

                Ui.Field<Button>(form, "loadProfileButton").PerformClick();
                Choose(List(form, "profileList"), p => p.ToString() == name);
                bool rebuilt = false;
                shown = false;
                // Loading the same profile must open the Standard form without the MForm dialog,
                // because the stored database is reused.
                using (Ui.When("MForm", f => { rebuilt = true; f.Close(); }))
                using (Ui.When("StandardForm", f => { shown = true; f.Close(); }))
                    PressEnter(form);
                Ui.Check();
                Assert.True(shown);
                Assert.False(rebuilt);

                Ui.Field<Button>(form, "removeProfileButton").PerformClick();
                Choose(List(form, "profileList"), p => p.ToString() == name);
                // Removal asks for confirmation. Yes deletes the folder and drops the name from
                // the list.
                using (Ui.When("MessageBoxForm", f => Ui.Press(f, "Yes")))
                    PressEnter(form);
                Ui.Check();
                Assert.False(Directory.Exists(folder));
                Assert.DoesNotContain(name, List(form, "profileList").Items.Cast<object>().Select(p => p.ToString()));
            }
        }

        [Fact]
        public void EmptyOrExistingNameLetsTheUserTryAgain()
        {
            Layout.EnterBin();
            string name = "test-" + Guid.NewGuid().ToString("N");
            // The folder is created first, so the name the test types is already taken.
            Directory.CreateDirectory(Path.Combine(Layout.Bin, "profiles", name));
            using (var form = new ProfileForm())
            {
                form.Show();
                Ui.Field<Button>(form, "newProfileButton").PerformClick();
                bool emptyRefused = false, askedAgain = false;
                string error = null;
                using (Ui.When("ProfileNameForm", f =>
                {
                    // The name dialog opens with an empty box, and its OK button must start
                    // disabled.
                    emptyRefused = !Ui.Field<Button>(f, "nameButton").Enabled;
                    Ui.Field<TextBox>(f, "nameBox").Text = name;
                    // The handler for the error box is set only after the name is typed. Before
                    // pressing OK, that handler sets one for the second name dialog, which matches
                    // the order in which the dialogs appear.
                    Ui.When("MessageBoxForm", box =>
                    {
                        error = Ui.Text(box);
                        Ui.When("ProfileNameForm", again => { askedAgain = true; again.Close(); });
                        Ui.Press(box, "OK");
                    });
                    Ui.Press(f, "OK");
                }))
                    Ui.Field<Button>(form, "createButton").PerformClick();
                Ui.Check();
                Assert.True(emptyRefused);
                Assert.StartsWith("Create failed", error);
                Assert.Contains("Could not create profile", error);
                Assert.True(askedAgain);
            }
            // Only the folder made by this test is removed. Creation failed, so the folder is
            // still empty.
            Directory.Delete(Path.Combine(Layout.Bin, "profiles", name));
        }
    }
}
