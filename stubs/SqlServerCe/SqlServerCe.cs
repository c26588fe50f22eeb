// Replaces SQL Server Compact (System.Data.SqlServerCe), which runs only on Windows: the members that
// the database sink and LINQ to SQL call, carried out on SQLite through Mono.Data.Sqlite. The SQL
// Server Compact dialect they send (IDENTITY columns, @@IDENTITY, TOP (n)) is rewritten for SQLite,
// and foreign keys with their cascades are switched on for every connection.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public enum CommitMode
	{
		Immediate,
		Deferred
	}

	public enum ResultSetOptions
	{
		None,
		Updatable
	}

	public sealed class SqlCeEngine : IDisposable
	{
		private readonly string _fileName;

		public SqlCeEngine(string connectionString)
		{
			_fileName = SqlCeConnection.GetDataSource(connectionString);
		}

		public void CreateDatabase()
		{
			// SqliteConnection.CreateFile replaces an existing file with an empty one. SQL Server
			// Compact's CreateDatabase throws instead when the database file already exists.
			SqliteConnection.CreateFile(_fileName);
		}

		/// <summary>
		/// Compacts the file in place; another destination is not supported.
		/// </summary>
		public void Compact(string connectionString)
		{
			using (var connection = new SqliteConnection("Data Source=" + _fileName))
			using (var command = connection.CreateCommand())
			{
				connection.Open();
				command.CommandText = "VACUUM";
				command.ExecuteNonQuery();
			}
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// Commands on one connection run one at a time, also from several threads. The identity of the
	/// last row inserted through a text command is kept for @@IDENTITY, so rows written through a
	/// result set meanwhile don't change it.
	/// </summary>
	public sealed class SqlCeConnection : DbConnection
	{
		private string _connectionString;
		internal SqliteConnection Inner;
		internal long Identity;

		public SqlCeConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		internal static string GetDataSource(string connectionString)
		{
			return (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
		}

		public override string ConnectionString
		{
			get { return _connectionString; }
			set
			{
				_connectionString = value;
				Inner = new SqliteConnection("Data Source=" + GetDataSource(value));
			}
		}

		public override string Database { get { return ""; } }
		public override string DataSource { get { return Inner.DataSource; } }
		public override string ServerVersion { get { return Inner.ServerVersion; } }
		public override ConnectionState State { get { return Inner.State; } }

		public override void Open()
		{
			Inner.Open();
			// Like Flush Interval, a commit doesn't wait for the disk.
			using (var command = Inner.CreateCommand())
			{
				command.CommandText = "PRAGMA foreign_keys = ON; PRAGMA synchronous = OFF";
				command.ExecuteNonQuery();
			}
		}

		public override void Close()
		{
			Inner.Close();
		}

		public override void ChangeDatabase(string databaseName)
		{
			throw new NotSupportedException();
		}

		public new SqlCeTransaction BeginTransaction()
		{
			return (SqlCeTransaction)base.BeginTransaction();
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			lock (this)
			{
				// The isolation level passed in is ignored and SQLite's default transaction is
				// begun. SQL Server Compact applies the level it is given.
				return new SqlCeTransaction(this, Inner.BeginTransaction());
			}
		}

		public new SqlCeCommand CreateCommand()
		{
			return new SqlCeCommand(null, this);
		}

		protected override DbCommand CreateDbCommand()
		{
			return CreateCommand();
		}
	}

	public sealed class SqlCeTransaction : DbTransaction
	{
		private readonly SqlCeConnection _connection;
		internal readonly SqliteTransaction Inner;

		internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
		{
			_connection = connection;
			Inner = inner;
		}

		protected override DbConnection DbConnection { get { return _connection; } }
		public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }

		public void Commit(CommitMode mode)
		{
			// The mode is ignored and every commit behaves alike. SQL Server Compact flushes to
			// disk at once for Immediate and leaves Deferred to the flush interval.
			Commit();
		}

		public override void Commit()
		{
			lock (_connection)
			{
				Inner.Commit();
			}
		}

		public override void Rollback()
		{
			lock (_connection)
			{
				Inner.Rollback();
			}
		}
	}

	public sealed class SqlCeParameterCollection : DbParameterCollection
	{
		private readonly List<DbParameter> _list = new List<DbParameter>();

		public DbParameter Add(string parameterName, object value)
		{
			// Returns a SqliteParameter, where SQL Server Compact returns a SqlCeParameter;
			// CreateDbParameter does the same.
			var parameter = new SqliteParameter(parameterName, value);
			_list.Add(parameter);
			return parameter;
		}

		public override int Add(object value) { _list.Add((DbParameter)value); return _list.Count - 1; }
		public override void AddRange(Array values) { _list.AddRange(values.Cast<DbParameter>()); }
		public override void Clear() { _list.Clear(); }
		public override bool Contains(object value) { return _list.Contains(value); }
		public override bool Contains(string value) { return IndexOf(value) >= 0; }
		public override void CopyTo(Array array, int index) { ((ICollection)_list).CopyTo(array, index); }
		public override int Count { get { return _list.Count; } }
		public override IEnumerator GetEnumerator() { return _list.GetEnumerator(); }
		public override int IndexOf(object value) { return _list.IndexOf((DbParameter)value); }
		public override int IndexOf(string parameterName) { return _list.FindIndex(p => p.ParameterName == parameterName); }
		public override void Insert(int index, object value) { _list.Insert(index, (DbParameter)value); }
		public override bool IsFixedSize { get { return false; } }
		public override bool IsReadOnly { get { return false; } }
		public override bool IsSynchronized { get { return false; } }
		public override void Remove(object value) { _list.Remove((DbParameter)value); }
		public override void RemoveAt(int index) { _list.RemoveAt(index); }
		public override void RemoveAt(string parameterName) { _list.RemoveAt(IndexOf(parameterName)); }
		public override object SyncRoot { get { return _list; } }
		protected override DbParameter GetParameter(int index) { return _list[index]; }
		protected override DbParameter GetParameter(string parameterName) { return _list[IndexOf(parameterName)]; }
		protected override void SetParameter(int index, DbParameter value) { _list[index] = value; }
		protected override void SetParameter(string parameterName, DbParameter value) { _list[IndexOf(parameterName)] = value; }
	}

	public sealed class SqlCeCommand : DbCommand
	{
		private static readonly Regex _identityColumn = new Regex(@"\bint NOT NULL IDENTITY\b", RegexOptions.IgnoreCase);
		private static readonly Regex _top = new Regex(@"^\s*SELECT TOP \((\d+)\)", RegexOptions.IgnoreCase);
		private readonly SqlCeParameterCollection _parameters = new SqlCeParameterCollection();

		public SqlCeCommand()
		{
		}

		public SqlCeCommand(string commandText, SqlCeConnection connection, SqlCeTransaction transaction = null)
		{
			CommandText = commandText;
			Connection = connection;
			Transaction = transaction;
		}

		public override string CommandText { get; set; }
		public override int CommandTimeout { get; set; }
		public override CommandType CommandType { get; set; }
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }
		public new SqlCeConnection Connection { get; set; }
		public new SqlCeTransaction Transaction { get; set; }
		public new SqlCeParameterCollection Parameters { get { return _parameters; } }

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

		protected override DbParameterCollection DbParameterCollection { get { return _parameters; } }

		protected override DbParameter CreateDbParameter()
		{
			return new SqliteParameter();
		}

		public override void Cancel() { }
		public override void Prepare() { }

		public override int ExecuteNonQuery()
		{
			lock (Connection)
			{
				using (var command = CreateInner())
				{
					int rows = command.ExecuteNonQuery();
					if (command.CommandText.TrimStart().StartsWith("INSERT", StringComparison.OrdinalIgnoreCase))
					{
						command.CommandText = "SELECT last_insert_rowid()";
						command.Parameters.Clear();
						Connection.Identity = (long)command.ExecuteScalar();
					}
					return rows;
				}
			}
		}

		public override object ExecuteScalar()
		{
			lock (Connection)
			{
				using (var command = CreateInner())
				{
					return command.ExecuteScalar();
				}
			}
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			lock (Connection)
			{
				return new SqlCeDataReader(CreateInner().ExecuteReader(behavior));
			}
		}

		/// <summary>
		/// For a TableDirect command, whose text names a table.
		/// </summary>
		public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
		{
			// The options are ignored, and the set can only create and insert records. SQL Server
			// Compact's SqlCeResultSet is also a data reader that can read, scroll and update
			// rows.
			return new SqlCeResultSet(this);
		}

		/// <summary>
		/// Translates the text to SQLite; @@IDENTITY reads the identity kept on the connection.
		/// </summary>
		private SqliteCommand CreateInner()
		{
			string sql = _identityColumn.Replace(CommandText, "INTEGER NOT NULL").Replace("@@IDENTITY", "@identity");
			Match top = _top.Match(sql);
			if (top.Success)
			{
				sql = "SELECT" + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
			}
			var command = new SqliteCommand(sql, Connection.Inner, Transaction == null ? null : Transaction.Inner);
			foreach (DbParameter parameter in _parameters)
			{
				command.Parameters.Add(parameter);
			}
			if (sql.Contains("@identity"))
			{
				command.Parameters.Add(new SqliteParameter("identity", Connection.Identity));
			}
			return command;
		}

		internal void Insert(SqlCeUpdatableRecord record)
		{
			string columns = string.Join(", ", record.Values.Keys.Select(c => "[" + c + "]"));
			string values = string.Join(", ", record.Values.Keys.Select(c => "@" + c));
			lock (Connection)
			{
				using (var command = new SqliteCommand("INSERT INTO [" + CommandText + "] (" + columns + ") VALUES (" + values + ")", Connection.Inner))
				{
					foreach (var value in record.Values)
					{
						command.Parameters.Add(new SqliteParameter(value.Key, value.Value));
					}
					command.ExecuteNonQuery();
				}
			}
		}
	}

	public sealed class SqlCeUpdatableRecord
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

		public object this[string column]
		{
			get { return Values[column]; }
			set { Values[column] = value; }
		}
	}

	/// <summary>
	/// An updatable result set on one table, used here for inserts.
	/// </summary>
	public sealed class SqlCeResultSet
	{
		private readonly SqlCeCommand _command;

		internal SqlCeResultSet(SqlCeCommand command)
		{
			_command = command;
		}

		public SqlCeUpdatableRecord CreateRecord()
		{
			return new SqlCeUpdatableRecord();
		}

		public void Insert(SqlCeUpdatableRecord record)
		{
			_command.Insert(record);
		}

		public void Close()
		{
		}
	}

	/// <summary>
	/// LINQ to SQL reads SQL Server Compact results through this class; values are converted to the
	/// type asked for.
	/// </summary>
	public sealed class SqlCeDataReader : DbDataReader
	{
		private readonly DbDataReader _inner;

		internal SqlCeDataReader(DbDataReader inner)
		{
			_inner = inner;
		}

		public override int Depth { get { return _inner.Depth; } }
		public override int FieldCount { get { return _inner.FieldCount; } }
		public override bool HasRows { get { return _inner.HasRows; } }
		public override bool IsClosed { get { return _inner.IsClosed; } }
		public override int RecordsAffected { get { return _inner.RecordsAffected; } }
		public override object this[int ordinal] { get { return GetValue(ordinal); } }
		public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
		public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
		public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal)); }
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override string GetDataTypeName(int ordinal) { return _inner.GetDataTypeName(ordinal); }
		public override DateTime GetDateTime(int ordinal) { return _inner.GetDateTime(ordinal); }
		public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
		public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }
		public override IEnumerator GetEnumerator() { return _inner.GetEnumerator(); }
		public override Type GetFieldType(int ordinal) { return _inner.GetFieldType(ordinal); }
		public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }
		public override Guid GetGuid(int ordinal) { return _inner.GetGuid(ordinal); }
		public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }
		public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
		public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }
		public override string GetName(int ordinal) { return _inner.GetName(ordinal); }
		public override int GetOrdinal(string name) { return _inner.GetOrdinal(name); }
		public override DataTable GetSchemaTable() { return _inner.GetSchemaTable(); }
		public override string GetString(int ordinal) { return Convert.ToString(GetValue(ordinal)); }
		public override object GetValue(int ordinal) { return _inner.GetValue(ordinal); }
		public override int GetValues(object[] values) { return _inner.GetValues(values); }
		public override bool IsDBNull(int ordinal) { return _inner.IsDBNull(ordinal); }
		public override bool NextResult() { return _inner.NextResult(); }
		public override bool Read() { return _inner.Read(); }
		public override void Close() { _inner.Close(); }
	}
}
