/*
 * Sets up two databases from SQL scripts and signs in an administrator, then runs parameter,
 * seed-section, vendor and work-task jobs of the business layer and prints each result to the
 * console. The signed-in user lives in ManageProvider and is shared by every call after the
 * sign-in, and the shown log writers take the author of each entry from it. Each job's rows must
 * be inserted before the job that reads them runs. With "host" as the first argument, the run ends
 * by serving the production-line service over the same databases until Enter is pressed.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.ServiceModel;
using System.Text;
using Mirara.Business;
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Utilities;
using SqlServerReplacement;

namespace TrackDemo
{
    /// <summary>
    /// Makes fresh Track and Base databases from src/Database, signs a user in and runs a few jobs of the business
    /// layer, printing what they give back.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // UTF-8 without a byte-order mark, so the Chinese names and values print as text.
            Console.OutputEncoding = new UTF8Encoding(false);
            // Each database is created from the script of the same name under Database next to the
            // executable, on the connection string named here.
            CreateDatabase("ConnectionString_Base", "Base");
            CreateDatabase("ConnectionString_Track", "Track");
            // The later business calls run under this user.
            ManageProvider.Provider.AddCurrent(new IManageUser { UserId = "admin", Account = "admin", UserName = "管理员" });
            // The vendor inserted below names "m1" as its Contact, so this user row has to exist
            // in Base first.
            new ProviderDatabase("ConnectionString_Base").ExecuteBySql(new StringBuilder("INSERT INTO Base_User (UserId, Account, RealName) VALUES ('m1', 'li', '李经理')"));

            TRC_ParaSetBll paraSet = new TRC_ParaSetBll();
            paraSet.Repository().Insert(new TRC_ParaSet { Category = "标签", ParaCode = "IsRCodeYaojianDisplay", ParaName = "辅料标签显示尺寸", ParaValue = "1" });
            paraSet.Repository().Insert(new TRC_ParaSet { Category = "系统", ParaCode = "corpName", ParaName = "企业名称", ParaValue = "示例药业" });
            Console.WriteLine("Parameter categories: " + string.Join(", ", Column(paraSet.GetList(""), "Category")));
            Console.WriteLine("corpName = " + paraSet.GetParaSetInfo("", "corpName").ParaValue);
            Console.WriteLine("IsRCodeYaojianDisplay: " + paraSet.IsRCodeYaojianDisplay());

            TRC_SeedSectionBll sections = new TRC_SeedSectionBll();
            foreach (int order in new[] { 1, 2 })
            {
                // For order 1 this gives the range "81000" to "81999"; for order 2, "82000" to
                // "82999".
                TRC_SeedSection section = new TRC_SeedSection { SeedID = 1, OrderNum = order, StrJCode = "8" + order + "000", EndJCode = "8" + order + "999" };
                section.Create();
                sections.Repository().Insert(section);
            }
            // Finds the section inserted with OrderNum 2, whose start code is "82000".
            TRC_SeedSection second = sections.Repository().FindEntity("OrderNum", 2);
            Console.WriteLine("Move section " + second.StrJCode + " up: " + sections.SetOrderNum(second.ID.ToString(), "1", "2", "U")
                + "; again: " + sections.SetOrderNum(second.ID.ToString(), "1", "1", "U"));
            // Page 1 of at most 10 rows, sorted by OrderNum ascending; the page call takes the
            // grid by ref and can write paging results back into it.
            JqGridParam grid = new JqGridParam { page = 1, rows = 10, sidx = "OrderNum", sord = "asc" };
            foreach (TRC_SeedSection section in sections.GetPageList("1", "", ref grid))
            {
                Console.WriteLine("  section " + section.OrderNum + ": " + section.StrJCode + " - " + section.EndJCode);
            }

            TRC_PackageVendorBll vendors = new TRC_PackageVendorBll();
            vendors.Repository().Insert(new TRC_PackageVendor { Code = "V1", Name = "纸箱厂", Contact = "m1" });
            // A new grid, so nothing the first page call wrote back carries into the vendor query.
            grid = new JqGridParam { page = 1, rows = 10, sidx = "Code", sord = "asc" };
            foreach (DataRow row in vendors.GetPageList("", "", ref grid).Rows)
            {
                // grid.records is read after the call, so it shows what GetPageList wrote back
                // through the ref parameter.
                Console.WriteLine("Vendor " + row["Code"] + " " + row["Name"] + ", manager " + row["managename"] + " (" + grid.records + " in all)");
            }

            // A production order from SAP becomes a task numbered by usp_CreateAutoNo; the line client pauses it.
            new ProviderDatabase("ConnectionString_Track").ExecuteBySql(new StringBuilder(
                @"INSERT INTO TRC_Product (ID, TypeNo, ProductName) VALUES (1, 'T1', '阿莫西林胶囊');
                  INSERT INTO TRC_Materiel_SAP (ID, ProductNo) VALUES (5, 'SAP-1'); INSERT INTO TRC_MaterielProduct (MaterielID, ProductID) VALUES (5, 1);
                  INSERT INTO TRC_WorkLine ([LineNo], LineName) VALUES ('L1', '一线')"));
            TRC_WorkTaskBll tasks = new TRC_WorkTaskBll();
            JsonMessage created = tasks.NewSapTask(new TRC_WorkTaskBll.SAPTask { Processorder_No = "PO-1", Material_No = "SAP-1", Gmp_batch = "B01", Ciquantity = 1000, Production_Line = "L1" });
            // Finds the task by batch number; indexing [0] throws if NewSapTask left no task with
            // batch "B01".
            TRC_WorkTask task = tasks.GetWorkTasksByParam(new TRC_WorkTask { BatchNo = "B01" })[0];
            Console.WriteLine(created.Message + ": task " + task.TaskNo + ", " + task.TaskCount + " planned, status " + task.Status);
            Console.WriteLine("Pause from the line: " + tasks.TaskAction(task.TaskNo, 0, ZENLENIA.Track.Service.TaskStatus.暂停, "line-1").Result
                + ", status now " + tasks.GetWorkTasksByParam(new TRC_WorkTask { TaskNo = task.TaskNo })[0].Status);

            // "host": the production-line service answers on these databases until Enter; the line client signs in to nothing.
            if (args.Length > 0 && args[0] == "host")
            {
                // Signs out, so calls served by the host find no current user.
                ManageProvider.Provider.AddCurrent(null);
                // The address comes from the TaskServiceUrl app setting; the using block closes
                // the host once Enter is read.
                using (ServiceHost host = TaskServiceHost.Open(new Uri(ConfigurationManager.AppSettings["TaskServiceUrl"])))
                {
                    Console.WriteLine("Production-line service (ITaskManage) at " + host.BaseAddresses[0] + "; Enter stops it.");
                    Console.ReadLine();
                }
            }
        }

        /// <summary>
        /// Returns one string per row of the named column, in row order; an empty table gives an
        /// empty array.
        /// </summary>
        private static string[] Column(DataTable table, string column)
        {
            string[] values = new string[table.Rows.Count];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = table.Rows[i][column].ToString();
            }
            return values;
        }

        /// <summary>
        /// Throws ConfigurationErrorsException through GetSettings when no connection string has
        /// that name, and throws from File.ReadAllText when the script file is absent.
        /// </summary>
        private static void CreateDatabase(string connectionName, string database)
        {
            string script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database", database + ".sql"));
            ReplacementConnection.CreateDatabase(DbFactory.GetSettings(connectionName).ConnectionString, script);
        }
    }
}
