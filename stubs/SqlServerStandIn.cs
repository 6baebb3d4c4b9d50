// Stand-in for SQL Server, which can't be had here: an ADO.NET provider that hands the SQL
// that LINQ to SQL writes on to SQLite (Mono.Data.Sqlite), rewriting the two T-SQL forms
// that SQLite lacks. Web.config registers its factory and names it as the provider.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class StandInFactory : DbProviderFactory
    {
        public static readonly StandInFactory Instance = new StandInFactory();
        public override DbConnection CreateConnection() => new StandInConnection();
    }

    sealed class StandInConnection : DbConnection
    {
        internal readonly SqliteConnection Inner = new SqliteConnection();
        public override string ConnectionString { get => Inner.ConnectionString; set => Inner.ConnectionString = value; }
        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Close() => Inner.Close();
        public override void Open()
        {
            Inner.Open();
            using (var pragma = Inner.CreateCommand())
            {
                pragma.CommandText = "PRAGMA foreign_keys = ON";
                pragma.ExecuteNonQuery();
            }
        }
        protected override DbTransaction BeginDbTransaction(IsolationLevel level) => new StandInTransaction(this, Inner.BeginTransaction(level));
        protected override DbCommand CreateDbCommand() => new StandInCommand { Connection = this };
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }
    }

    sealed class StandInTransaction : DbTransaction
    {
        readonly StandInConnection connection;
        internal readonly SqliteTransaction Inner;
        public StandInTransaction(StandInConnection connection, SqliteTransaction inner) { this.connection = connection; Inner = inner; }
        protected override DbConnection DbConnection => connection;
        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }
    }

    sealed class StandInCommand : DbCommand
    {
        static readonly Regex Top = new Regex(@"^\s*SELECT TOP \(([^)]+)\) (.*)$", RegexOptions.Singleline);
        readonly SqliteCommand inner = new SqliteCommand();
        StandInConnection connection;
        StandInTransaction transaction;

        public override string CommandText
        {
            get => inner.CommandText;
            // Unlike SqlCommand, which sends its text unchanged, this rewrites it for SQLite:
            // SCOPE_IDENTITY becomes last_insert_rowid, and text starting SELECT TOP (1) x FROM t
            // becomes SELECT x FROM t LIMIT 1.
            set => inner.CommandText = Top.Replace(value.Replace("SELECT CONVERT(Int,SCOPE_IDENTITY())", ";SELECT last_insert_rowid()"), "SELECT $2 LIMIT $1");
        }
        public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
        public override CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
        public override UpdateRowSource UpdatedRowSource { get => inner.UpdatedRowSource; set => inner.UpdatedRowSource = value; }
        public override bool DesignTimeVisible { get; set; }
        protected override DbConnection DbConnection
        {
            get => connection;
            set { connection = (StandInConnection)value; inner.Connection = connection?.Inner; }
        }
        protected override DbTransaction DbTransaction
        {
            get => transaction;
            set { transaction = (StandInTransaction)value; inner.Transaction = transaction?.Inner; }
        }
        protected override DbParameterCollection DbParameterCollection => inner.Parameters;
        public override void Cancel() => inner.Cancel();
        public override void Prepare() => inner.Prepare();
        protected override DbParameter CreateDbParameter() => inner.CreateParameter();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => inner.ExecuteReader(behavior);
        public override int ExecuteNonQuery() => inner.ExecuteNonQuery();
        public override object ExecuteScalar() => inner.ExecuteScalar();
        protected override void Dispose(bool disposing) { if (disposing) inner.Dispose(); base.Dispose(disposing); }
    }
}
