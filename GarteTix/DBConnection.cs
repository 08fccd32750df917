using System.Data;
using System.Data.SQLite;

namespace GarteTix
{
    /// <summary>
    /// The one database connection of the program (project save to and load from the database).
    /// The database is the SQLite file DatabaseName + ".sqlite"; Host, User and Password are kept
    /// as the callers set them (SQLite has no server login). IsConnect opens the connection when
    /// there is none or the callers have closed it.
    /// </summary>
    public class DBConnection
    {
        private static DBConnection instance;
        private static readonly object padlock = new object();

        public string DatabaseName { get; set; } = "";
        public string Host { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public SQLiteConnection Connection { get; private set; }

        private DBConnection()
        {
        }

        public static DBConnection Instance()
        {
            lock (padlock)
            {
                if (instance == null) instance = new DBConnection();
                return instance;
            }
        }

        public bool IsConnect()
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
            {
                SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
                builder.DataSource = DatabaseName + ".sqlite";
                Connection = new SQLiteConnection(builder.ConnectionString);
                Connection.Open();
            }
            return Connection.State == ConnectionState.Open;
        }

        public void Close()
        {
            if (Connection != null) Connection.Close();
        }
    }
}
