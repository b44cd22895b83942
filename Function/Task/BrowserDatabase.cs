using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using QUALERIO.Function.Xml;

namespace QUALERIO.Function.Task
{
    /// <summary>
    /// A browser database that holds more than one kind of data: a task removes the rows of its kind
    /// and keeps the rest. The rows are deleted with SQLite's secure_delete on and the file is
    /// rebuilt with VACUUM afterwards, so the freed pages keep nothing of them. An analysis counts
    /// the rows the statements would remove, and lists the database only when there are any.
    /// </summary>
    internal sealed class BrowserDatabase
    {
        #region Databases

        private const string DeleteFrom = "DELETE FROM ";

        private const string FirefoxOrphanPlaces = "DELETE FROM moz_places WHERE id NOT IN (SELECT place_id FROM moz_historyvisits) AND id NOT IN (SELECT fk FROM moz_bookmarks WHERE fk IS NOT NULL) AND id NOT IN (SELECT place_id FROM moz_annos) AND id NOT IN (SELECT place_id FROM moz_inputhistory)";

        /// <summary>The hosts no place refers to any more; Firefox has kept them in moz_origins since version 62.</summary>
        private const string FirefoxOrphanOrigins = "DELETE FROM moz_origins WHERE id NOT IN (SELECT origin_id FROM moz_places WHERE origin_id IS NOT NULL)";

        /// <summary>The download list of Chrome and Edge in their History database.</summary>
        internal static readonly BrowserDatabase ChromiumDownloads = new BrowserDatabase("History",
            "DELETE FROM downloads_url_chains",
            "DELETE FROM downloads_slices",
            "DELETE FROM downloads");

        /// <summary>Firefox history: visits, input history and the places and hosts no bookmark refers to.</summary>
        internal static readonly BrowserDatabase FirefoxHistory = new BrowserDatabase("places.sqlite",
            "DELETE FROM moz_historyvisits",
            "DELETE FROM moz_inputhistory",
            "DELETE FROM moz_annos WHERE place_id NOT IN (SELECT fk FROM moz_bookmarks WHERE fk IS NOT NULL)",
            FirefoxOrphanPlaces,
            FirefoxOrphanOrigins);

        /// <summary>Firefox downloads: the download annotations and the download visits.</summary>
        internal static readonly BrowserDatabase FirefoxDownloads = new BrowserDatabase("places.sqlite",
            "DELETE FROM moz_annos WHERE anno_attribute_id IN (SELECT id FROM moz_anno_attributes WHERE name LIKE $downloads)",
            "DELETE FROM moz_historyvisits WHERE visit_type = $download",
            FirefoxOrphanPlaces,
            FirefoxOrphanOrigins);

        /// <summary>Firefox bookmarks: all but the root folders the browser needs.</summary>
        internal static readonly BrowserDatabase FirefoxBookmarks = new BrowserDatabase("places.sqlite",
            "DELETE FROM moz_bookmarks WHERE guid NOT IN ($root, $menu, $toolbar, $tags, $unfiled, $mobile)",
            FirefoxOrphanPlaces,
            FirefoxOrphanOrigins);

        /// <summary>The values the statements name.</summary>
        private static readonly (string Name, object Value)[] Values =
        {
            ("$downloads", "downloads/%"), ("$download", 7), ("$table", "table"), ("$origins", "moz_origins"),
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
        /// when the run only analyses and it holds such rows. A database already shredded whole in
        /// this run counts as erased; a file that is not a SQLite database (or stays locked) is
        /// recorded as failed.
        /// </summary>
        internal void Clean(TaskRun run, string path)
        {
            run.Token.ThrowIfCancellationRequested();
            if (!File.Exists(path))
            {
                bool shredded = run.Report.Tasks.SelectMany(t => t.Objects).Any(o => o.Path == path && o.Result == XmlObjectResult.Erased);
                run.Record(path, 0, shredded ? XmlObjectResult.Erased : XmlObjectResult.Skipped, shredded ? Strings.BrowserDatabaseShredded : Strings.ObjectNotFound);
            }
            else
            {
                long size = new FileInfo(path).Length;
                try
                {
                    if (!run.AnalyseOnly)
                    {
                        this.RemoveRows(path);
                        run.Record(path, size, XmlObjectResult.Erased, Strings.BrowserEntriesRemoved);
                    }
                    else if (this.CountRows(path) > 0)
                    {
                        run.Record(path, size, XmlObjectResult.Found);
                    }
                }
                catch (SqliteException ex)
                {
                    run.Record(path, size, XmlObjectResult.Failed, ex.Message);
                }
            }
            run.TargetDone(path);
        }

        /// <summary>Counts the rows the statements would remove, reading each DELETE as a count, without changing the file.</summary>
        private long CountRows(string path)
        {
            using (SqliteConnection connection = Open(path, SqliteOpenMode.ReadOnly))
            {
                return this.Statements(connection).Sum(s => Run(connection, null, "SELECT count(*) FROM " + s.Substring(DeleteFrom.Length)));
            }
        }

        private void RemoveRows(string path)
        {
            using (SqliteConnection connection = Open(path, SqliteOpenMode.ReadWrite))
            {
                Run(connection, null, "PRAGMA secure_delete = ON");
                List<string> statements = this.Statements(connection).ToList();
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    foreach (string statement in statements)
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

        private static SqliteConnection Open(string path, SqliteOpenMode mode)
        {
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = mode, Pooling = false }.ToString());
            connection.Open();
            return connection;
        }

        /// <summary>The statements that apply: a database of Firefox before 62 has no moz_origins.</summary>
        private IEnumerable<string> Statements(SqliteConnection connection)
        {
            bool origins = Run(connection, null, "SELECT count(*) FROM sqlite_master WHERE type = $table AND name = $origins") > 0;
            return this.statements.Where(s => origins || s != FirefoxOrphanOrigins);
        }

        /// <summary>Runs one statement and returns its first value (0 where it has none).</summary>
        private static long Run(SqliteConnection connection, SqliteTransaction transaction, string sql)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = sql;
                foreach (var value in Values)
                {
                    command.Parameters.AddWithValue(value.Name, value.Value);
                }
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        #endregion
    }
}
