/*
 * Builds a separate RDataService for each test. A temporary folder holds the SQLite file that
 * UseSqlServer derives from the connection string's Database value, and in-process memory and
 * distributed caches are passed in. The helpers seed materials and remnants and read quantities
 * through their own short-lived contexts, so each check sees saved rows rather than tracked
 * entities.
 */
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using REMAN.Data;
using TALMEVEX.Data;
using TALMEVEX.Data.DbModels;

// RDataService shares one static controller: tests that build services must not overlap
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace REMAN.Tests
{
    /// <summary>
    /// RDataService as the program builds it, over the stand-in's database in a temporary folder
    /// </summary>
    public sealed class TestDb : IDisposable
    {
        /// <summary>
        /// Each TestDb gets its own uniquely named temporary folder, so every test uses a separate
        /// database file.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("reman").FullName;
        public readonly IConfiguration Config;
        public readonly IDistributedCache Cache = new MemoryDistributedCache(Options.Create(new MemoryDistributedCacheOptions()));
        public readonly RDataService Service;

        public TestDb()
        {
            Config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:TALMEVEX.DB"] = $"Server=localhost;Database={Path.Combine(dir, "TALMEVEX")};"
            }).Build();
            Service = new RDataService(Config, NullLogger<RDataService>.Instance, new MemoryCache(new MemoryCacheOptions()), Cache);
        }

        public TALMEVEXContext Context() => new TALMEVEXContext(Config);

        public MaterialModel AddMaterial(int extCode)
        {
            using var ctx = Context();
            var mat = new MaterialModel { MatExtCode = extCode, MatDesc = $"Sheet {extCode}", LMm = 2000, WMm = 1000, TMm = 3 };
            ctx.DbSetMaterials.Add(mat);
            ctx.SaveChanges();
            return mat;
        }

        public RemnantsModel AddRemnant(MaterialModel mat, decimal lMm, decimal wMm, int qty)
        {
            using var ctx = Context();
            // TMm is copied from the material (3 in AddMaterial), and SaveChanges sets RemnID on
            // the returned object.
            var item = new RemnantsModel { MatID = mat.MatID, LMm = lMm, WMm = wMm, TMm = mat.TMm, QtyAvail = qty, DtMod = DateTime.Now };
            ctx.DbSetRemnants.Add(item);
            ctx.SaveChanges();
            return item;
        }

        public int QtyOf(int remnId)
        {
            using var ctx = Context();
            return ctx.DbSetRemnants.Single(x => x.RemnID == remnId).QtyAvail;
        }

        public void Dispose()
        {
            // Pooled SQLite connections keep the file open, so the pools are cleared before the
            // folder can be deleted.
            SqliteConnection.ClearAllPools();
            Directory.Delete(dir, true);
        }
    }
}
