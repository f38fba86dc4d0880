using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;
using Mirara.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;

namespace Mirara.Business
{
    #region 公共方法
    public class Common : RepositoryFactory<Base_User>
    {
        public string GetAuto(string Key)
        {
            var db = this.Database;
            // The procedure runs between BeginTrans and Commit. Any exception rolls back before
            // being rethrown, so the caller never gets a number from a failed call.
            db.BeginTrans();
            string no = string.Empty;
            try
            {
                string _out = string.Empty;
                List<DbParameter> dbParameters = new List<DbParameter>();
                dbParameters.Add(DbFactory.CreateDbParameter("@key", Key));
                dbParameters.Add(DbFactory.CreateDbParameter("@out", _out));
                DataSet ds = this.Database.FindDataSetByProc("usp_CreateAutoNo", dbParameters.ToArray());
                // Starting from an empty table lets the row check below see zero rows instead of
                // failing when the procedure returns no result set.
                DataTable resultTable = new DataTable();
                if (ds.Tables.Count > 0)
                {
                    resultTable = ds.Tables[0];
                } 
                if (resultTable.Rows.Count > 0)
                    no = resultTable.Rows[0][0].ToString().Replace("\"", "");
                db.Commit();
            }
            catch (Exception)
            {
                db.Rollback();
                throw;
            }
            return no;

        }

        #region 导出方法
        /// <summary>
        /// 获取Excel导出列名
        /// </summary>
        /// <param name="ExportFieldArr">导出字段名</param>
        /// <param name="LabelArr">导出字段的描述</param>
        /// <param name="WidthArr">列宽</param>
        public static List<JqGridColumn> GetJqGridColumnList(string[] ExportFieldArr,
            string[] LabelArr, int[] WidthArr)
        {
            // Builds one visible, centred column per export field. The three arrays are matched by
            // index, so LabelArr and WidthArr need at least as many entries as ExportFieldArr, or
            // indexing throws IndexOutOfRangeException.
            List<JqGridColumn> colList = new List<JqGridColumn>();
            for (int i = 0; i < ExportFieldArr.Length; i++)
            {
                JqGridColumn col = new JqGridColumn();
                col.name = ExportFieldArr[i];
                col.label = LabelArr[i];
                col.hidden = "false";
                col.width = WidthArr[i];
                col.align = "center";
                colList.Add(col);
            }
            return colList;
        }

        /// <summary>
        /// 批量打包下载文件
        /// </summary>
        /// <param name="invNoArr">单号集合</param>
        /// <param name="VirtualPath">文件虚拟路径</param>
        /// <param name="BatDirName">临时压缩包文件夹名</param>
        /// <param name="FileNameFormat">文件名格式</param>
        /// <param name="FileVirtualPath">原文件路径格式(不带文件名)</param>
        public static void BatDownload(string[] invNoArr, string VirtualPath, string BatDirName, string FileNameFormat, string FileVirtualPath = null)
        {
            //设置临时压缩包 物理路径
            string TempZipPath = VirtualPath + BatDirName;
            //在相应物理路径 创建临时压缩包文件夹
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + TempZipPath);
            // Each number is put into FileNameFormat at {0}; for example, "{0}.pdf" with "A1"
            // gives "A1.pdf".
            foreach (string invNo in invNoArr)
            {
                string fileName = string.Format(FileNameFormat, invNo);
                //生成临时目录相关路径 
                string path = string.Empty;
                //原始文件绝对路径
                string filePath = string.Empty;

                // Without FileVirtualPath the file is looked for directly under VirtualPath. With
                // it, the folder is FileVirtualPath formatted with the same number, so each
                // document can sit in its own folder.
                if (FileVirtualPath == null)
                {
                    filePath = AppDomain.CurrentDomain.BaseDirectory + VirtualPath + fileName;
                }
                else
                {
                    path = string.Format(FileVirtualPath, invNo);
                    filePath = AppDomain.CurrentDomain.BaseDirectory + path + fileName;
                }
                // Missing source files are skipped, so the zip holds only files that exist.
                // File.Copy does not overwrite, so the same number appearing twice in invNoArr
                // makes the second copy throw.
                if (File.Exists(filePath))
                {
                    //拷贝文件到临时压缩包文件夹下
                    File.Copy(filePath, AppDomain.CurrentDomain.BaseDirectory + TempZipPath + "/" + fileName);
                }
            }

            /*拷贝完毕*/
            /*开始压缩 把压缩包文件夹压缩为压缩包*/
            GZipHelper.ZipFile(TempZipPath, TempZipPath + ".zip");
            //删除临时压缩包文件夹
            Directory.Delete(AppDomain.CurrentDomain.BaseDirectory + TempZipPath, true);
            //开始下载
            FileDownHelper.DownLoad(TempZipPath + ".zip");


        }
        #endregion
        /// <summary>
        /// 获取用户自定义的JS文件
        /// </summary>
        /// <param name="areaName"></param>
        /// <param name="controllerName"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public string GetExtJS(string areaName, string controllerName, string action)
        {
            // The lookup key joins the three names with underscores; for example, "Sys", "User"
            // and "Index" give "Sys_User_Index".
            string areaController = areaName + "_" + controllerName + "_" + action;
            // Checks sys.objects for a user table named Base_ExtJS. When it is absent the method
            // returns an empty string, so the second query never runs.
            DataTable extJsTable = Database.FindTableBySql("select * from sys.objects where type='U' and name='Base_ExtJS'");
            if (extJsTable == null || extJsTable.Rows.Count == 0)
            {
                return string.Empty;
            }
            List<DbParameter> dbParameter = new List<DbParameter>() {
                DbFactory.CreateDbParameter("@JSIndex", areaController)
            };
            // Only the first matching row's JSPath is used.
            DataTable jsPathTable = Database.FindTableBySql("select JSPath from Base_ExtJS with(nolock) where JSIndex=@JSIndex", dbParameter.ToArray());
            string jsPath = string.Empty;
            if (jsPathTable != null && jsPathTable.Rows.Count > 0)
            {
                jsPath = jsPathTable.Rows[0][0].ToString();
                // Leading slashes and backslashes are stripped because Path.Combine returns the
                // second argument alone when it is rooted. For example, "/Scripts/a.js" becomes
                // "Scripts/a.js" under the base directory.
                jsPath = jsPath.TrimStart(new char[] { '\\', '/' });
                string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, jsPath);
                if (!File.Exists(filePath))
                    jsPath = "";
            }

            // The result is the trimmed relative path, not the combined absolute one. It is empty
            // when no row matches or when the file is not on disk.
            return jsPath;
        }
    }
    #endregion
}
