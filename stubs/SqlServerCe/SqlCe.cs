// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which no registry serves and which is
// Windows-only: the called members only, reading a database file through SQLite.
using System;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable
    {
        static SqlCeConnection() => SQLitePCL.Batteries_V2.Init();

        internal readonly SqliteConnection Inner;

        public SqlCeConnection(string connectionString)
        {
            // The native library sees no MONO_IOMAP: a Windows path is mapped here as Mono maps it.
            Inner = new SqliteConnection(IO.Path.DirectorySeparatorChar == '/' ? connectionString.Replace('\\', '/') : connectionString);
        }

        public void Open() => Inner.Open();

        public void Dispose() => Inner.Dispose();
    }

    public sealed class SqlCeCommand : IDisposable
    {
        private readonly SqliteCommand _inner;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            _inner = new SqliteCommand(commandText, connection.Inner);
        }

        public DbDataReader ExecuteReader() => _inner.ExecuteReader();

        public void Dispose() => _inner.Dispose();
    }
}
