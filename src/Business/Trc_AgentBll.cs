/*
 * Reads and writes agent records: filtered and paged queries on Trc_Agent, a bulk import from a
 * comma-separated text file, and replacement of an agent's contact links. Each query starts with
 * "where 1=1" so that optional filters can be appended with AND. The import checks each line's
 * agent number with GetAgnetInfo, collects the new rows and inserts them in one transaction. The
 * contact binding deletes and then reinserts links inside one transaction and writes a log entry
 * for each insert.
 */
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;
using Mirara.Utilities;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Data;
using System.Text;
using System.IO;
namespace Mirara.Business

{
    public class Trc_AgentBll : RepositoryFactory<Trc_Agent>
    {

        /// <summary>
        /// Province, city and county names come from the database named by the DB_BaseName setting.
        /// jqgridparam is passed by reference so FindTablePageBySql can update it. Because of the
        /// left joins, an agent with several rows in TRC_AgentSAP_Contact appears once per contact,
        /// and an agent with no contact gets a null ContactNo.
        /// </summary>
        public DataTable GetPageList(string AgnetNo, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> listPar = new List<DbParameter>();
            strSql.Append(@"select a.ID, AgnetNo,a.Name,b.Code ProvinceNo,b.FullName Province,c.Code CityNo, c.FullName City,d.Code CountyNo,d.FullName County,(f.ContactNo+' '+f.ContactName) as ContactNo  from Trc_Agent a with(nolock)");
            // The same table is joined three times under aliases b, c and d, so each code level is
            // resolved on its own.
            strSql.Append(" left join " + ConfigHelper.AppSettings("DB_BaseName") + @"..Base_ProvinceCity b with(nolock) on a.province = b.Code");
            strSql.Append(" left join " + ConfigHelper.AppSettings("DB_BaseName") + @"..Base_ProvinceCity c with(nolock) on a.city = c.Code");
            strSql.Append(" left join " + ConfigHelper.AppSettings("DB_BaseName") + @"..Base_ProvinceCity d with(nolock) on a.County = d.Code ");
            strSql.Append(" left join TRC_AgentSAP_Contact e with(nolock) on a.id = e.AgentID ");
            strSql.Append(" left join Trc_Contact f with(nolock) on e.ContactID = f.id where 1=1 ");
           
            if (!string.IsNullOrEmpty(AgnetNo))
            {
                // One parameter matches either an exact number or a name substring: "12" matches
                // AgnetNo "12" and also the name "A12B".
                strSql.Append(" AND ( a.AgnetNo = @AgnetNo or a.Name like '%' + @AgnetNo + '%' ) ");
                listPar.Add(DbFactory.CreateDbParameter("@AgnetNo", AgnetNo));
            }

            return Repository().FindTablePageBySql(strSql.ToString(), listPar.ToArray(), ref jqgridparam);
        }

        // 查询工作站基本信息
        public List<Trc_Agent> GetAgentInfo(string AgnetNo)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> listPar = new List<DbParameter>();
            strSql
			.Append(@"select *
			from Trc_Agent a with(nolock) where 1=1  ");

            // A null or empty AgnetNo adds no filter, so every agent is returned.
            if (!string.IsNullOrEmpty(AgnetNo))
            {
                strSql.Append(" AND a.AgnetNo = @AgnetNo  ");
                listPar.Add(DbFactory.CreateDbParameter("@AgnetNo", AgnetNo));
            }

            return Repository().FindListBySql(strSql.ToString(), listPar.ToArray());
        }

        public List<Trc_Agent> GetAgentList(string AgnetNo)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> listPar = new List<DbParameter>();
            // "top 200" caps the result even when no filter is given.
            strSql
			.Append(@"select top 200 * from Trc_Agent with(nolock) where 1=1  ");

            if (!string.IsNullOrEmpty(AgnetNo))
            {
                strSql.Append(" AND ( AgnetNo = @AgnetNo or Name like '%' + @AgnetNo + '%' ) ");
                listPar.Add(DbFactory.CreateDbParameter("@AgnetNo", AgnetNo));
            }

            return Repository().FindListBySql(strSql.ToString(), listPar.ToArray());
        }

        // 查询工作站基本信息
        public Trc_Agent GetAgnetInfo(string AgnetNo)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> listPar = new List<DbParameter>();
            strSql
			.Append(@"select * from Trc_Agent with(nolock) where 1=1  ");

            if (!string.IsNullOrEmpty(AgnetNo))
            {
                strSql.Append(" AND AgnetNo = @AgnetNo");
                listPar.Add(DbFactory.CreateDbParameter("@AgnetNo", AgnetNo));
            }

            // ExpTextAgent treats a result whose AgnetNo is null as "not found".
            return Repository().FindEntityBySql(strSql.ToString(), listPar.ToArray());
        }


        // 增加
        public void AddAgent(Trc_Agent Agent)
        {
       
        }


        /// <summary>
        /// Reads the file as UTF-8 and builds one agent per line from its first three comma fields
        /// (Name, Memo, AgentNo). It returns a count summary, or "False" after rolling back if any
        /// step throws.
        /// </summary>
        public string ExpTextAgent(string filePathName, string EntityNo)
        {
            IDatabase db = this.Database;
            DbTransaction tran = db.BeginTrans();
            int count_zs = 0;//总数
            int count_cg = 0;//成功上传
            int count_xc = 0;//重复上传
            string mess = string.Empty;
 

            //打开文件 
            StreamReader sr = new StreamReader(filePathName, System.Text.Encoding.GetEncoding("UTF-8")); 
            try
            {              

                //获取客服端代理相关数据
                string Context = sr.ReadToEnd();
                if (Context.Length > 2)
                {
                    if (Context.Substring(0, 1) == "\n")
                        Context = Context.Substring(1, Context.Length - 1);
                    if (Context.Substring(0, 2) == "\r\n")
                        Context = Context.Substring(2, Context.Length - 2);
                }
                if (Context.Substring(Context.Length - 1, 1) == "\n")
                    Context = Context.Substring(0, Context.Length - 1);
                if (Context.Substring(Context.Length - 2, 2) == "\r\n")
                    Context = Context.Substring(0, Context.Length - 2);

                // Any "|" inside a line also splits it, because line breaks are turned into "|"
                // before splitting.
                string[] arr = Context.Replace("\n", "|").Split('|');

                List<Trc_Agent> list = new List<Trc_Agent>();

                string Name = string.Empty;
                string Memo = string.Empty;
                string AgentNo = string.Empty;
               
                // The total counts every piece, including blank and short lines that are skipped,
                // so it can exceed successes plus duplicates.
                count_zs = arr.Length;

                for (int i = 0; i < arr.Length; i++)
                {
                    // Lines with fewer than three fields are skipped, and fields after the third
                    // are ignored.
                    if (arr[i] != "" && arr[i].Split(',').Length > 2)
                    {
                        mess = arr[i] + "----" + i.ToString();


                        Name = arr[i].Split(',')[0].Replace("\r", "").Replace("\n", "");
                        Memo = arr[i].Split(',')[1].Replace("\r", "").Replace("\n", "");
                        AgentNo = arr[i].Split(',')[2].Replace("\r", "").Replace("\n", "");
                     

                        IList<Trc_Agent> listcusId = new List<Trc_Agent>();

                        // Only numbers already in the database count as duplicates. Two lines with
                        // the same number in one file are both added, because list is not inserted
                        // until the end.
                        Trc_Agent existingAgent = GetAgnetInfo(AgentNo); 


                        if (existingAgent.AgnetNo != null)
                        {
                            count_xc++;
                            continue;
                        }

                        // Imported agents are tagged with E1 = "esc".
                        Trc_Agent agent = new Trc_Agent();
                        agent = new Trc_Agent()
                        {
                            Name=Name,
                            Memo = Memo,
                            AgnetNo=AgentNo,
                            E1="esc"
                        };
                         

                        list.Add(agent);
                        count_cg = list.Count;

                    }

                }


                // All rows are inserted in one call and then committed, so an exception on any
                // line writes none of them.
                db.Insert(list, tran);
                db.Commit();


                return (string.Format("文件总数：{0},成功上传：{1},重复上传：{2}",  count_zs.ToString(), count_cg.ToString(), count_xc.ToString()));
            }
            catch (Exception e)
            {
                // The exception is swallowed, so callers must check for the "False" string instead
                // of catching.
                db.Rollback();
                sr.Close();
                return "False";
            }

            finally
            {
                sr.Close();
            } 
        }
         

        #region 往来与通讯绑定
        /// <summary>
        /// 往来与通讯绑定
        /// </summary>
        /// <param name="AgentID"></param>
        /// <param name="arrayObjectId"></param>
        /// <returns></returns>
        public int BatchAddAgentContact(string AgentID, String[] arrayObjectId)
        {
            // Replaces every contact link of an agent with the given contact IDs in one
            // transaction and logs each new link under the agent's number.
            IDatabase db = this.Database;
            DbTransaction tran = db.BeginTrans();
            try
            {
                // Deleting first makes the call a full replacement, so an array with no non-empty
                // IDs leaves the agent with no links.
                db.Delete("TRC_AgentSAP_Contact", "AgentID", AgentID, tran); //先删除该代理下所有的关联数据
                foreach (string ID in arrayObjectId)
                {
                    if (ID.Length > 0)
                    {
                        TRC_AgentSAP_Contact ent = new TRC_AgentSAP_Contact();
                        // A non-numeric AgentID or ID throws here, which rolls back the delete as
                        // well.
                        ent.AgentID = Convert.ToInt32(AgentID);
                        ent.ContactID = Convert.ToInt32(ID);
                        int result = db.Insert(ent, tran);
                        // The agent is read again on every iteration only to get its number for
                        // the log. The log message carries the insert's return value.
                        Trc_Agent entModel = db.FindEntity<Trc_Agent>("ID", AgentID);
                        Base_SysLogBll.Instance.WriteLog(entModel.AgnetNo,
                        OperationType.Add, result.ToString(), "关联ESC往来单位成功");



                    }
                }

                db.Commit();
                // 1 is the only success value, because failures are rethrown after rollback.
                return 1;
            }
            catch
            {
                db.Rollback();
                throw;
            }
        }
        #endregion

    }
}
