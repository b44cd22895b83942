using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using QUALERIO.Function.Xml;

namespace QUALERIO.Function.Task
{
    /// <summary>
    /// A browser database that holds more than one kind of data: a task removes the rows of its kind
    /// and keeps the rest. The rows are deleted with SQLite's secure_delete on and the file is
    /// rebuilt with VACUUM afterwards, so the freed pages keep nothing of them.
    /// </summary>
    internal sealed class BrowserDatabase
    {
        #region Databases

        private const string FirefoxOrphanPlaces = "DELETE FROM moz_places WHERE id NOT IN (SELECT place_id FROM moz_historyvisits) AND id NOT IN (SELECT fk FROM moz_bookmarks WHERE fk IS NOT NULL) AND id NOT IN (SELECT place_id FROM moz_annos) AND id NOT IN (SELECT place_id FROM moz_inputhistory)";

        /// <summary>The download list of Chrome and Edge in their History database.</summary>
        internal static readonly BrowserDatabase ChromiumDownloads = new BrowserDatabase("History",
            "DELETE FROM downloads_url_chains",
            "DELETE FROM downloads_slices",
            "DELETE FROM downloads");

        /// <summary>Firefox history: visits, input history and the places no bookmark refers to.</summary>
        internal static readonly BrowserDatabase FirefoxHistory = new BrowserDatabase("places.sqlite",
            "DELETE FROM moz_historyvisits",
            "DELETE FROM moz_inputhistory",
            "DELETE FROM moz_annos WHERE place_id NOT IN (SELECT fk FROM moz_bookmarks WHERE fk IS NOT NULL)",
            FirefoxOrphanPlaces);

        /// <summary>Firefox downloads: the download annotations and the download visits.</summary>
        internal static readonly BrowserDatabase FirefoxDownloads = new BrowserDatabase("places.sqlite",
            "DELETE FROM moz_annos WHERE anno_attribute_id IN (SELECT id FROM moz_anno_attributes WHERE name LIKE $downloads)",
            "DELETE FROM moz_historyvisits WHERE visit_type = $download",
            FirefoxOrphanPlaces);

        /// <summary>Firefox bookmarks: all but the root folders the browser needs.</summary>
        internal static readonly BrowserDatabase FirefoxBookmarks = new BrowserDatabase("places.sqlite",
            "DELETE FROM moz_bookmarks WHERE guid NOT IN ($root, $menu, $toolbar, $tags, $unfiled, $mobile)",
            FirefoxOrphanPlaces);

        /// <summary>The values the statements name.</summary>
        private static readonly (string Name, object Value)[] Values =
        {
            ("$downloads", "downloads/%"), ("$download", 7),
            ("$root", "root________"), ("$menu", "menu________"), ("$toolbar", "toolbar_____"),
            ("$tags", "tags________"), ("$unfiled", "unfiled_____"), ("$mobile", "mobile______")
        };

        #endregion

        #region Fields and construction

        private readonly string[] statements;

        private BrowserDatabase(string name, params string[] statements)
        {
            this.Name = name;
            this.statements = statements;
        }

        /// <summary>File name of the database in a profile folder.</summary>
        internal string Name { get; }

        #endregion

        #region Cleaning

        /// <summary>
        /// Removes this kind's rows from the database at <paramref name="path"/>, or lists the file
        /// when the run only analyses. A database already shredded whole in this run counts as erased;
        /// a file that is not a SQLite database (or stays locked) is recorded as failed.
        /// </summary>
        internal void Clean(TaskRun run, string path)
        {
            run.Token.ThrowIfCancellationRequested();
            if (!File.Exists(path))
            {
                bool shredded = run.Report.Tasks.SelectMany(t => t.Objects).Any(o => o.Path == path && o.Result == XmlObjectResult.Erased);
                run.Record(path, 0, shredded ? XmlObjectResult.Erased : XmlObjectResult.Skipped, shredded ? Strings.BrowserDatabaseShredded : Strings.ObjectNotFound);
            }
            else if (run.AnalyseOnly)
            {
                run.Record(path, new FileInfo(path).Length, XmlObjectResult.Found);
            }
            else
            {
                long size = new FileInfo(path).Length;
                try
                {
                    this.RemoveRows(path);
                    run.Record(path, size, XmlObjectResult.Erased, Strings.BrowserEntriesRemoved);
                }
                catch (SqliteException ex)
                {
                    run.Record(path, size, XmlObjectResult.Failed, ex.Message);
                }
            }
            run.TargetDone(path);
        }

        private void RemoveRows(string path)
        {
            var builder = new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadWrite, Pooling = false };
            using (var connection = new SqliteConnection(builder.ToString()))
            {
                connection.Open();
                Run(connection, null, "PRAGMA secure_delete = ON");
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    foreach (string statement in this.statements)
                    {
                        Run(connection, transaction, statement);
                    }
                    transaction.Commit();
                }
                // A database in WAL mode writes the overwritten pages back before VACUUM shortens it.
                Run(connection, null, "PRAGMA wal_checkpoint(TRUNCATE)");
                Run(connection, null, "VACUUM");
            }
        }

        private static void Run(SqliteConnection connection, SqliteTransaction transaction, string sql)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = sql;
                foreach (var value in Values)
                {
                    command.Parameters.AddWithValue(value.Name, value.Value);
                }
                command.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
