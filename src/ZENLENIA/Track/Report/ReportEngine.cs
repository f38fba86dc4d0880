/*
 * Builds reports from plug-in folders under the application's ReportPlugIn directory, where each
 * folder holds an .rdlc template and an encoded .sql script. A call first resolves the folder and
 * decodes the script, then runs the SQL through the shared MasterDB provider with the caller's
 * parameters. It binds the result tables to the template's data sets in order and then either
 * returns the viewer or renders it to PDF, Excel or Word under a ReportExportData folder. Every
 * path built from a name is checked by IsPathWithin before the file system is touched.
 */
using Microsoft.Reporting.WebForms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Xml;

namespace ZENLENIA.Track.Report
{
    public class ReportEngine
    {
        /// <summary>
        /// Shared by every call in the process; it stays null until the MasterDB getter first runs,
        /// unless a caller assigns one through the setter.
        /// </summary>
        private static ZENLENIA.OP.DataProvider _MasterDB;
        public static ZENLENIA.OP.DataProvider MasterDB
        {
            get
            {
                // The provider is created on the first read from the "ConnectionString_Track"
                // setting and reused afterwards; assigning the setter replaces it for all later
                // reports.
                if (_MasterDB == null)
                {
                    _MasterDB = ZENLENIA.OP.DataProvider.GetProvider("ConnectionString_Track");
                }
                return _MasterDB;
            }
            set
            {
                _MasterDB = value;
            }
        }

        /// <summary>
        /// 从数据库加载数据源
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        private static DataSet GetDataSource(string sql, Dictionary<string, object> pars = null)
        {
            try
            {
                List<SqlParameter> parArr = new List<SqlParameter>();
                if (pars != null && pars.Count > 0)
                {
                    foreach (KeyValuePair<string, object> item in pars)
                    {
                        // Each dictionary key becomes a named parameter with "@" prefixed, so a
                        // key "TaskNo" matches "@TaskNo" in the script; keys must not include the
                        // "@" themselves.
                        parArr.Add(new SqlParameter("@" + item.Key, item.Value));
                    }
                }
                return MasterDB.ExecuteDataSet(sql, parArr.ToArray());
            }
            catch (Exception ex)
            {
                // Any failure from building parameters or executing is re-raised as a plain
                // Exception that carries only the original message.
                throw new Exception("从数据库加载数据出错，原因为：" + ex.Message);
            }
        }

        /// <summary>
        /// 根据报表名称获取报表文件的路径和对应的SQL脚本
        /// </summary>
        /// <param name="reportName"></param>
        /// <returns></returns>
        private static void GetRDLCFileAndSQL(string reportName, out string rdlcFilePath, out string sql)
        {
            //检测报表名称是否为空
            if (string.IsNullOrEmpty(reportName))
            {
                throw new Exception("未指定报表名称！");
            }
            // reportName is joined directly onto the plug-in root, so a name such as "..\\x" would
            // climb out of it; the check below rejects that before any directory is read.
            string reportDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportPlugIn", reportName);
            //检测报表目录是否位于报表插件目录内
            if (!IsPathWithin(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportPlugIn"), reportDirectory))
            {
                throw new Exception("报表名称无效！");
            }
            //检测报表是否存在
            if (!Directory.Exists(reportDirectory))
            {
                throw new Exception("找不到对应报表目录！");
            }
            //获取对应目录下的RDLC文件
            DirectoryInfo info = new DirectoryInfo(reportDirectory);
            // Only the first match of each pattern is used, so a folder is expected to contain one
            // .rdlc and one .sql file.
            FileInfo[] rdlcFile = info.GetFiles("*.rdlc");
            FileInfo[] sqlFile = info.GetFiles("*.sql");
            //检测报表模板是否存在
            if (rdlcFile == null || rdlcFile.Length == 0)
            {
                throw new Exception("没有找到对应的报表模板文件！");
            }
            rdlcFilePath = rdlcFile[0].FullName;
            //检测SQL文件是否存在
            if (sqlFile == null || sqlFile.Length == 0)
            {
                throw new Exception("没有找到SQL脚本文件！");
            }
            //读取SQL文件里的脚本内容
            using (StreamReader reader = new StreamReader(sqlFile[0].FullName))
            {
                // The file holds the script in encoded form, so it cannot be run as read and must
                // pass through DeSecurityString first.
                sql = reader.ReadToEnd();
            }
            try
            {
                // Any decoding failure, such as a malformed suffix or invalid Base64, is replaced
                // by a single configuration error message.
                sql = DeSecurityString(sql);
            }
            catch
            {
                throw new Exception("解密SQL出错，请检查脚本配置文件！");
            }
        }

        /// <summary>
        /// 判断路径是否位于指定目录内
        /// </summary>
        /// <param name="baseDir"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private static bool IsPathWithin(string baseDir, string path)
        {
            // A trailing separator is forced onto the base so that a sibling like "ReportPlugInX"
            // does not pass as being inside "ReportPlugIn"; GetFullPath also resolves ".."
            // segments before the comparison.
            string basePath = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            // The prefix test ignores case, which matches Windows path semantics.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string DeSecurityString(string value)
        {
            System.Text.Encoding utf8 = System.Text.Encoding.GetEncoding("utf-8");
            // The last three characters are a suffix: two decimal digits giving a shift, then one
            // flag character; for a value ending in "07B", temp is everything before "07B", shift
            // is 7 and flag is 'B'.
            string temp = value.Substring(0, value.Length - 3);
            string shiftDigits = value.Substring(value.Length - 3, 2);
            int shift = Convert.ToInt32(shiftDigits);
            char flagChar = value[value.Length - 1];
            // The flag restores stripped Base64 padding: 'A' appends one "=", 'B' appends two, and
            // any other character appends none.
            switch (flagChar)
            {
                case 'A':
                    temp += "=";
                    break;
                case 'B':
                    temp += "==";
                    break;
            }
            byte[] bytes1 = Convert.FromBase64String(temp);
            // Bytes are shifted upward with byte wrap-around, even indexes by shift+3 and odd ones
            // by shift; with shift 7, index 0 gets +10, index 1 gets +7, and 250+10 wraps to 4.
            for (var i = 0; i < bytes1.Length; i++)
            {
                if (i % 2 == 0)
                {
                    bytes1[i] = (byte)(bytes1[i] + shift + 3);
                }
                else
                {
                    bytes1[i] = (byte)(bytes1[i] + shift);
                }
            }
            string result = utf8.GetString(bytes1);
            // The shifted bytes must themselves form UTF-8 Base64 text, which is decoded a second
            // time to give the final SQL.
            byte[] bytes2 = Convert.FromBase64String(result);
            string retn = utf8.GetString(bytes2);
            return retn;
        }

        /// <summary>
        /// 获取RDLC定义的所有DataSet名称
        /// </summary>
        /// <param name="rdlcFileFullPath"></param>
        /// <returns></returns>
        private static List<string> GetRDLCAllDataSetsName(string rdlcFileFullPath)
        {
            List<string> retnlist = new List<string>();
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched
            // while it is loaded.
            doc.XmlResolver = null;
            doc.Load(rdlcFileFullPath);
            XmlNodeList nodes = doc.GetElementsByTagName("DataSets");
            if (nodes != null && nodes.Count > 0)
            {
                // Only the first DataSets element is read, and each of its child nodes must carry
                // a Name attribute or the lookup throws.
                foreach (XmlNode node in nodes[0].ChildNodes)
                {
                    retnlist.Add(node.Attributes["Name"].Value);
                }
            }
            return retnlist;
        }

        /// <summary>
        /// 根据报表名称获取ReportViewer对象
        /// </summary>
        /// <param name="reportName"></param>
        /// <returns></returns>
        public static ReportViewer GetReportViewer(string reportName, Dictionary<string, object> pars = null)
        {
            //获取报表文件路径和数据源SQL
            GetRDLCFileAndSQL(reportName, out string rdlcFilePath, out string sql);
            //从数据库加载数据源
            DataSet dsSource = GetDataSource(sql, pars);
            //重新加载报表
            ReportViewer report = new ReportViewer();
            report.LocalReport.ReportEmbeddedResource = rdlcFilePath;
            // The template is loaded from the file on disk at rdlcFilePath in local processing
            // mode, so no report server is involved.
            report.LocalReport.ReportPath = rdlcFilePath;
            report.ProcessingMode = ProcessingMode.Local;
            //获取RDLC中存在的所有数据集名称
            List<string> allDataSetsName = GetRDLCAllDataSetsName(rdlcFilePath);
            // A template with no data sets is rejected here, after the SQL has already executed.
            if (allDataSetsName.Count == 0)
            {
                throw new Exception("在RDLC报表内没有解析到DataSets节点，请检查是否为RDLC报表设置了数据源！");
            }
            for (int i = 0; i < allDataSetsName.Count; i++)
            {
                // Data sets are paired with result tables by position: with three data sets and
                // two tables, the third gets an empty DataTable so rendering still finds every
                // source; extra tables are ignored.
                if (dsSource.Tables.Count >= (i + 1))
                {
                    //添加明细数据数据源
                    report.LocalReport.DataSources.Add(new ReportDataSource(allDataSetsName[i], dsSource.Tables[i]));
                }
                else
                {
                    //添加空数据源占位
                    report.LocalReport.DataSources.Add(new ReportDataSource(allDataSetsName[i], new DataTable()));
                }
                
            }
            return report;
        }

        /// <summary>
        /// 获取报表PDF文件
        /// </summary>
        /// <param name="reportName"></param>
        /// <returns></returns>
        public static string GetPDFReport(string reportName, Dictionary<string, object> pars = null)
        {
            //获取报表视图
            LocalReport localreport = GetReportViewer(reportName, pars).LocalReport;
            //组织输出
            Warning[] warnings;
            string outmimeType;
            string outencoding;
            string outextension;
            string[] streams;
            // The device info asks for PDF output that is not human-readable; the out values other
            // than the bytes are not used afterwards.
            byte[] bytes = localreport.Render("PDF", "<DeviceInfo><OutputFormat>PDF</OutputFormat><HumanReadablePDF>False</HumanReadablePDF></DeviceInfo>", out outmimeType, out outencoding, out outextension, out streams, out warnings);
            string exportDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportExportData");
            if (!Directory.Exists(exportDirectory))
            {
                Directory.CreateDirectory(exportDirectory);
            }

            // The name is reportName plus a seconds-resolution timestamp, so two exports of the
            // same report within one second target the same file.
            string fullPath = Path.Combine(exportDirectory, string.Format("{0}_{1}.pdf", reportName, DateTime.Now.ToString("yyyyMMddHHmmss")));
            // reportName has already passed the plug-in folder check inside GetReportViewer; this
            // second check guards the output path itself.
            if (!IsPathWithin(exportDirectory, fullPath))
            {
                throw new Exception("报表名称无效！");
            }
            // FileMode.Create truncates any existing file of that name, so a same-second export
            // replaces the earlier one.
            using (FileStream fs = new FileStream(fullPath, FileMode.Create, FileAccess.Write))
            {
                fs.Write(bytes, 0, bytes.Length);
                fs.Close();
            }
            // The LocalReport is disposed only after the write succeeds; an exception on the way
            // out skips this call.
            localreport.Dispose();
            return fullPath;
        }

        /// <summary>
        /// 在指定目录下按指定文件名创建PDF文件
        /// </summary>
        /// <param name="reportName"></param>
        /// <param name="reportPath"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetPDFReport(string reportName, string reportPath, string fileName, Dictionary<string, object> pars = null)
        {
            //获取报表视图
            LocalReport localreport = GetReportViewer(reportName, pars).LocalReport;
            //组织输出
            Warning[] warnings;
            string outmimeType;
            string outencoding;
            string outextension;
            string[] streams;
            byte[] bytes = localreport.Render("PDF", "<DeviceInfo><OutputFormat>PDF</OutputFormat><HumanReadablePDF>False</HumanReadablePDF></DeviceInfo>", out outmimeType, out outencoding, out outextension, out streams, out warnings);
            // Unlike the other overload, the base folder comes from the caller, and only fileName
            // is checked against it below.
            string exportDirectory = Path.Combine(reportPath, "ReportExportData");
            if (!Directory.Exists(exportDirectory))
            {
                Directory.CreateDirectory(exportDirectory);
            }

            // The caller chooses the name with no timestamp, so repeating a fileName overwrites
            // the previous PDF.
            string fullPath = Path.Combine(exportDirectory, string.Format("{0}.pdf", fileName));
            if (!IsPathWithin(exportDirectory, fullPath))
            {
                throw new Exception("文件名无效！");
            }
            using (FileStream fs = new FileStream(fullPath, FileMode.Create, FileAccess.Write))
            {
                fs.Write(bytes, 0, bytes.Length);
                fs.Close();
            }
            localreport.Dispose();
            return fullPath;
        }

        /// <summary>
        /// 获取Excel格式报表
        /// </summary>
        /// <param name="reportName"></param>
        /// <returns></returns>
        public static string GetExcelReport(string reportName, Dictionary<string, object> pars = null)
        {
            try
            {
                //获取报表视图
                LocalReport localreport = GetReportViewer(reportName, pars).LocalReport;
                //组织输出
                Warning[] warnings;
                string outmimeType;
                string outencoding;
                string outextension;
                string[] streams;
                // Passing null device info renders with the Excel renderer's defaults; the output
                // is saved with an .xlsx extension.
                byte[] bytes = localreport.Render("Excel", null, out outmimeType, out outencoding, out outextension, out streams, out warnings);
                string exportDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportExportData");
                if (!Directory.Exists(exportDirectory))
                {
                    Directory.CreateDirectory(exportDirectory);
                }
                string fullPath = Path.Combine(exportDirectory, string.Format("{0}_{1}.xlsx", reportName, DateTime.Now.ToString("yyyyMMddHHmmss")));
                if (!IsPathWithin(exportDirectory, fullPath))
                {
                    throw new Exception("报表名称无效！");
                }
                using (FileStream fs = new FileStream(fullPath, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Close();
                }
                localreport.Dispose();
                return fullPath;
            }
            catch (Exception ex)
            {
                // Failures are re-raised as a plain Exception carrying only the message, so
                // callers cannot tell a missing template from a database error by its type.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 获取Word格式报表
        /// </summary>
        /// <param name="reportName"></param>
        /// <returns></returns>
        public static string GetWordReport(string reportName, Dictionary<string, object> pars = null)
        {
            try
            {
                //获取报表视图
                LocalReport localreport = GetReportViewer(reportName, pars).LocalReport;
                //组织输出
                Warning[] warnings;
                string outmimeType;
                string outencoding;
                string outextension;
                string[] streams;
                // As with Excel, null device info uses the Word renderer's defaults, and the
                // output is saved with a .docx extension.
                byte[] bytes = localreport.Render("Word", null, out outmimeType, out outencoding, out outextension, out streams, out warnings);
                string exportDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportExportData");
                if (!Directory.Exists(exportDirectory))
                {
                    Directory.CreateDirectory(exportDirectory);
                }
                string fullPath = Path.Combine(exportDirectory, string.Format("{0}_{1}.docx", reportName, DateTime.Now.ToString("yyyyMMddHHmmss")));
                if (!IsPathWithin(exportDirectory, fullPath))
                {
                    throw new Exception("报表名称无效！");
                }
                using (FileStream fs = new FileStream(fullPath, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Close();
                }
                localreport.Dispose();
                return fullPath;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// 删除指定文件
        /// </summary>
        /// <param name="filePath"></param>
        public static void DeleteFile(string filePath)
        {
            try
            {
                // Any exception from the delete, such as a locked file or an invalid path, is
                // swallowed, so callers get no signal that the file remains.
                System.IO.File.Delete(filePath);
            }
            catch
            {
            }
        }
    }
}
