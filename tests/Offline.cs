using System;
using System.Windows.Forms;
using Xunit;
using static TaldeRo.RelevanceFeedback.Profile;

namespace TaldeRo.RelevanceFeedback.Tests
{
    /// <summary>An offline part on FileSystem storage in a profile folder, as RunProfile joins them.</summary>
    class Offline
    {
        public readonly string ProfileDir;
        public readonly IStorageComponent Storage = Layout.Component<IStorageComponent>("storage", "Default File System");
        public readonly IOfflineComponent Component;

        /// <summary>New components; on the given profile folder for a later run.</summary>
        public Offline(string name, string profileDir = null)
        {
            ProfileDir = profileDir ?? Layout.TempDir();
            Component = Layout.Component<IOfflineComponent>("offline", name);
            Assert.Equal(0u, Storage.Initialize(ProfileDir).Code);
        }

        /// <summary>First run: the settings dialog gets the collection and the database is built.</summary>
        public IError Build(string settingsForm, string collection, Action<Form> choose = null)
        {
            using (Ui.When(settingsForm, form => { if (choose != null) choose(form); Ui.ChooseFolder(form, collection); }))
            {
                IError error = Component.Initialize(Storage);
                Ui.Check();
                return error;
            }
        }

        public float[] Features(int id)
        {
            float[] features;
            Assert.Equal(0u, Component.GetImageFeatures(id, out features).Code);
            return features;
        }
    }
}
