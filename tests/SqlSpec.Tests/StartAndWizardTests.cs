using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Syrenor.SqlSpec.Tests
{
    /// <summary>
    /// The program as a user starts it: SqlSpec.exe under mono for the command line, the wizard's
    /// forms in this process on an STA thread.
    /// </summary>
    public class StartAndWizardTests
    {
        static StartAndWizardTests()
        {
            // As the Eula dialog's "I accept" does; the licence itself stays unregistered.
            License.SignEula();
        }

        private static string Exe { get { return typeof(PanelWizard).Assembly.Location; } }

        private static int Run(out string output, params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        /// <summary>
        /// Runs the action on an STA thread with a message loop, as Application.Run gives the wizard.
        /// </summary>
        private static void OnSta(Action action)
        {
            Exception error = null;
            Thread t = new Thread(() => { try { action(); } catch (Exception x) { error = x; } });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            if (error != null)
                throw new Exception("On the STA thread", error);
        }

        private static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// Clicks one of the links on the wizard's left side.
        /// </summary>
        private static void ShowPage(PanelWizard wizard, string handler)
        {
            typeof(PanelWizard).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wizard, new object[] { null, null });
        }

        /// <summary>
        /// What the wizard's Progress page shows.
        /// </summary>
        private static string Progress(PanelWizard wizard)
        {
            return Field<RichTextBox>(wizard.progressControl, "progress").Text;
        }

        [Fact]
        public void Help_PrintsUsageAndExits1()
        {
            string output;
            Assert.Equal(1, Run(out output, "/?"));
            Assert.Contains("/PG", output);
        }

        [Fact]
        public void SwitchWithoutValue_Exits1()
        {
            string output;
            Assert.Equal(1, Run(out output, "/q", "1", "/o"));
        }

        [Fact]
        public void Wizard_OpensWithSevenPages()
        {
            OnSta(() =>
            {
                using (PanelWizard wizard = new PanelWizard(new string[0]))
                {
                    wizard.Show();
                    Application.DoEvents();
                    Panel panel = Field<Panel>(wizard, "panel");
                    Assert.Equal(7, panel.Controls.Count);
                    Assert.True(wizard.connectionStringsControl1.Visible);
                }
            });
        }

        /// <summary>
        /// Once a form of type T is open (a modal dialog that the code under test shows), runs
        /// the action on it.
        /// </summary>
        private static void WhenShown(Func<Form, bool> isIt, Action<Form> action)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += (s, e) =>
            {
                Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(isIt);
                if (f == null)
                    return;
                timer.Stop();
                action(f);
            };
            timer.Start();
        }

        private static Control Find(Control parent, Func<Control, bool> isIt)
        {
            foreach (Control c in parent.Controls)
            {
                if (isIt(c))
                    return c;
                Control found = Find(c, isIt);
                if (found != null)
                    return found;
            }
            return null;
        }

        [Fact]
        public void ChooseObjects_ListsTheTables_AndOneMovedOutIsExcluded()
        {
            string cs = TestDatabases.CreatePgDatabase("sqlspec_gui_objects",
                "CREATE TABLE customer (id int PRIMARY KEY)", "CREATE TABLE orders (id int PRIMARY KEY)");
            OnSta(() =>
            {
                using (PanelWizard wizard = new PanelWizard(new string[0]))
                {
                    wizard.Show();
                    wizard.connectionStringsControl1.PostgresqlConnectionStrings = cs;
                    string[] listed = null;
                    WhenShown(f => f is MultiSelect, f =>
                    {
                        ListBox left = (ListBox)f.Controls["left"];
                        listed = left.Items.Cast<object>().Select(o => o.ToString()).ToArray();
                        left.SelectedItem = left.Items.Cast<object>().First(o => o.ToString().EndsWith(".orders"));
                        ((Button)f.Controls["moveRight"]).PerformClick();
                        ((Button)f.Controls["ok"]).PerformClick();
                    });
                    ShowPage(wizard, "objects_LinkClicked");
                    Field<Button>(wizard.objectsControl, "excludeObjects").PerformClick();

                    Assert.Contains(listed, o => o.EndsWith(".customer"));
                    Assert.Equal("orders", Assert.Single(wizard.objectsControl.Excluded).name.Split('.').Last());
                }
            });
        }

        [Fact]
        public void BatchFile_RunsAgainFromTheCommandLine()
        {
            string cs = TestDatabases.CreatePgDatabase("sqlspec_gui_batch", "CREATE TABLE invoice (id int PRIMARY KEY)");
            string dir = Path.Combine(Path.GetTempPath(), "sqlspec_gui_batch");
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            string ssproj = Path.Combine(dir, "invoice.ssproj");
            OnSta(() =>
            {
                using (PanelWizard wizard = new PanelWizard(new string[0]))
                {
                    wizard.Show();
                    wizard.connectionStringsControl1.PostgresqlConnectionStrings = cs;
                    wizard.optionalSettings2.OutputPath = Path.Combine(dir, "output");
                    Field<TextBox>(wizard.optionalSettings1, "encryptionKey").Text = "";
                    WhenShown(f => f.Text == "Save SqlSpec .ssproj file", f =>
                    {
                        Find(f, c => c is ComboBox && c.Text == "").Text = ssproj;
                        ((Button)Find(f, c => c is Button && c.Text.Replace("&", "") == "Save")).PerformClick();
                    });
                    WhenShown(f => f.Text == "Please enter encryption key", f => ((Button)Find(f, c => c is Button && c.Text.Replace("&", "") == "No")).PerformClick());
                    ShowPage(wizard, "options_LinkClicked");
                    Field<Button>(wizard.optionalSettings1, "generateBatchFile").PerformClick();
                    Assert.True(File.Exists(ssproj + ".bat"), Progress(wizard));
                }
            });

            string bat = File.ReadAllText(ssproj + ".bat");
            Assert.Contains("/d \"" + ssproj + "\"", bat);
            string output;
            Assert.Equal(0, Run(out output, "/d", ssproj));
        }

        [Fact]
        public void EnterKey_RefusesWrongKey()
        {
            OnSta(() =>
            {
                using (EnterKey ek = new EnterKey())
                {
                    ek.Show();
                    ek.Controls["licensee"].Text = "someone@mail.example";
                    ek.Controls["key"].Text = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("nobody@mail.example2000-01-01"));
                    ((Button)ek.Controls["ok"]).PerformClick();
                    Assert.NotEqual(DialogResult.OK, ek.DialogResult);
                    Assert.NotEqual("", ek.Controls["message"].Text);
                    Assert.NotEqual(LicenseState.Valid, License.ReadLicense());
                }
            });
        }
    }
}
