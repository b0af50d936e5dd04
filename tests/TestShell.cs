/*
 * Hosts the example Shell for tests. Each instance gets a unique temp folder holding model.sqlite
 * and shows the shell with the module loaded. It offers helpers to seed rows, click commands, fill
 * in and press controls, and find ribbon groups. A WinForms timer keeps running while message
 * boxes are modal, so it closes each one with Answer and keeps its text in Messages. Dispose
 * closes the shell and removes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using LANNOLOR.Amelia.Example;
using Microsoft.Practices.CompositeUI;
using Mono.Data.Sqlite;
using NetTopologySuite.IO;

namespace LANNOLOR.Amelia.Tools.Tests
{
    /// <summary>
    /// The example shell on a new model database in a folder of its own, shown, with the module
    /// loaded; message boxes are answered and their texts kept.
    /// </summary>
    public sealed class TestShell : IDisposable
    {
        /// <summary>
        /// A WinForms timer ticks on the UI thread even inside a modal dialog's own message loop,
        /// which lets it close dialogs opened by the code under test; 30 ms is the poll interval.
        /// </summary>
        private readonly Timer _dialogCloser = new Timer { Interval = 30 };

        public TestShell()
        {
            // A GUID in the folder name keeps each test's database and files apart from every
            // other test.
            Folder = Path.Combine(Path.GetTempPath(), "tools-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            DatabaseFile = Path.Combine(Folder, "model.sqlite");
            Messages = new List<string>();
            // The timer starts before the shell is built, so dialogs shown while the shell loads
            // are answered too.
            _dialogCloser.Tick += (s, e) => AnswerDialogs();
            _dialogCloser.Start();
            Shell = new Shell(DatabaseFile);
            Shell.Show();
            // DoEvents lets the shown shell handle its pending messages before a test starts
            // clicking.
            Application.DoEvents();
        }

        public string Folder { get; private set; }
        public string DatabaseFile { get; private set; }
        public Shell Shell { get; private set; }
        public List<string> Messages { get; private set; }
        /// <summary>
        /// Every dialog the timer closes gets this result; it defaults to No.
        /// </summary>
        public DialogResult Answer = DialogResult.No;

        /// <summary>
        /// Adds a row to the open model: its geometry as WKT (or null) and column name, value pairs.
        /// </summary>
        public void Row(string table, string muid, string wkt, params object[] columnValues)
        {
            var values = new Dictionary<string, object>();
            // Arguments are read as name, value pairs, so an odd count makes the last read run
            // past the array.
            for (int i = 0; i < columnValues.Length; i += 2)
                values[(string)columnValues[i]] = columnValues[i + 1];
            // muid is passed by ref, so the geometry update below uses the MUID the table actually
            // stored.
            Shell.DataTables[table].InsertByCommand(ref muid, null, values);
            if (wkt == null)
                return;
            // Geometry is written in a separate UPDATE as WKB converted from the WKT, with the
            // blob and MUID as parameters; the table name goes into the SQL as given.
            using (var command = new SqliteCommand("UPDATE " + table + " SET geometry = @g WHERE MUID = @m", Shell.DataTables.Connection))
            {
                command.Parameters.AddWithValue("@g", new WKBWriter().Write(new WKTReader().Read(wkt)));
                command.Parameters.AddWithValue("@m", muid);
                command.ExecuteNonQuery();
            }
        }

        public object Value(string table, string muid, string column)
        {
            // The column name is quoted in the SQL and the row is matched by MUID; ExecuteScalar
            // returns the first column of the first row.
            using (var command = new SqliteCommand("SELECT \"" + column + "\" FROM " + table + " WHERE MUID = @m", Shell.DataTables.Connection))
            {
                command.Parameters.AddWithValue("@m", muid);
                return command.ExecuteScalar();
            }
        }

        public WorkItem ModuleWorkItem
        {
            // Single assumes the module created exactly one child work item and throws on none or
            // several.
            get { return Shell.RootWorkItem.WorkItems.Single(); }
        }

        /// <summary>Clicks the ribbon button of the command.</summary>
        public void Click(string commandName)
        {
            ((BarItem)ModuleWorkItem.Commands[commandName].Invokers.First()).PerformClick();
            // DoEvents runs the messages the click queued before the test reads any result.
            Application.DoEvents();
        }

        public RibbonPageGroup Group(string text)
        {
            // All walks the shell's controls depth first, and Single requires exactly one group
            // with this text.
            return All(Shell).OfType<RibbonPageGroup>().Single(g => g.Text == text);
        }

        public static T Find<T>(Control view, string name) where T : Control
        {
            // Find searches all nested children, and Single throws unless exactly one control has
            // the name.
            return (T)view.Controls.Find(name, true).Single();
        }

        public static void Set(Control view, string name, string text)
        {
            Find<Control>(view, name).Text = text;
        }

        public static void Press(Control view, string name)
        {
            Find<Button>(view, name).PerformClick();
            Application.DoEvents();
        }

        public string File(string name)
        {
            // Paths are built inside this instance's folder, next to the database.
            return Path.Combine(Folder, name);
        }

        /// <summary>Closes the shell and starts a new one on the same model database.</summary>
        public void Reopen()
        {
            // The new shell opens the same database file, so rows and project settings written
            // before survive the reopen.
            Shell.Close();
            Shell = new Shell(DatabaseFile);
            Shell.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            // The shell is closed before the folder is deleted so that its files are released
            // first.
            Shell.Close();
            _dialogCloser.Dispose();
            try
            {
                // An IOException from the delete is swallowed, leaving the folder behind instead
                // of failing the test.
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        private void AnswerDialogs()
        {
            // The open forms are copied to a list first, because closing one changes
            // Application.OpenForms while it is being walked.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                // Only modal forms are answered; the modeless views the tests open stay up.
                if (!form.Modal)
                    continue;
                // A form with a private msgbox_text field has that text recorded; any other modal
                // form records its caption.
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                Messages.Add(text != null ? (string)text.GetValue(form) : form.Text);
                form.DialogResult = Answer;
                form.Close();
            }
        }

        private static IEnumerable<Control> All(Control parent)
        {
            // Each child is yielded before its own children, so the walk is depth first over the
            // whole tree.
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child))
                    yield return grandChild;
            }
        }
    }
}
