/*
 * Wraps a static TALMEVEXController with a distributed cache. Reads of materials, filtered
 * remnants and QR lookups first try the cache, which holds JSON stored as UTF-8 bytes. On a miss
 * they query the controller and store the result with cacheOpt(false). The write methods call
 * InvalidateAllCache afterwards, which removes the fixed keys and the dynamic keys listed in
 * cachedDataList. Movement history, print jobs, duplicate checks and rollbacks go to the
 * controller with no caching. The controller, configuration, logger and JSON settings are static
 * and shared by every instance, while cachedDataList belongs to one instance, so invalidation only
 * removes the dynamic keys this instance recorded.
 */
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using TALMEVEX.Data.Controllers;
using TALMEVEX.Data.DbModels;
using NLog;
using StackExchange.Redis;
using System.Text;
using System.Diagnostics;
using System.Linq;
using TALMEVEX.Data.DTO;

namespace REMAN.Data
{
    /// <summary>
    /// RDataService wrapper for multiple DbController + Redis cache
    /// </summary>
    public class RDataService : IDisposable
    {
        #region Metodi Pubblici

        /// <summary>
        /// Inizializzazione DataService; utilizza la connection string "TALMEVEX.DB" da settings
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="logger"></param>
        /// <param name="memoryCache"></param>
        public RDataService(IConfiguration configuration, ILogger<RDataService> logger, IMemoryCache memoryCache, IDistributedCache distributedCache)
        {
            // dbController is only created when the "TALMEVEX.DB" connection string is non-empty;
            // otherwise the static field keeps whatever value it already had, possibly null.
            _logger = logger;
            // These fields are static, so each construction overwrites them for every instance.
            _configuration = configuration;
            this.memoryCache = memoryCache;
            this.distributedCache = distributedCache;
            // Reference loops, such as a remnant and its MaterialNav pointing back, are skipped
            // instead of throwing during serialization.
            JSSettings = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };

            string connString = _configuration.GetConnectionString("TALMEVEX.DB");
            if (string.IsNullOrEmpty(connString))
            {
                _logger.LogError("ConnString empty!");
            }
            else
            {
                dbController = new TALMEVEXController(configuration);
            }
        }

        public void Dispose()
        {
            // Disposes the static controller that every instance shares.
            dbController.Dispose();
        }

        /// <summary>
        /// Removes the materials key, the plain remnants key and every filtered remnants and QR
        /// lookup key this instance recorded in cachedDataList.
        /// </summary>
        public async Task InvalidateAllCache()
        {
            // rimuovo chiavi note "statiche"
            await distributedCache.RemoveAsync(rKeyMaterials);
            await distributedCache.RemoveAsync(rKeyRemnants);
            // rimuovo chiavi dinamiche da cacheList
            foreach (var item in cachedDataList)
            {
                await distributedCache.RemoveAsync(item);
            }
            // reset lista chiavi cachate
            cachedDataList = new List<string>();
        }

        public async Task<List<MaterialDTO>> MaterialsGetAll()
        {
            // check in redis or return data from DB
            List<MaterialDTO> dbResult = new List<MaterialDTO>();
            // A hit skips the database entirely; the entry lives under the fixed key
            // rKeyMaterials.
            byte[]? listBytes = await distributedCache.GetAsync(rKeyMaterials);
            if (listBytes != null)
            {
                var serList = System.Text.Encoding.UTF8.GetString(listBytes);
                dbResult = JsonConvert.DeserializeObject<List<MaterialDTO>>(serList);
            }
            else
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                dbResult = dbController.MaterialsGetAll();
                string serList = JsonConvert.SerializeObject(dbResult, JSSettings);
                listBytes = Encoding.UTF8.GetBytes(serList);
                // cacheOpt(false) gives 3000 s absolute and 600 s sliding expiration.
                await distributedCache.SetAsync(rKeyMaterials, listBytes, cacheOpt(false));
                stopWatch.Stop();
                TimeSpan ts = stopWatch.Elapsed;
                Log.Trace($"Effettuata lettura da DB + caching per GetMaterials: {ts.TotalMilliseconds} ms");
            }
            // Deserializing can yield null, so callers always get a list.
            if (dbResult == null)
            {
                dbResult = new List<MaterialDTO>();
            }
            return await Task.FromResult(dbResult);
        }

        public async Task<List<MovMagModel>> MovMagGetFilt(int RemnId, int numShow)
        {

            List<MovMagModel> dbResult = new List<MovMagModel>();
            // check in DB
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            // Read straight from the database with no cache, so movement history always reflects
            // the latest writes.
            dbResult = dbController.MovMagGetFilt(RemnId, numShow);
            stopWatch.Stop();
            TimeSpan ts = stopWatch.Elapsed;
            Log.Trace($"Effettuata lettura da DB + caching per MovMagGetFilt: {ts.TotalMilliseconds} ms");
            return await Task.FromResult(dbResult);
        }

        public async Task<bool> AddPrintJob(int RemnId) {
            // Queues a print job with document type "docRemnant", the remnant id as text, and the
            // queue "queueRemnants".
            bool resOk = dbController.AddPrintJob("docRemnant", $"{RemnId}", "queueRemnants");
            return await Task.FromResult(resOk);
        }

        public async Task<List<RemnantsModel>> RemnantsGetFilt(int matId, int minQty)
        {
            // check in redis or return data from DB
            List<RemnantsModel> dbResult = new List<RemnantsModel>();
            // For example, matId 5 and minQty 1 give "Cache:Remnants:5:1".
            string cacheKey = $"{rKeyRemnants}:{matId}:{minQty}";
            // The key is recorded before the read, so InvalidateAllCache on this instance removes
            // it once it has been stored.
            if (!cachedDataList.Contains(cacheKey))
            {
                cachedDataList.Add(cacheKey);
            }
            byte[]? listBytes = await distributedCache.GetAsync(cacheKey);
            if (listBytes != null)
            {
                var serList = System.Text.Encoding.UTF8.GetString(listBytes);
                dbResult = JsonConvert.DeserializeObject<List<RemnantsModel>>(serList);
            }
            else
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                var rawData = dbController.RemnantsGetFilt(matId, minQty);
                // Sorted by Area ascending before caching, so cache hits return the same order.
                dbResult = rawData.OrderBy(o => o.Area).ToList();
                string serList = JsonConvert.SerializeObject(dbResult, JSSettings);
                listBytes = Encoding.UTF8.GetBytes(serList);
                await distributedCache.SetAsync(cacheKey, listBytes, cacheOpt(false));
                stopWatch.Stop();
                TimeSpan ts = stopWatch.Elapsed;
                Log.Trace($"Effettuata lettura da DB + caching per RemnantsGetAll: {ts.TotalMilliseconds} ms");
            }
            if (dbResult == null)
            {
                dbResult = new List<RemnantsModel>();
            }
            return await Task.FromResult(dbResult);
        }

        public async Task<bool> RemnantsIsDupl(RemnantsModel currItem)
        {
            bool answ = false;
            // Goes to the database directly with minQty 0 and ignores the cache.
            List<RemnantsModel> rawData = dbController.RemnantsGetFilt(currItem.MatID, 0);
            // The item itself is excluded by RemnID. A duplicate must match all three dimensions
            // exactly.
            List<RemnantsModel> answData = rawData.Where(x => x.RemnID != currItem.RemnID && x.LMm == currItem.LMm && x.WMm == currItem.WMm && x.TMm == currItem.TMm).ToList();
            answ = answData.Count() > 0;
            return await Task.FromResult(answ);

        }

        public async Task<bool> RemnantsMovMag(RemnantsModel currItem, string userId, int deltaQty)
        {
            bool done = false;
            try
            {
                // verifico esistenza oggetto + non divento overqty
                RemnantsModel rawData = dbController.RemnantGetByid(currItem.RemnID);
                // Re-reading from the database checks the stored quantity rather than the caller's
                // copy, which may come from the cache. For example, QtyAvail 0 with deltaQty -1
                // gives -1 and nothing is written, so the result is false.
                if (rawData != null && rawData.RemnID == currItem.RemnID && rawData.QtyAvail + deltaQty >= 0)
                {
                    // faccio diff
                    rawData.QtyAvail += deltaQty;
                    // richiamo oggetto completo x upsert
                    done = dbController.RemnantsUpsert(rawData, userId);
                    // invalido CACHE
                    await InvalidateAllCache();
                }
            }
            catch (Exception exc)
            {
                // The result is whatever done held when the exception hit; if the upsert succeeded
                // and invalidation failed, it is true.
                Log.Error($"Eccezione in RemnantsMovMag:{Environment.NewLine}{exc}");
            }
            return await Task.FromResult(done);
        }

        public async Task<bool> RemnantsUpsert(RemnantsModel currItem, string userId)
        {
            bool done = false;
            try
            {
                // The cache is cleared after the write even when the upsert reports false.
                done = dbController.RemnantsUpsert(currItem, userId);
                // invalido CACHE
                await InvalidateAllCache();
            }
            catch (Exception exc)
            {
                Log.Error($"Eccezione in RemnantsUpsert:{Environment.NewLine}{exc}");
            }
            return await Task.FromResult(done);
        }

        public void rollBackEdit(Object item)
        {
            // Passes the entity to the controller to undo pending edits.
            dbController.rollBackEntity(item);
        }


        public async Task<RemnantsModel> SearchQrRemnant(string QrCode)
        {
            // Starting from an empty model means an unknown code returns that model rather than
            // null.
            RemnantsModel answ = new RemnantsModel();
            string jsonData = "";
            string cacheKey = $"{rKeyQrRemnants}:{QrCode}";
            byte[]? listBytes = await distributedCache.GetAsync(cacheKey);
            if (listBytes != null)
            {
                var serList = System.Text.Encoding.UTF8.GetString(listBytes);
                answ = JsonConvert.DeserializeObject<RemnantsModel>(serList);
            }
            else
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                var foundItem = dbController.RemnantGetByQr(QrCode);
                // Only exact matches are cached. Misses are not cached, so each unknown code
                // queries the database again.
                if (foundItem != null && foundItem.RemDtmx == QrCode)
                {
                    if (!cachedDataList.Contains(cacheKey))
                    {
                        cachedDataList.Add(cacheKey);
                    }
                    jsonData = JsonConvert.SerializeObject(foundItem, JSSettings);
                    listBytes = Encoding.UTF8.GetBytes(jsonData);
                    await distributedCache.SetAsync(cacheKey, listBytes, cacheOpt(false));
                    answ = foundItem;
                }

                stopWatch.Stop();
                TimeSpan ts = stopWatch.Elapsed;
                Log.Trace($"Effettuata lettura da DB + caching per SearchQrRemnant: {ts.TotalMilliseconds} ms");
            }
            // Guards against a cached payload that deserializes to null.
            if (answ == null)
            {
                answ = new RemnantsModel();
            }
            return await Task.FromResult(answ);
        }
        #endregion

        #region Metodi Privati
        /// <summary>
        /// fastCache true gives 300 s absolute and 60 s sliding expiration; false multiplies both
        /// by ten. Every shown caller passes false.
        /// </summary>
        private DistributedCacheEntryOptions cacheOpt(bool fastCache)
        {
            int addAbs = fastCache ? chAbsExp : (chAbsExp * 10);
            int addSlide = fastCache ? chSliExp : (chSliExp * 10);
            return new DistributedCacheEntryOptions()
                // configure cached data expiration
                .SetAbsoluteExpiration(DateTime.Now.AddSeconds(addAbs))
                .SetSlidingExpiration(TimeSpan.FromSeconds(addSlide));
        }
        #endregion

        #region Fields

        static private IConfiguration? _configuration = null;
        static private ILogger<RDataService>? _logger = null;

        static protected string connStringBBM = "";
        static JsonSerializerSettings JSSettings;
        static public TALMEVEXController? dbController = null;
        static private Logger Log = LogManager.GetCurrentClassLogger();

        private readonly IDistributedCache distributedCache;

        private readonly IMemoryCache memoryCache;
        /// <summary>
        /// Per instance, and holds only the keys added through RemnantsGetFilt and SearchQrRemnant on
        /// this instance.
        /// </summary>
        private List<string> cachedDataList = new List<string>();
        /// <summary>
        /// Base expirations in seconds, used by cacheOpt.
        /// </summary>
        private int chAbsExp = 300;
        private int chSliExp = 60;

        // cachedata keys
        protected const string rKeyMaterials = "Cache:Materials";
        /// <summary>
        /// QR lookups are stored as "Cache:QrRemnants:&lt;code&gt;".
        /// </summary>
        protected const string rKeyQrRemnants = "Cache:QrRemnants";
        protected const string rKeyRemnants = "Cache:Remnants";

        #endregion Fields

    }

}
