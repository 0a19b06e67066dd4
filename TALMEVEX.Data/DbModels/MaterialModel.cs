/*
 * Entity for a row of the Materials table, keyed by MatID. Its RemnantNav list holds the
 * material's remnants, and each remnant points back to it through MatID and MaterialNav.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TALMEVEX.Data.DbModels
{
    /// <summary>
    /// A material; column settings are in TALMEVEXContext.OnModelCreating.
    /// </summary>
    [Table("Materials")]
    public class MaterialModel
    {
        [Key]
        public int MatID { get; set; }
        public int MatExtCode { get; set; }
        public string MatDesc { get; set; } = "";
        public DateTime ApprovDate { get; set; }
        public string ApprovUser { get; set; } = "";
        public decimal TMm { get; set; }
        public decimal WMm { get; set; }
        public decimal LMm { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null, until EF Core fills it from the related
        /// remnants.
        /// </summary>
        public List<RemnantsModel> RemnantNav { get; set; } = new List<RemnantsModel>();
    }
}
