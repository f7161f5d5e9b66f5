// Stand-in for System.Data.OleDb, which Mono does not implement. It hands the work on to SQLite
// through Mono.Data.Sqlite: the data source is the stand-in SAS server's folder, and each
// LIBREF.db file in it is attached under its libref, so that work._columnMetadata and LIB.MEMBER
// resolve as the task's SQL writes them. SAS's put(value, w.) is registered as a SQLite function,
// and the column name notnull, an operator in SQLite, is quoted.
// As the SAS provider does, character columns come back as strings and numeric ones as doubles.
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        static OleDbConnection()
        {
            SqliteFunction.RegisterFunction(typeof(PutFunction));
        }

        private readonly string folder;
        internal SqliteConnection Sqlite { get; private set; }

        public OleDbConnection(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            folder = (string)builder["Data Source"];
        }

        public void Open()
        {
            if (!Directory.Exists(folder))
                throw new InvalidOperationException(string.Format("The SAS server {0} cannot be reached.", folder));
            Sqlite = new SqliteConnection("Data Source=:memory:");
            Sqlite.Open();
            foreach (string file in Directory.GetFiles(folder, "*.db"))
            {
                using (var attach = Sqlite.CreateCommand())
                {
                    attach.CommandText = string.Format("attach database ? as \"{0}\"", Path.GetFileNameWithoutExtension(file));
                    attach.Parameters.Add(new SqliteParameter { Value = file });
                    attach.ExecuteNonQuery();
                }
            }
        }

        public void Close()
        {
            if (Sqlite != null)
            {
                Sqlite.Dispose();
                Sqlite = null;
            }
        }

        public void Dispose() { Close(); }
    }

    public class OleDbCommand : IDisposable
    {
        private readonly string commandText;
        private readonly OleDbConnection connection;
        private SqliteCommand command;

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            this.commandText = commandText;
            this.connection = connection;
            Parameters = new OleDbParameterCollection();
        }

        /// <summary>Values for the ? markers of the command, in their order.</summary>
        public OleDbParameterCollection Parameters { get; private set; }

        public OleDbDataReader ExecuteReader()
        {
            if (connection.Sqlite == null)
                throw new InvalidOperationException("ExecuteReader requires an open connection.");
            command = connection.Sqlite.CreateCommand();
            // SAS's SQL has no NOTNULL operator, so there the word can only name a column.
            command.CommandText = Regex.Replace(commandText, @"\bnotnull\b", "\"notnull\"", RegexOptions.IgnoreCase);
            foreach (object value in Parameters.Values)
                command.Parameters.Add(new SqliteParameter { Value = value });
            return new OleDbDataReader(command.ExecuteReader());
        }

        public void Dispose()
        {
            if (command != null)
                command.Dispose();
        }
    }

    public class OleDbParameterCollection
    {
        internal List<object> Values = new List<object>();

        public void AddWithValue(string parameterName, object value) { Values.Add(value); }
    }

    public class OleDbDataReader : IDisposable
    {
        private readonly SqliteDataReader reader;

        internal OleDbDataReader(SqliteDataReader reader) { this.reader = reader; }

        public int FieldCount { get { return reader.FieldCount; } }

        public bool Read() { return reader.Read(); }

        public object this[int ordinal]
        {
            get
            {
                object value = reader.GetValue(ordinal);
                if (value is string || value is DBNull)
                    return value;
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
        }

        public void Close() { reader.Close(); }

        public void Dispose() { reader.Dispose(); }
    }

    /// <summary>SAS's put(value, w.): the number rounded and right-aligned in w characters.</summary>
    [SqliteFunction(Name = "put", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal class PutFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            int width = Convert.ToInt32(args[1], CultureInfo.InvariantCulture);
            string text = args[0] == null || args[0] is DBNull ? "."
                : Math.Round(Convert.ToDouble(args[0], CultureInfo.InvariantCulture), MidpointRounding.AwayFromZero)
                    .ToString(CultureInfo.InvariantCulture);
            return text.Length > width ? new string('*', width) : text.PadLeft(width);
        }
    }
}
