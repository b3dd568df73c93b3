using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataBase.Tests
{
    /// <summary>
    /// A site folder to log into, the SQL Server stand-in on a new database in it, and SqlServer
    /// on the stand-in.
    /// </summary>
    public class Site
    {
        public string Root = Path.Combine(Path.GetTempPath(), "DataBaseTests" + Guid.NewGuid().ToString("N")) + "/";
        public SqlServer Db;

        public Site()
        {
            // App.config must be read before the request is faked; after that it no longer is
            Db = new SqlServer("SqlServer");
            string dataSource = Db.myConn.DataSource;
            Directory.CreateDirectory(Root);
            AppDomain.CurrentDomain.SetData(".appPath", Root);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            SqlServerStub.TdsServer.Start(Convert.ToInt32(dataSource.Split(',')[1]), Root + "test.db", null);
        }

        /// <summary>
        /// Starts a request on this thread, as error needs one.
        /// </summary>
        public void Request()
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", new StringWriter()));
        }

        /// <summary>
        /// The lines of today's ErrLog.
        /// </summary>
        public string[] Log()
        {
            string file = Root + "ErrLog/" + DateTime.Now.ToString("yyyy-MM-dd") + "Log.txt";
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }
    }

    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<Site>
    {
    }
}
