/*
 * Reads and maintains track-code data in SQL Server tables: paged grid queries, lookups of a
 * single code or its children, batch clean-up and status resets, import-table upkeep, moving codes
 * out of the activation table, and export lists. Most queries are built as text with
 * StringBuilder. Caller values are either bound as DbParameter objects or passed through
 * ToSqlInList and QuoteSqlName before being spliced in. Every list query ends in
 * Repository().FindTablePageBySql or Database.FindListBySql. TrackCodeClear and
 * TrackCodeCancelStatus run their change and an audit row in TRC_TrackCode_Trans_Log inside one
 * transaction. The two JqGridToExcel overloads render rows as an HTML table that Excel can open,
 * and they write it either to a file or to the current HTTP response.
 */
using Mirara.Business.Entity.E9TrcModule;
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Entity.E9TrcModule;
using Mirara.Repository;
using Mirara.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Mirara.Business
{
    /// <summary>
    /// Business layer over the RepositoryFactory base for TRC_TrackCode; most methods go past the
    /// entity mapping and query related tables directly through Database.
    /// </summary>
    public class TRC_TrackCodeBll : RepositoryFactory<TRC_TrackCode>
    {
        public TRC_TrackCodeBll()
        { }
        /// <summary>
        /// Hands db to the base repository so that this instance's queries run against that
        /// database.
        /// </summary>
        public TRC_TrackCodeBll(IDatabase db)
            : base(db)
        { }

        /// <summary>
        /// ParmContent is '#'-separated as "table#orderField#conditions", and each
        /// '&amp;'-separated condition is "op:column:value", for example
        /// "Dbo.TRC_TrackCode##=:Status:1&amp;like:JCode:AB". When ParameterJson is non-empty, only
        /// the table part of ParmContent is used and the conditions come from the JSON. flag is not
        /// read here.
        /// </summary>
        public System.Data.DataTable GetPageList(string ParmContent, string ParameterJson, ref JqGridParam jqgridparam, bool flag = false)
        {
            StringBuilder strSql = new StringBuilder();
            // Bracket-quotes the table name, with any schema prefix, so it can be spliced into the
            // SQL text.
            string tableName = QuoteSqlName(ParmContent.Split('#')[0]);
            // The weigh column comes from the extend table's E1 through a left join, so codes
            // without an extend row still appear, with a null weigh. TOP 100 PERCENT is what lets
            // SQL Server accept the ORDER BY if the statement is later used as a derived table.
            strSql.Append("SELECT top 100 percent t.*,e.E1 as weigh FROM    " + tableName);
            strSql.Append(" as t left join Trc_TrackCode_Extend as e on t.JCode=e.JCode" + " where 1=1 ");
            // Alternative query that replaces the whole statement when a ParentJCode filter is
            // met. It yields an empty weigh column so the result keeps the same shape, and it
            // keeps alias t so later conditions still apply.
            string newStr = "select *,'' as weigh from " + tableName + " as t where ParentJCode=@ParentJCode";

            List<DbParameter> parameter = new List<DbParameter>();
            if (string.IsNullOrEmpty(ParameterJson))
            {
                string OrderField = ParmContent.Split('#')[1];
                // Each condition needs at least two ':' separators, or indexing [2] throws. A
                // value that contains ':' is cut at that colon.
                string[] MultisSearch = ParmContent.Split('#')[2].Split('&');
                foreach (var item in MultisSearch)
                {
                    string[] strValueVal = item.Split(':');
                    // Conditions with an empty value are skipped entirely, so an empty search box
                    // adds no filter.
                    if (!string.IsNullOrEmpty(strValueVal[2]))
                    {
                        switch (strValueVal[0])
                        {
                            case "=":
                                // BatchNo lives on the work task rather than on the code, so it is
                                // matched through a subquery on Trc_WorkTask by TaskNo.
                                if (strValueVal[1] == "BatchNo")
                                {
                                    strSql.Append(" and t.TaskNo in (select TaskNo from Trc_WorkTask with(nolock) where BatchNo=@BatchNo) ");
                                    parameter.Add(DbFactory.CreateDbParameter("@BatchNo", strValueVal[2]));
                                }
                                else
                                {
                                    // Parameter names are numbered from the current list size, so
                                    // they stay unique. For example, two '=' conditions become @p0
                                    // and @p1.
                                    string eqParam = "@p" + parameter.Count;
                                    strSql.Append(" and t." + QuoteSqlName(strValueVal[1]) + "= " + eqParam);
                                    parameter.Add(DbFactory.CreateDbParameter(eqParam, strValueVal[2]));
                                }

                                // A ParentJCode filter throws away everything built so far,
                                // including earlier conditions and parameters, and restarts from
                                // newStr. Only conditions after it in the list still apply. Their
                                // numbering continues from @p1, because @ParentJCode now occupies
                                // slot 0.
                                if (strValueVal[1] == "ParentJCode")
                                {
                                    parameter.Clear();
                                    strSql = new StringBuilder();
                                    strSql.Append(newStr);
                                    parameter.Add(DbFactory.CreateDbParameter("@ParentJCode", strValueVal[2]));
                                }
                                break;
                            case "in":
                                // 'in' values are comma-separated and go inline as quoted literals
                                // through ToSqlInList rather than as parameters. For example,
                                // "1,2" becomes '1','2'.
                                strSql.Append(" and t." + QuoteSqlName(strValueVal[1]) + " in (" + ToSqlInList(strValueVal[2]) + ")");
                                break;
                            case "like":
                                string likeParam = "@p" + parameter.Count;
                                strSql.Append(" and t." + QuoteSqlName(strValueVal[1]) + " like " + likeParam);
                                // 'like' wraps the value in '%' on both sides, so it matches
                                // anywhere in the column.
                                parameter.Add(DbFactory.CreateDbParameter(likeParam, "%" + strValueVal[2] + "%"));

                                break;
                            default:
                                break;
                        }
                    }
                }
                // The order column is also bracket-quoted; the order is always ascending.
                if (!string.IsNullOrEmpty(OrderField))
                {
                    strSql.Append(" ORDER BY t." + QuoteSqlName(OrderField) + " ASC");
                }
            }
            else
            {
                List<DbParameter> para = new List<DbParameter>();
                // JSON conditions are deserialized into Condition objects, and ConditionBuilder
                // returns both the WHERE fragment and its parameters through the ref list.
                var conditions = JsonHelper.JonsToList<Condition>(ParameterJson);
                strSql.Append(ConditionBuilder.GetWhereSql(conditions, ref para));
                parameter.AddRange(para);
            }
            // Paging and sorting are driven by jqgridparam, which the repository receives by ref
            // and can update, such as the total record count.
            return Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// 获取待印刷列表数据
        /// </summary>
        /// <param name="jqgridparam"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public System.Data.DataTable GetPageByBatchList(ref JqGridParam jqgridparam, string keyword, string ParameterJson)
        {
            // Rows come from the transfer log with the fixed print-export TransType. Only logs
            // with ActionCount above zero and IsActived set are listed, so TrackCodeClear, which
            // zeroes ActionCount, removes a batch from this list.
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            strSql.Append(@"select distinct  l.id,
                                    l.BatchNo,
                                    p.ProductName,
                                    r.RCode,
                                    r.Level,
                                    l.Count,
                                    l.AddOn	
                                    from dbo.TRC_TrackCode_Trans_Log as l 
                                    left join TRC_Product_RCode as r on l.RID=r.ID
                                    left join TRC_Product as p on p.TypeNo= r.TypeNo
                                    where 1=1 and l.TransType='导出印刷' and l.ActionCount>0 and l.IsActived=1 ");
            // ProductName and BatchNo are unqualified here and resolve against whichever joined
            // table owns them; one @keyword parameter serves both LIKE tests.
            if (!string.IsNullOrEmpty(keyword))
            {
                strSql.Append(" AND (ProductName Like @keyword OR  BatchNo LIKE @keyword)");
                parameter.Add(DbFactory.CreateDbParameter("@keyword", "%" + keyword + "%"));
            }
            if (!string.IsNullOrEmpty(ParameterJson))//自定义查询条件
            {
                // In this method ParameterJson is not JSON but '#'-separated "key:value" pairs.
                // Only the keys strdate, enddate and Level have an effect, and each pair must
                // contain a ':' or indexing [1] throws.
                string[] sqlwhere = ParameterJson.Split('#');
                foreach (var item in sqlwhere)
                {
                    var condition = item.Split(':');
                    if (!string.IsNullOrEmpty(condition[1]))
                    {
                        if (condition[0] == "strdate")
                        {
                            // Both date bounds are strict, using > and <, and both apply to the
                            // log's AddOn time.
                            strSql.Append(" and l." + "AddOn" + " >@" + condition[0]);
                            parameter.Add(DbFactory.CreateDbParameter("@" + condition[0], condition[1]));
                        }
                        else if (condition[0] == "enddate")
                        {
                            strSql.Append(" and l." + "AddOn" + " <@" + condition[0]);
                            // The end date gets " 23:59:59.000" appended, so a date-only value
                            // covers the whole of that day.
                            parameter.Add(DbFactory.CreateDbParameter("@" + condition[0], condition[1] + " 23:59:59.000"));
                        }
                        else if (condition[0] == "Level")
                        {
                            strSql.Append(" and l." + condition[0] + " =@" + condition[0]);
                            parameter.Add(DbFactory.CreateDbParameter("@" + condition[0], condition[1]));
                        }
                    }
                }
            }
            return Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }


        /// <summary>
        /// 获取查询重复的跟踪码数据
        /// </summary>
        /// <param name="ParmContent"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public System.Data.DataTable GetPageListByRepeat(string ParmContent, ref JqGridParam jqgridparam)
        {
            // ParmContent is "tableA#tableB". The query returns rows of tableA whose JCode also
            // appears in tableB, which is how codes repeated between two tables are found.
            string[] Parm = ParmContent.Split('#');
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT * FROM " + QuoteSqlName(Parm[0]));
            strSql.Append(" where Jcode in (select JCode from " + QuoteSqlName(Parm[1]) + ")");
            // No parameters are needed, because both table names are bracket-quoted identifiers.
            return Repository().FindTablePageBySql(strSql.ToString(), ref jqgridparam);
        }

        /// <summary>
        /// 清除跟踪码
        /// </summary>
        public string TrackCodeClear(string printBatchNo,string Idlist)
        {
            // The delete, the log updates and the audit insert share one transaction, so either
            // all of them take effect or, on any exception, all are rolled back and the exception
            // is rethrown.
            IDatabase db = base.Database;
            DbTransaction transaction = db.BeginTrans();
            try
            {
                // printBatchNo may hold several comma-separated print batches, and all codes
                // belonging to any of them are deleted. The affected count is recorded in the
                // audit row.
                StringBuilder sqlparams = new StringBuilder("delete TRC_TrackCode where printBatchNo in("+ ToSqlInList(printBatchNo) + ")");
                int LogCount = base.Database.ExecuteBySql(sqlparams,transaction);

                // Idlist holds comma-separated transfer-log IDs. Setting ActionCount to 0 on each
                // one takes that batch out of the pending list built by GetPageByBatchList.
                string[] idlist = Idlist.Split(',');
                for (int i = 0; i < idlist.Length; i++)
                {
                    var entity = base.Database.FindEntity<TRC_TrackCode_Trans_Log>(idlist[i]);
                    entity.ActionCount = 0;
                    base.Database.Update(entity, transaction);
                }
             
                // The audit row's BatchNo is the current time formatted down to milliseconds, and
                // Remark keeps the cleared print batch list.
                TRC_TrackCode_Trans_Log log = new TRC_TrackCode_Trans_Log()
                {
                    TransType = "无效数据清理",
                    BatchNo = DateTime.Now.ToString("yyyyMMddhhmmssfff"),
                    Count = LogCount,
                    Remark = printBatchNo,
                    AddBy = ManageProvider.Provider.Current().UserId,
                    AddOn = DateTime.Now
                };
                db.Insert(log, transaction);
                db.Commit();
                return "清除成功";
            }
            catch (Exception)
            {
                db.Rollback();
                throw;
            }
        }

        /// <summary>
        /// 取消跟踪码状态
        /// </summary>
        /// <returns></returns>
        public string TrackCodeCancelStatus(string Parm)
        {
            //获取请求参数
            List<DbParameter> parameter = new List<DbParameter>();
            // Parm is '#'-separated as "status#taskNo#batchNo#jcode" and must have at least four
            // parts, even when some are empty, or the list indexing throws.
            string[] list = Parm.Split('#');
            // Only codes with PackFlag 2, no real parent (null, empty, 'empty' or '0'), a level
            // below the highest level used in their own task, and the given current Status are
            // reset to Status 1 and PackFlag 0.
            StringBuilder strSql = new StringBuilder("update TRC_TrackCode set Status=1,PackFlag=0 where [PackFlag] = 2 and (ParentJCode is null or ParentJCode='' or ParentJCode = 'empty' or ParentJCode = '0' ) and [level] < (select max([level]) from  TRC_TrackCode as m where m.TaskNo = TRC_TrackCode.TaskNo) and Status= @Status");
            parameter.Add(DbFactory.CreateDbParameter("@Status", list[0]));

            // Task, batch and code filters are each optional and narrow the update with AND. If
            // all are empty, every matching row in the table is reset.
            if (!string.IsNullOrEmpty(list[1]))//任务单
            {
                strSql.Append(" AND TaskNo = @TaskNo");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", list[1]));
            }
            if (!string.IsNullOrEmpty(list[2]))//批次
            {
                strSql.Append(" AND BatchNo = @BatchNo");
                parameter.Add(DbFactory.CreateDbParameter("@BatchNo", list[2]));
            }
            if (!string.IsNullOrEmpty(list[3]))//最底层跟踪码
            {
                strSql.Append(" AND JCode = @JCode");
                parameter.Add(DbFactory.CreateDbParameter("@JCode", list[3]));
            }
            IDatabase db = base.Database;
            DbTransaction transaction = db.BeginTrans();
            try
            {
                // The SQL is built before the transaction starts, so only the update and the audit
                // insert are inside it. The audit Remark stores the raw Parm string.
                int LogCount = base.Database.ExecuteBySql(strSql, parameter.ToArray(), transaction);
                TRC_TrackCode_Trans_Log log = new TRC_TrackCode_Trans_Log()
                {
                    TransType = "取消状态",
                    BatchNo = DateTime.Now.ToString("yyyyMMddhhmmssfff"),
                    Count = LogCount,
                    AddBy = ManageProvider.Provider.Current().UserId,
                    AddOn = DateTime.Now,
                    Remark = Parm
                };
                db.Insert(log, transaction);
                db.Commit();
                return "取消成功";
            }
            catch (Exception)
            {
                db.Rollback();
                throw;
            }
        }


        /// <summary>
        /// 定制查询操作时，对跟踪码进行查询【追溯查询】
        /// </summary>
        /// <returns></returns>
        public List<TRC_TrackCodeFind> GetTrackCodeFindForFinish(TRC_TrackCode Code)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // Reads from the export table rather than the live code table and adds product,
            // packaging-ratio and task-status columns. The product join here matches on TypeNo on
            // both sides.
            strSql.Append(@" select distinct A.ID,A.JCode,A.ParentJCode,A.AppendCode,a.PackFlag
		                    ,D.BatchNo as BatchNo,A.Level,d.[Status] as TaskStatus
		                    ,C.ProductName as ProductName,C.ProductNo,C.TypeNo
                            ,C.ProductName as ProductShortName,C.SourceCode,C.Spec,C.ProdType,C.AuthorizedNo,C.PackageSpec,C.PackUnit,C.ID as ProductID
                            ,A.RCode,B.Version,B.PkgRatio      
                            ,A.TaskNo,A.BoxNo,A.ScanNo,A.PrintBatchNo 
                            ,a.[Status]
                           from TRC_TrackCode_Export A with(nolock)
                           left join TRC_Product_RCode B with(nolock) on(A.RID=B.id) 
                           left join Trc_product c  with(nolock) on(b.TypeNo=C.TypeNo)
                           left join TRC_WorkTask D with(nolock) on(a.TaskNo=d.TaskNo) where 1=1 


                        ");
            if (!string.IsNullOrEmpty(Code.TaskNo))
            {
                strSql.Append(" AND a.[TaskNo] = @TaskNo");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", Code.TaskNo));
            }
            // The JCode filter applies only when ParentJCode is empty. When a parent is given, the
            // result is that parent's children, and JCode is ignored.
            if (!string.IsNullOrEmpty(Code.JCode) && string.IsNullOrEmpty(Code.ParentJCode))
            {
                strSql.Append(" AND a.[JCode] = @JCode");
                parameter.Add(DbFactory.CreateDbParameter("@JCode", Code.JCode));
            }

            if (!string.IsNullOrEmpty(Code.ParentJCode))
            {
                strSql.Append(" AND a.[ParentJCode] = @ParentJCode");
                parameter.Add(DbFactory.CreateDbParameter("@ParentJCode", Code.ParentJCode));
            }

            List<TRC_TrackCodeFind> list = Database.FindListBySql<TRC_TrackCodeFind>(strSql.ToString(), parameter.ToArray());
            return list;
        }
        /// <summary>
        /// 通过注册号取得查询的内容
        /// </summary>
        /// <returns></returns>
        public List<TRC_TrackCodeFind> GetTrackCodeFindForTrackCode(TRC_TrackCode Code)
        {
            // strSql queries the live code table, and strSql2 is the same query against
            // TRC_TrackCode_Actived. The second query is used only when the first returns no rows.
            StringBuilder strSql = new StringBuilder();
            StringBuilder strSql2 = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();

            strSql.Append(@" select distinct A.ID,A.JCode,A.ParentJCode,A.AppendCode
		                   ,A.Level,a.PackFlag
		                    ,C.ProductName as ProductName,C.ProductNo,C.TypeNo
                            ,C.ProductName as ProductShortName,C.SourceCode,C.Spec,C.ProdType,C.AuthorizedNo,C.PackageSpec,C.PackUnit,C.ID as ProductID
                            ,A.RCode,B.Version,B.PkgRatio      
                            ,A.TaskNo,A.BoxNo,A.ScanNo,A.PrintBatchNo,t.BatchNo 
                            ,a.[Status]
                           from TRC_TrackCode A with(nolock)
                           left join trc_worktask as t on t.taskno=A.taskno
                           left join TRC_Product_RCode B with(nolock) on(A.RID=B.id) 
                           left join Trc_product c  with(nolock) on(b.TypeNo=C.ProductNo)
                           where 1=1 

                        ");
            strSql2.Append(@" select distinct A.ID,A.JCode,A.ParentJCode,A.AppendCode
		                   ,A.Level,a.PackFlag
		                    ,C.ProductName as ProductName,C.ProductNo,C.TypeNo
                            ,C.ProductName as ProductShortName,C.SourceCode,C.Spec,C.ProdType,C.AuthorizedNo,C.PackageSpec,C.PackUnit,C.ID as ProductID
                            ,A.RCode,B.Version,B.PkgRatio      
                            ,A.TaskNo,A.BoxNo,A.ScanNo,A.PrintBatchNo,t.BatchNo 
                            ,a.[Status]
                           from TRC_TrackCode_Actived A with(nolock)
                           left join trc_worktask as t on t.taskno=A.taskno
                           left join TRC_Product_RCode B with(nolock) on(A.RID=B.id) 
                           left join Trc_product c  with(nolock) on(b.TypeNo=C.ProductNo)
                           where 1=1 

                        ");
            // When this boolean app setting is true and JCode has at most 21 characters, the
            // primary query is replaced by one on an alternate source table that returns only
            // JCode and Level. For example, a 20-character code takes this path and a 22-character
            // code does not. Convert.ToBoolean throws for text other than true or false.
            string isHuaxiuDiUpload = ConfigHelper.AppSettings("IsHUAXIUDIUpload");
            if (!string.IsNullOrEmpty(isHuaxiuDiUpload) && Convert.ToBoolean(isHuaxiuDiUpload) && !string.IsNullOrEmpty(Code.JCode) && Code.JCode.Length <= 21)
            {
                strSql.Clear();
                strSql.Append(@" Select distinct A.Code as JCode, A.Level from Trc_TrackCode_FromHuaxi A with(nolock)  Where 1 = 1");
            }

            // Each filter is added to both statements so that the shared parameter list fits
            // either one.
            if (!string.IsNullOrEmpty(Code.TaskNo))
            {
                strSql.Append(" AND a.[TaskNo] = @TaskNo");
                strSql2.Append(" AND a.[TaskNo] = @TaskNo");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", Code.TaskNo));
            }

            if (!string.IsNullOrEmpty(Code.JCode) && string.IsNullOrEmpty(Code.ParentJCode))
            {
                // On the alternate-table path the primary query filters on that table's Code
                // column, while the fallback still filters on JCode; both use the same @JCode
                // value.
                if (!string.IsNullOrEmpty(isHuaxiuDiUpload) && Convert.ToBoolean(isHuaxiuDiUpload) && !string.IsNullOrEmpty(Code.JCode) && Code.JCode.Length <= 21)
                {
                    strSql.Append(" AND a.[Code] = @JCode");
                    strSql2.Append(" AND a.[JCode] = @JCode");
                }
                else
                {
                    strSql.Append(" AND a.[JCode] = @JCode");
                    strSql2.Append(" AND a.[JCode] = @JCode");
                }
                parameter.Add(DbFactory.CreateDbParameter("@JCode", Code.JCode));
            }

            if (!string.IsNullOrEmpty(Code.ParentJCode))
            {
                // With the setting on, a parent lookup returns null rather than an empty list, so
                // callers must handle null.
                if (!string.IsNullOrEmpty(isHuaxiuDiUpload) && Convert.ToBoolean(isHuaxiuDiUpload))
                {
                    return null;
                }
                strSql.Append(" AND a.[ParentJCode] = @ParentJCode");
                strSql2.Append(" AND a.[ParentJCode] = @ParentJCode");
                parameter.Add(DbFactory.CreateDbParameter("@ParentJCode", Code.ParentJCode));
            }


            List<TRC_TrackCodeFind> list = Database.FindListBySql<TRC_TrackCodeFind>(strSql.ToString(), parameter.ToArray());
            // An empty primary result falls back to the activation table with the same parameters.
            // On the alternate-table path, a miss there also leads to the full activation-table
            // query.
            if (list.Count == 0)
            {
                list = Database.FindListBySql<TRC_TrackCodeFind>(strSql2.ToString(), parameter.ToArray());
            }
            return list;

        }

        /// <summary>
        /// 通过一个码上溯
        /// </summary>
        /// <returns></returns>
        public List<TRC_TrackCodeFind> GetTrackCode(TRC_TrackCode Code)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // Same column set as GetTrackCodeByJCode on the live code table, with the task's
            // Status returned as TaskStatus and its BatchNo.
            strSql.Append(@"select distinct A.ID,A.JCode,A.ParentJCode,A.AppendCode
		                   ,A.Level,a.PackFlag
		                    ,C.ProductName as ProductName,C.ProductNo,C.TypeNo
                            ,C.ProductName as ProductShortName,C.SourceCode,C.Spec,C.ProdType,C.AuthorizedNo,C.PackageSpec,C.PackUnit,C.ID as ProductID
                            ,A.RCode,B.Version,B.PkgRatio      
                            ,A.TaskNo,A.BoxNo,A.ScanNo,A.PrintBatchNo 
                            ,d.[Status]  TaskStatus,D.BatchNo as BatchNo
                            ,a.Status
                           from TRC_TrackCode A with(nolock)
                           left join TRC_Product_RCode B with(nolock) on(A.RID=B.id) 
                           left join Trc_product c  with(nolock) on(b.TypeNo=C.ProductNo)
                            left join TRC_WorkTask D with(nolock) on(a.TaskNo=d.TaskNo) 
                           where 1=1 ");

            if (!string.IsNullOrEmpty(Code.TaskNo))
            {
                strSql.Append(" AND a.[TaskNo] = @TaskNo");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", Code.TaskNo));
            }

            // As in the other lookups, a non-empty ParentJCode takes precedence: the query lists
            // that parent's children, and JCode is not applied.
            if (!string.IsNullOrEmpty(Code.JCode) && string.IsNullOrEmpty(Code.ParentJCode))
            {
                strSql.Append(" AND a.[JCode] = @JCode");
                parameter.Add(DbFactory.CreateDbParameter("@JCode", Code.JCode));
            }

            if (!string.IsNullOrEmpty(Code.ParentJCode))
            {
                strSql.Append(" AND a.[ParentJCode] = @ParentJCode");
                parameter.Add(DbFactory.CreateDbParameter("@ParentJCode", Code.ParentJCode));
            }

            List<TRC_TrackCodeFind> list = Database.FindListBySql<TRC_TrackCodeFind>(strSql.ToString(), parameter.ToArray());
            return list;

        }


        /// <summary>
        /// 通过单个JCode查跟踪码数据
        /// </summary>
        /// <param name="jcode"></param>
        /// <returns></returns>
        public TRC_TrackCodeFind GetTrackCodeByJCode(string jcode)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            strSql.Append(@"select distinct A.ID,A.JCode,A.ParentJCode,A.AppendCode
		                   ,A.Level,a.PackFlag
		                    ,C.ProductName as ProductName,C.ProductNo,C.TypeNo
                            ,C.ProductName as ProductShortName,C.SourceCode,C.Spec,C.ProdType,C.AuthorizedNo,C.PackageSpec,C.PackUnit,C.ID as ProductID
                            ,A.RCode,B.Version,B.PkgRatio      
                            ,A.TaskNo,A.BoxNo,A.ScanNo,A.PrintBatchNo 
                            ,d.[Status]  TaskStatus,D.BatchNo as BatchNo
                            ,a.Status
                           from TRC_TrackCode A with(nolock)
                           left join TRC_Product_RCode B with(nolock) on(A.RID=B.id) 
                           left join Trc_product c  with(nolock) on(b.TypeNo=C.ProductNo)
                            left join TRC_WorkTask D with(nolock) on(a.TaskNo=d.TaskNo) 
                           where 1=1 ");

            strSql.Append(" AND a.[JCode] = @JCode");
            parameter.Add(DbFactory.CreateDbParameter("@JCode", jcode));

            // The live table is checked first. Only when it has no row for the code is the same
            // query repeated against TRC_TrackCode_Export with a fresh builder and parameter list.
            List<TRC_TrackCodeFind> list = Database.FindListBySql<TRC_TrackCodeFind>(strSql.ToString(), parameter.ToArray());
            if (list == null || list.Count == 0)
            {
                strSql = new StringBuilder();
                parameter = new List<DbParameter>();
                strSql.Append(@"select distinct A.ID,A.JCode,A.ParentJCode,A.AppendCode
		                   ,A.Level,a.PackFlag
		                    ,C.ProductName as ProductName,C.ProductNo,C.TypeNo
                            ,C.ProductName as ProductShortName,C.SourceCode,C.Spec,C.ProdType,C.AuthorizedNo,C.PackageSpec,C.PackUnit,C.ID as ProductID
                            ,A.RCode,B.Version,B.PkgRatio      
                            ,A.TaskNo,A.BoxNo,A.ScanNo,A.PrintBatchNo 
                            ,d.[Status]  TaskStatus,D.BatchNo as BatchNo
                            ,a.Status
                           from TRC_TrackCode_Export A with(nolock)
                           left join TRC_Product_RCode B with(nolock) on(A.RID=B.id) 
                           left join Trc_product c  with(nolock) on(b.TypeNo=C.ProductNo)
                            left join TRC_WorkTask D with(nolock) on(a.TaskNo=d.TaskNo) 
                           where 1=1 ");

                strSql.Append(" AND a.[JCode] = @JCode");
                parameter.Add(DbFactory.CreateDbParameter("@JCode", jcode));

                list = Database.FindListBySql<TRC_TrackCodeFind>(strSql.ToString(), parameter.ToArray());
            }

            // Only the first row is returned, even if DISTINCT still leaves several, and null
            // means neither table has the code.
            if (list != null && list.Count > 0)
                return list[0];
            return null;
        }

        /// <summary>
        /// 导出录入兽药系统数据
        /// </summary>
        /// <param name="TaskNo"></param>
        /// <param name="TaskNoSZ"></param>
        /// <param name="MaxLevel"></param>
        /// <param name="IsCancelMaxLevel"></param>
        /// <returns></returns>
        public List<TRC_TrackCode_Export> VeterinaryExport(string TaskNo, string TaskNoSZ, int? MaxLevel = null, bool IsCancelMaxLevel = false)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // Reads only export-table columns. Filters combine with AND, so when both TaskNo and
            // TaskNoSZ are given, a row must match both.
            strSql.Append(" select distinct JCode,ParentJCode,Level,PackFlag,Editon from trc_trackCode_export with(nolock) where 1=1 ");
            if (!string.IsNullOrEmpty(TaskNo))
            {
                // Filtering by TaskNo also drops rows with packFlag 3; the TaskNoSZ filter does
                // not.
                strSql.Append(" AND TaskNo = @TaskNo and packFlag!=3 ");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
            }
            if (!string.IsNullOrEmpty(TaskNoSZ))
            {
                strSql.Append(" AND TaskNo = @TaskNoSZ  ");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNoSZ", TaskNoSZ));
            }

            // The given level is excluded only when IsCancelMaxLevel is true. A MaxLevel without
            // that flag has no effect.
            if (MaxLevel != null && IsCancelMaxLevel)
            {
                strSql.Append(" AND [Level] != @MaxLevel  ");
                parameter.Add(DbFactory.CreateDbParameter("@MaxLevel", MaxLevel));
            }
          
            // Results come back from the highest level down.
            strSql.Append("  order by Level desc");

            List<TRC_TrackCode_Export> list = Database.FindListBySql<TRC_TrackCode_Export>(strSql.ToString(), parameter.ToArray());
            return list;
        }
        #region 跟踪码导入部分
        /// <summary>
        /// 通过跟踪码集合拿导入的跟踪码
        /// </summary>
        /// <param name="jcodes"></param>
        /// <returns></returns>
        public List<TRC_TrackCode_Import> GetImportTrackCodes(string jcodes)
        {
            // jcodes is a comma-separated list such as "a,b" or "'a','b'", and ToSqlInList turns
            // it into a quoted IN list.
            string strSql = "SELECT * FROM dbo.TRC_TrackCode_Import WHERE JCode IN (" + ToSqlInList(jcodes) + ")";
            return Database.FindListBySql<TRC_TrackCode_Import>(strSql);
        }
        /// <summary>
        /// 拿导入批次对应的跟踪码数
        /// </summary>
        /// <param name="importBatchNo"></param>
        /// <returns></returns>
        public int GetImportCodeCountByBatchNo(string importBatchNo)
        {
            // The batch number is inlined as a literal with single quotes doubled, and null is
            // treated as an empty string.
            string strSql = "SELECT COUNT(1) FROM TRC_TrackCode_Import WHERE ImportBatchNo = '" + (importBatchNo ?? string.Empty).Replace("'", "''") + "'";
            return Database.FindCountBySql(strSql);
        }
        /// <summary>
        /// 根据导入批次 删除导入数据
        /// </summary>
        /// <param name="importBatchNo"></param>
        /// <returns></returns>
        public int DeleteImportTrackCodesByImportBatchNo(string importBatchNo)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("DELETE FROM TRC_TrackCode_Import WHERE ImportBatchNo = @ImportBatchNo");
            // Returns whatever ExecuteBySql reports for the delete. No transaction is passed.
            return Database.ExecuteBySql(strSql,
                new DbParameter[] { DbFactory.CreateDbParameter("@ImportBatchNo", importBatchNo) });
        }
        /// <summary>
        /// 根据Jcode集删除导入的跟踪码
        /// </summary>
        /// <param name="jcodes"></param>
        /// <returns></returns>
        public int DeleteImportTrackCodes(string jcodes)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from TRC_TrackCode_Import where jcode in (" + ToSqlInList(jcodes) + ")");
            return Database.ExecuteBySql(strSql);
        }

        /// <summary>
        /// 从激活表临时转存跟踪码用于生成串码文件
        /// </summary>
        /// <param name="jcode">跟踪码集合如'xxxxxx','xxxxxx'</param>
        /// <param name="requestId">消息 追踪id</param>
        public void TransferCodeFromActiveTable(string jcode, string requestId = "")
        {
            // When no requestId is given, a new GUID string is assigned.
            if (string.IsNullOrEmpty(requestId))
            {
                requestId = Guid.NewGuid().ToString();
            }
            if (!string.IsNullOrEmpty(jcode))
            {
                // jcode is a comma-separated list of codes, each optionally wrapped in single
                // quotes, for example "'A1','A2'".
                string[] arrJcode = jcode.Split(',');
                string strSql = string.Empty, strSql2 = string.Empty;

                if (arrJcode.Length > 1)
                {
                    StringBuilder strSql3 = new StringBuilder();
                    List<string> deleteJCode = new List<string>();
                    foreach (string item in arrJcode)
                    {
                        // Surrounding quotes are stripped, and any inner quote is doubled before
                        // the code is spliced into the literal SQL.
                        string sItem = item.TrimStart('\'').TrimEnd('\'').Replace("'", "''");
                        // Each code is copied column by column from the activation table into
                        // TRC_TrackCode, but only if TRC_TrackCode does not already hold that
                        // JCode, so a repeated call adds no duplicate.
                        string strSql4 = string.Format(@"
IF NOT EXISTS (Select TOP 1 jcode From TRC_TrackCode WITH(nolock) WHERE JCode='{0}')
BEGIN
	INSERT INTO TRC_TrackCode(JCode, [Level], RCode, RID, ParentJCode, Status, PrintCount, Remark, TaskNo1, PackFlag, SourceFlag, EquipNo, ScanNo, ScanNo2, BoxNo, LineName, TaskNo, ActiveBatchNo, ImportBatchNo, PrintBatchNo, PrintBoxNo, AddBy, AddOn, EditBy, EditOn, FlagDelete, AppendCode, BatchNum1, BatchNum2, Fuzzy, SN, EquipNo1, EquipNo2)
	SELECT JCode, [Level], RCode, RID, ParentJCode, Status, PrintCount, Remark, TaskNo1, PackFlag, SourceFlag, EquipNo, ScanNo, ScanNo2, BoxNo, LineName, TaskNo, ActiveBatchNo, ImportBatchNo, PrintBatchNo, PrintBoxNo, AddBy, AddOn, EditBy, EditOn, FlagDelete, AppendCode, BatchNum1, BatchNum2, Fuzzy, SN, EquipNo1, EquipNo2
	FROM dbo.TRC_TrackCode_Actived WITH(nolock) where JCode = '{0}';	
END 
", sItem);
                        strSql3.AppendLine(strSql4);
                        // A delete for every code is queued whether or not its insert ran, so the
                        // activation row is removed even when the code was already in
                        // TRC_TrackCode.
                        deleteJCode.Add("DELETE FROM TRC_TrackCode_Actived where JCode = '" + sItem + "';");
                    }
                    if (strSql3.Length > 0)
                    {
                        // All inserts run as one batch and then all deletes run as a second batch.
                        // No transaction is used, so a failure in the second batch leaves codes
                        // present in both tables.
                        Database.ExecuteBySql(strSql3);
                        Database.ExecuteBySql(new StringBuilder(string.Join(Environment.NewLine, deleteJCode)));
                    }
                }
                else
                {
                    // A single code takes the same insert-if-missing path, followed by the delete,
                    // as two separate statements.
                    string safeJcode = jcode.TrimStart('\'').TrimEnd('\'').Replace("'", "''");
                    strSql = string.Format(@"IF NOT EXISTS (Select TOP 1 jcode From TRC_TrackCode WITH(nolock) WHERE JCode='{0}')
BEGIN

	INSERT INTO TRC_TrackCode(JCode, [Level], RCode, RID, ParentJCode, Status, PrintCount, Remark, TaskNo1, PackFlag, SourceFlag, EquipNo, ScanNo, ScanNo2, BoxNo, LineName, TaskNo, ActiveBatchNo, ImportBatchNo, PrintBatchNo, PrintBoxNo, AddBy, AddOn, EditBy, EditOn, FlagDelete, AppendCode, BatchNum1, BatchNum2, Fuzzy, SN, EquipNo1, EquipNo2)
	SELECT JCode, [Level], RCode, RID, ParentJCode, Status, PrintCount, Remark, TaskNo1, PackFlag, SourceFlag, EquipNo, ScanNo, ScanNo2, BoxNo, LineName, TaskNo, ActiveBatchNo, ImportBatchNo, PrintBatchNo, PrintBoxNo, AddBy, AddOn, EditBy, EditOn, FlagDelete, AppendCode, BatchNum1, BatchNum2, Fuzzy, SN, EquipNo1, EquipNo2
	FROM dbo.TRC_TrackCode_Actived WITH(nolock) where JCode = '{0}';
	
END 
", safeJcode);

                    Database.ExecuteBySql(new StringBuilder(strSql));
                    Database.ExecuteBySql(new StringBuilder("DELETE FROM TRC_TrackCode_Actived where JCode = '" + safeJcode + "';"));
                }
            }
        }

        /// <summary>
        /// 将逗号分隔的值转为安全的SQL IN 列表
        /// </summary>
        private static string ToSqlInList(string values)
        {
            // Splits on commas, trims spaces and outer quotes from each item, doubles inner
            // quotes, and re-quotes it. For example, "a, 'b',c'd" becomes 'a','b','c''d', and null
            // becomes ''.
            string[] items = (values ?? string.Empty).Split(',');
            return string.Join(",", items.Select(t => "'" + t.Trim().Trim('\'').Replace("'", "''") + "'"));
        }

        /// <summary>
        /// 将表名或列名（可含架构前缀）转为带方括号的SQL标识符
        /// </summary>
        private static string QuoteSqlName(string name)
        {
            // Each dot-separated part is trimmed, stripped of existing brackets, has ']' doubled,
            // and is wrapped again. For example, "dbo.TRC_TrackCode" becomes
            // [dbo].[TRC_TrackCode], and null becomes [].
            string[] parts = (name ?? string.Empty).Trim().Split('.');
            return string.Join(".", parts.Select(p => "[" + p.Trim().TrimStart('[').TrimEnd(']').Replace("]", "]]") + "]"));
        }
        #endregion

        #region 其他部分

        public List<TRC_TrackCode_Export> GetExportTrackCodesByStrParam(string strParam)
        {
            // strParam is appended verbatim after "where 1 = 1", so it must begin with a connector
            // such as " and ".
            string strSql = "select * from trc_trackcode_export where 1 = 1 ";
            strSql += strParam;
            return Database.FindListBySql<TRC_TrackCode_Export>(strSql);
        }
        #endregion

        /// <summary>
        /// 导出上传企业信息
        /// </summary>
        /// <param name="TaskNo"></param>
        /// <param name="TaskNo2"></param>
        /// <param name="MaxLevel"></param>
        /// <param name="IsCancelMaxLevel"></param>
        /// <param name="IsPackFlag3"></param>
        /// <returns></returns>
        public List<TRC_TrackCode_Export> VeterinaryExportForJYBL(string TaskNo, string TaskNo2, int? MaxLevel = null, bool IsCancelMaxLevel = false, bool IsPackFlag3 = false)
        {


            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // The first half lists codes for TaskNo. Rows with packFlag 3 are excluded unless
            // IsPackFlag3 is true, and MaxLevel is excluded only when IsCancelMaxLevel is set.
            strSql.Append(" select distinct JCode,ParentJCode,Level,Editon from trc_trackCode_export with(nolock) where 1=1 ");
            if (!string.IsNullOrEmpty(TaskNo))
            {
                if (!IsPackFlag3)
                {
                    strSql.Append(" AND TaskNo = @TaskNo and packFlag!=3 ");
                }
                else
                {
                    strSql.Append(" AND TaskNo = @TaskNo ");
                }
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
            }
            if (MaxLevel != null && IsCancelMaxLevel)
            {
                strSql.Append(" AND [Level] != @MaxLevel  ");
                parameter.Add(DbFactory.CreateDbParameter("@MaxLevel", MaxLevel));
            }
            //叠加内部、处方
            if (!string.IsNullOrEmpty(TaskNo))
            {
                // UNION ALL keeps rows that appear in both halves. DISTINCT removes duplicates
                // only within each half.
                strSql.Append(" Union All select distinct JCode,ParentJCode,Level,Editon from trc_trackCode_export with(nolock) where 1=1 ");

                if (!IsPackFlag3)
                {
                    strSql.Append(" AND TaskNo = @TaskNo2 and packFlag!=3 ");
                }
                else
                {
                    strSql.Append(" AND TaskNo = @TaskNo2  ");
                }
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo2", TaskNo2));
                if (MaxLevel != null && IsCancelMaxLevel)
                {
                    // The second half reuses the @MaxLevel parameter already added for the first
                    // half, so it is not added again.
                    strSql.Append(" AND [Level] != @MaxLevel  ");
                }
            }

            // The ORDER BY applies to the combined union result, sorting from the highest level
            // down.
            strSql.Append("  order by Level desc");

            List<TRC_TrackCode_Export> list = Database.FindListBySql<TRC_TrackCode_Export>(strSql.ToString(), parameter.ToArray());
            return list;
        }


        public List<TRC_TrackCode_Export> VeterinaryExportForWmsInv(string InvNo, string BatchNo)
        {
            // An empty outbound order number is rejected with an exception before any query runs.
            if (string.IsNullOrEmpty(InvNo))
            {
                throw new Exception("导出失败：出库单号为空");
            }
            // 导出sql：直接查询出库跟踪码中间表，然后按照顺序导出
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // Codes come from the outbound detail-object table, joined to the outbound detail to
            // filter by order number and batch.
            strSql.Append("Select distinct JCode, ParentJCode, Level, dd.AddOn From Wms_InvDetailObj dd  Left Join WMS_InvDetail d On dd.InvDetailID = d.ID Where 1=1  ");
            strSql.Append(" And d.InvNo = @InvNo ");
            strSql.Append(" And d.BatchNo = @BatchNo");
            strSql.Append(" Order By Level desc");
            parameter.Add(DbFactory.CreateDbParameter("@InvNo", InvNo));
            // BatchNo is always bound and compared with no emptiness check, so it must match the
            // detail's BatchNo exactly.
            parameter.Add(DbFactory.CreateDbParameter("@BatchNo", BatchNo));
            List<TRC_TrackCode_Export> list = Database.FindListBySql<TRC_TrackCode_Export>(strSql.ToString(), parameter.ToArray());
            return list;
        }



        /// <summary>
        /// Produces an HTML table that Excel opens as a worksheet. Columns appear in the order of
        /// ExportField, and only those whose jqGrid definition has hidden equal to "false" and a
        /// non-null label are included.
        /// </summary>
        public static void JqGridToExcel(string JsonColumn, DataTable table, string ExportField, string fileName, bool isResponse = true, bool isSave = false, string savePath = null)
        {
            // JsonColumn is the jqGrid colModel array. A name that matches several entries
            // produces several columns.
            List<JqGridColumn> jsonCol = JsonConvert.DeserializeObject<List<JqGridColumn>>(JsonColumn);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">");
            sb.AppendLine("<table cellspacing=\"0\" cellpadding=\"5\" rules=\"all\" border=\"1\">");
            sb.AppendLine("<tr style=\"background-color: #FFE88C;font-weight: bold; white-space: nowrap;\">");
            string[] arr = ExportField.Split(',');
            foreach (var item in arr)
            {
                var list = jsonCol.FindAll(t => t.name == item);
                foreach (var column in list)
                {
                    if (column.hidden.ToLower() == "false" && column.label != null)
                    {
                        sb.AppendLine("<td style=\"width:" + column.width + "px;text-align:" + column.align + "\">" + column.label + "</td>");
                    }
                }
            }
            sb.AppendLine("</tr>");
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    sb.Append("<tr>");
                    foreach (var item in arr)
                    {
                        var list = jsonCol.FindAll(t => t.name == item);
                        foreach (var column in list)
                        {
                            if (column.hidden.ToLower() == "false" && column.label != null)
                            {
                                // Every exported column name must exist in the DataTable, or the
                                // DataRow indexer throws.
                                object obj = row[column.name];
                                // The number-format style marks each cell as text, so long numeric
                                // codes keep all their digits in Excel.
                                sb.Append("<td style=\"width:" + column.width + "px;text-align:" + column.align + ";vnd.ms-excel.numberformat:@\">").Append(obj).Append("</td>");
                            }
                        }
                    }
                    sb.AppendLine("</tr>");
                }
            }
            sb.AppendLine("</table>");

            // A file is written only when isResponse is false, isSave is true and savePath is set.
            // Any other combination streams the output to the current HTTP response.
            if (!isResponse && isSave && !string.IsNullOrEmpty(savePath))
            {
                File.WriteAllText(savePath, sb.ToString());
            }
            else
            {
                HttpContext.Current.Response.ContentType = "application/vnd.ms-excel";
                HttpContext.Current.Response.ContentEncoding = Encoding.UTF8;
                HttpContext.Current.Response.Charset = "Utf-8";
                HttpContext.Current.Response.AppendHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(fileName + ".xls", Encoding.UTF8));
                HttpContext.Current.Response.Write(sb);
                // Response.End ends the request, so nothing after this call runs for the page.
                HttpContext.Current.Response.End();
            }
        }
        /// <summary>
        /// 将json数据组织到excel并导出（And 在 json转DataTable时 存在问题导致有时候会提示错误  故使用自定义转datatable）
        /// </summary>
        /// <param name="JsonColumn"></param>
        /// <param name="JsonData"></param>
        /// <param name="ExportField"></param>
        /// <param name="fileName"></param>
        /// <param name="isResponse"></param>
        /// <param name="isSave"></param>
        /// <param name="savePath"></param>
        public static void JqGridToExcel(string JsonColumn, string JsonData, string ExportField, string fileName, bool isResponse = true, bool isSave = false, string savePath = null)
        {
            // Same output as the DataTable overload, but the rows are parsed from JsonData by
            // JsonToDataTableNew.
            List<JqGridColumn> jsonCol = JsonConvert.DeserializeObject<List<JqGridColumn>>(JsonColumn);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">");
            sb.AppendLine("<table cellspacing=\"0\" cellpadding=\"5\" rules=\"all\" border=\"1\">");
            sb.AppendLine("<tr style=\"background-color: #FFE88C;font-weight: bold; white-space: nowrap;\">");
            string[] arr = ExportField.Split(',');
            foreach (var item in arr)
            {
                var list = jsonCol.FindAll(t => t.name == item);
                foreach (var column in list)
                {
                    if (column.hidden.ToLower() == "false" && column.label != null)
                    {
                        sb.AppendLine("<td style=\"width:" + column.width + "px;text-align:" + column.align + "\">" + column.label + "</td>");
                    }
                }
            }
            sb.AppendLine("</tr>");
            // A null table, when the JSON contains no row objects, still yields a header-only
            // sheet.
            DataTable table = JsonToDataTableNew(JsonData);
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    sb.Append("<tr>");
                    foreach (var item in arr)
                    {
                        var list = jsonCol.FindAll(t => t.name == item);
                        foreach (var column in list)
                        {
                            if (column.hidden.ToLower() == "false" && column.label != null)
                            {
                                object obj = row[column.name];
                                sb.Append("<td style=\"width:" + column.width + "px;text-align:" + column.align + ";vnd.ms-excel.numberformat:@\">").Append(obj).Append("</td>");
                            }
                        }
                    }
                    sb.AppendLine("</tr>");
                }
            }
            sb.AppendLine("</table>");

            if (!isResponse && isSave && !string.IsNullOrEmpty(savePath))
            {
                File.WriteAllText(savePath, sb.ToString());
            }
            else
            {
                HttpContext.Current.Response.ContentType = "application/vnd.ms-excel";
                HttpContext.Current.Response.ContentEncoding = Encoding.UTF8;
                HttpContext.Current.Response.Charset = "Utf-8";
                HttpContext.Current.Response.AppendHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(fileName + ".xls", Encoding.UTF8));
                HttpContext.Current.Response.Write(sb);
                HttpContext.Current.Response.End();
            }
        }
        /// <summary>
        /// Hand-rolled parser for jqGrid-style JSON. Each separator is rewritten to a single
        /// character and the text is split on those characters. For example,
        /// {"rows":[{"A":"1","B":"x"}]} becomes {"rows"#[{"A"#"1"$"B"#"x"}]}, which gives columns A
        /// and B and one row with the values 1 and x.
        /// </summary>
        private static DataTable JsonToDataTableNew(string strJson)
        {
            // "," before a key becomes '$' and ":" after a key becomes '#'. Values containing
            // those sequences, or the characters '$' and '#', will split into the wrong cells.
            strJson = strJson.Replace(",\"", "$\"").Replace("\":", "\"#").ToString();
            // The table name is whatever the regex captures before the first ':[', and it is an
            // empty string when nothing matches.
            string tableName = new Regex(@"(?<={)[^:]+(?=:\[)", RegexOptions.IgnoreCase).Match(strJson).Value;
            DataTable tb = null;
            //去掉[]
            strJson = strJson.Substring(strJson.IndexOf("[") + 1);
            strJson = strJson.Substring(0, strJson.IndexOf("]"));

            //获取数据
            Regex rg = new Regex(@"(?<={)[^}]+(?=})");
            MatchCollection mc = rg.Matches(strJson);
            for (int i = 0; i < mc.Count; i++)
            {
                string strRow = mc[i].Value;
                string[] strRows = strRow.Split('$');

                //表头
                if (tb == null)
                {
                    tb = new DataTable();
                    tb.TableName = tableName;
                    foreach (string str in strRows)
                    {

                        DataColumn dc = new DataColumn();
                        string[] strCell = str.Split('#');

                        if (strCell[0].Substring(0, 1) == "\"")
                        {
                            int a = strCell[0].Length;
                            dc.ColumnName = strCell[0].Substring(1, a - 2);
                        }
                        else
                        {
                            dc.ColumnName = strCell[0];
                        }
                        tb.Columns.Add(dc);
                    }
                    tb.AcceptChanges();
                }

                //增加内容
                DataRow dr = tb.NewRow();
                for (int r = 0; r < strRows.Length; r++)
                {
                    // Each value is trimmed, full-width commas and colons are turned into ASCII,
                    // and all double quotes are removed.
                    dr[r] = strRows[r].Split('#')[1].Trim().Replace("，", ",").Replace("：", ":").Replace("\"", "");
                }
                tb.Rows.Add(dr);
                tb.AcceptChanges();
            }

            // Returns null when no row objects were found.
            return tb;
        }
    }
}
