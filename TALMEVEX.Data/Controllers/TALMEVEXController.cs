using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using TALMEVEX.Data.DbModels;
using TALMEVEX.Data.DTO;

namespace TALMEVEX.Data.Controllers
{
    /// <summary>
    /// Data controller: keeps the configuration and opens its own TALMEVEXContext in each call, so
    /// one instance can be shared.
    /// </summary>
    public class TALMEVEXController : IDisposable
    {
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Brings the schema up to date once, through DbForceMigrate.
        /// </summary>
        public TALMEVEXController(IConfiguration configuration)
        {
            _configuration = configuration;
            using var dbCtx = new TALMEVEXContext(_configuration);
            dbCtx.DbForceMigrate();
        }

        public void Dispose()
        {
        }

        public List<MaterialDTO> MaterialsGetAll()
        {
            using var dbCtx = new TALMEVEXContext(_configuration);
            return dbCtx.DbSetMaterials
                .Select(x => new MaterialDTO
                {
                    MatID = x.MatID,
                    MatExtCode = x.MatExtCode,
                    MatDesc = x.MatDesc,
                    ApprovDate = x.ApprovDate,
                    ApprovUser = x.ApprovUser,
                    TMm = x.TMm,
                    WMm = x.WMm,
                    LMm = x.LMm
                })
                .ToList();
        }

        /// <summary>
        /// Remnants of the material with QtyAvail >= minQty, each with its MaterialNav
        /// </summary>
        public List<RemnantsModel> RemnantsGetFilt(int matId, int minQty)
        {
            using var dbCtx = new TALMEVEXContext(_configuration);
            return dbCtx.DbSetRemnants
                .Include(x => x.MaterialNav)
                .Where(x => x.MatID == matId && x.QtyAvail >= minQty)
                .ToList();
        }

        public RemnantsModel? RemnantGetByid(int remnId)
        {
            using var dbCtx = new TALMEVEXContext(_configuration);
            return dbCtx.DbSetRemnants
                .Include(x => x.MaterialNav)
                .FirstOrDefault(x => x.RemnID == remnId);
        }

        /// <summary>
        /// The remnant that the code names (RemDtmx is its id as text), or null; the caller checks
        /// that RemDtmx matches the code exactly
        /// </summary>
        public RemnantsModel? RemnantGetByQr(string qrCode)
        {
            return int.TryParse(qrCode, out int remnId) ? RemnantGetByid(remnId) : null;
        }

        /// <summary>
        /// Inserts (RemnID 0) or updates the remnant and records the change of QtyAvail in MovMag
        /// </summary>
        public bool RemnantsUpsert(RemnantsModel currItem, string userId)
        {
            using var dbCtx = new TALMEVEXContext(_configuration);
            RemnantsModel? dbItem = new RemnantsModel();
            if (currItem.RemnID == 0)
            {
                dbCtx.DbSetRemnants.Add(dbItem);
            }
            else
            {
                dbItem = dbCtx.DbSetRemnants.FirstOrDefault(x => x.RemnID == currItem.RemnID);
                if (dbItem == null)
                {
                    return false;
                }
            }
            int deltaQty = currItem.QtyAvail - dbItem.QtyAvail;
            // scalar values only: navigations of the caller's copy are not saved
            dbCtx.Entry(dbItem).CurrentValues.SetValues(currItem);
            dbItem.DtMod = DateTime.Now;
            if (deltaQty != 0)
            {
                dbCtx.DbSetMovMag.Add(new MovMagModel
                {
                    RemnantNav = dbItem,
                    QtyRec = deltaQty,
                    UserId = userId,
                    DtRec = DateTime.Now
                });
            }
            bool done = dbCtx.SaveChanges() > 0;
            currItem.RemnID = dbItem.RemnID;
            currItem.DtMod = dbItem.DtMod;
            return done;
        }

        /// <summary>
        /// Latest numShow movements of the remnant, newest first
        /// </summary>
        public List<MovMagModel> MovMagGetFilt(int remnId, int numShow)
        {
            using var dbCtx = new TALMEVEXContext(_configuration);
            return dbCtx.DbSetMovMag
                .Where(x => x.RemnID == remnId)
                .OrderByDescending(x => x.DtRec)
                .Take(numShow)
                .ToList();
        }

        public bool AddPrintJob(string tipoReport, string keyParam, string prtName)
        {
            using var dbCtx = new TALMEVEXContext(_configuration);
            dbCtx.DbSetPrintJobQueues.Add(new PrintJobQueue
            {
                TipoReport = tipoReport,
                KeyParam = keyParam,
                PrtName = prtName,
                DtStart = DateTime.Now
            });
            return dbCtx.SaveChanges() > 0;
        }

        /// <summary>
        /// Undoes unsaved edits to the entity by restoring its stored values
        /// </summary>
        public void rollBackEntity(object item)
        {
            using var dbCtx = new TALMEVEXContext(_configuration);
            var entry = dbCtx.Entry(item);
            var dbValues = entry.GetDatabaseValues();
            if (dbValues != null)
            {
                entry.CurrentValues.SetValues(dbValues);
            }
        }
    }
}
