/*
 * xUnit tests of the profile layer. The profile form must list the components found in each bin
 * folder, and CreateProfile must refuse an empty name or a name whose folder already exists,
 * handing back a null profile.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static TaldeRo.RelevanceFeedback.Profile;

namespace TaldeRo.RelevanceFeedback.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Items of the named ListBox on the form, read through its field.
        /// </summary>
        private static object[] Listed(ProfileForm form, string list)
        {
            return Ui.Field<ListBox>(form, list).Items.Cast<object>().ToArray();
        }

        [Fact]
        public void ProfileFormListsTheComponentsOfEachFolder()
        {
            // Switches to the bin folder first, so the form finds the component folders when it is
            // created.
            Layout.EnterBin();
            using (var form = new ProfileForm())
            {
                var storage = Listed(form, "storageList").OfType<IStorageComponent>().Single(c => c.ToString() == "Default File System");
                Assert.Equal(Path.Combine(Layout.Bin, "storage", "FileSystem.dll"), storage.Assembly.Location);
                Assert.Contains("MPEG-7", Listed(form, "offlineList").Select(c => c.ToString()));
                // Both Rocchio online components must be listed. They are compared by Guid in
                // sorted order, so list order does not matter.
                Assert.Equal(new[] { Online.Rocchio001, Online.Rocchio014 }.OrderBy(g => g),
                    Listed(form, "onlineList").OfType<IOnlineComponent>().Where(c => c.ToString() == "Rocchio").Select(c => c.Guid).OrderBy(g => g));
            }
        }

        [Fact]
        public void CreateProfileRejectsEmptyAndExistingNames()
        {
            string dir = Layout.TempDir();
            var storage = Layout.Component<IStorageComponent>("storage", "Default File System");
            Profile profile;

            Assert.Equal(ProfileError.EmptyProfileName, CreateProfile(dir, "", null, null, null, storage, out profile).Code);
            Assert.Null(profile);
            Directory.CreateDirectory(Path.Combine(dir, "taken"));
            Assert.Equal(ProfileError.ProfileNameAlreadyExists, CreateProfile(dir, "taken", null, null, null, storage, out profile).Code);
            Assert.Null(profile);
        }
    }
}
