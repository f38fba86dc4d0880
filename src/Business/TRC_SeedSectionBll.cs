/*
 * Manages seed sections that belong to a seed. It supports paged, filtered listing, an
 * enabled-flag toggle and moving a section one step up or down in its seed's OrderNum sequence.
 * Each method opens its own repository and sends one SQL batch, or two statements for a move.
 */
using Mirara.Entity;
using Mirara.Repository;
using Mirara.DataAccess;
using System;
using System.Collections.Generic;
using System.Text;
using Mirara.Utilities;
using System.Data.Common;
namespace Mirara.Business
{
    public class TRC_SeedSectionBll : RepositoryFactory<TRC_SeedSection>
    {
       
      /// <summary>
      /// The optional SeedID filter comes first. Any JSON conditions are then appended as extra AND
      /// clauses, and the combined statement and parameters go to the paged list query.
      /// </summary>
      public List<TRC_SeedSection> GetPageList( string SeedID,string ParameterJson, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            strSql.Append(@"select *
					   from     TRC_SeedSection
								where 1=1 ");
            if (!string.IsNullOrEmpty(SeedID))
            {
                strSql.Append(" AND SeedID=@SeedID");
                dbParameter.Add(DbFactory.CreateDbParameter("@SeedID", SeedID));
            }
            //分析查询条件
            if (!string.IsNullOrEmpty(ParameterJson))
            {
                List<DbParameter> parameterList = new List<DbParameter>();

                // The JSON is deserialized into Condition objects. ConditionBuilder turns them
                // into a WHERE fragment and fills parameterList, which is merged so every
                // placeholder in the fragment has a value.
                strSql.Append(ConditionBuilder.GetWhereSql(JsonHelper.JonsToList<Condition>(ParameterJson),ref parameterList));
                dbParameter.AddRange(parameterList);
            }

            return new RepositoryFactory<TRC_SeedSection>().Repository().FindListPageBySql(strSql.ToString(),dbParameter.ToArray(),ref jqgridparam);
        }

        public int SetEnabled(string ID, string Value)
        {
            // Value is the current flag and the statement writes its opposite. "1" becomes 0, and
            // anything else, including null or "0", becomes 1. Because of this, only the literal 0
            // or 1 is ever concatenated into the SQL.
            Value = Value == "1" ? "0" : "1";
            StringBuilder strSql = new StringBuilder(" update TRC_SeedSection set Enabled=" + Value + " where ID=@ID");
            var result = new RepositoryFactory<TRC_SeedSection>().Repository().ExecuteBySql(strSql, new DbParameter[] { DbFactory.CreateDbParameter("@ID", ID) });

            return result;
        }

        /// <summary>
        /// Swaps the OrderNum of row ID with its nearest neighbour in the same SeedID. Value must
        /// be row ID's current OrderNum. Type "U" moves the row up, and any other Type moves it
        /// down. The method returns -1 when there is nothing above, -2 when there is nothing below,
        /// and otherwise the result of the update batch.
        /// </summary>
        public int SetOrderNum(string ID, string SeedID, string Value,string Type)
        {
            int result = 0;
            if (Type == "U")
            {
                // Finds the largest OrderNum below Value in this seed, which is the row directly
                // above.
                string sqlid = "select top 1 OrderNum from TRC_SeedSection where SeedID=@SeedID and OrderNum<@Value order by OrderNum desc";  //当前行排序在上一个行
                var dt = new RepositoryFactory<TRC_SeedSection>().Repository().FindTableBySql(sqlid, new DbParameter[] { DbFactory.CreateDbParameter("@SeedID", SeedID), DbFactory.CreateDbParameter("@Value", Value) });
                if (dt == null || dt.Rows.Count == 0)
                {
                    result = -1;
                }
                else
                {
                    // The order of the two statements matters. Take row A with OrderNum 5 and
                    // neighbour B with 3. The first statement moves B from 3 to 5, and the second
                    // then sets A to 3. If they ran the other way, A would be 3 first and the
                    // OrderNum=3 update would push both rows to 5. Every row in the seed that
                    // holds the neighbour's OrderNum takes Value.
                    string sqlUpdate = @"update TRC_SeedSection set OrderNum=@Value where SeedID=@SeedID and OrderNum=" + dt.Rows[0]["OrderNum"] + ";";
                    sqlUpdate += "update TRC_SeedSection set OrderNum=" + dt.Rows[0]["OrderNum"] + " where ID=@ID";

                    result = new RepositoryFactory<TRC_SeedSection>().Repository().ExecuteBySql(new StringBuilder(sqlUpdate), new DbParameter[] { DbFactory.CreateDbParameter("@Value", Value), DbFactory.CreateDbParameter("@SeedID", SeedID), DbFactory.CreateDbParameter("@ID", ID) });
                }
            }
            else
            {
                // Finds the smallest OrderNum above Value in this seed, which is the row directly
                // below. The same two-step swap then follows.
                string sqlid = "select top 1 OrderNum from TRC_SeedSection where SeedID=@SeedID and OrderNum>@Value order by OrderNum asc";  //当前行排序在下一个行
                var dt = new RepositoryFactory<TRC_SeedSection>().Repository().FindTableBySql(sqlid, new DbParameter[] { DbFactory.CreateDbParameter("@SeedID", SeedID), DbFactory.CreateDbParameter("@Value", Value) });
                if (dt == null || dt.Rows.Count == 0)
                {
                    result = -2;
                }
                else
                {
                    string sqlUpdate = @"update TRC_SeedSection set OrderNum=@Value where SeedID=@SeedID and OrderNum=" + dt.Rows[0]["OrderNum"] + ";";
                    sqlUpdate += "update TRC_SeedSection set OrderNum=" + dt.Rows[0]["OrderNum"] + " where ID=@ID";

                    result = new RepositoryFactory<TRC_SeedSection>().Repository().ExecuteBySql(new StringBuilder(sqlUpdate), new DbParameter[] { DbFactory.CreateDbParameter("@Value", Value), DbFactory.CreateDbParameter("@SeedID", SeedID), DbFactory.CreateDbParameter("@ID", ID) });
                }
            }
            return result;
        }
    }
}
