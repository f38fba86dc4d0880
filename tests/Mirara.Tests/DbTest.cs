using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using Mirara.DataAccess;
using Mirara.Utilities;
using SqlServerReplacement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mirara.Tests
{
    /// <summary>
    /// Each test starts on fresh Track and Base databases made from src/Database, with a user signed in.
    /// </summary>
    public abstract class DbTest
    {
        protected DbTest()
        {
            Create("ConnectionString_Base", "Base");
            Create("ConnectionString_Track", "Track");
            HttpContext.Current = null;
            foreach (var setting in changed)
            {
                Setting(setting.Key, setting.Value);
            }
            changed.Clear();
            ManageProvider.Provider.AddCurrent(new IManageUser { UserId = "u1", Account = "admin", UserName = "管理员", ObjectId = "d1" });
        }

        private static void Create(string connectionName, string database)
        {
            string script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", database + ".sql"));
            ReplacementConnection.CreateDatabase(DbFactory.GetSettings(connectionName).ConnectionString, script);
        }

        static DbTest()
        {
            // The program's folder is the web application's root, so that a request of a test's own maps paths into it.
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            AppDomain.CurrentDomain.SetData(".appPath", folder.EndsWith("/") ? folder : folder + "/");
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // System.Web starts once per process; started here, the jobs that use it later (HttpUtility among them)
            // leave the test's settings in place.
            WebRequest();
            HttpContext.Current = null;
        }

        /// <summary>
        /// A web request for the jobs that map paths through HttpContext, as the web layer hands them one. Mono's
        /// System.Web, once started outside a web server, reads settings from the config file of the process's
        /// program (the test host's), so the test's own config file is put back in place.
        /// </summary>
        protected static HttpContext WebRequest(StringWriter response = null)
        {
            object own = ConfigSystem.GetValue(null);
            HttpContext context = HttpContext.Current = new HttpContext(new Request(response ?? new StringWriter()));
            ConfigSystem.SetValue(null, own);
            return context;
        }

        /// <summary>
        /// Where ConfigurationManager keeps the settings it has read.
        /// </summary>
        private static readonly FieldInfo ConfigSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);

        private static readonly Dictionary<string, string> changed = new Dictionary<string, string>();

        /// <summary>
        /// An appSetting as a site's config file would hold it (null: none), until the next test starts. The settings the
        /// process has read are changed where ConfigurationManager keeps them.
        /// </summary>
        protected static void Setting(string key, string value)
        {
            object system = ConfigSystem.GetValue(null);
            Configuration configuration = (Configuration)system.GetType().GetProperty("Configuration", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(system, null);
            KeyValueConfigurationCollection settings = configuration.AppSettings.Settings;
            if (!changed.ContainsKey(key))
            {
                changed[key] = settings[key] == null ? null : settings[key].Value;
            }
            settings.Remove(key);
            if (value != null)
            {
                settings.Add(key, value);
            }
        }

        /// <summary>
        /// A request whose response also holds the files sent to it, which Mono's SimpleWorkerRequest leaves out.
        /// </summary>
        private sealed class Request : SimpleWorkerRequest
        {
            public Request(TextWriter response) : base("default.aspx", "", response)
            {
            }

            public override void SendResponseFromFile(string filename, long offset, long length)
            {
                byte[] content = File.ReadAllBytes(filename);
                SendResponseFromMemory(content, content.Length);
            }
        }

        /// <summary>
        /// An uploaded file, as the web layer hands one to a job.
        /// </summary>
        protected sealed class UploadedFile : HttpPostedFileBase
        {
            private readonly string name;
            private readonly byte[] content;

            public UploadedFile(string name, byte[] content)
            {
                this.name = name;
                this.content = content;
            }

            public override string FileName { get { return name; } }
            public override int ContentLength { get { return content.Length; } }
            public override Stream InputStream { get { return new MemoryStream(content); } }
            public override void SaveAs(string filename) { File.WriteAllBytes(filename, content); }
        }

        /// <summary>
        /// The first page of a grid, twenty rows in ascending order of sidx.
        /// </summary>
        protected static JqGridParam Grid(string sidx = "ID")
        {
            return new JqGridParam { page = 1, rows = 20, sidx = sidx, sord = "asc" };
        }

        /// <summary>
        /// The rows of a query on the Track database, as a test reads back what a job wrote.
        /// </summary>
        protected static DataTable Rows(string sql)
        {
            return new ProviderDatabase("ConnectionString_Track").FindTableBySql(sql);
        }

        /// <summary>
        /// Runs SQL on the database of connectionName, as a row setup for a test.
        /// </summary>
        protected static void Sql(string sql, string connectionName = "ConnectionString_Track")
        {
            new ProviderDatabase(connectionName).ExecuteBySql(new System.Text.StringBuilder(sql));
        }
    }
}
