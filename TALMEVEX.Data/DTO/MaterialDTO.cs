/*
 * Copies a material's scalar columns into a flat object that MaterialsGetAll fills through a LINQ
 * Select, so no navigation and no RemnantNav list is loaded.
 */
using System;

namespace TALMEVEX.Data.DTO
{
    /// <summary>
    /// A material's columns, without navigations
    /// </summary>
    public class MaterialDTO
    {
        public int MatID { get; set; }
        public int MatExtCode { get; set; }
        public string MatDesc { get; set; } = "";
        public DateTime ApprovDate { get; set; }
        public string ApprovUser { get; set; } = "";
        public decimal TMm { get; set; }
        public decimal WMm { get; set; }
        public decimal LMm { get; set; }
    }
}
