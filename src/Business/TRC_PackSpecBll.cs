/*
 * Reads packaging specifications and their per-level details for list pages, tree pickers and
 * lookups. GetPageList pages specs together with a count of the work tasks that use each one.
 * GridPackSpec feeds TreeJson, which turns active specs linked to products into flat tree nodes.
 * The remaining methods fetch a spec or its levels by number or cascade. GetPackSpecs filters by
 * comma-separated lists, whose values BuildInParameters turns into numbered SQL parameters so the
 * list text itself never enters the query.
 */
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;

using Mirara.Entity;
using Mirara.Repository;
using Mirara.Utilities;
using Mirara.DataAccess;

namespace Mirara.Business
{
    /// <summary>
    /// TRC_PackSpecBll
    /// </summary>
    public class TRC_PackSpecBll : RepositoryFactory<TRC_PackSpec>
    {
        #region 查询
        /// <summary>
        /// 获取分页数据源
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public DataTable GetPageList(string keyword, ref JqGridParam jqgridparam)
        {
          
            StringBuilder strSql = new StringBuilder();
        
            List<DbParameter> parameter = new List<DbParameter>();
            // The left join keeps specs that no work task uses, and count(t.id) skips the null
            // t.id those rows produce, so their usecount is 0 rather than 1.
            strSql.Append(@"  select p.id,
                                    p.PackSpecNo,
                                    LevelCount,
                                    PackSpecName,
                                    p.Remark,
                                    p.Status,
                                    PackageCascade,
                                    p.AddOn,
                                    LastIsPallet, 
									count(t.id)as usecount
						   from     TRC_PackSpec as p 
									left join trc_worktask as t on p.PackSpecNo=t.PackSpecNo
									where 1=1 ");

            if (!string.IsNullOrEmpty(keyword))
            {
                strSql.Append(@" AND (p.PackSpecNo like @keyword
                                    OR p.PackSpecName LIKE @keyword)");
                // The keyword is wrapped in % on both sides, so a spec matches when its number or
                // name contains it anywhere.
                parameter.Add(DbFactory.CreateDbParameter("@keyword", '%' + keyword + '%'));


            }

            // Every non-aggregate column in the select list is grouped here so the count is valid.
            // A column added to the select list has to be added here as well.
            strSql.Append(" group by p.ID,p.PackSpecNo,p.PackSpecName,p.Remark,p.Status,p.PackageCascade,p.AddOn,p.LastIsPallet,p.LevelCount");
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);

        }
        #endregion

        /// <summary>
        /// 获取树结构
        /// </summary>
        /// <returns></returns>
        public List<TRC_PackSpec> GridPackSpec()
        {
            StringBuilder strSql = new StringBuilder();

            List<DbParameter> parameter = new List<DbParameter>();
            // Only specs with Status 0 that appear as a PackRoleNo in TRC_Product_PackSpec are
            // returned. The PackageCascade column is replaced by a label joining number, name and
            // cascade with hyphens, so a spec P01 named Box with cascade 1:10 reads P01-Box-1:10.
            // The entity's PackageCascade therefore holds that label here, not the stored value.
            strSql.Append(@"select  PackSpecNo,PackSpecName,(PackSpecNo+'-'+PackSpecName+'-'+PackageCascade) PackageCascade from TRC_PackSpec WHERE 1=1 and Status=0 and PackSpecNo in(select PackRoleNo from TRC_Product_PackSpec)");
               string currentItem = ConfigHelper.AppSettings("CurrentItem");
               // When the CurrentItem app setting equals WHHS, specs whose name contains a dot are
               // left out as well.
               if (currentItem == "WHHS")
               {
                   strSql.Append(" AND PackSpecName not like '%.%'");
               }
            return this.Database.FindListBySql<TRC_PackSpec>(strSql.ToString(), parameter.ToArray());

        }
        /// <summary>
        /// 获取树结构
        /// </summary>
        /// <returns></returns>
        public List<TreeJsonEntity> TreeJson()
        {
            JqGridParam jqgridparam = new JqGridParam();
            jqgridparam.page = 1;
            jqgridparam.records = 0;
            jqgridparam.rows = int.MaxValue;
            jqgridparam.sord = "desc";
            List<TRC_PackSpec> grid = GridPackSpec();
            List<TreeJsonEntity> TreeJsonList = new List<TreeJsonEntity>();
            // Each spec becomes a root node with no children, so the tree is a flat list. The id
            // carries the spec number, text carries the hyphenated label from GridPackSpec, and
            // value carries the spec name.
            foreach (var item in grid)
            {
                var hasChildren = false;
                TreeJsonEntity tree = new TreeJsonEntity();
                tree.id = item.PackSpecNo;
                tree.text = item.PackageCascade;
                tree.value = item.PackSpecName;
                tree.isexpand = true;
                tree.complete = true;
                tree.hasChildren = hasChildren;
                tree.parentId = "";
                tree.img = "/Content/Images/Icon16/molecule.png";
                TreeJsonList.Add(tree);
            }

            return TreeJsonList;
        }

        /// <summary>
        /// 获取实体封装列表主表信息
        /// </summary>
        /// <returns></returns>
        public List<TRC_PackSpec> GetPackSpecList(string PackSpecNo)
        {
            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // Matches PackSpecNo exactly but returns a list, so a caller gets an empty list when
            // no spec has that number.
            strSql.Append(@"select PackSpecNo,LevelCount,PackageCascade,LastIsPallet from TRC_PackSpec  WHERE 1=1");
            strSql.Append(" AND PackSpecNo = @PackSpecNo");
            dbParameter.Add(DbFactory.CreateDbParameter("@PackSpecNo", PackSpecNo));
            return this.Database.FindListBySql<TRC_PackSpec>(strSql.ToString(), dbParameter.ToArray());
        }
        /// <summary>
        /// 获取实体封装列表子表信息
        /// </summary>
        /// <returns></returns>
        public List<TRC_PackSpec_Detail> GetPackSpecDetailList(string PackSpecNo)
        {
            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            strSql.Append(@"Select ID,PackSpecNo,[Level],IsPallet,Count From TRC_PackSpec_Detail  WHERE 1=1");
            strSql.Append(" AND PackSpecNo = @PackSpecNo");
            // Levels come back in ascending Level order, so index 0 holds the lowest level.
            strSql.Append(" Order By [Level] Asc");
            dbParameter.Add(DbFactory.CreateDbParameter("@PackSpecNo", PackSpecNo));
            return this.Database.FindListBySql<TRC_PackSpec_Detail>(strSql.ToString(), dbParameter.ToArray());
        }

        /// <summary>
        /// 获取实体封装方式单表信息
        /// </summary>
        /// <returns></returns>
        public TRC_PackSpec GetPackSpecModel(string PackSpecNo)
        {
            return this.Database.FindEntity<TRC_PackSpec>("PackSpecNo", PackSpecNo);
        }

        /// <summary>
        /// getmodelbycascade
        /// </summary>
        /// <param name="packCascade"></param>
        /// <returns></returns>
        public TRC_PackSpec GetPackSpecModelByCaseCade(string packCascade)
        {
            // Looks up by the stored PackageCascade column, not by the hyphenated label that
            // GridPackSpec builds.
            return this.Database.FindEntity<TRC_PackSpec>("PackageCascade", packCascade);
        }

        /// <summary>
        /// Both lists are optional and combine with AND, so with both null or empty every spec is
        /// returned. Each list is comma-separated, with items optionally in single quotes, as
        /// BuildInParameters reads them.
        /// </summary>
        public List<TRC_PackSpec> GetPackSpecs(string packSpecNos = null, string packCascades = null)
        {
            string sql = "select * from TRC_PackSpec where 1 = 1 ";
            List<DbParameter> parameter = new List<DbParameter>();
            if (!string.IsNullOrEmpty(packSpecNos))
                sql += " and packSpecNo in (" + BuildInParameters("@packSpecNo", packSpecNos, parameter) + ")";
            if (!string.IsNullOrEmpty(packCascades))
                sql += " and PackageCascade in (" + BuildInParameters("@packCascade", packCascades, parameter) + ")";
            return this.Database.FindListBySql<TRC_PackSpec>(sql, parameter.ToArray());
        }

        /// <summary>
        /// 将逗号分隔的值列表（可带单引号）转换为参数占位符
        /// </summary>
        private static string BuildInParameters(string prefix, string list, List<DbParameter> parameter)
        {
            // Walks the list once, adding one parameter per comma-separated item and returning the
            // parameter names joined by commas. With prefix @p, an empty parameter list and input
            // 'a''b', c: the quoted item reads a'b and keeps its spaces, the bare item is trimmed
            // to c, and the result is @p0,@p1.
            List<string> names = new List<string>();
            int i = 0;
            while (i < list.Length)
            {
                while (i < list.Length && char.IsWhiteSpace(list[i])) i++;
                StringBuilder item = new StringBuilder();
                // An item counts as quoted only when its first non-space character is a single
                // quote. Leading spaces are skipped before this check.
                bool quoted = i < list.Length && list[i] == '\'';
                if (quoted)
                {
                    // After the closing quote, any text up to the next comma is skipped. An
                    // unclosed quote reads to the end of the list.
                    i++;
                    while (i < list.Length)
                    {
                        if (list[i] == '\'')
                        {
                            // Two quotes in a row inside a quoted item stand for one literal
                            // quote, while a single quote ends the item.
                            if (i + 1 < list.Length && list[i + 1] == '\'') { item.Append('\''); i += 2; continue; }
                            i++;
                            break;
                        }
                        item.Append(list[i++]);
                    }
                    while (i < list.Length && list[i] != ',') i++;
                }
                else
                {
                    while (i < list.Length && list[i] != ',') item.Append(list[i++]);
                }
                // An empty item, as between two adjacent commas or before a leading comma, still
                // gets a parameter, with an empty string as its value.
                string name = prefix + parameter.Count;
                parameter.Add(DbFactory.CreateDbParameter(name, quoted ? item.ToString() : item.ToString().Trim()));
                names.Add(name);
                // Steps past the comma. After the last item this moves i past the end and stops
                // the loop, so a trailing comma adds no empty item.
                i++;
            }
            return string.Join(",", names);
        }

    }
}
