/*
 * Covers seed templates and seed sections: keyword paging, the enabled toggle, and moving a
 * section up or down. Sections are added through Section, and order moves compare only sections of
 * the same SeedID.
 */
using System.Data;
using System.Linq;
using Mirara.Business;
using Mirara.Entity;
using Mirara.Utilities;
using Xunit;

namespace Mirara.Tests
{
    public class SeedTests : DbTest
    {
        [Fact]
        public void PagesTemplatesByKeywordAndListsThem()
        {
            Trc_SeedTemplateBll bll = new Trc_SeedTemplateBll();
            bll.Repository().Insert(new Trc_SeedTemplate { TemplateNo = "T-100", Remark = "一级" });
            bll.Repository().Insert(new Trc_SeedTemplate { TemplateNo = "T-200", Remark = "二级" });
            JqGridParam grid = new JqGridParam { page = 1, rows = 10, sidx = "TemplateNo", sord = "asc" };
            // Keyword 200 matches only T-200. This page returns entities rather than a table and
            // still sets records.
            Trc_SeedTemplate found = Assert.Single(bll.GetPageList("200", "", ref grid));
            Assert.Equal("二级", found.Remark);
            Assert.Equal(1, grid.records);
            Assert.Equal(new[] { "T-100", "T-200" }, bll.GetList().Rows.Cast<DataRow>().Select(r => (string)r["TemplateNo"]).OrderBy(s => s));
        }

        private static int Section(int seedId, int order)
        {
            // Create runs before the insert, and the section comes back with Enabled 1 and AddBy
            // u1. The ID is read back by StrJCode, so the order values used within one test must
            // differ.
            TRC_SeedSection section = new TRC_SeedSection { SeedID = seedId, OrderNum = order, StrJCode = "S" + order };
            section.Create();
            new TRC_SeedSectionBll().Repository().Insert(section);
            return new TRC_SeedSectionBll().Repository().FindEntity("StrJCode", "S" + order).ID.Value;
        }

        [Fact]
        public void PagesSectionsOfOneSeedAndTogglesOne()
        {
            int id = Section(7, 1);
            Section(8, 2);
            JqGridParam grid = new JqGridParam { page = 1, rows = 10, sidx = "OrderNum", sord = "asc" };
            // The first argument filters by SeedID.
            TRC_SeedSection section = Assert.Single(new TRC_SeedSectionBll().GetPageList("7", "", ref grid));
            Assert.Equal(1, section.Enabled);
            Assert.Equal("u1", section.AddBy);

            // Passing "1" sets Enabled to 0, and passing "0" sets it back to 1.
            Assert.Equal(1, new TRC_SeedSectionBll().SetEnabled(id.ToString(), "1"));
            Assert.Equal(0, new TRC_SeedSectionBll().Repository().FindEntity(id).Enabled);
            new TRC_SeedSectionBll().SetEnabled(id.ToString(), "0");
            Assert.Equal(1, new TRC_SeedSectionBll().Repository().FindEntity(id).Enabled);
        }

        [Fact]
        public void MovesSectionUpAndDownWithinItsSeed()
        {
            int first = Section(7, 10), second = Section(7, 20);
            Section(9, 15);
            TRC_SeedSectionBll bll = new TRC_SeedSectionBll();
            // -1 means first is already the top of seed 7, and -2 means second is already the
            // bottom; seed 9's OrderNum 15, which lies between them, does not count.
            Assert.Equal(-1, bll.SetOrderNum(first.ToString(), "7", "10", "U"));
            Assert.Equal(-2, bll.SetOrderNum(second.ToString(), "7", "20", "D"));

            // Moving up swaps order numbers with the neighbour, so 20 and 10 trade places.
            Assert.True(bll.SetOrderNum(second.ToString(), "7", "20", "U") > 0);
            Assert.Equal(10, bll.Repository().FindEntity(second).OrderNum);
            Assert.Equal(20, bll.Repository().FindEntity(first).OrderNum);

            // The current number passed is now 10, and moving down swaps the two back.
            Assert.True(bll.SetOrderNum(second.ToString(), "7", "10", "D") > 0);
            Assert.Equal(20, bll.Repository().FindEntity(second).OrderNum);
            Assert.Equal(10, bll.Repository().FindEntity(first).OrderNum);
        }
    }
}
