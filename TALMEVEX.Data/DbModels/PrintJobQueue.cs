using System;

namespace TALMEVEX.Data.DbModels
{
    /// <summary>
    /// A queued print job; keys and columns are set in TALMEVEXContext.OnModelCreating.
    /// </summary>
    public class PrintJobQueue
    {
        public int IdxPrintJob { get; set; }
        public string TipoReport { get; set; } = "";
        public string KeyParam { get; set; } = "";
        public string PrtName { get; set; } = "";
        public DateTime DtStart { get; set; }
        public DateTime? DtLastTry { get; set; }
        public DateTime? DtEnd { get; set; }
        public int Stato { get; set; }
    }
}
