/*
 * Entity Framework context that exposes the catalog tables as entity sets and is configured
 * through SQLiteDBConfiguration.
 */
using JalvoTix.Helpers;
using System.Data.Common;
using System.Data.Entity;

namespace JalvoTix.Models {
    [DbConfigurationType(typeof(SQLiteDBConfiguration))]
    class ElementsDbContext : DbContext {
        public DbSet<Constraints> Constraints { get; set; }
        public DbSet<Families> Families { get; set; }
        public DbSet<FamilySymbols> FamilySymbols { get; set; }
        public DbSet<Items> Items { get; set; }
        public DbSet<ParameterTypes> ParameterTypes { get; set; }
        public DbSet<Parameters> Parameters { get; set; }
        public DbSet<Types> Types { get; set; }
        /// <summary>
        /// The context owns the given connection and disposes it along with itself.
        /// </summary>
        public ElementsDbContext(DbConnection connection) : base(connection, true) {
        }

        /// <summary>
        /// Reads the connection string named ElementsDbContext from the application configuration.
        /// </summary>
        public ElementsDbContext() : base("name=ElementsDbContext")
        {
        }
    }
}
