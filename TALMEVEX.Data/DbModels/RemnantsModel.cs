using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TALMEVEX.Data.DbModels
{
    /// <summary>
    /// A leftover piece of a material, with its available quantity.
    /// </summary>
    [Table("RemnantsList")]
    public class RemnantsModel
    {
        [Key]
        public int RemnID { get; set; }
        public int QtyAvail { get; set; }
        public string Location { get; set; } = "";
        public int MatID { get; set; }
        public DateTime DtMod { get; set; }
        [Column(TypeName = "decimal(18,3)")]
        public decimal LMm { get; set; }
        [Column(TypeName = "decimal(18,3)")]
        public decimal TMm { get; set; }
        [Column(TypeName = "decimal(18,3)")]
        public decimal WMm { get; set; }
        public string Note { get; set; } = "";

        [ForeignKey("MatID")]
        public MaterialModel? MaterialNav { get; set; }

        /// <summary>
        /// L x W, used to sort the remnants
        /// </summary>
        [NotMapped]
        public decimal Area => LMm * WMm;

        /// <summary>
        /// Code printed on the remnant's label: its id as text
        /// </summary>
        [NotMapped]
        public string RemDtmx => $"{RemnID}";
    }
}
