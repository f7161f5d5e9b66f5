// Stand-in for the host's SAS.Tasks.Toolkit.SasServer. The stand-in SAS server is a folder whose
// path is the server's name; it holds one SQLite database per SAS library (see OleDb.cs).
using System.Data.OleDb;

namespace SAS.Tasks.Toolkit
{
    public class SasServer
    {
        private readonly string name;

        public SasServer(string name) { this.name = name; }

        /// <summary>A new, closed connection to the server's libraries.</summary>
        public OleDbConnection GetOleDbConnection()
        {
            return new OleDbConnection("Data Source=" + name);
        }
    }
}
