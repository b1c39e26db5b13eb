/*
 * Holds one row returned by sp_InventoyEndCall; every numeric column is nullable, so any of them
 * may come back as null rather than 0.
 */
namespace POS.Models
{
    public partial class sp_InventoyEndCall_Result
    {
        public string productName { get; set; }
        public decimal? stocks { get; set; }
        public string spoilage { get; set; }
        public int? Month { get; set; }
        public decimal? SumOfKilos { get; set; }
        public decimal? totalPricerPerProd { get; set; }
        public decimal? spoilageKG { get; set; }
        public decimal? resiko { get; set; }
    }
}
