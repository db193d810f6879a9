/*
 * Entity Framework Core context over the talbetia.db SQLite file in the plugin's data storage
 * directory, exposing the scanned-card and order-to-counterparty tables used by the observers and
 * the order controller.
 */
using SymeVo.Plugin.Talbetia.DAL.Models;
using Microsoft.EntityFrameworkCore;
using Resto.Front.Api;

namespace SymeVo.Plugin.Talbetia.DAL
{
    public class TalbetiaDbContext : DbContext
    {
        public DbSet<ScannedCard> ScannedCards { get; set; }
        public DbSet<OrderToCounterparty> OrderToCounterparty { get; set; }


        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite($"Data Source={PluginContext.Integration.GetDataStorageDirectoryPath()}/talbetia.db");
        }
    }
}
