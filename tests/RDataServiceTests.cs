/*
 * Tests of RDataService against a new SQLite database for each test. They cover migrations, cached
 * reads, remnant filtering and sorting, duplicate checks, upserts with their MovMag rows, stock
 * moves, print jobs, label lookup and rollback. Data is seeded through TestDb and checked both
 * through the service and through a separate TALMEVEXContext.
 */
using Microsoft.EntityFrameworkCore;
using TALMEVEX.Data.DbModels;
using Xunit;

namespace REMAN.Tests
{
    public class RDataServiceTests : IDisposable
    {
        private readonly TestDb db = new TestDb();

        public void Dispose() => db.Dispose();

        [Fact]
        public void Migrations_CreateAllFourTables()
        {
            using var ctx = db.Context();
            // The PrintJobQueue migration must be applied with none left pending, and all four
            // sets start empty.
            Assert.Contains("20211122090000_AddPrintJobQueue", ctx.Database.GetAppliedMigrations());
            Assert.Empty(ctx.Database.GetPendingMigrations());
            Assert.Equal(0, ctx.DbSetMaterials.Count() + ctx.DbSetRemnants.Count() + ctx.DbSetMovMag.Count() + ctx.DbSetPrintJobQueues.Count());
        }

        [Fact]
        public async Task MaterialsGetAll_IsServedFromCacheUntilInvalidated()
        {
            var mat = db.AddMaterial(1001);
            var first = await db.Service.MaterialsGetAll();
            Assert.Equal(1001, Assert.Single(first).MatExtCode);
            Assert.NotNull(await db.Cache.GetAsync("Cache:Materials"));

            // This row is written straight to the database, so the service keeps returning one
            // material until InvalidateAllCache runs, and returns two after it.
            db.AddMaterial(1002);
            Assert.Single(await db.Service.MaterialsGetAll());

            await db.Service.InvalidateAllCache();
            Assert.Equal(2, (await db.Service.MaterialsGetAll()).Count);
        }

        [Fact]
        public async Task RemnantsGetFilt_FiltersMaterialAndQtyAndSortsByArea()
        {
            var mat = db.AddMaterial(1001);
            // The areas are big 10000, small 2500, the qty-0 piece 100 and the other material's
            // piece 400. With minQty 1, only small and big pass, and they come back in ascending
            // order of area.
            var big = db.AddRemnant(mat, 100, 100, 2);
            var small = db.AddRemnant(mat, 50, 50, 1);
            db.AddRemnant(mat, 10, 10, 0);
            db.AddRemnant(db.AddMaterial(1002), 20, 20, 5);

            var list = await db.Service.RemnantsGetFilt(mat.MatID, 1);

            Assert.Equal(new[] { small.RemnID, big.RemnID }, list.Select(x => x.RemnID));
            Assert.All(list, x => Assert.Equal(1001, x.MaterialNav!.MatExtCode));
            // a second read comes from the cache with the same order
            Assert.Equal(new[] { small.RemnID, big.RemnID }, (await db.Service.RemnantsGetFilt(mat.MatID, 1)).Select(x => x.RemnID));
        }

        [Fact]
        public async Task RemnantsIsDupl_FindsTwinButNotItself()
        {
            var mat = db.AddMaterial(1001);
            // A second 100x50 remnant of the same material counts as a duplicate even though its
            // quantity differs, while the item on its own does not match itself.
            var item = db.AddRemnant(mat, 100, 50, 1);
            Assert.False(await db.Service.RemnantsIsDupl(item));

            db.AddRemnant(mat, 100, 50, 3);
            Assert.True(await db.Service.RemnantsIsDupl(item));
        }

        [Fact]
        public async Task RemnantsUpsert_InsertsUpdatesRecordsMovMagAndClearsCache()
        {
            var mat = db.AddMaterial(1001);
            var item = new RemnantsModel { MatID = mat.MatID, LMm = 300, WMm = 200, TMm = 3, QtyAvail = 3, Location = "A1" };
            // RemnID 0 means insert, so the first MovMag row records +3 (from 0 to 3).
            Assert.True(await db.Service.RemnantsUpsert(item, "anna"));
            Assert.True(item.RemnID > 0);
            Assert.Equal(3, Assert.Single(await db.Service.RemnantsGetFilt(mat.MatID, 0)).QtyAvail);

            item.QtyAvail = 1;
            // Going from 3 to 1 records -2. The next call changes only Note, so its quantity delta
            // is 0 and no third MovMag row is expected.
            Assert.True(await db.Service.RemnantsUpsert(item, "bob"));
            item.Note = "edge damaged";
            Assert.True(await db.Service.RemnantsUpsert(item, "carl"));

            Assert.Equal(1, Assert.Single(await db.Service.RemnantsGetFilt(mat.MatID, 0)).QtyAvail);
            using var ctx = db.Context();
            Assert.Equal("edge damaged", ctx.DbSetRemnants.Single().Note);
            var movs = ctx.DbSetMovMag.OrderBy(x => x.MovID).Select(x => new { x.QtyRec, x.UserId, x.RemnID }).ToList();
            Assert.Equal(new[] { new { QtyRec = 3, UserId = "anna", item.RemnID }, new { QtyRec = -2, UserId = "bob", item.RemnID } }, movs);
        }

        [Fact]
        public async Task RemnantsMovMag_MovesStockButNeverBelowZero()
        {
            var item = db.AddRemnant(db.AddMaterial(1001), 100, 50, 1);

            // Going from 1 to 0 succeeds. A second -1 would give -1, so it returns false and
            // leaves a single movement.
            Assert.True(await db.Service.RemnantsMovMag(item, "anna", -1));
            Assert.False(await db.Service.RemnantsMovMag(item, "anna", -1));

            Assert.Equal(0, db.QtyOf(item.RemnID));
            var mov = Assert.Single(await db.Service.MovMagGetFilt(item.RemnID, 10));
            Assert.Equal((-1, "anna"), (mov.QtyRec, mov.UserId));
        }

        [Fact]
        public async Task MovMagGetFilt_ReturnsLatestMovementsNewestFirst()
        {
            var item = db.AddRemnant(db.AddMaterial(1001), 100, 50, 0);
            var other = db.AddRemnant(db.AddMaterial(1002), 100, 50, 0);
            // Three moves go to item and one to other. Asking for item's 2 newest gives 3 then 2,
            // and other's 5 is filtered out.
            foreach (int delta in new[] { 1, 2, 3 })
            {
                await db.Service.RemnantsMovMag(item, "anna", delta);
            }
            await db.Service.RemnantsMovMag(other, "anna", 5);

            var movs = await db.Service.MovMagGetFilt(item.RemnID, 2);

            Assert.Equal(new[] { 3, 2 }, movs.Select(x => x.QtyRec));
        }

        [Fact]
        public async Task AddPrintJob_QueuesDocRemnantJob()
        {
            // Remnant id 42 is expected as report docRemnant, with key "42", on the printer
            // queueRemnants.
            Assert.True(await db.Service.AddPrintJob(42));

            using var ctx = db.Context();
            var job = Assert.Single(ctx.DbSetPrintJobQueues);
            Assert.Equal(("docRemnant", "42", "queueRemnants"), (job.TipoReport, job.KeyParam, job.PrtName));
        }

        [Fact]
        public async Task SearchQrRemnant_FindsByLabelCodeOrGivesEmptyModel()
        {
            var item = db.AddRemnant(db.AddMaterial(1001), 100, 50, 1);

            var found = await db.Service.SearchQrRemnant(item.RemDtmx);
            Assert.Equal((item.RemnID, 1001), (found.RemnID, found.MaterialNav!.MatExtCode));

            // An unknown id, the id with a leading zero and an empty code must each return an
            // empty model with RemnID and MatID both 0. This holds even for the zero-padded id,
            // which int.TryParse alone would accept.
            foreach (string code in new[] { "999", $"0{item.RemnID}", "" })
            {
                var empty = await db.Service.SearchQrRemnant(code);
                Assert.Equal((0, 0), (empty.RemnID, empty.MatID));
            }
        }

        [Fact]
        public void RollBackEdit_RestoresStoredValues()
        {
            var item = db.AddRemnant(db.AddMaterial(1001), 100, 50, 4);
            item.QtyAvail = 9;
            item.Location = "edited";

            // The stored quantity 4 and the stored Location are copied back into the same object
            // that was edited.
            db.Service.rollBackEdit(item);

            Assert.Equal((4, ""), (item.QtyAvail, item.Location));
        }
    }
}
