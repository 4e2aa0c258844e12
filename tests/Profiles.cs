using System;
using System.Windows.Forms;
using Xunit;
using static TaldeRo.RelevanceFeedback.Profile;

namespace TaldeRo.RelevanceFeedback.Tests
{
    /// <summary>Whole profiles of the built components, run as ProfileForm runs them.</summary>
    static class Profiles
    {
        public static Profile Create(string interfaceName, Guid online, string offline = "MPEG-7")
        {
            Profile profile;
            Assert.Equal(0u, CreateProfile(Layout.TempDir(), "profile",
                Layout.Component<IInterfaceComponent>("interface", interfaceName),
                Layout.Component<IOfflineComponent>("offline", offline),
                Layout.Component<IOnlineComponent>("online", online),
                Layout.Component<IStorageComponent>("storage", "Default File System"), out profile).Code);
            return profile;
        }

        /// <summary>
        /// Runs the profile: a first run builds the database from a new collection through the
        /// settings dialog; inForm gets the interface's form, which is closed after it.
        /// </summary>
        public static void Run(Profile profile, string form, Action<Form> inForm, string settings = "MForm")
        {
            using (Ui.When(settings, f => Ui.ChooseFolder(f, Collection.Make())))
            using (Ui.When(form, f => { try { inForm(f); } finally { f.Close(); } }))
                Assert.Equal(0u, RunProfile(profile).Code);
            Ui.Check();
        }
    }
}
