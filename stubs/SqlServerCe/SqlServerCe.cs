// STAND-IN for SQL Server Compact 4.0 (System.Data.SqlServerCe), whose engine is native Windows code
// and cannot run here. It hands all work to SQLite through Mono.Data.Sqlite, and holds only the
// members that ARScanDBLib, its example and its tests call. It leaves out file encryption: the
// password in a connection string is not checked. The few SQL Server Compact statements that
// SQLite does not take are translated in SqlCeCommand.Translate, and no others.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Has only two values, while SQL Server Compact's RepairOption also has DeleteCorruptedRows.
    /// </summary>
    public enum RepairOption { RecoverCorruptedRows, RecoverAllPossibleRows }

    public class SqlCeError
    {
        internal SqlCeError(string message, int nativeError, int hResult)
        {
            Message = message;
            NativeError = nativeError;
            HResult = hResult;
        }

        public int HResult { get; private set; }
        public string Message { get; private set; }
        public int NativeError { get; private set; }
        public string Source { get { return "SQLite"; } }
        /// <summary>
        /// Always empty in this stub, whereas a SQL Server Compact error carries the parameters of
        /// its message.
        /// </summary>
        public int[] NumericErrorParameters { get { return new int[0]; } }
        public string[] ErrorParameters { get { return new string[0]; } }
    }

    public class SqlCeErrorCollection : IEnumerable
    {
        private readonly List<SqlCeError> errors = new List<SqlCeError>();

        internal SqlCeErrorCollection(SqlCeError error) { errors.Add(error); }

        public IEnumerator GetEnumerator() { return errors.GetEnumerator(); }
    }

    public class SqlCeException : DbException
    {
        internal SqlCeException(string message, int nativeError, Exception inner) : base(message, inner)
        {
            // Errors holds exactly one error, built from the exception's message and native error
            // number.
            Errors = new SqlCeErrorCollection(new SqlCeError(message, nativeError, HResult));
        }

        public SqlCeErrorCollection Errors { get; private set; }

        // Runs one SQLite call and turns its failure into a SqlCeException, as the library catches.
        internal static T Run<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (SqliteException e)
            {
                // The native error number is SQLite's error code, not a SQL Server Compact error
                // number, so code that tests for particular native errors sees different values.
                // The SqliteException is not kept as the inner exception.
                throw new SqlCeException(e.Message, (int)e.ErrorCode, null);
            }
        }
    }

    public class SqlCeConnection : DbConnection
    {
        private string connectionString;

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        internal SqliteConnection Sqlite { get; private set; }

        // Only the Data Source of a connection string is used.
        internal static string SqlitePath(string connectionString)
        {
            return (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                // Opening a missing file fails instead of creating it.
                Sqlite = new SqliteConnection("Data Source=" + SqlitePath(value) + ";FailIfMissing=True;BinaryGUID=True");
            }
        }

        public override string Database { get { return ""; } }
        public override string DataSource { get { return Sqlite.DataSource; } }
        public override string ServerVersion { get { return Sqlite.ServerVersion; } }
        public override ConnectionState State { get { return Sqlite.State; } }

        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }

        public override void Open()
        {
            SqlCeException.Run(() => { Sqlite.Open(); return 0; });
        }

        public override void Close() { Sqlite.Close(); }

        public new SqlCeCommand CreateCommand() { return new SqlCeCommand(null, this); }

        protected override DbCommand CreateDbCommand() { return CreateCommand(); }

        public new SqlCeTransaction BeginTransaction() { return (SqlCeTransaction)BeginDbTransaction(IsolationLevel.Unspecified); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // The isolation level is dropped here, whereas SQL Server Compact honours the level
            // passed to BeginTransaction.
            return new SqlCeTransaction(this, SqlCeException.Run(() => Sqlite.BeginTransaction()));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Sqlite.Dispose();
            base.Dispose(disposing);
        }
    }

    public class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection connection;
        private readonly SqliteTransaction transaction;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction transaction)
        {
            this.connection = connection;
            this.transaction = transaction;
        }

        protected override DbConnection DbConnection { get { return connection; } }
        public override IsolationLevel IsolationLevel { get { return transaction.IsolationLevel; } }

        public override void Commit() { SqlCeException.Run(() => { transaction.Commit(); return 0; }); }
        public override void Rollback() { SqlCeException.Run(() => { transaction.Rollback(); return 0; }); }
    }

    public class SqlCeParameter : DbParameter
    {
        private static readonly Dictionary<SqlDbType, DbType> DbTypes = new Dictionary<SqlDbType, DbType>
        {
            { SqlDbType.UniqueIdentifier, DbType.Guid }, { SqlDbType.Int, DbType.Int32 },
            { SqlDbType.Bit, DbType.Boolean }, { SqlDbType.Decimal, DbType.Decimal },
            { SqlDbType.Float, DbType.Double }, { SqlDbType.DateTime, DbType.DateTime },
            { SqlDbType.NVarChar, DbType.String },
        };

        private string parameterName;
        private DbType? dbType;
        private SqlDbType sqlDbType;

        public SqlCeParameter()
        {
            SourceVersion = DataRowVersion.Current;
            Direction = ParameterDirection.Input;
        }

        // "X" and "@X" name the same parameter.
        public override string ParameterName
        {
            get { return parameterName; }
            set { parameterName = (value ?? "").StartsWith("@") ? value : "@" + value; }
        }

        public SqlDbType SqlDbType
        {
            get { return sqlDbType; }
            // Any SqlDbType that is not in DbTypes, such as NText or BigInt, throws
            // KeyNotFoundException here, unlike SQL Server Compact, which accepts them.
            set { sqlDbType = value; dbType = DbTypes[value]; }
        }

        public override DbType DbType
        {
            get { return dbType ?? DbType.Object; }
            set { dbType = value; }
        }

        public override void ResetDbType() { dbType = null; }

        public override object Value { get; set; }
        public override ParameterDirection Direction { get; set; }
        public override bool IsNullable { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; }

        internal SqliteParameter ToSqlite()
        {
            SqliteParameter parameter = new SqliteParameter(ParameterName, Value ?? DBNull.Value);
            if (dbType.HasValue)
                parameter.DbType = dbType.Value;
            return parameter;
        }
    }

    public class SqlCeParameterCollection : DbParameterCollection
    {
        private readonly List<SqlCeParameter> parameters = new List<SqlCeParameter>();

        public SqlCeParameter Add(string parameterName, SqlDbType type)
        {
            SqlCeParameter parameter = new SqlCeParameter { ParameterName = parameterName, SqlDbType = type };
            parameters.Add(parameter);
            return parameter;
        }

        // SQLite does not limit text by length, so the size is kept only for the caller.
        public SqlCeParameter Add(string parameterName, SqlDbType type, int size)
        {
            SqlCeParameter parameter = Add(parameterName, type);
            parameter.Size = size;
            return parameter;
        }

        public SqlCeParameter Add(string parameterName, SqlDbType type, int size, string sourceColumn)
        {
            SqlCeParameter parameter = Add(parameterName, type, size);
            parameter.SourceColumn = sourceColumn;
            return parameter;
        }

        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            SqlCeParameter parameter = new SqlCeParameter { ParameterName = parameterName, Value = value };
            parameters.Add(parameter);
            return parameter;
        }

        public new SqlCeParameter this[string parameterName]
        {
            get
            {
                int index = IndexOf(parameterName);
                if (index < 0)
                    throw new IndexOutOfRangeException("No parameter named " + parameterName);
                return parameters[index];
            }
        }

        public override int Count { get { return parameters.Count; } }
        public override object SyncRoot { get { return parameters; } }

        public override int Add(object value) { parameters.Add((SqlCeParameter)value); return parameters.Count - 1; }
        public override void AddRange(Array values) { foreach (object value in values) Add(value); }
        public override void Clear() { parameters.Clear(); }
        public override bool Contains(object value) { return parameters.Contains(value as SqlCeParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)parameters).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return parameters.GetEnumerator(); }
        public override int IndexOf(object value) { return parameters.IndexOf(value as SqlCeParameter); }

        public override int IndexOf(string parameterName)
        {
            string name = new SqlCeParameter { ParameterName = parameterName }.ParameterName;
            return parameters.FindIndex(p => string.Equals(p.ParameterName, name, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value) { parameters.Insert(index, (SqlCeParameter)value); }
        public override void Remove(object value) { parameters.Remove((SqlCeParameter)value); }
        public override void RemoveAt(int index) { parameters.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { parameters.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return parameters[index]; }
        protected override DbParameter GetParameter(string parameterName) { return this[parameterName]; }
        protected override void SetParameter(int index, DbParameter value) { parameters[index] = (SqlCeParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { parameters[IndexOf(parameterName)] = (SqlCeParameter)value; }
    }

    public class SqlCeCommand : DbCommand
    {
        private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();

        public SqlCeCommand() { }

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new SqlCeConnection Connection { get; set; }
        public new SqlCeTransaction Transaction { get; set; }
        public new SqlCeParameterCollection Parameters { get { return parameters; } }

        protected override DbConnection DbConnection
        {
            get { return Connection; }
            set { Connection = (SqlCeConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return Transaction; }
            set { Transaction = (SqlCeTransaction)value; }
        }

        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }

        public override void Cancel() { }

        // SQLite prepares each statement when it runs, with the values the parameters hold then.
        public override void Prepare() { }

        protected override DbParameter CreateDbParameter() { return new SqlCeParameter(); }

        public override int ExecuteNonQuery()
        {
            using (SqliteCommand command = ToSqlite())
                return SqlCeException.Run(() => command.ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            using (SqliteCommand command = ToSqlite())
                return SqlCeException.Run(() => command.ExecuteScalar());
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return SqlCeException.Run(() => ToSqlite().ExecuteReader(behavior));
        }

        // The connection's open transaction covers every command on it, as in SQL Server Compact.
        private SqliteCommand ToSqlite()
        {
            SqliteCommand command = new SqliteCommand(Translate(CommandText), Connection.Sqlite);
            foreach (SqlCeParameter parameter in parameters)
                command.Parameters.Add(parameter.ToSqlite());
            return command;
        }

        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        // The three SQL Server Compact forms that ARScanDBLib sends and SQLite does not take.
        internal static string Translate(string sql)
        {
            // ALTER TABLE t ADD CONSTRAINT n PRIMARY KEY (cols): a unique index n on t(cols).
            Match match = Regex.Match(sql, @"^\s*ALTER\s+TABLE\s+(\S+)\s+ADD\s+CONSTRAINT\s+(\S+)\s+PRIMARY\s+KEY\s*(\(.*\))\s*$", Options);
            if (match.Success)
                return "CREATE UNIQUE INDEX " + match.Groups[2].Value + " ON " + match.Groups[1].Value + " " + match.Groups[3].Value;

            // ALTER TABLE t ADD a type NULL, b type NULL: one ADD COLUMN each.
            match = Regex.Match(sql, @"^\s*ALTER\s+TABLE\s+(\S+)\s+ADD\s+(.*)$", Options);
            if (match.Success)
                return string.Join(";", Regex.Split(match.Groups[2].Value, @",(?![^(]*\))")
                    .Select(column => "ALTER TABLE " + match.Groups[1].Value + " ADD COLUMN " + column.Trim()));

            // The all-zero GUID.
            return Regex.Replace(sql, @"cast\s*\(\s*cast\s*\(\s*0\s+as\s+binary\s*\)\s+as\s+uniqueidentifier\s*\)", "zeroblob(16)", Options);
        }
    }

    public class SqlCeDataAdapter : DbDataAdapter
    {
        public SqlCeDataAdapter() { }

        public SqlCeDataAdapter(SqlCeCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection selectConnection)
            : this(new SqlCeCommand(selectCommandText, selectConnection)) { }

        public new SqlCeCommand SelectCommand
        {
            get { return (SqlCeCommand)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }

        public new SqlCeCommand InsertCommand
        {
            get { return (SqlCeCommand)base.InsertCommand; }
            set { base.InsertCommand = value; }
        }

        public new SqlCeCommand UpdateCommand
        {
            get { return (SqlCeCommand)base.UpdateCommand; }
            set { base.UpdateCommand = value; }
        }

        public new SqlCeCommand DeleteCommand
        {
            get { return (SqlCeCommand)base.DeleteCommand; }
            set { base.DeleteCommand = value; }
        }
    }

    public class SqlCeEngine : IDisposable
    {
        private readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public void CreateDatabase()
        {
            string path = SqlCeConnection.SqlitePath(connectionString);
            if (File.Exists(path))
                throw new SqlCeException("The database file already exists: " + path, 0, null);
            SqliteConnection.CreateFile(path);
        }

        // SQLite's integrity check: true when it finds nothing wrong.
        public bool Verify()
        {
            using (SqlCeConnection connection = new SqlCeConnection(connectionString))
            {
                connection.Open();
                return "ok".Equals(new SqlCeCommand("PRAGMA integrity_check", connection).ExecuteScalar());
            }
        }

        // Rebuilds the same file in place; SQLite keeps every row it can read either way.
        public void Repair(string destinationConnectionString, RepairOption option)
        {
            using (SqlCeConnection connection = new SqlCeConnection(connectionString))
            {
                connection.Open();
                // Both destinationConnectionString and option are ignored, whereas SQL Server
                // Compact writes the repaired database to the destination connection string when
                // one is given.
                new SqlCeCommand("REINDEX; VACUUM;", connection).ExecuteNonQuery();
            }
        }

        // Each call above opens and closes its own connection, so the engine holds nothing between calls.
        public void Dispose() { }
    }
}
