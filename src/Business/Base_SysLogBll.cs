using System;
using System.Collections.Generic;
using System.Linq;
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;
using Mirara.Utilities;
using Newtonsoft.Json;

namespace Mirara.Business
{
    /// <summary>
    /// Writes the system log (Base_SysLog). Each entry is written at once on a connection of its own, so it
    /// stays when the caller's transaction is rolled back.
    /// </summary>
    public class Base_SysLogBll : RepositoryFactory<Base_SysLog>
    {
        public static readonly Base_SysLogBll Instance = new Base_SysLogBll();

        public void WriteLog(string ObjectId, OperationType OperationType, string Status, string Remark = "")
        {
            WriteLog(ObjectId, OperationType, Status, Remark, "", false);
        }

        public void WriteLog(string ObjectId, OperationType OperationType, string Status, string Remark, string ObjectName)
        {
            WriteLog(ObjectId, OperationType, Status, Remark, ObjectName, false);
        }

        /// <param name="isNewTran">whether the entry is written outside the caller's transaction; it always is</param>
        public void WriteLog(string ObjectId, OperationType OperationType, string Status, string Remark, string ObjectName, bool isNewTran)
        {
            IManageUser user = ManageProvider.Provider.Current();
            Base_SysLog log = new Base_SysLog
            {
                SysLogId = CommonHelper.GetGuid,
                ObjectId = ObjectId,
                ObjectName = ObjectName,
                OperationType = OperationType.ToString(),
                Status = Status,
                Remark = Remark,
                CreateDate = DateTime.Now,
                CreateUserId = user == null ? null : user.UserId,
                CreateUserName = user == null ? null : user.UserName
            };
            Repository().Insert(log);
        }

        /// <summary>
        /// Logs an entity: the log names its table, and the remark ends with the entity as JSON. A string given as
        /// the entity (WriteLog&lt;string&gt;) is the logged object's id.
        /// </summary>
        public void WriteLog<T>(T entity, OperationType OperationType, string Status, string Remark = "")
        {
            if (entity is string)
            {
                WriteLog(entity as string, OperationType, Status, Remark);
                return;
            }
            WriteLog(entity, OperationType, Status, Remark, KeyOf(entity));
        }

        public void WriteLog<T>(T entity, OperationType OperationType, string Status, string Remark, string ObjectId)
        {
            WriteLog(ObjectId, OperationType, Status, Remark + " " + JsonConvert.SerializeObject(entity), EntityMapping.TableName(typeof(T)), false);
        }

        /// <summary>
        /// Logs a change of an entity: the remark lists each column that changed, as name: old → new.
        /// </summary>
        public void WriteLog<T>(T oldObj, T newObj, OperationType OperationType, string Status, string Remark = "", string ObjectId = "")
        {
            List<string> changes = new List<string>();
            foreach (var property in EntityMapping.Columns(typeof(T)))
            {
                object before = oldObj == null ? null : property.GetValue(oldObj, null);
                object after = newObj == null ? null : property.GetValue(newObj, null);
                if (!Equals(before, after))
                {
                    changes.Add(property.Name + ": " + before + " → " + after);
                }
            }
            WriteLog(string.IsNullOrEmpty(ObjectId) ? KeyOf(newObj) : ObjectId, OperationType, Status, (Remark + " " + string.Join("; ", changes)).Trim(), EntityMapping.TableName(typeof(T)), false);
        }

        private static string KeyOf<T>(T entity)
        {
            string key = EntityMapping.KeyName(typeof(T));
            var property = EntityMapping.Columns(typeof(T)).FirstOrDefault(p => p.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
            object value = property == null || entity == null ? null : property.GetValue(entity, null);
            return value == null ? "" : value.ToString();
        }
    }
}
