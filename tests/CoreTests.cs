using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static TaldeRo.RelevanceFeedback.Profile;

namespace TaldeRo.RelevanceFeedback.Tests
{
    public class CoreTests
    {
        [Fact]
        public void ProfileFormLoadsFileSystemFromStorageFolder()
        {
            Layout.EnterBin();
            using (var form = new ProfileForm())
            {
                var list = (ListBox)typeof(ProfileForm).GetField("storageList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                var storage = list.Items.OfType<IStorageComponent>().Single(c => c.ToString() == "Default File System");
                Assert.NotNull(form.Icon);
                Assert.Equal(Path.Combine(Layout.Bin, "storage", "FileSystem.dll"), storage.Assembly.Location);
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
