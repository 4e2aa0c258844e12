using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace TaldeRo.RelevanceFeedback.Tests
{
    /// <summary>Answers the modal dialogs that a call opens, the way a person would.</summary>
    static class Ui
    {
        private static Exception failure;

        /// <summary>
        /// Once a visible form of the given class opens on this thread, answer gets it. What the
        /// answer throws closes the form and is thrown again by Check.
        /// </summary>
        public static Timer When(string formClass, Action<Form> answer)
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == formClass && f.Visible);
                if (form == null) return;
                timer.Stop();
                timer.Dispose();
                form.BeginInvoke((Action)(() =>
                {
                    try { answer(form); }
                    catch (Exception ex) { failure = failure ?? ex; form.Close(); }
                }));
            };
            timer.Start();
            return timer;
        }

        public static void Check()
        {
            var thrown = failure;
            failure = null;
            if (thrown != null) throw new Exception("failed in a dialog", thrown);
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static void Call(object owner, string method, params object[] arguments)
        {
            owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, arguments);
        }

        /// <summary>A message box's title and message (Mono's box draws its message itself).</summary>
        public static string Text(Form box)
        {
            return box.Text + ": " + string.Concat(box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box)));
        }

        public static void Press(Form form, string text)
        {
            form.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();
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

        /// <summary>A click on the "-" or "+" under a thumbnail of a ThumbnailListView.</summary>
        public static void Mark(ListView view, int index, bool relevant)
        {
            var position = view.Items[index].Position;
            Call(view, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, position.X + (relevant ? 86 : 10), position.Y + 106, 0));
        }

        public static void DoubleClick(ListView view, int index)
        {
            var position = view.Items[index].Position;
            Call(view, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, position.X + 40, position.Y + 40, 0));
        }

        public static Representation Shown(ListView view, int index)
        {
            return (Representation)view.Items[index].Tag;
        }
    }
}
