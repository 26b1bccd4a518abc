/*
 * Sets up Entity Framework 6 to use SQLite without entries in the application config file. It
 * registers the provider factory and services under the provider assembly's name, which serves as
 * the invariant name.
 */
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Linq;

namespace JalvoTix.Helpers
{
	internal class SQLiteDBConfiguration : DbConfiguration
	{
		public SQLiteDBConfiguration()
		{
			var assemblyName = typeof(SQLiteProviderFactory).Assembly.GetName().Name;

			RegisterDbProviderFactories(assemblyName);

			SetProviderFactory(assemblyName, SQLiteFactory.Instance);
			SetProviderFactory(assemblyName, SQLiteProviderFactory.Instance);
			SetProviderServices(assemblyName, (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
		}

		private static void RegisterDbProviderFactories(string assemblyName)
		{
			// Adds a row to the in-memory provider table of the system.data section so
			// DbProviderFactories can find the SQLite factory; an existing row whose invariant
			// name, the third column, matches is removed first so the name is not listed twice.
			if (ConfigurationManager.GetSection("system.data") is DataSet dataSet)
			{
				var dbProviderFactories = dataSet.Tables.OfType<DataTable>().First(x => x.TableName == typeof(DbProviderFactories).Name);
				var dataRow = dbProviderFactories.Rows.OfType<DataRow>().FirstOrDefault(x => x.ItemArray[2].ToString() == assemblyName);

				if (dataRow != null)
				{
					dbProviderFactories.Rows.Remove(dataRow);
				}

				dbProviderFactories.Rows.Add(
					"SQLite Data Provider (Entity Framework 6)",
					".NET Framework Data Provider for SQLite (Entity Framework 6)",
					assemblyName,
					typeof(SQLiteProviderFactory).AssemblyQualifiedName);
			}
		}
	}
}
