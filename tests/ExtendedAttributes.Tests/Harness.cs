using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ExtendedAttributesCSharp;
using Host;
using Xunit;

// The dialogs are modal windows on the test's own thread: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExtendedAttributes.Tests
{
    /// <summary>Drives the task as the host's part does, on the example's server.</summary>
    public static class Harness
    {
        /// <summary>The example's server, made by example/make-server.sh into build/server.</summary>
        public static readonly string Server = FindServer();

        private static string FindServer()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "example", "make-server.sh")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "build", "server");
        }

        public static ExtendedAttributesCSharp.ExtendedAttributes NewTask(string state = null)
        {
            var task = new ExtendedAttributesCSharp.ExtendedAttributes
            {
                Consumer = new TaskConsumer
                {
                    AssignedServer = Server,
                    ActiveData = new TaskData { Library = "STUDY", Member = "SURVEY" }
                }
            };
            Assert.True(task.Initialize());
            if (state != null)
                task.RestoreStateFromXml(state);
            return task;
        }

        /// <summary>Runs action on the next form shown above caller, from a timer of this thread.</summary>
        public static void OnNextForm(Action<Form> action, Form caller = null)
        {
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != caller && f.Visible);
                if (form == null)
                    return;
                timer.Stop();
                timer.Dispose();
                action(form);
            };
            timer.Start();
        }

        /// <summary>Closes the next dialog, such as a save dialog, unanswered.</summary>
        public static void Dismiss(Form caller = null)
        {
            OnNextForm(f => f.Close(), caller);
        }

        /// <summary>Shows the task's dialog, runs action in it and presses OK.</summary>
        public static ExtendedAttributesForm InDialog(ExtendedAttributesCSharp.ExtendedAttributes task, Action<ExtendedAttributesForm> action)
        {
            ExtendedAttributesForm dialog = null;
            OnNextForm(f =>
            {
                dialog = (ExtendedAttributesForm)f;
                action(dialog);
                Find<Button>(f, "btnOK").PerformClick();
            });
            task.Show(null);
            return dialog;
        }

        /// <summary>Presses a button of the dialog that opens a save dialog, and dismisses that.</summary>
        public static void ClickAndDismiss(Form form, string button)
        {
            Dismiss(form);
            Find<Button>(form, button).PerformClick();
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>GetSasCode as the host calls it, with its save dialog dismissed.</summary>
        public static string SasCode(ExtendedAttributesCSharp.ExtendedAttributes task)
        {
            Dismiss();
            return task.GetSasCode();
        }
    }
}
