using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback.Tests
{
    /// <summary>Answers the modal dialogs that a call opens, the way a person would.</summary>
    static class Ui
    {
        /// <summary>Once a visible form of the given class opens on this thread, answer gets it.</summary>
        public static Timer When(string formClass, Action<Form> answer)
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == formClass && f.Visible);
                if (form == null) return;
                timer.Stop();
                timer.Dispose();
                answer(form);
            };
            timer.Start();
            return timer;
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>In a settings dialog (MForm, ...): picks the folder as Browse would, then OK.</summary>
        public static void ChooseFolder(Form settings, string folder)
        {
            Field<FolderBrowserDialog>(settings, "browseDialog").SelectedPath = folder;
            Field<TextBox>(settings, "browseBox").Text = folder;
            var ok = Field<Button>(settings, "okButton");
            ok.Enabled = true;
            ok.PerformClick();
        }
    }
}
