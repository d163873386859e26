/*
 * Entity Framework Core model of a fee system: the context exposes one table per entity class, and
 * EF Core's naming convention makes each id property the key. Rows link only by plain values, with
 * no navigation properties declared. As the tests fill them, a detail's feeorder holds a FeeOrder
 * id and its feescale a FeeScale id, an order's payid holds a Pay id, and wkey separates tenants.
 */
using Microsoft.EntityFrameworkCore;

namespace App.Models
{
    /// <summary>
    /// Built by the container with the SQLite options that Program registers, one instance per
    /// request scope.
    /// </summary>
    public class AppDbContext : DbContext
    {
        public AppDbContext(DbContextOptions<AppDbContext> options) : base(options) { }
        public DbSet<FeeOrderDetail> FeeOrderDetail { get; set; }
        public DbSet<FeeOrder> FeeOrder { get; set; }
        public DbSet<Pay> Pay { get; set; }
        public DbSet<FeeScale> FeeScale { get; set; }
        public DbSet<Refund> Refund { get; set; }
        public DbSet<Organ> Organ { get; set; }
    }

    public class FeeOrderDetail
    {
        /// <summary>
        /// The tests leave it at zero, so the database generates it on insert.
        /// </summary>
        public int id { get; set; }
        public string wkey { get; set; }
        public string organ { get; set; }
        public int feeorder { get; set; }
        public int feescale { get; set; }
        public double count { get; set; }
        public double amount { get; set; }
        /// <summary>
        /// Kept beside amount rather than netted into it; the tests set the payment to amount minus
        /// discount.
        /// </summary>
        public double discount { get; set; }
    }

    public class FeeOrder
    {
        public int id { get; set; }
        /// <summary>1 = paid</summary>
        public int ispay { get; set; }
        public int payid { get; set; }
    }

    public class Pay
    {
        public int id { get; set; }
        /// <summary>Unix seconds</summary>
        public long paytime { get; set; }
        /// <summary>1 cash, 2 card, 3 and 4 online, 5 bank transfer, 6 cash balance</summary>
        public int payway { get; set; }
        public double payamount { get; set; }
    }

    public class FeeScale
    {
        public int id { get; set; }
        public string wkey { get; set; }
        public string name { get; set; }
        public string feenumber { get; set; }
        public string product { get; set; }
        public double price { get; set; }
    }

    public class Refund
    {
        public int id { get; set; }
        public string wkey { get; set; }
        public string organ { get; set; }
        public int feescale { get; set; }
        public double count { get; set; }
        public double amount { get; set; }
        /// <summary>0 cash balance, 1 bank transfer</summary>
        public int payway { get; set; }
        /// <summary>3 = refunded</summary>
        public int state { get; set; }
        /// <summary>Unix seconds</summary>
        public long create { get; set; }
    }

    public class Organ
    {
        /// <summary>
        /// A string key is never generated, so every organ must be given its id.
        /// </summary>
        public string id { get; set; }
        public string wkey { get; set; }
        public string name { get; set; }
        /// <summary>The id of the organ above; empty at the top</summary>
        public string parent { get; set; }
    }
}
