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
    /// forms in this process on an STA thread, with the dialogs they open answered as a user would.
    /// </summary>
    public class StartAndWizardTests
    {
        static StartAndWizardTests()
        {
            // As the Eula dialog's "I accept" does; the licence itself stays unregistered.
            License.SignEula();
        }

        #region Helpers

        private static int Run(out string output, params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + typeof(PanelWizard).Assembly.Location + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        private static bool Documented(string outputDirectory, string table)
        {
            return Directory.GetFiles(outputDirectory, "table_public." + table + ".htm", SearchOption.AllDirectories).Length > 0;
        }

        /// <summary>
        /// Runs the action on an STA thread, as Main gives the wizard.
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

        private static void Click(Form form, string text)
        {
            ((Button)Find(form, c => c is Button && c.Text.Replace("&", "") == text)).PerformClick();
        }

        /// <summary>
        /// Once a dialog that the code under test shows is open, runs the action on it.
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

        /// <summary>
        /// The wizard open on a PostgreSQL database (Connections I) and an output folder, with no
        /// project file and no browser opened at the end.
        /// </summary>
        private static PanelWizard NewWizard(string connectionString, string outputDirectory)
        {
            PanelWizard wizard = new PanelWizard(new string[0]);
            wizard.Show();
            wizard.optionalSettings2.ConfigFile = "";
            wizard.optionalSettings2.OutputPath = outputDirectory;
            Field<CheckBox>(wizard.optionalSettings1, "viewChmOnCompletion").Checked = false;
            wizard.connectionStringsControl1.PostgresqlConnectionStrings = connectionString;
            return wizard;
        }

        /// <summary>
        /// Clicks Go, says No to downloading the help compiler (there is none here), and waits
        /// for the run to finish.
        /// </summary>
        private static void Go(PanelWizard wizard)
        {
            Button go = Field<Button>(wizard, "go");
            WhenShown(f => f.GetType().Name == "MessageBoxForm", f => Click(f, "No"));
            go.PerformClick();
            DateTime until = DateTime.Now.AddMinutes(3);
            while (!go.Enabled && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Application.DoEvents();
        }

        private static string Progress(PanelWizard wizard)
        {
            return Field<RichTextBox>(wizard.progressControl, "progress").Text;
        }

        #endregion

        [Fact]
        public void Help_PrintsUsageAndExits1()
        {
            string output;
            Assert.Equal(1, Run(out output, "/?"));
            Assert.Contains("/PG", output);
            // Alone, the other help switches print it too rather than open the wizard.
            Assert.Equal(1, Run(out output, "-help"));
            Assert.Contains("/PG", output);
        }

        [Fact]
        public void SwitchWithoutValue_Exits1()
        {
            string output;
            Assert.Equal(1, Run(out output, "/q", "1", "/o"));
        }

        [Fact]
        public void CommandLine_DocumentsPostgreSqlDatabase()
        {
            string cs = TestDatabases.CreatePgDatabase("sqlspec_gui_cli", "CREATE TABLE customer (id int PRIMARY KEY)");
            string dir = TestDatabases.NewDirectory("sqlspec_gui_cli");
            string output;
            Assert.Equal(0, Run(out output, "/PG", cs, "/o", dir, "/PGDUMP", "pg_dump"));
            Assert.True(Documented(dir, "customer"), output);
        }

        [Fact]
        public void Wizard_OutlivesSqlClientPoolPruning()
        {
            // Four minutes after start the pool pruning timer of the SqlClient that the SMO probe
            // loads starts SqlClient's event source; had that failed, the wizard would have died.
            Type events = typeof(Microsoft.Data.SqlClient.SqlConnection).Assembly.GetType("Microsoft.Data.SqlClient.SqlClientEventSource");
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(events.TypeHandle);
        }

        [Fact]
        public void Wizard_OpensWithSevenPages_ChooseObjectsListsTheTables_AndGoLeavesOutOneMovedOut()
        {
            string cs = TestDatabases.CreatePgDatabase("sqlspec_gui_objects",
                "CREATE TABLE customer (id int PRIMARY KEY)", "CREATE TABLE orders (id int PRIMARY KEY)");
            string dir = TestDatabases.NewDirectory("sqlspec_gui_objects");
            OnSta(() =>
            {
                using (PanelWizard wizard = NewWizard(cs, dir))
                {
                    Assert.Equal(7, Field<Panel>(wizard, "panel").Controls.Count);
                    // Connections II and III: delimiter boxes and "..." buttons inside their groups
                    foreach (Control page in new Control[] { wizard.connectionStringsControl2, wizard.connectionStringsControl3 })
                        foreach (Control group in page.Controls)
                            foreach (Control c in group.Controls)
                                Assert.True(c.Right <= group.ClientSize.Width, group.Text + ": " + c.Text);
                    string[] listed = null;
                    WhenShown(f => f is MultiSelect, f =>
                    {
                        ListBox left = (ListBox)f.Controls["left"];
                        listed = left.Items.Cast<object>().Select(o => o.ToString()).ToArray();
                        left.SelectedItem = left.Items.Cast<object>().First(o => o.ToString().EndsWith(".orders"));
                        Click(f, ">");
                        Click(f, "OK");
                    });
                    ShowPage(wizard, "objects_LinkClicked");
                    Field<Button>(wizard.objectsControl, "excludeObjects").PerformClick();
                    Assert.Contains(listed, o => o.EndsWith(".customer"));

                    Go(wizard);
                    Assert.True(Documented(dir, "customer"), Progress(wizard));
                    Assert.False(Documented(dir, "orders"));
                }
            });
        }

        [Fact]
        public void BatchFile_RunsAgainFromTheCommandLine()
        {
            string cs = TestDatabases.CreatePgDatabase("sqlspec_gui_batch", "CREATE TABLE invoice (id int PRIMARY KEY)");
            string dir = TestDatabases.NewDirectory("sqlspec_gui_batch");
            string ssproj = Path.Combine(dir, "invoice.ssproj");
            OnSta(() =>
            {
                using (PanelWizard wizard = NewWizard(cs, Path.Combine(dir, "output")))
                {
                    WhenShown(f => f.Text == "Save SqlSpec .ssproj file", f =>
                    {
                        Find(f, c => c is ComboBox && c.Text == "").Text = ssproj;
                        Click(f, "Save");
                    });
                    // the connection string holds a password: go on without an encryption key
                    WhenShown(f => f.Text == "Please enter encryption key", f => Click(f, "No"));
                    ShowPage(wizard, "options_LinkClicked");
                    Field<Button>(wizard.optionalSettings1, "generateBatchFile").PerformClick();
                    Assert.True(File.Exists(ssproj + ".bat"), Progress(wizard));
                }
            });

            Assert.Contains("/d \"" + ssproj + "\"", File.ReadAllText(ssproj + ".bat"));
            string output;
            Assert.Equal(0, Run(out output, "/d", ssproj));
            Assert.True(Documented(Path.Combine(dir, "output"), "invoice"), output);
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
                    ek.Controls["key"].Text = "not-a-license-key";
                    ((Button)ek.Controls["ok"]).PerformClick();
                    Assert.NotEqual(DialogResult.OK, ek.DialogResult);
                    Assert.NotEqual("", ek.Controls["message"].Text);
                    Assert.NotEqual(LicenseState.Valid, License.ReadLicense());
                }
            });
        }
    }
}
