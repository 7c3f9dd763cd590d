// Stand-in for System.Data.OracleClient and the Oracle database, which can't be had here.
// It keeps only the members that ExportDataControl calls and hands each on to SQLite through
// Mono.Data.Sqlite, so the query really runs on the SQLite file that the connection string
// names ("Data Source=<file>").
using Mono.Data.Sqlite;

namespace System.Data.OracleClient
{
	public class OracleConnection
	{
		internal readonly SqliteConnection connection;

		public OracleConnection(string connectionString)
		{
			connection = new SqliteConnection(connectionString);
		}

		public ConnectionState State
		{
			get
			{
				return connection.State;
			}
		}

		public void Open()
		{
			connection.Open();
		}

		public void Close()
		{
			connection.Close();
		}
	}

	public class OracleCommand
	{
		private readonly SqliteCommand command;

		public OracleCommand(string commandText, OracleConnection connection)
		{
			command = new SqliteCommand(commandText, connection.connection);
		}

		public OracleDataReader ExecuteReader()
		{
			return new OracleDataReader(command.ExecuteReader());
		}
	}

	public class OracleDataReader
	{
		private readonly SqliteDataReader reader;

		internal OracleDataReader(SqliteDataReader reader)
		{
			this.reader = reader;
		}

		public bool HasRows
		{
			get
			{
				return reader.HasRows;
			}
		}

		public int FieldCount
		{
			get
			{
				return reader.FieldCount;
			}
		}

		public bool IsClosed
		{
			get
			{
				return reader.IsClosed;
			}
		}

		public object this[int i]
		{
			get
			{
				return reader[i];
			}
		}

		public string GetName(int i)
		{
			return reader.GetName(i);
		}

		public bool Read()
		{
			return reader.Read();
		}

		public void Close()
		{
			reader.Close();
		}
	}
}
