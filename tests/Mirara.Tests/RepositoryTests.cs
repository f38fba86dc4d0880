/*
 * Checks the generic repository that the entity-only Bll classes expose: insert, update, lookup by
 * key or by column, and delete, including how partial entities and deleted keys behave. A second
 * test opens a transaction on a Bll's IDatabase and shows that rolled-back inserts vanish while
 * committed ones stay.
 */
using System.Data.Common;
using Mirara.Business;
using Mirara.DataAccess;
using Mirara.Entity;
using Xunit;

namespace Mirara.Tests
{
    public class RepositoryTests : DbTest
    {
        [Fact]
        public void EntityOnlyBllsAddReadChangeAndRemoveRecords()
        {
            Trc_BrandOwnerBll owners = new Trc_BrandOwnerBll();
            Assert.Equal(1, owners.Repository().Insert(new Trc_BrandOwner { BrandOwnerNo = "B1", RunTimeInv = "x" }));
            Assert.Equal(1, owners.Repository().Update(new Trc_BrandOwner { BrandOwnerNo = "B1", RunTimeInv = "y" }));
            Assert.Equal("y", owners.Repository().FindEntity("B1").RunTimeInv);
            Assert.Equal(1, owners.Repository().Delete("B1"));
            // A missing key yields an entity whose key is null, not a null entity.
            Assert.Null(owners.Repository().FindEntity("B1").BrandOwnerNo);

            TRC_CustomReportBll reports = new TRC_CustomReportBll();
            reports.Repository().Insert(new TRC_CustomReport { Name = "日报", Code = "R1" });
            TRC_CustomReport report = reports.Repository().FindEntity("Code", "R1");
            TRC_CustomReport change = new TRC_CustomReport { Name = "周报" };
            // The change carries only Name. After Modify with the ID and then Update, Code is
            // still R1, so fields left unset are not written over.
            change.Modify(report.ID.ToString());
            reports.Repository().Update(change);
            Assert.Equal("周报", reports.Repository().FindEntity(report.ID).Name);
            Assert.Equal("R1", reports.Repository().FindEntity(report.ID).Code);
            reports.Repository().Delete(report.ID);
            Assert.Null(reports.Repository().FindEntity(report.ID).ID);

            TRC_TrackCode_ExportBll exports = new TRC_TrackCode_ExportBll();
            exports.Repository().Insert(new TRC_TrackCode_Export { JCode = "J1", Level = 1, Status = 0 });
            // Update is keyed by JCode and here sets Status alone.
            exports.Repository().Update(new TRC_TrackCode_Export { JCode = "J1", Status = 2 });
            Assert.Equal(2, exports.Repository().FindEntity("J1").Status);
            exports.Repository().Delete("J1");
            Assert.Equal(0, exports.Repository().FindCount("JCode", "J1"));

            Trc_BomBll boms = new Trc_BomBll();
            boms.Repository().Insert(new Trc_Bom { Bom_No = "BOM1", Bom_Name = "瓶" });
            Trc_Bom bom = boms.Repository().FindEntity("Bom_No", "BOM1");
            bom.Bom_Name = "盖";
            boms.Repository().Update(bom);
            Assert.Equal("盖", boms.Repository().FindEntity(bom.ID).Bom_Name);
            boms.Repository().Delete(bom.ID);
            Assert.Empty(boms.Repository().FindList("Bom_No", "BOM1"));
        }

        [Fact]
        public void WorkInsideATransactionStaysOnlyWhenCommitted()
        {
            TRC_ParaSetBll bll = new TRC_ParaSetBll();
            IDatabase database = bll.Database;
            DbTransaction transaction = database.BeginTrans();
            database.Insert(new TRC_ParaSet { ParaCode = "a" }, transaction);
            // Rollback takes no transaction argument, and the row inserted under the transaction
            // is gone.
            database.Rollback();
            Assert.Equal(0, bll.Repository().FindCount("ParaCode", "a"));

            transaction = database.BeginTrans();
            database.Insert(new TRC_ParaSet { ParaCode = "b" }, transaction);
            // This insert goes through another Bll without the transaction. After Commit both it
            // and the transactional row are found.
            new TRC_ParaSetBll().Repository().Insert(new TRC_ParaSet { ParaCode = "c" });
            database.Commit();
            Assert.Equal(1, new TRC_ParaSetBll().Repository().FindCount("ParaCode", "b"));
            Assert.Equal(1, new TRC_ParaSetBll().Repository().FindCount("ParaCode", "c"));
        }
    }
}
