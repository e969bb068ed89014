// Stand-in for the System.Data.OleDb classes the pages use (Mono's own throw NotImplementedException).
// Each class hands on to MySqlConnector on MariaDB. Compiled into the web assembly, where these types
// take the place of System.Data's (CS0436); OleDbType stays System.Data's.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace System.Data.OleDb
{
	public sealed class OleDbConnection : DbConnection
	{
		internal MySqlConnection Inner = new MySqlConnection();
		internal OleDbTransaction Active;

		public OleDbConnection() { }
		public OleDbConnection(string AConnectionString) { ConnectionString = AConnectionString; }

		public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
		public override string Database { get { return Inner.Database; } }
		public override string DataSource { get { return Inner.DataSource; } }
		public override string ServerVersion { get { return Inner.ServerVersion; } }
		public override ConnectionState State { get { return Inner.State; } }
		public override void ChangeDatabase(string ADatabase) { Inner.ChangeDatabase(ADatabase); }
		public override void Open() { Inner.Open(); }
		public override void Close() { Active = null; Inner.Close(); }

		public new OleDbTransaction BeginTransaction() { return (OleDbTransaction)BeginDbTransaction(IsolationLevel.Unspecified); }

		protected override DbTransaction BeginDbTransaction(IsolationLevel AIsolationLevel)
		{
			Active = new OleDbTransaction(this, Inner.BeginTransaction(AIsolationLevel));
			return Active;
		}

		protected override DbCommand CreateDbCommand() { return new OleDbCommand("", this); }
	}

	public sealed class OleDbTransaction : DbTransaction
	{
		private readonly OleDbConnection FConnection;
		internal readonly MySqlTransaction Inner;
		private bool FDone;

		internal OleDbTransaction(OleDbConnection AConnection, MySqlTransaction AInner) { FConnection = AConnection; Inner = AInner; }

		public new OleDbConnection Connection { get { return FConnection; } }
		protected override DbConnection DbConnection { get { return FConnection; } }
		public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }

		public override void Commit() { Inner.Commit(); End(); }

		// As OleDb's: a transaction already committed or rolled back can't be rolled back.
		public override void Rollback()
		{
			if (FDone) throw new InvalidOperationException("This OleDbTransaction has completed; it is no longer usable.");
			Inner.Rollback();
			End();
		}

		private void End()
		{
			FDone = true;
			if (FConnection.Active == this) FConnection.Active = null;
		}
	}

	public sealed class OleDbCommand : DbCommand
	{
		private OleDbConnection FConnection;
		private readonly OleDbParameterCollection FParameters = new OleDbParameterCollection();

		public OleDbCommand() { CommandText = ""; }
		public OleDbCommand(string ACommandText, OleDbConnection AConnection) { CommandText = ACommandText; FConnection = AConnection; }

		public override string CommandText { get; set; }
		/// <summary>
		/// CommandTimeout starts at 0 here, and Build passes neither it nor CommandType to
		/// MySqlCommand. This is unlike System.Data's OleDbCommand, whose timeout defaults to 30
		/// seconds and whose CommandType, Text by default, decides how CommandText is read.
		/// </summary>
		public override int CommandTimeout { get; set; }
		public override CommandType CommandType { get; set; }
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }

		public new OleDbConnection Connection { get { return FConnection; } set { FConnection = value; } }
		protected override DbConnection DbConnection { get { return FConnection; } set { FConnection = (OleDbConnection)value; } }
		/// <summary>
		/// This property is never read when the command runs, and the connection's open transaction
		/// is always used. System.Data's OleDbCommand instead throws if the connection has a
		/// pending transaction and the command's Transaction is not set.
		/// </summary>
		public new OleDbTransaction Transaction { get; set; }
		protected override DbTransaction DbTransaction { get { return Transaction; } set { Transaction = (OleDbTransaction)value; } }
		public new OleDbParameterCollection Parameters { get { return FParameters; } }
		protected override DbParameterCollection DbParameterCollection { get { return FParameters; } }

		// The command runs in the connection's open transaction, as it did under OleDb; parameters are
		// passed on by position, unnamed, for the ? placeholders.
		private MySqlCommand Build()
		{
			MySqlCommand vCommand = new MySqlCommand(Dialect(CommandText), FConnection.Inner);
			if (FConnection.Active != null) vCommand.Transaction = FConnection.Active.Inner;
			foreach (OleDbParameter vParameter in FParameters)
				vCommand.Parameters.Add(new MySqlParameter { Value = vParameter.Value ?? DBNull.Value });
			return vCommand;
		}

		// Access takes table-qualified columns in the ORDER BY of a UNION; MariaDB takes the bare names.
		private static string Dialect(string ASql)
		{
			int vUnion = ASql.LastIndexOf(" UNION ", StringComparison.OrdinalIgnoreCase);
			int vOrder = ASql.LastIndexOf("ORDER BY", StringComparison.OrdinalIgnoreCase);
			if (vUnion < 0 || vOrder < vUnion) return ASql;
			return ASql.Substring(0, vOrder) + Regex.Replace(ASql.Substring(vOrder), @"\b\w+\.(\w+)", "$1");
		}

		/// <summary>
		/// Cancel and Prepare do nothing in this stub. In System.Data's OleDbCommand, Cancel tries
		/// to stop a running command and Prepare creates a compiled version of it on the data
		/// source.
		/// </summary>
		public override void Cancel() { }
		public override void Prepare() { }
		protected override DbParameter CreateDbParameter() { return new OleDbParameter(); }
		public override int ExecuteNonQuery() { using (MySqlCommand vCommand = Build()) return vCommand.ExecuteNonQuery(); }
		public override object ExecuteScalar() { using (MySqlCommand vCommand = Build()) return vCommand.ExecuteScalar(); }
		public new OleDbDataReader ExecuteReader() { return (OleDbDataReader)ExecuteDbDataReader(CommandBehavior.Default); }
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior ABehavior) { return new OleDbDataReader(Build().ExecuteReader(ABehavior)); }
	}

	public sealed class OleDbDataReader : DbDataReader
	{
		private readonly MySqlDataReader FInner;

		internal OleDbDataReader(MySqlDataReader AInner) { FInner = AInner; }

		public override object this[int AOrdinal] { get { return FInner.GetValue(AOrdinal); } }
		public override object this[string AName] { get { return FInner.GetValue(GetOrdinal(AName)); } }
		public override int Depth { get { return FInner.Depth; } }
		public override int FieldCount { get { return FInner.FieldCount; } }
		public override bool HasRows { get { return FInner.HasRows; } }
		public override bool IsClosed { get { return FInner.IsClosed; } }
		public override int RecordsAffected { get { return FInner.RecordsAffected; } }

		public override int GetOrdinal(string AName)
		{
			for (int i = 0; i < FInner.FieldCount; i++)
				if (string.Equals(FInner.GetName(i), AName, StringComparison.OrdinalIgnoreCase)) return i;
			throw new IndexOutOfRangeException(AName);
		}

		public override bool GetBoolean(int i) { return Convert.ToBoolean(FInner.GetValue(i)); }
		public override byte GetByte(int i) { return Convert.ToByte(FInner.GetValue(i)); }
		public override long GetBytes(int i, long AOffset, byte[] ABuffer, int ABufferOffset, int ALength) { return FInner.GetBytes(i, AOffset, ABuffer, ABufferOffset, ALength); }
		public override char GetChar(int i) { return FInner.GetChar(i); }
		public override long GetChars(int i, long AOffset, char[] ABuffer, int ABufferOffset, int ALength) { return FInner.GetChars(i, AOffset, ABuffer, ABufferOffset, ALength); }
		public override string GetDataTypeName(int i) { return FInner.GetDataTypeName(i); }
		public override DateTime GetDateTime(int i) { return Convert.ToDateTime(FInner.GetValue(i)); }
		public override decimal GetDecimal(int i) { return Convert.ToDecimal(FInner.GetValue(i)); }
		public override double GetDouble(int i) { return Convert.ToDouble(FInner.GetValue(i)); }
		public override Type GetFieldType(int i) { return FInner.GetFieldType(i); }
		public override float GetFloat(int i) { return Convert.ToSingle(FInner.GetValue(i)); }
		public override Guid GetGuid(int i) { return FInner.GetGuid(i); }
		public override short GetInt16(int i) { return Convert.ToInt16(FInner.GetValue(i)); }
		public override int GetInt32(int i) { return Convert.ToInt32(FInner.GetValue(i)); }
		public override long GetInt64(int i) { return Convert.ToInt64(FInner.GetValue(i)); }
		public override string GetName(int i) { return FInner.GetName(i); }
		public override string GetString(int i) { return Convert.ToString(FInner.GetValue(i)); }
		public override object GetValue(int i) { return FInner.GetValue(i); }
		public override int GetValues(object[] AValues) { return FInner.GetValues(AValues); }
		public override bool IsDBNull(int i) { return FInner.IsDBNull(i); }
		public override DataTable GetSchemaTable() { return FInner.GetSchemaTable(); }
		public override bool NextResult() { return FInner.NextResult(); }
		public override bool Read() { return FInner.Read(); }
		public override void Close() { FInner.Close(); }
		public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
	}

	public sealed class OleDbDataAdapter : DbDataAdapter
	{
		public new OleDbCommand SelectCommand { get { return (OleDbCommand)base.SelectCommand; } set { base.SelectCommand = value; } }
		public new OleDbCommand InsertCommand { get { return (OleDbCommand)base.InsertCommand; } set { base.InsertCommand = value; } }
		public new OleDbCommand UpdateCommand { get { return (OleDbCommand)base.UpdateCommand; } set { base.UpdateCommand = value; } }
		public new OleDbCommand DeleteCommand { get { return (OleDbCommand)base.DeleteCommand; } set { base.DeleteCommand = value; } }
	}

	public sealed class OleDbParameter : DbParameter
	{
		public OleDbParameter() { }
		public OleDbParameter(string AName, object AValue) { ParameterName = AName; Value = AValue; }
		public OleDbParameter(string AName, OleDbType AType) { ParameterName = AName; OleDbType = AType; }

		public OleDbType OleDbType { get; set; }
		public override DbType DbType { get; set; }
		/// <summary>
		/// Direction starts at 0, not at Input as in System.Data's OleDbParameter, and Build passes
		/// on only Value, so Direction, Size and the type settings have no effect.
		/// </summary>
		public override ParameterDirection Direction { get; set; }
		public override bool IsNullable { get; set; }
		public override string ParameterName { get; set; }
		public override int Size { get; set; }
		public override string SourceColumn { get; set; }
		public override bool SourceColumnNullMapping { get; set; }
		public override DataRowVersion SourceVersion { get; set; }
		public override object Value { get; set; }
		public override void ResetDbType() { DbType = DbType.String; }
	}

	public sealed class OleDbParameterCollection : DbParameterCollection
	{
		private readonly List<OleDbParameter> FItems = new List<OleDbParameter>();

		public OleDbParameter Add(OleDbParameter AParameter) { FItems.Add(AParameter); return AParameter; }
		public OleDbParameter Add(string AName, OleDbType AType) { return Add(new OleDbParameter(AName, AType)); }
		public OleDbParameter AddWithValue(string AName, object AValue) { return Add(new OleDbParameter(AName, AValue)); }

		public override int Count { get { return FItems.Count; } }
		public override object SyncRoot { get { return FItems; } }
		/// <summary>
		/// A null is stored as it is, unlike System.Data's collection, which throws
		/// ArgumentNullException; a parameter already in another collection is also accepted rather
		/// than refused.
		/// </summary>
		public override int Add(object AValue) { FItems.Add((OleDbParameter)AValue); return FItems.Count - 1; }
		public override void AddRange(Array AValues) { foreach (object vValue in AValues) Add(vValue); }
		public override void Clear() { FItems.Clear(); }
		public override bool Contains(object AValue) { return FItems.Contains((OleDbParameter)AValue); }
		public override bool Contains(string AName) { return IndexOf(AName) >= 0; }
		public override void CopyTo(Array AArray, int AIndex) { ((ICollection)FItems).CopyTo(AArray, AIndex); }
		public override IEnumerator GetEnumerator() { return FItems.GetEnumerator(); }
		public override int IndexOf(object AValue) { return FItems.IndexOf((OleDbParameter)AValue); }
		public override int IndexOf(string AName) { return FItems.FindIndex(p => p.ParameterName == AName); }
		public override void Insert(int AIndex, object AValue) { FItems.Insert(AIndex, (OleDbParameter)AValue); }
		public override void Remove(object AValue) { FItems.Remove((OleDbParameter)AValue); }
		public override void RemoveAt(int AIndex) { FItems.RemoveAt(AIndex); }
		public override void RemoveAt(string AName) { FItems.RemoveAt(IndexOf(AName)); }
		protected override DbParameter GetParameter(int AIndex) { return FItems[AIndex]; }
		protected override DbParameter GetParameter(string AName) { return FItems[IndexOf(AName)]; }
		protected override void SetParameter(int AIndex, DbParameter AValue) { FItems[AIndex] = (OleDbParameter)AValue; }
		protected override void SetParameter(string AName, DbParameter AValue) { FItems[IndexOf(AName)] = (OleDbParameter)AValue; }
	}
}
