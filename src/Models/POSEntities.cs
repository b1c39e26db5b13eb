/*
 * Gives Entity Framework 6 access to the POS tables, with one DbSet per mapped entity and one
 * wrapper that calls the sp_InventoyEndCall stored procedure. Table queries go through the DbSet
 * properties, and the procedure returns rows shaped as sp_InventoyEndCall_Result.
 */
namespace POS.Models
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Infrastructure;
    
    public partial class POSEntities : DbContext
    {
        /// <summary>
        /// Reads the connection string named POSEntities from configuration; it has to carry the
        /// model metadata, because no model is built from code.
        /// </summary>
        public POSEntities()
            : base("name=POSEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Entity Framework calls this only when building a model from code conventions, so
            // throwing here makes any such attempt fail at once instead of producing guessed
            // mappings.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<category> categories { get; set; }
        public virtual DbSet<inventroyLog> inventroyLogs { get; set; }
        public virtual DbSet<ledger> ledgers { get; set; }
        public virtual DbSet<ledgerDetail> ledgerDetails { get; set; }
        public virtual DbSet<NonVerifiedBeneficiary> NonVerifiedBeneficiaries { get; set; }
        public virtual DbSet<priceHistory> priceHistories { get; set; }
        public virtual DbSet<producer> producers { get; set; }
        public virtual DbSet<ProductPrice> ProductPrices { get; set; }
        public virtual DbSet<product> products { get; set; }
        public virtual DbSet<spoilageImage> spoilageImages { get; set; }
        public virtual DbSet<sysdiagram> sysdiagrams { get; set; }
        public virtual DbSet<transactionStatu> transactionStatus { get; set; }
        public virtual DbSet<trefBrgy> trefBrgies { get; set; }
        public virtual DbSet<trefCityMun> trefCityMuns { get; set; }
        public virtual DbSet<user> users { get; set; }

        public virtual ObjectResult<sp_InventoyEndCall_Result> sp_InventoyEndCall(Nullable<int> monthCode)
        {
            // A null monthCode still needs a parameter typed as int so the procedure receives a
            // database null: sp_InventoyEndCall(3) sends 3, and sp_InventoyEndCall(null) sends
            // null.
            var monthCodeParameter = monthCode.HasValue ?
                new ObjectParameter("monthCode", monthCode) :
                new ObjectParameter("monthCode", typeof(int));
    
            // The ObjectResult reads rows from an open reader and can be enumerated only once, so
            // callers that need the rows twice must copy them to a list first.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<sp_InventoyEndCall_Result>("sp_InventoyEndCall", monthCodeParameter);
        }
    }
}
