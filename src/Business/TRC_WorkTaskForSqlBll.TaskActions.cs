/*
 * Carries out the task-level operations on work tasks: reading tasks and their extension values,
 * deleting, merging, resetting and changing task status, replacing and unbinding codes, bulk
 * cancel, an ERP push, and uploading a task's exported codes to a remote identity service. Most
 * write operations open a transaction on this.Database, run SQL or stored procedures, add a task
 * log row inside the same transaction, then commit, rolling back when a step throws. The upload
 * path reads its settings from TRC_ParaSet and gets a token into a config object that later calls
 * reuse. It then registers a template, builds one identity record per exported code, RSA-encrypts
 * the JSON in blocks, posts it and marks the uploaded rows. Status changes and resets also write
 * through the taskLog field.
 */
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;
using Mirara.Resource.Areas.AreaWorkTaskForSql;
using Mirara.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Mirara.Business
{
    public partial class TRC_WorkTaskForSqlBll : RepositoryFactory<TRC_WorkTask>
    {
        /// <summary>
        /// Returns the extension name/value pairs stored for a task. The result object is created
        /// first, so callers get a non-null object with an empty DBValues list when the task has no
        /// rows. A null taskNo is queried as an empty string.
        /// </summary>
        public Trc_WorkTaskExtend GetTaskExtendValues(string taskNo)
        {
            Trc_WorkTaskExtend taskExtend = new Trc_WorkTaskExtend()
            {
                TaskNo = taskNo,
                DBValues = new List<Trc_WorkTaskExtendObj>()
            };
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // Columns are read back by position (0 Name, 1 Value, 2 IsDisplay), so the order in
            // this SELECT must stay in step with the indexes in the loop below.
            strSql.Append(@"SELECT ExtendName Name,ExtendValue Value,IsDisplay From TRC_WorkTask_Extend WHERE TaskNo=@TaskNo");
            parameter.Add(DbFactory.CreateDbParameter("@TaskNo", taskNo ?? ""));
            DataTable dt = this.Database.FindTableBySql(strSql.ToString(), parameter.ToArray());
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    taskExtend.DBValues.Add(new Trc_WorkTaskExtendObj()
                    {
                        Name = dr[0].ToString(),
                        Value = dr[1].ToString(),
                        IsDisplay = Convert.ToBoolean(dr[2])
                    });
                }
            }
            return taskExtend;
        }

        /// <summary>
        /// 根据TaskNo查询
        /// </summary>
        public List<TRC_WorkTask> GetWorkTask(string TaskNo, string Id = "", string BatchNo = "")
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // The "where 1=1" lets each optional filter below be appended with a leading AND. With
            // both TaskNo and Id empty, no filter is added and every task row is returned. nolock
            // reads can see uncommitted rows.
            strSql.Append(@"SELECT  *
                            FROM    Trc_WorkTask AS w with(nolock)
                                    where 1=1 ");
            if (!string.IsNullOrEmpty(TaskNo))
            {
                strSql.Append(" AND w.TaskNo = @TaskNo");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
            }
            if (!string.IsNullOrEmpty(Id))
            {
                strSql.Append(" AND w.Id = @Id");
                parameter.Add(DbFactory.CreateDbParameter("@Id", Id));
            }
            return this.Repository().FindListBySql(strSql.ToString(), parameter.ToArray());
        }

        /// <summary>
        /// 按批号、产品类型查任务记录
        /// </summary>
        /// <param name="BatchNo"></param>
        /// <param name="typeNo"></param>
        /// <returns></returns>
        public List<TRC_WorkTask> GetWorkTaskByBatchNo(string BatchNo, string typeNo)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            parameter.Add(DbFactory.CreateDbParameter("@BatchNo", BatchNo));
            parameter.Add(DbFactory.CreateDbParameter("@TypeNo", typeNo));
            // The product is resolved by TypeNo inside a subquery that takes the first match. If
            // no product has that TypeNo, the subquery yields NULL, ProductId = NULL matches
            // nothing, and the result is an empty list.
            strSql.Append(@"SELECT  * FROM Trc_WorkTask with(nolock) where BatchNo=@BatchNo and ProductId = (select top 1 Id from Trc_Product with(nolock) where TypeNo=@TypeNo)");
            List<TRC_WorkTask> rs = this.Repository().FindListBySql(strSql.ToString(), parameter.ToArray());
            return rs;
        }

        /// <summary>
        /// 按任务号查任务记录
        /// </summary>
        /// <param name="taskNo"></param>
        /// <returns></returns>
        public TRC_WorkTask GetWorkTaskByTaskNo(string taskNo)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            parameter.Add(DbFactory.CreateDbParameter("@TaskNo", taskNo));
            strSql.Append(@"SELECT  * FROM Trc_WorkTask with(nolock) where TaskNo=@TaskNo");
            List<TRC_WorkTask> rs = this.Repository().FindListBySql(strSql.ToString(), parameter.ToArray());
            // Returns the first matching row, or null when the task number is not found.
            // GetWorkTaskByTaskNo relies on this null, and ErJiJieDian_Upload reads task.ProductId
            // right after calling it.
            if (rs.Count > 0)
            {
                return rs[0];
            }
            else
                return null;
        }

        /// <summary>
        /// 删除任务函数
        /// </summary>
        /// <param name="TaskNo"></param>
        /// <param name="isOpenTrans"></param>
        /// <returns></returns>
        public int DeleteTask(string TaskNo, DbTransaction isOpenTrans = null)
        {
            // When the caller passes no transaction, one is started here. The commit and rollback
            // below are always issued through dbcontext either way.
            IDatabase dbcontext = this.Database;
            if (isOpenTrans == null)
            {
                isOpenTrans = dbcontext.BeginTrans();
            }
            TRC_WorkTaskLogBll taskLogBll = new TRC_WorkTaskLogBll();
            try
            {
                StringBuilder strSql = new StringBuilder();
                List<DbParameter> parameter = new List<DbParameter>();
                strSql.Append("delete from Trc_WorkTask where 1=1 ");
                strSql.Append(" AND ( TaskNo = @TaskNo )");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
                // The task row is deleted first, then its TRC_WorkTask_Line rows, both in the same
                // transaction. A failure in either step rolls back both.
                Repository().ExecuteBySql(strSql, parameter.ToArray(), isOpenTrans);

                //删除备货表
                strSql = new StringBuilder();
                parameter = new List<DbParameter>();
                strSql.Append("delete from TRC_WorkTask_Line where 1=1 ");
                strSql.Append(" AND ( TaskNo = @TaskNo )");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
                Repository().ExecuteBySql(strSql, parameter.ToArray(), isOpenTrans);

                // The task log row is written inside the transaction, so it is kept only if both
                // deletes commit.
                taskLogBll.AddWorkTaskLog(TaskNo, lang.TRC_WorkTaskForSqlBll_删除, lang.TRC_WorkTaskForSqlBll_删除任务, isOpenTrans);
                dbcontext.Commit();
                // The system log is written after the commit, so it records only deletions that
                // were committed. The account of the current user is put into the message text.
                Base_SysLogBll.Instance.WriteLog("", OperationType.Delete, "1", Utilities.ManageProvider.Provider.Current().Account + "删除任务" + TaskNo, "");
                return 1;
            }
            catch (Exception)
            {
                dbcontext.Rollback();
                // Any exception is swallowed after the rollback. Callers see 0 for failure and 1
                // for success, with no error detail.
                return 0;
            }
        }

        /// <summary>
        /// Cancels a set of codes through the Usp_TrackCodeCB procedure and records a
        /// TRC_TrackCode_Trans_Log row in the same transaction. An empty or null codes string
        /// returns 0 before any database work. Failures are rolled back and rethrown, unlike
        /// DeleteTask.
        /// </summary>
        public int CancelBulk(string codes, bool isCodesSelectAll, DbTransaction isOpenTrans = null)
        {
            if (string.IsNullOrEmpty(codes))
            {
                return 0;
            }
            IDatabase dbcontext = this.Database;
            string startNoAll = "";
            string startNoFirst = "";
            string startNoLast = "";
            var parameter = new List<DbParameter>
            {
                new SqlParameter("@i", isCodesSelectAll)
            };
            if (isOpenTrans == null)
            {
                isOpenTrans = dbcontext.BeginTrans();
            }
            try
            {
                var strSql = new StringBuilder();
                string logrmk = "";
                if (!isCodesSelectAll)
                {
                    // In list mode, the first non-empty code becomes StartNo and the last code
                    // becomes EndNo. For example, "A,B,C" gives StartNo "A", EndNo "C" and @c
                    // "A,B,C". For ",A,B" the empty first segment is skipped as StartNo, so
                    // StartNo is "A".
                    string[] arrcode = codes.Split(",".ToCharArray());
                    var strCodes = new StringBuilder();
                    foreach (string code in arrcode)
                    {
                        if (string.IsNullOrEmpty(startNoFirst))
                        {
                            startNoFirst = code;
                        }
                        startNoLast = code;
                        strCodes.Append(code + ",");
                    }
                    if (strCodes.Length > 0)
                    {
                        // Drops the trailing comma added after the last code, so @c holds the
                        // codes joined exactly as split.
                        strCodes.Remove(strCodes.Length - 1, 1);
                    }
                    parameter.Add(new SqlParameter("@c", strCodes.ToString()));
                    logrmk = strCodes.ToString();
                }
                else
                {
                    parameter.Add(new SqlParameter("@c", codes));
                    // In select-all mode, the raw codes text is stored in the log's BatchNo.
                    // StartNo and EndNo stay empty.
                    startNoAll = codes;
                    logrmk = codes;
                }
                dbcontext.ExecuteByProc("Usp_TrackCodeCB", parameter.ToArray(), isOpenTrans);

                //添加日志
                TRC_TrackCode_Trans_Log tlog = new TRC_TrackCode_Trans_Log
                {
                    TransType = "取消散装",
                    Remark = logrmk,
                    StartNo = startNoFirst,
                    EndNo = startNoLast,
                    ID = null,
                    AddBy = ManageProvider.Provider.Current().UserId,
                    AddOn = System.DateTime.Now,
                    BatchNo = startNoAll,
                    CopyCount = 0
                };
                tlog.ActionCount = tlog.Count;
                // The log insert uses the same transaction as the procedure, so the cancel and its
                // log commit or roll back together.
                dbcontext.Insert(tlog, isOpenTrans);

                dbcontext.Commit();
                return 1;
            }
            catch (Exception ex)
            {
                dbcontext.Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// RSA公钥分段加密函数
        /// </summary>
        /// <param name="xmlPublicKey">公钥</param>
        /// <param name="enptStr">加密字符</param>
        /// <returns></returns>
        private string SubRSAEncrypt(string xmlPublicKey, string enptStr)
        {
            // Encrypts a string with an RSA public key given in XML form. Input too long for one
            // RSA block is cut into pieces, and each piece is encrypted separately. The result is
            // one Base64 string of all ciphertext blocks concatenated.
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(xmlPublicKey);
            //每次读取的字节位数需要根据密钥的长度来设置
            int bufferSize = rsa.KeySize / 8 - 11;
            byte[] buffer = Encoding.UTF8.GetBytes(enptStr);

            // Input that fits in one block is encrypted directly. An empty string also takes this
            // path and yields a single encrypted block.
            if (buffer.Length <= bufferSize)
            {
                byte[] enptBuffer = rsa.Encrypt(buffer, false);
                return Convert.ToBase64String(enptBuffer);
            }
            else
            {
                using (MemoryStream inputStream = new MemoryStream(buffer))
                {
                    using (MemoryStream outStream = new MemoryStream())
                    {
                        byte[] rawBuffer = new byte[bufferSize];
                        // Worked example with a 1024-bit key and 300 UTF-8 bytes: reads of 117,
                        // 117 and 66 bytes give three 128-byte blocks, so 384 bytes are
                        // Base64-encoded. The last chunk is copied into a buffer of exactly
                        // readLen bytes so that stale bytes from the earlier read are not
                        // encrypted.
                        int readLen = inputStream.Read(rawBuffer, 0, bufferSize);
                        while (readLen > 0)
                        {
                            byte[] temp = new byte[readLen];
                            Array.Copy(rawBuffer, 0, temp, 0, readLen);
                            var encryptedBytes = rsa.Encrypt(temp, false);
                            outStream.Write(encryptedBytes, 0, encryptedBytes.Length);
                            readLen = inputStream.Read(rawBuffer, 0, bufferSize);
                        }
                        return Convert.ToBase64String(outStream.ToArray(), Base64FormattingOptions.None);
                    }
                }
            }
        }

        #region  二级接点接口
        /// <summary>
        /// 获取TOKEN
        /// </summary>
        /// <param name="config"></param>
        /// <param name="requestId"></param>
        /// <returns></returns>
        private string ErJiJieDian_GetToken(ErJiJIeDianUserApplicationInfo config, string requestId)
        {
            try
            {
                // Posts the user name and password to the service's getToken method. It reads
                // data.token from the JSON reply and also stores the token on config.
                HttpHelper httpHelper = new HttpHelper(config.ServiceUrl);
                string methodName = "getToken";
                // The JSON body is built with single quotes, which the next line turns into double
                // quotes.
                string content = @"{'userName':'" + config.User + "','password':'" + config.Pwd + "'}";
                content = content.Replace("'", "\"");
                string responseString2 = "";
                string responseString1 = httpHelper.PostResponse1(content, methodName, out responseString2);
                dynamic returnResult = JsonConvert.DeserializeObject(responseString1);
                string token = returnResult.data.token;//返回字符串
                config.Token = token;
                return token;
            }
            catch (Exception ex)
            {
                // Any failure, including a reply without data.token, is rethrown as a new
                // exception whose message carries only the prefix and the inner message.
                throw new Exception("获取二级节点Token出错:" + ex.Message);
            }
        }

        /// <summary>
        /// 注册身份模板
        /// </summary>
        /// <param name="config"></param>
        /// <param name="requestId"></param>
        private void ErJiJieDian_RegistTemplate(ErJiJIeDianUserApplicationInfo config, TRC_Product product, string requestId)
        {
            // Registers the identity template for a product with the remote service. Any exception
            // here, and any reply, is ignored, so ErJiJieDian_Upload goes on to register
            // identities even when this step fails.
            try
            {
                Template tp = new Template();

                tp.prefix = config.EntPreCode ?? "";
                // The template version is EntPreCode + "_" + TypeNo. ErJiJieDian_GetBiaoZhiObject
                // builds templateVersion the same way, so the two must be changed together.
                tp.version = config.EntPreCode + "_" + product.TypeNo;
                tp.description = "Mirara_" + product.ProductName + "_" + config.EntPreCode;
                tp.industryCategory = "I";
                tp.industryTrade = "651";
                tp.industrySpecific = "65";
                tp.industrySubclass = "6511";
                // Seven required string items, each 1 to 100 characters, are added in a fixed
                // order. ErJiJieDian_GetBiaoZhiObject fills values for the same idTypes at indexes
                // 2000 to 2006 in this same order.
                TemplateItem item = new TemplateItem();
                item.idType = "YPTYMC";
                item.name = "药品通用名称";
                item.required = true;
                item.metadata = new TemplateItemMetaData() { maxLength = 100, minLength = 1, type = "string" };
                tp.items.Add(item);

                item = new TemplateItem();
                item.idType = "YPSCRQ";
                item.name = "药品生产日期";
                item.required = true;
                item.metadata = new TemplateItemMetaData() { maxLength = 100, minLength = 1, type = "string" };
                tp.items.Add(item);

                item = new TemplateItem();
                item.idType = "ZJGG";
                item.name = "制剂规格";
                item.required = true;
                item.metadata = new TemplateItemMetaData() { maxLength = 100, minLength = 1, type = "string" };
                tp.items.Add(item);

                item = new TemplateItem();
                item.idType = "BZDW";
                item.name = "包装单位";
                item.required = true;
                item.metadata = new TemplateItemMetaData() { maxLength = 100, minLength = 1, type = "string" };
                tp.items.Add(item);

                item = new TemplateItem();
                item.idType = "YPYXQ";
                item.name = "药品有效期";
                item.required = true;
                item.metadata = new TemplateItemMetaData() { maxLength = 100, minLength = 1, type = "string" };
                tp.items.Add(item);

                item = new TemplateItem();
                item.idType = "YPYXQDW";
                item.name = "药品有效期单位";
                item.required = true;
                item.metadata = new TemplateItemMetaData() { maxLength = 100, minLength = 1, type = "string" };
                tp.items.Add(item);

                item = new TemplateItem();
                item.idType = "YPBWM";
                item.name = "药品编码";
                item.required = true;
                item.metadata = new TemplateItemMetaData() { maxLength = 100, minLength = 1, type = "string" };
                tp.items.Add(item);

                // The template JSON is encrypted with the configured public key. The token, method
                // name and appKey go in request headers, not in the body.
                string postData = JsonConvert.SerializeObject(tp);
                string enptPostData = SubRSAEncrypt(config.PubKey, postData);
                string responseString2 = "";

                var headerDict = new Dictionary<string, string>();

                headerDict.Add("token", config.Token);
                headerDict.Add("methodName", "templateRegister");
                headerDict.Add("appKey", config.AppKey);
                HttpHelper httpHelper = new HttpHelper(config.ServiceUrl);
                string responseString1 = httpHelper.PostResponse(enptPostData, headerDict, out responseString2);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 获取标志对象
        /// </summary>
        /// <param name="jcode"></param>
        /// <param name="product"></param>
        /// <param name="task"></param>
        /// <param name="requestId"></param>
        /// <returns></returns>
        private Biaozhi ErJiJieDian_GetBiaoZhiObject(ErJiJIeDianUserApplicationInfo config, string jcode, TRC_Product product, TRC_WorkTask task, string requestId)
        {
            // Builds one identity record for a single code. Its handle is EntPreCode + "/" +
            // jcode; for example, prefix "P" and code "J1" give "P/J1". Each value item matches
            // one template item registered by ErJiJieDian_RegistTemplate.
            try
            {
                Biaozhi item = new Biaozhi();
                item.handle = config.EntPreCode + "/" + jcode;
                item.templateVersion = config.EntPreCode + "_" + product.TypeNo;
                item.value = new List<BiaozhiValueItem>();
                BiaozhiValueItem valueItem = new BiaozhiValueItem();
                valueItem.index = 2000;
                valueItem.type = "YPTYMC";
                valueItem.data = new BiaozhiValueItemData() { format = "string", value = product.ProductName };
                item.value.Add(valueItem);

                valueItem = new BiaozhiValueItem();
                valueItem.index = 2001;
                valueItem.type = "YPSCRQ";
                // ProductOn.Value throws when the task has no production date. That exception
                // leaves the method through the catch below and stops the whole batch build.
                valueItem.data = new BiaozhiValueItemData() { format = "string", value = task.ProductOn.Value.ToString("yyyy-MM-dd") };
                item.value.Add(valueItem);

                valueItem = new BiaozhiValueItem();
                valueItem.index = 2002;
                valueItem.type = "ZJGG";
                valueItem.data = new BiaozhiValueItemData() { format = "string", value = product.Spec };
                item.value.Add(valueItem);

                valueItem = new BiaozhiValueItem();
                valueItem.index = 2003;
                valueItem.type = "BZDW";
                valueItem.data = new BiaozhiValueItemData() { format = "string", value = product.PackUnit };
                item.value.Add(valueItem);

                valueItem = new BiaozhiValueItem();
                valueItem.index = 2004;
                valueItem.type = "YPYXQ";
                // The validity term is sent as the product's number, and the next item fixes its
                // unit as "天" (days).
                valueItem.data = new BiaozhiValueItemData() { format = "string", value = product.ValidityTerm.ToString() };
                item.value.Add(valueItem);

                valueItem = new BiaozhiValueItem();
                valueItem.index = 2005;
                valueItem.type = "YPYXQDW";
                valueItem.data = new BiaozhiValueItemData() { format = "string", value = "天" };
                item.value.Add(valueItem);

                valueItem = new BiaozhiValueItem();
                valueItem.index = 2006;
                valueItem.type = "YPBWM";
                valueItem.data = new BiaozhiValueItemData() { format = "string", value = product.ProductNo };
                item.value.Add(valueItem);
                return item;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 根据DataTable,构造接口需要的List数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="requestId"></param>
        /// <returns></returns>
        private BiaozhiBatch ErJiJieDian_GetBiaoZhiBatchObject(ErJiJIeDianUserApplicationInfo config, DataTable dt, TRC_Product product, TRC_WorkTask task, string requestId)
        {
            // Produces one identity record for each row of dt, taking the code from the JCode
            // column, in row order. An empty table gives an empty batch.
            BiaozhiBatch biaozhiBatch = new BiaozhiBatch();
            foreach (DataRow row in dt.Rows)
            {
                string jcode = row["JCode"].ToString();
                var biaozhiObj = ErJiJieDian_GetBiaoZhiObject(config, jcode, product, task, requestId);
                biaozhiBatch.array.Add(biaozhiObj);
            }
            return biaozhiBatch;
        }

        /// <summary>
        /// 标志上传
        /// </summary>
        /// <param name="config"></param>
        /// <param name="biaozhiBatch"></param>
        /// <param name="requestId"></param>
        /// <returns></returns>
        private ErJieResult ErJiJieDian_RegisterBiaozhi(ErJiJIeDianUserApplicationInfo config, BiaozhiBatch biaozhiBatch, string requestId)
        {
            // Serializes the whole batch and encrypts it in RSA blocks via SubRSAEncrypt. It sends
            // the batch with the identityRegisterBatch method name and the token obtained by
            // LoadErJiJieDianConfig. The reply is deserialized into ErJieResult, and
            // ErJiJieDian_Upload checks it for null and for resultStatus 200.
            string postData = JsonConvert.SerializeObject(biaozhiBatch);
            string enptPostData = SubRSAEncrypt(config.PubKey, postData);
            Dictionary<string, string> headerDict = new Dictionary<string, string>();
            headerDict.Add("token", config.Token);
            headerDict.Add("methodName", "identityRegisterBatch");
            headerDict.Add("appKey", config.AppKey);
            string responseString2 = "";
            HttpHelper httpHelper = new HttpHelper(config.ServiceUrl);
            string responseString1 = httpHelper.PostResponse(enptPostData, headerDict, out responseString2);
            ErJieResult returnResult = JsonConvert.DeserializeObject<ErJieResult>(responseString1);
            return returnResult;
        }

        /// <summary>
        /// 上传制码记录到二级节点
        /// </summary>
        /// <param name="TaskNo"></param>
        /// <returns></returns>
        public int ErJiJieDian_Upload(string TaskNo)
        {
            // A fresh request id, the GUID digits without hyphens, is created for each upload and
            // passed to every helper call.
            string requestId = Guid.NewGuid().ToString().Replace("-", "");
            try
            {
                // Loads all exported codes of the task. These rows drive both the batch sent to
                // the service and the Remark updates after a successful reply.
                DataTable dt = this.Database.FindTableBySql("select * from Trc_TrackCode_Export with(nolock) where TaskNo=@TaskNo", new DbParameter[] { DbFactory.CreateDbParameter("@TaskNo", TaskNo ?? "") });
                TRC_WorkTask task = GetWorkTaskByTaskNo(TaskNo);
                // GetWorkTaskByTaskNo returns null for an unknown task number, in which case
                // reading ProductId throws before any remote call is made.
                TRC_Product product = new TRC_ProductBll().GetProductById(Convert.ToInt32(task.ProductId));

                //加载二级节点配置
                ErJiJIeDianUserApplicationInfo config = LoadErJiJieDianConfig(requestId);

                //注册模板
                ErJiJieDian_RegistTemplate(config, product, requestId);

                //组装数据给接口需要的数据
                BiaozhiBatch biaozhiBatch = ErJiJieDian_GetBiaoZhiBatchObject(config, dt, product, task, requestId);

                //上传数据
                var returnResult = ErJiJieDian_RegisterBiaozhi(config, biaozhiBatch, requestId);
                // Only a non-null reply with resultStatus 200 counts as success. Each exported
                // code row is then marked as uploaded with its own UPDATE, outside any
                // transaction, so a failure partway leaves earlier rows marked.
                if (returnResult != null && returnResult.resultStatus == 200)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        string jcode = dr["JCode"].ToString();
                        this.Repository().ExecuteBySql(new StringBuilder("Update Trc_TrackCode_Export set Remark='已上传二级节点' where jcode=@JCode"), new DbParameter[] { DbFactory.CreateDbParameter("@JCode", jcode) }, null);
                    }
                }
                else
                {
                    // On failure, the exception message joins the service's resultMessage and
                    // data.desc. If the reply itself is null, both parts are empty.
                    throw new Exception(returnResult?.resultMessage + " " + returnResult?.data?.desc);
                }
                return 1;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 加载二级节点配置
        /// </summary>
        /// <returns></returns>
        private ErJiJIeDianUserApplicationInfo LoadErJiJieDianConfig(string requestId)
        {
            // Builds the service settings from TRC_ParaSet rows, then fetches and stores a token
            // before returning. Settings missing from the table leave their properties unset. If
            // the same ParaCode appears twice, the later row wins.
            try
            {
                ErJiJIeDianUserApplicationInfo config = new ErJiJIeDianUserApplicationInfo();

                //加载设置
                DataTable dt = this.Database.FindTableBySql("SELECT ParaCode,ParaValue From TRC_ParaSet with(nolock) where ParaCode Like 'ErJiJieDian_%' ");
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        string paraCode = dr[0].ToString();
                        string paraValue = dr[1].ToString();
                        switch (paraCode)
                        {
                            case "ErJiJieDian_Url": config.ServiceUrl = paraValue; break; //访问地址
                            case "ErJiJieDian_PubKey": config.PubKey = paraValue; break; //公钥
                            case "ErJiJieDian_User": config.User = paraValue; break; //账号
                            case "ErJiJieDian_Pwd": config.Pwd = paraValue; break; //密码
                            case "ErJiJieDian_EntPreCode": config.EntPreCode = paraValue; break; //企业码
                            case "ErJiJieDian_AppKey": config.AppKey = paraValue; break; //AppKey
                        }
                    }
                }

                //获取二级节点访问TOKEN
                config.Token = ErJiJieDian_GetToken(config, requestId);

                return config;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// 推送串货记录至ERP
        /// </summary>
        /// <param name="TaskNo"></param>
        /// <param name="isOpenTrans"></param>
        /// <returns></returns>
        public int UploadDataToERP(string TaskNo, DbTransaction isOpenTrans = null)
        {
            try
            {
                // Runs Usp_SendInvInfoByTask for the task in the caller's transaction, which may
                // be null. Any exception is swallowed and reported only as the return value 0.
                StringBuilder strSql = new StringBuilder();
                List<DbParameter> parameter = new List<DbParameter>();
                strSql.Append("exec Usp_SendInvInfoByTask @TaskNo");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
                Repository().ExecuteBySql(strSql, parameter.ToArray(), isOpenTrans);
                return 1;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// 修改任务状态并记录操作日志
        /// </summary>
        public int ChangeWorkTaskStute(string TaskNo, string state, string Decription)
        {
            // Maps a numeric state to the action name written to the task log. State "3" logs
            // "状态", and the other states 0 to 6 log their own digit, so "1" logs "1".
            string[] actionNames = new string[] { "0", "1", "2", "状态", "4", "5", "6" };
            string actionDesc = "状态";
            // A non-numeric state throws FormatException, and a value outside 0-6 throws
            // IndexOutOfRangeException.
            actionDesc = actionNames[int.Parse(state)];
            IDatabase dbcontext = this.Database;
            // The task is loaded by TaskNo, given the parsed state and updated. The task log is
            // added first, and the returned value is what Update reports.
            TRC_WorkTask task = base.Database.FindEntity<TRC_WorkTask>("TaskNo", TaskNo);
            task.Status = int.Parse(state);
            taskLog.AddWorkTaskLog(TaskNo, actionDesc, Decription);
            int res = dbcontext.Update(task);
            dbcontext.Commit();
            return res;
        }

        /// <summary>
        /// 用以在事物中修改任务状态
        /// </summary>
        /// <param name="TaskNo"></param>
        /// <param name="state"></param>
        /// <param name="database"></param>
        /// <param name="isOpenTrans"></param>
        public void ChangeWorkTaskStute(string TaskNo, string state, IDatabase database, DbTransaction isOpenTrans)
        {
            // This overload reads the task through base.Database but writes the update through the
            // given database and transaction. It neither commits nor logs; the caller owns the
            // transaction and must commit it.
            TRC_WorkTask task = base.Database.FindEntity<TRC_WorkTask>("TaskNo", TaskNo);
            task.Status = int.Parse(state);
            database.Update(task, isOpenTrans);
        }

        /// <summary>
        /// 用于外部调用任务状态更改
        /// </summary>
        /// <param name="TaskNo"></param>
        /// <param name="state"></param>
        public void ChangeWorkTaskStuteNew(string TaskNo, string state)
        {
            // Sets the status without writing a task log and without an explicit transaction or
            // commit.
            TRC_WorkTask task = base.Database.FindEntity<TRC_WorkTask>("TaskNo", TaskNo);
            task.Status = int.Parse(state);
            base.Database.Update(task);
        }

        /// <summary>
        /// 合并jcode，并删除掉被合并的jcode
        /// </summary>
        /// <param name="TaskNo"></param>
        /// <param name="MergerTaskNo"></param>
        public void MergerJcode(string TaskNo, string MergerTaskNo, out DbTransaction isOpenTrans)
        {
            // Merges the task MergerTaskNo into the task TaskNo, where both are compared with the
            // Id column. The transaction started here is handed back through the out parameter. It
            // is already committed when the method returns, or rolled back when it throws.
            IDatabase dbcontext = this.Database;
            isOpenTrans = dbcontext.BeginTrans();
            try
            {
                //一.更新任务表信息
                //1.获取完工任务的完工件数
                StringBuilder strSql = new StringBuilder();
                List<DbParameter> parameter = new List<DbParameter>();
                strSql.Append("select * from TRC_WorkTask with(nolock) WHERE FlagDelete=0");
                strSql.Append(" AND id = @MergerTaskNo");
                parameter.Add(DbFactory.CreateDbParameter("@MergerTaskNo", MergerTaskNo));
                // Only a task that is not flagged deleted can be merged. If none is found,
                // indexing the first result throws and the transaction is rolled back.
                var mergedEntity = base.Database.FindListBySql<TRC_WorkTask>(strSql.ToString(), parameter.ToArray());
                int? MFinishCount = mergedEntity[0].FinishCount;

                //2.修改接收任务的完工件数
                TRC_WorkTask MergerEntity = base.Database.FindEntity<TRC_WorkTask>("Id", TaskNo);
                // Finish counts are nullable ints, so if either side is null the sum is null. For
                // example, 120 + 30 gives 150, while null + 30 gives null.
                MergerEntity.FinishCount = MergerEntity.FinishCount + MFinishCount;
                dbcontext.Update(MergerEntity, isOpenTrans);

                //二.执行存储过程，Jcode衔接、续号
                List<DbParameter> pr = new List<DbParameter>();
                pr.Add(DbFactory.CreateDbParameter("@taskID1", TaskNo));
                pr.Add(DbFactory.CreateDbParameter("@taskID2", MergerTaskNo));
                // usp_WorkTaskCombo receives the receiving task as @taskID1 and the merged task as
                // @taskID2. It runs after the count update, in the same transaction, so both
                // changes commit together.
                base.Database.ExecuteByProc("usp_WorkTaskCombo", pr.ToArray(), isOpenTrans);

                dbcontext.Commit();
            }
            catch (Exception)
            {
                dbcontext.Rollback();
                throw;
            }
        }

        /// <summary>
        /// 回滚任务
        /// </summary>
        /// <param name="TaskNo"></param>
        public void BackTaskAction(string TaskNo)
        {
            IDatabase dbcontext = this.Database;
            DbTransaction isOpenTrans = dbcontext.BeginTrans();
            try
            {
                // Resets a task through usp_WorkTask_Reset and logs it in one transaction. The log
                // remark is picked from the status read before the reset runs: status 1 uses the
                // rollback text, status 4 uses the completion-rollback text, and any other status
                // uses the generic status text.
                var model = GetWorkTask(TaskNo).FirstOrDefault();
                // An unknown TaskNo leaves model null, so this line throws and the transaction is
                // rolled back.
                int taskState = Convert.ToInt32(model.Status);
                string tmpRemark = lang.TRC_WorkTaskForSqlBll_状态;
                if (taskState == 1)
                {
                    tmpRemark = lang.TRC_WorkTaskForSqlBll_回滚;
                }
                else if (taskState == 4)
                {
                    tmpRemark = lang.TRC_WorkTaskForSqlBll_完工回滚;
                }

                List<DbParameter> pr = new List<DbParameter>();
                pr.Add(DbFactory.CreateDbParameter("@taskNo", TaskNo));
                // The procedure receives the current user's name and a fixed AssociateType of "0".
                pr.Add(DbFactory.CreateDbParameter("@user", Utilities.ManageProvider.Provider.Current().UserName));
                pr.Add(DbFactory.CreateDbParameter("@AssociateType", "0"));
                base.Database.ExecuteByProc("usp_WorkTask_Reset", pr.ToArray(), isOpenTrans);

                taskLog.AddWorkTaskLog(TaskNo, tmpRemark, lang.TRC_WorkTaskForSqlBll_任务返工, isOpenTrans);
                dbcontext.Commit();

            }
            catch (Exception)
            {
                dbcontext.Rollback();
                throw;
            }
        }

        public void BackInspecting(string TaskNo)
        {
        }

        public void BackStop(string TaskNo)
        {
        }

        /// <summary>
        /// 替换jcode
        /// </summary>
        /// <param name="TaskNo"></param>
        /// <param name="ProductNo"></param>
        /// <param name="leftJcode"></param>
        /// <param name="rightJcode"></param>
        public string ReplaceJcode(string TaskNo, string ProductNo, string leftJcode, string rightJcode)
        {
            string result = "替换成功";
            try
            {
                // Asks usp_DataFix_PackCodeReplace_1 to swap leftJcode for rightJcode and returns
                // the text the procedure reports. Every error, including one thrown from that
                // text, is caught and returned as a message. Callers get "替换成功" on success and
                // never an exception.
                var model = this.GetWorkTask(TaskNo).FirstOrDefault();
                var parameter = new List<DbParameter>();
                parameter.Add(DbFactory.CreateDbParameter("@Jcode1", leftJcode));
                parameter.Add(DbFactory.CreateDbParameter("@Jcode2", rightJcode));
                // The task's current status is passed so the procedure can act on it. An unknown
                // TaskNo throws here.
                parameter.Add(DbFactory.CreateDbParameter("@TaskStatus", model.Status));
                parameter.Add(DbFactory.CreateDbParameter("@operator", ManageProvider.Provider.Current().UserId));
                DataTable dt = base.Database.FindTableBySql("exec usp_DataFix_PackCodeReplace_1 @Jcode1,@Jcode2,@TaskStatus,@operator", parameter.ToArray());
                // The procedure's answer is the first cell of its first row. Any text other than
                // exactly "替换成功" is treated as a failure message.
                result = dt.Rows[0][0].ToString();
                if (result != "替换成功")
                {
                    throw new Exception(result);
                }
                return result;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 从箱码解绑
        /// </summary>
        /// <param name="Jcode"></param>
        public string RelieveJcode(string Jcode, string scope)
        {
            // Unbinds a code through usp_TrackCodeExport_Relive within its own transaction,
            // passing scope, the code and the current user id. On success it returns the value
            // from ExecuteByProc as text. On failure it rolls back and returns the exception
            // message instead, so callers must tell the two kinds of string apart.
            IDatabase dbcontext = this.Database;
            DbTransaction isOpenTrans = dbcontext.BeginTrans();

            try
            {
                var parameter = new List<DbParameter>();
                parameter.Add(DbFactory.CreateDbParameter("@scope", scope));
                parameter.Add(DbFactory.CreateDbParameter("@jcode", Jcode));
                parameter.Add(DbFactory.CreateDbParameter("@operator", ManageProvider.Provider.Current().UserId));
                int result = base.Database.ExecuteByProc("[usp_TrackCodeExport_Relive]", parameter.ToArray(), isOpenTrans);
                dbcontext.Commit();
                return result.ToString();
            }
            catch (Exception ex)
            {
                dbcontext.Rollback();
                return ex.Message;
            }
        }
    }
}
