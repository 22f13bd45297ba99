/*
 * Gives each test its own copy of the bundled empty database and runs SQL on it through SQLite.
 * Modal dialogs are driven from a timer, so a test can act on a window while the call that opened
 * it is still blocked.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Mono.Data.Sqlite;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace zenviFen.Tests
{
    /// <summary>
    /// Fresh copies of the empty database, and modal dialogs handled while they are shown.
    /// </summary>
    static class TestDb
    {
        public static string Create(params string[] sql)
        {
            // A GUID in the name keeps copies apart; they are left in the temp folder.
            string file = Path.Combine(Path.GetTempPath(), "zenviFenTest" + Guid.NewGuid().ToString("N") + ".mdb");
            File.Copy(Path.Combine(Application.StartupPath, "zenviFenDB.mdb"), file);
            // Statements run in order, each on its own connection.
            foreach (string statement in sql)
                Query(file, statement);
            return file;
        }

        public static DataTable Query(string file, string sql)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(sql, connection))
            {
                DataTable table = new DataTable();
                // Fill opens and closes the connection itself, and a statement that returns no
                // rows gives an empty table.
                adapter.Fill(table);
                return table;
            }
        }

        /// <summary>
        /// Runs show, which opens a modal T, and hands the open T to onShown.
        /// </summary>
        public static void WhileModal<T>(Action show, Action<T> onShown) where T : Form
        {
            // A Windows Forms timer ticks on the UI thread's message loop, which the modal dialog
            // keeps running while show blocks.
            Timer timer = new Timer();
            timer.Interval = 300;
            timer.Tick += delegate
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null)
                    return;
                // Stopping before onShown hands over a single form; onShown must close it or show
                // never returns.
                timer.Stop();
                onShown(form);
            };
            timer.Start();
            show();
            // The timer is also stopped here in case no T ever appeared.
            timer.Stop();
        }
    }
}
