/*
 * Checks the parameter-table reader: category lists, paging by keyword and grid filter, single
 * lookups by name or code, and the on/off reading of one flag.
 */
using System.Data;
using System.Linq;
using Mirara.Business;
using Mirara.Entity;
using Mirara.Utilities;
using Xunit;

namespace Mirara.Tests
{
    public class ParaSetTests : DbTest
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so these three parameters, spread over two
        /// categories, are inserted before every test.
        /// </summary>
        public ParaSetTests()
        {
            TRC_ParaSetBll bll = new TRC_ParaSetBll();
            bll.Repository().Insert(new TRC_ParaSet { ParaCode = "IsRCodeYaojianDisplay", Category = "标签", ParaName = "辅料尺寸", ParaValue = "1" });
            bll.Repository().Insert(new TRC_ParaSet { ParaCode = "corpName", Category = "系统", ParaName = "企业名称", ParaValue = "ACME" });
            bll.Repository().Insert(new TRC_ParaSet { ParaCode = "ApplySNCount", Category = "系统", ParaName = "申请数量", ParaValue = "100" });
        }

        [Fact]
        public void ListsCategoriesFilteredByName()
        {
            DataTable all = new TRC_ParaSetBll().GetList("");
            // One row per category: 标签 and 系统.
            Assert.Equal(2, all.Rows.Count);
            // A name holding a single quote still matches just the 系统 row.
            DataTable some = new TRC_ParaSetBll().GetList("系'统");
            Assert.Equal("系统", Assert.Single(some.Rows.Cast<DataRow>())["Category"]);
        }

        [Fact]
        public void PagesByKeywordAndGridFilter()
        {
            // Filtering to 系统 leaves corpName and ApplySNCount; in descending ParaCode order
            // corpName comes first, so a one-row page 1 holds it.
            JqGridParam grid = new JqGridParam { page = 1, rows = 1, sidx = "ParaCode", sord = "desc" };
            DataTable page = new TRC_ParaSetBll().GetPageList("", "[{\"ParamName\":\"Category\",\"Operation\":\"Equal\",\"ParamValue\":\"系统\"}]", ref grid);
            Assert.Equal(2, grid.records);
            Assert.Equal("corpName", Assert.Single(page.Rows.Cast<DataRow>())["ParaCode"]);

            grid = new JqGridParam { page = 2, rows = 1, sidx = "ParaCode", sord = "desc" };
            // The keyword Count matches only ApplySNCount, so records is 1 and page 2 is empty; a
            // null filter is accepted.
            page = new TRC_ParaSetBll().GetPageList("Count", null, ref grid);
            Assert.Equal(1, grid.records);
            Assert.Empty(page.Rows);
        }

        [Fact]
        public void ReadsOneParameterByNameOrCode()
        {
            Assert.Equal("ACME", new TRC_ParaSetBll().GetParaSetInfo("", "corpName").ParaValue);
            Assert.Equal("100", new TRC_ParaSetBll().GetParaSetInfo("申请数量").ParaValue);
            // A name that matches nothing gives an empty entity, not null, even when the code is
            // valid.
            TRC_ParaSet missing = new TRC_ParaSetBll().GetParaSetInfo("none", "corpName");
            Assert.NotNull(missing);
            Assert.Null(missing.ID);
        }

        [Fact]
        public void YaojianDisplayIsOnlyTheValueOne()
        {
            // Only the stored value 1 counts as on; the text true reads as off.
            Assert.True(new TRC_ParaSetBll().IsRCodeYaojianDisplay());
            Sql("UPDATE TRC_ParaSet SET ParaValue = 'true' WHERE ParaCode = 'IsRCodeYaojianDisplay'");
            Assert.False(new TRC_ParaSetBll().IsRCodeYaojianDisplay());
        }
    }
}
