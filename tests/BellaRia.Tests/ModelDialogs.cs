using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BellaRia.Tests
{
    /// <summary>
    /// Opens and drives the modal dialogs of the AI model database from the test thread: a click
    /// that opens a modal dialog is posted to the UI thread, the dialog is then found among the
    /// open forms and driven on the UI thread.
    /// </summary>
    static class ModelDialogs
    {
        public static Control Find(Control parent, string name) { return parent.Controls.Find(name, true).Single(); }

        /// <summary>Clicks a button that opens a modal dialog and returns the dialog (found by its class) once shown.</summary>
        public static Form Open(Control parent, string button, string formName)
        {
            App.Form.BeginInvoke((Action)(() => ((Button)Find(parent, button)).PerformClick()));
            Form f = null;
            if (!App.WaitFor(() => (f = Application.OpenForms.Cast<Form>().FirstOrDefault(o => o.GetType().Name == formName && o.Visible)) != null)) throw new TimeoutException(formName + " did not open");
            return f;
        }

        /// <summary>The AI model database dialog, opened from the main window's button.</summary>
        public static Form OpenAircraftDatabase() { return Open(App.Form, "buttonAcDb", "AircraftDatabase"); }

        /// <summary>Clicks a button whose handler shows a message box, and answers the box.</summary>
        public static string ClickAndAnswer(Control parent, string button, string answer)
        {
            App.Form.BeginInvoke((Action)(() => ((Button)Find(parent, button)).PerformClick()));
            return Answer(answer);
        }

        /// <summary>Waits for a message box and presses its button with the given text; returns the box's text.</summary>
        public static string Answer(string answer)
        {
            Form box = null;
            if (!App.WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible)) != null)) throw new TimeoutException("no message box; open: " + App.OpenWindows());
            return App.Ui(() =>
            {
                string text = box.Text + ": " + GetAllText(box);
                box.Controls.OfType<Button>().Single(b => b.Text.Replace("&", "") == answer).PerformClick();
                return text;
            });
        }

        public static string GetAllText(Form box)
        {
            var field = box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return field != null ? (string)field.GetValue(box) : "";
        }

        /// <summary>Closes a dialog with its close button.</summary>
        public static void Close(Form f, string button)
        {
            App.Ui(() => ((Button)Find(f, button)).PerformClick());
            if (!App.WaitFor(() => !f.Visible)) throw new TimeoutException(f.Name + " did not close");
        }

        /// <summary>Closes every dialog still open over the main window, the topmost first.</summary>
        public static void CloseDialogs()
        {
            foreach (var f in App.Ui(() => Application.OpenForms.Cast<Form>().Where(o => o.Visible && o.Modal).Reverse().ToArray()))
            {
                App.Ui(() => f.Close());
                App.WaitFor(() => !f.Visible);
            }
        }

        /// <summary>Calls a handler that the form wires to one of its controls.</summary>
        public static void Raise(object form, string handler, object sender, EventArgs e)
        {
            form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(form, new object[] { sender, e });
        }

        /// <summary>A mouse event at the centre of a grid cell.</summary>
        public static MouseEventArgs AtCell(DataGridView grid, MouseButtons button, int column, int row)
        {
            var r = grid.GetCellDisplayRectangle(column, row, false);
            return new MouseEventArgs(button, button == MouseButtons.Left ? 2 : 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0);
        }

        /// <summary>The liveries (titles) of the stand-in aircraft that the tests rely on.</summary>
        public static readonly string[] StandInLiveries =
        {
            "AI Airbus A320 Air France", "AI Airbus A320 British Airways", "AI Airbus A320 easyJet",
            "AI Boeing 737-800 KLM", "AI Boeing 737-800 Lufthansa", "AI Boeing 737-800 Ryanair",
            "AI Boeing 747-400F Lufthansa Cargo", "AI F-16 Falcon USAF", "AI Eurocopter EC135 ADAC",
        };

        /// <summary>The simulator aircraft stand-in folder stubs/sim/SimObjects of this checkout.</summary>
        public static string SimObjects
        {
            get
            {
                var dir = new DirectoryInfo(Path.GetDirectoryName(typeof(ModelDialogs).Assembly.Location));
                while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "stubs", "sim", "SimObjects"))) dir = dir.Parent;
                return Path.Combine(dir.FullName, "stubs", "sim", "SimObjects");
            }
        }

        /// <summary>
        /// The least of a simulator install that SimObjectFinder looks for: the install folder in
        /// the registry key it reads and FSX.cfg in the roaming application data folder, whose
        /// [Main] SimObjectPaths name the stand-in's aircraft folders.
        /// </summary>
        public static void SetUpSimulatorInstall()
        {
            App.Start();
            string install = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "sim");
            Directory.CreateDirectory(install);
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(@"SOFTWARE\Microsoft\Microsoft Games\Flight Simulator\10.0"))
                key.SetValue("SetupPath", install);
            string cfg = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "FSX", "FSX.cfg");
            Directory.CreateDirectory(Path.GetDirectoryName(cfg));
            File.WriteAllText(cfg, "[Main]\r\nSimObjectPaths.0=" + Path.Combine(SimObjects, "Airplanes") + "\r\nSimObjectPaths.1=" + Path.Combine(SimObjects, "Rotorcraft") + "\r\n");
        }
    }
}
