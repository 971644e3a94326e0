// Stand-in for the NuGet package Tibero.DataAccess.Client, which is not served here.
// ADO.NET shaped types only: there is no Tibero wire protocol here, so opening a connection
// always ends in a TiberoException, as a driver reports it when no server answers.
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Tibero.DataAccess.Client
{
    public class TiberoException : DbException
    {
        public TiberoException(string message, Exception? innerException = null) : base(message, innerException) { }
    }

    public class TiberoConnection : DbConnection
    {
        private ConnectionState _state = ConnectionState.Closed;

        public TiberoConnection(string connectionString) => ConnectionString = connectionString;

        [AllowNull]
        public override string ConnectionString { get; set; }

        public override string Database => Setting("DB_NAME");

        public override string DataSource => Setting("HOST") + ":" + Setting("PORT");

        public override string ServerVersion => string.Empty;

        public override ConnectionState State => _state;

        /// <summary>
        /// Reaches for the HOST/PORT of the connection string. A refused or silent port fails as a
        /// network error; a port that answers still fails, since no Tibero protocol is built in.
        /// </summary>
        public override void Open()
        {
            string host = Setting("HOST");
            if (!int.TryParse(Setting("PORT"), out int port))
                throw new TiberoException("TBR-2131: Invalid connection string: HOST/PORT missing.");

            _state = ConnectionState.Connecting;
            try
            {
                using var client = new TcpClient();
                if (!client.ConnectAsync(host, port).Wait(TimeSpan.FromSeconds(5)))
                    throw new TiberoException($"TBR-2131: Generic I/O error: connection to {host}:{port} timed out.");
            }
            catch (AggregateException e)
            {
                throw new TiberoException($"TBR-2131: Generic I/O error: unable to connect to {host}:{port}.", e.InnerException);
            }
            catch (SocketException se)
            {
                throw new TiberoException($"TBR-2131: Generic I/O error: unable to connect to {host}:{port}.", se);
            }
            finally
            {
                _state = ConnectionState.Closed;
            }
            throw new TiberoException($"TBR-2131: Generic I/O error: {host}:{port} did not answer as a Tibero server.");
        }

        public override void Close() => _state = ConnectionState.Closed;

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();

        public new TiberoCommand CreateCommand() => new TiberoCommand(string.Empty, this);

        protected override DbCommand CreateDbCommand() => CreateCommand();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) =>
            throw new InvalidOperationException("The connection is not open.");

        /// <summary>A key's value inside the "(KEY=value)" Data Source part of the connection string.</summary>
        private string Setting(string key)
        {
            var m = Regex.Match(ConnectionString ?? string.Empty, @"\(\s*" + key + @"\s*=\s*([^)]*)\)", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value.Trim() : string.Empty;
        }
    }

    public class TiberoCommand : DbCommand
    {
        public TiberoCommand(string commandText, TiberoConnection? connection)
        {
            CommandText = commandText;
            DbConnection = connection;
        }

        [AllowNull]
        public override string CommandText { get; set; }

        public override int CommandTimeout { get; set; } = 30;

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection? DbConnection { get; set; }

        protected override DbParameterCollection DbParameterCollection => throw new NotSupportedException("Parameters are not supported by this stand-in.");

        protected override DbTransaction? DbTransaction { get; set; }

        public override void Cancel() { }

        public override void Prepare() { }

        protected override DbParameter CreateDbParameter() => throw new NotSupportedException();

        /// <summary>Commands can only run on an open connection, which this stand-in never has.</summary>
        private TiberoException NotOpen() => new TiberoException("TBR-2077: The connection is not open.");

        public override int ExecuteNonQuery() => throw NotOpen();

        public override object? ExecuteScalar() => throw NotOpen();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => throw NotOpen();
    }

    public class TiberoDataAdapter : DbDataAdapter
    {
        public TiberoDataAdapter(string selectCommandText, TiberoConnection connection)
        {
            SelectCommand = new TiberoCommand(selectCommandText, connection);
        }
    }
}
