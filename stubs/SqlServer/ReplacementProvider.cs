// Stand-in for SQL Server on a machine that has none: an ADO.NET provider, registered in the config file's
// DbProviderFactories under the invariant name "SqlServerReplacement", that runs the T-SQL this project sends
// on SQLite through Mono.Data.Sqlite. TSql.cs rewrites the T-SQL constructs the project uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerReplacement
{
    public sealed class ReplacementFactory : DbProviderFactory
    {
        public static readonly ReplacementFactory Instance = new ReplacementFactory();

        public override DbConnection CreateConnection() { return new ReplacementConnection(); }
        public override DbCommand CreateCommand() { return new ReplacementCommand(); }
        /// <summary>
        /// Gives a SqliteParameter, where SqlClientFactory gives a SqlParameter.
        /// </summary>
        public override DbParameter CreateParameter() { return new SqliteParameter(); }
    }

    /// <summary>
    /// Connection string: "Data Source=Track.db;Attach=Base.db" (paths from the program's folder). Each attached
    /// file is reachable under the appSetting DB_BaseName, else under its file name, as in Base..Table.
    /// </summary>
    public sealed class ReplacementConnection : DbConnection
    {
        internal SqliteConnection Inner = new SqliteConnection();
        internal string FilePath;
        private string connectionString;

        public override string ConnectionString
        {
            get { return connectionString; }
            // The string is only stored here and is first parsed in Open, where SqlConnection
            // parses it on set and throws ArgumentException for an unknown keyword.
            set { connectionString = value; }
        }

        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }

        private Dictionary<string, string> Settings()
        {
            return connectionString.Split(';').Where(s => s.Contains("="))
                .ToDictionary(s => s.Substring(0, s.IndexOf('=')).Trim(), s => s.Substring(s.IndexOf('=') + 1).Trim(), StringComparer.OrdinalIgnoreCase);
        }

        private static string FullPath(string path)
        {
            return Path.IsPathRooted(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }

        public override void Open()
        {
            Dictionary<string, string> settings = Settings();
            FilePath = FullPath(settings["Data Source"]);
            // In WAL mode readers do not wait for an open transaction of another connection, as under SQL Server's row locks.
            Inner.ConnectionString = "Data Source=" + FilePath + ";Version=3;Default Timeout=10;Journal Mode=WAL";
            Inner.Open();
            string attach;
            if (settings.TryGetValue("Attach", out attach))
            {
                string name = ConfigurationManager.AppSettings["DB_BaseName"] ?? Path.GetFileNameWithoutExtension(attach);
                using (SqliteCommand command = new SqliteCommand("ATTACH DATABASE @file AS [" + name + "]", Inner))
                {
                    command.Parameters.AddWithValue("@file", FullPath(attach));
                    command.ExecuteNonQuery();
                }
                using (SqliteCommand wal = new SqliteCommand("PRAGMA [" + name + "].journal_mode=WAL", Inner))
                {
                    wal.ExecuteNonQuery();
                }
            }
            // SQLite binds the registered functions when a connection opens: one that the file holds and this
            // process has not registered yet needs the connection opened again.
            if (ScriptFunction.RegisterStored(Inner))
            {
                Inner.Close();
                Open();
            }
        }

        /// <summary>
        /// Makes the database of connectionString anew and runs a script on it, as a test or a demonstration begins.
        /// </summary>
        public static void CreateDatabase(string connectionString, string script)
        {
            using (ReplacementConnection connection = new ReplacementConnection { ConnectionString = connectionString })
            {
                string file = FullPath(connection.Settings()["Data Source"]);
                foreach (string part in new[] { "", "-wal", "-shm" })
                {
                    File.Delete(file + part);
                }
                connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = script;
                    command.ExecuteNonQuery();
                }
            }
        }

        public override void Close() { Inner.Close(); }
        /// <summary>
        /// Always throws, where SqlConnection.ChangeDatabase switches the open connection to the
        /// named database.
        /// </summary>
        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // The isolation level asked for is ignored here, while SqlConnection.BeginTransaction
            // applies it.
            return ReplacementTransaction.Begin(this);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new ReplacementCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// SQLite lets one connection at a time write a file, where SQL Server locks only rows. So once a transaction
    /// has written, the commands of this process on the same file run inside it (as SQL Server's NOLOCK reads would
    /// see its rows) instead of waiting for it: those without a transaction directly, a new transaction as a
    /// savepoint within it. A transaction takes the file's write lock only when it first writes (a deferred
    /// BEGIN), so one that is begun and never used, or used by nothing but reads, holds up no other connection.
    /// </summary>
    public sealed class ReplacementTransaction : DbTransaction
    {
        private static readonly Dictionary<string, ReplacementTransaction> Writing = new Dictionary<string, ReplacementTransaction>();
        private readonly ReplacementConnection owner;
        private readonly SqliteTransaction inner;
        private readonly ReplacementTransaction root;
        private readonly string savepoint;
        private bool done;

        private ReplacementTransaction(ReplacementConnection owner, SqliteTransaction inner, ReplacementTransaction root, string savepoint)
        {
            this.owner = owner;
            this.inner = inner;
            this.root = root ?? this;
            this.savepoint = savepoint;
        }

        internal static ReplacementTransaction Begin(ReplacementConnection connection)
        {
            ReplacementTransaction writing = WritingOn(connection.FilePath);
            if (writing == null)
            {
#pragma warning disable 618 // the one overload that begins a deferred transaction
                return new ReplacementTransaction(connection, connection.Inner.BeginTransaction(true), null, null);
#pragma warning restore 618
            }
            ReplacementTransaction nested = new ReplacementTransaction(connection, null, writing, "sp" + Guid.NewGuid().ToString("N"));
            nested.Run("SAVEPOINT " + nested.savepoint);
            return nested;
        }

        internal SqliteTransaction Sqlite { get { return root.inner; } }

        protected override DbConnection DbConnection { get { return done ? null : owner; } }
        public override IsolationLevel IsolationLevel { get { return root.inner.IsolationLevel; } }

        public override void Commit()
        {
            End(savepoint != null ? "RELEASE " + savepoint : null, t => t.Commit());
        }

        /// <summary>
        /// Disposing this transaction without Commit or Rollback rolls nothing back here, since
        /// Dispose is not overridden, unlike SqlTransaction, whose Dispose rolls back a transaction
        /// still open.
        /// </summary>
        public override void Rollback()
        {
            End(savepoint != null ? "ROLLBACK TO " + savepoint + "; RELEASE " + savepoint : null, t => t.Rollback());
        }

        private void End(string savepointSql, Action<SqliteTransaction> end)
        {
            // A second Commit or Rollback does nothing here, where SqlTransaction throws
            // InvalidOperationException once it has completed.
            if (done) return;
            done = true;
            if (savepointSql != null)
            {
                Run(savepointSql);
                return;
            }
            lock (Writing)
            {
                ReplacementTransaction current;
                if (Writing.TryGetValue(owner.FilePath, out current) && current == this) Writing.Remove(owner.FilePath);
            }
            end(inner);
        }

        private void Run(string sql)
        {
            using (SqliteCommand command = new SqliteCommand(sql, Sqlite.Connection, Sqlite))
            {
                command.ExecuteNonQuery();
            }
        }

        internal void Wrote()
        {
            lock (Writing)
            {
                if (!Writing.ContainsKey(root.owner.FilePath)) Writing[root.owner.FilePath] = root;
            }
        }

        internal static ReplacementTransaction WritingOn(string filePath)
        {
            lock (Writing)
            {
                ReplacementTransaction current;
                return Writing.TryGetValue(filePath, out current) && current.inner.Connection != null ? current : null;
            }
        }
    }

    /// <summary>
    /// Runs T-SQL text: batches split at GO lines, each rewritten by TSql for SQLite. Takes parameters made by
    /// any provider.
    /// </summary>
    public sealed class ReplacementCommand : DbCommand
    {
        private readonly ParameterList parameters = new ParameterList();

        public override string CommandText { get; set; }
        /// <summary>
        /// Stored but never applied to any batch, where SqlCommand defaults to 30 seconds and stops
        /// a command that runs longer.
        /// </summary>
        public override int CommandTimeout { get; set; }
        /// <summary>
        /// Starts at 0 rather than CommandType.Text as in SqlCommand; every value other than
        /// StoredProcedure runs as text here.
        /// </summary>
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }

        /// <summary>
        /// Cancel and Prepare do nothing here, where SqlCommand.Cancel tries to stop a running
        /// command and Prepare makes a prepared statement on the server.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new SqliteParameter(); }

        private ReplacementTransaction CurrentTransaction()
        {
            return Transaction as ReplacementTransaction ?? ReplacementTransaction.WritingOn(((ReplacementConnection)Connection).FilePath);
        }

        private IEnumerable<SqliteCommand> Batches()
        {
            ReplacementConnection connection = (ReplacementConnection)Connection;
            ReplacementTransaction transaction = CurrentTransaction();
            // Each parameter under the name SQLite binds, with its value as SQLite stores it.
            List<KeyValuePair<string, object>> values = parameters.Items.Select(p => new KeyValuePair<string, object>(
                p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName, TSql.ToSqlite(p.Value))).ToList();
            string[] numbers = values.Where(v => IsNumber(v.Value)).Select(v => v.Key).ToArray();
            // As on SQL Server, a command declares each variable name once.
            string twice = values.GroupBy(v => v.Key, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1).Select(g => g.Key).FirstOrDefault();
            if (twice != null)
            {
                throw new SqliteException("The variable name '" + twice + "' has already been declared.");
            }
            foreach (string batch in TSql.SplitBatches(CommandText))
            {
                string sql = TSql.NumericParameters(TSql.Translate(batch), numbers);
                SqliteCommand command = new SqliteCommand(sql, transaction != null ? transaction.Sqlite.Connection : connection.Inner);
                ScriptFunction.Use(command.Connection, transaction != null ? transaction.Sqlite : null);
                if (transaction != null)
                {
                    command.Transaction = transaction.Sqlite;
                    if (TSql.Writes(sql))
                    {
                        transaction.Wrote();
                    }
                }
                foreach (KeyValuePair<string, object> value in values)
                {
                    command.Parameters.Add(new SqliteParameter(value.Key, value.Value));
                }
                yield return command;
            }
        }

        private static bool IsNumber(object value)
        {
            TypeCode type = Convert.GetTypeCode(value);
            return type >= TypeCode.SByte && type <= TypeCode.Decimal;
        }

        /// <summary>
        /// Procedure calls and batches with control flow or variables run through TSqlRunner; null when none does.
        /// </summary>
        private TSqlRunner Interpreted()
        {
            if (CommandType != CommandType.StoredProcedure && !TSql.SplitBatches(CommandText).Any(TSqlRunner.Needed))
            {
                return null;
            }
            ReplacementTransaction transaction = CurrentTransaction();
            TSqlRunner runner = new TSqlRunner(transaction != null ? transaction.Sqlite.Connection : ((ReplacementConnection)Connection).Inner,
                transaction != null ? transaction.Sqlite : null, transaction);
            List<KeyValuePair<string, object>> arguments = parameters.Items.Select(p => new KeyValuePair<string, object>(p.ParameterName, p.Value)).ToList();
            if (CommandType == CommandType.StoredProcedure)
            {
                runner.Call(CommandText, arguments);
                return runner;
            }
            foreach (KeyValuePair<string, object> argument in arguments)
            {
                runner.Set(argument.Key, argument.Value);
            }
            foreach (string batch in TSql.SplitBatches(CommandText))
            {
                runner.Run(batch);
            }
            return runner;
        }

        public override int ExecuteNonQuery()
        {
            TSqlRunner runner = Interpreted();
            if (runner != null)
            {
                return runner.Rows;
            }
            int rows = 0;
            foreach (SqliteCommand command in Batches())
            {
                using (command)
                {
                    rows += command.ExecuteNonQuery();
                }
            }
            return rows;
        }

        public override object ExecuteScalar()
        {
            using (DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default))
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            TSqlRunner runner = Interpreted();
            if (runner != null)
            {
                return new DataTableReader(runner.Results.Count > 0 ? runner.Results.ToArray() : new[] { new DataTable() });
            }
            List<SqliteCommand> batches = Batches().ToList();
            for (int i = 0; i < batches.Count - 1; i++)
            {
                using (batches[i])
                {
                    batches[i].ExecuteNonQuery();
                }
            }
            return batches.Last().ExecuteReader(behavior);
        }
    }

    internal sealed class ParameterList : DbParameterCollection
    {
        internal readonly List<DbParameter> Items = new List<DbParameter>();

        public override int Count { get { return Items.Count; } }
        public override object SyncRoot { get { return Items; } }
        public override int Add(object value) { Items.Add((DbParameter)value); return Items.Count - 1; }
        public override void AddRange(Array values) { foreach (object value in values) Add(value); }
        public override void Clear() { Items.Clear(); }
        public override bool Contains(object value) { return Items.Contains((DbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)Items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
        public override int IndexOf(object value) { return Items.IndexOf((DbParameter)value); }
        public override int IndexOf(string parameterName) { return Items.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { Items.Insert(index, (DbParameter)value); }
        public override void Remove(object value) { Items.Remove((DbParameter)value); }
        public override void RemoveAt(int index) { Items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { Items.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return Items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return Items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { Items[index] = value; }
        protected override void SetParameter(string parameterName, DbParameter value) { Items[IndexOf(parameterName)] = value; }
    }
}
