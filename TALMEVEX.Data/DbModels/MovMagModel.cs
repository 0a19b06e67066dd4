using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TALMEVEX.Data.DbModels
{
    /// <summary>
    /// One stock movement of a remnant: QtyRec is signed (-1 out, +1 in).
    /// </summary>
    [Table("MovMag")]
    public class MovMagModel
    {
        [Key]
        public int MovID { get; set; }
        public DateTime DtRec { get; set; }
        public int QtyRec { get; set; }
        public int RemnID { get; set; }
        public string UserId { get; set; } = "";

        [ForeignKey("RemnID")]
        public RemnantsModel? RemnantNav { get; set; }
    }
}
