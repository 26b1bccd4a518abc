/*
 * Gives the whole process one lazily created SQLite connection to the Data.db file beside the
 * add-in assembly; the getter only constructs it, so callers open it.
 */
using TaldaTor.Toolbox.Revit.Managed;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

namespace JalvoTix.Helpers
{
	internal class SQLiteConnectionHelper
	{
		
		private static readonly string DBName = Path.Combine(ManagedUtils.GetAssemblyDirectory(), "Data.db");		
		private static readonly string ConnectionString = $"data source = \"{DBName}\"";
		
		private static DbConnection connection = null;

		public static DbConnection Connection
		{
			get
			{
				if (connection == null)
				{
					connection = new SQLiteConnection(ConnectionString);
				}

				return connection;
			}
		}
	}
}
