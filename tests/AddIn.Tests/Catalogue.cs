/*
 * Refills the SQLite catalogue in Data.db and builds ElementsViewModel over those rows for the
 * catalogue tests. A Catalogue opens its own connection, empties six tables in its constructor and
 * inserts rows through parameterized commands. Item and Symbol first insert the parent Types or
 * Families row and use its returned id. Load reads every table on
 * SQLiteConnectionHelper.Connection into Rows lists, sets them on the DbSet properties of a new
 * ElementsDbContext and hands that context to the view model. The tests write inside a using block
 * and call Load after it, and the assembly attribute runs the tests one at a time, since they all
 * share the one Data.db.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.Entity;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using JalvoTix.Helpers;
using JalvoTix.Models;
using JalvoTix.ViewModels;
using System.Runtime.InteropServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AddIn.Tests
{
    /// <summary>A test that opens SQLite, whose native library is served for x64 only.</summary>
    public sealed class SQLiteFactAttribute : FactAttribute
    {
        public SQLiteFactAttribute()
        {
            // Setting Skip makes xUnit report the test as skipped rather than run it; on an X64
            // system Skip stays null.
            if (RuntimeInformation.OSArchitecture != Architecture.X64)
            {
                Skip = "SQLite's native library is served for linux-x64 only";
            }
        }
    }

    /// <summary>
    /// Writes catalogue rows into the Data.db that lies beside JalvoTix.dll, with SQL parameters.
    /// </summary>
    internal sealed class Catalogue : IDisposable
    {
        /// <summary>
        /// Taken from the loaded JalvoTix assembly's location, so the Data.db written is the file
        /// in that same folder.
        /// </summary>
        public static readonly string Folder = Path.GetDirectoryName(typeof(JalvoTix.RevitCommands.ElementsCommand).Assembly.Location);

        /// <summary>
        /// Used only for the writes; Load reads through SQLiteConnectionHelper.Connection instead.
        /// </summary>
        private readonly SQLiteConnection connection;

        public Catalogue()
        {
            connection = new SQLiteConnection($"data source = \"{Path.Combine(Folder, "Data.db")}\"");
            connection.Open();
            // Every test starts from empty tables. Table names cannot be SQL parameters, so these
            // fixed names are interpolated.
            foreach (var table in new[] { "Types", "Items", "Families", "FamilySymbols", "Parameters", "Constraints" })
            {
                Execute($"DELETE FROM {table}");
            }
        }

        public int Insert(string table, params (string column, object value)[] values)
        {
            var columns = string.Join(", ", Array.ConvertAll(values, it => it.column));
            var names = string.Join(", ", Array.ConvertAll(values, it => "@" + it.column));
            Execute($"INSERT INTO {table} ({columns}) VALUES ({names})", values);
            // last_insert_rowid is kept per connection, so it has to be asked on this connection
            // straight after the insert.
            using (var command = new SQLiteCommand("SELECT last_insert_rowid()", connection))
            {
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Each call inserts a new Types row, so two items with the same type name get two Types
        /// rows. The label and preview columns take fixed values.
        /// </summary>
        public int Item(string type, string description) =>
            Insert("Items", ("TypeId", Insert("Types", ("Name", type))), ("Description", description), ("FamilySymbolLabel", "Размер"), ("Preview", "p"));

        /// <summary>
        /// Likewise inserts a new Families row on every call; a null label is stored as NULL.
        /// </summary>
        public int Symbol(int itemId, string family, string name, string partNumber = null, string label = null) =>
            Insert("FamilySymbols", ("FamilyId", Insert("Families", ("Name", family))), ("Name", name), ("PartNumber", partNumber), ("ItemId", itemId), ("Label", label));

        /// <summary>An item with one size.</summary>
        public int Symbol(string type, string description, string family, string name, string partNumber = null) =>
            Symbol(Item(type, description), family, name, partNumber, name);

        /// <summary>
        /// The Label column is written equal to the name, which is why the tests expect labels such
        /// as "Angle (10-50)".
        /// </summary>
        public void Parameter(int symbolId, string name, int typeId, string lookupValues = null, string boundaries = null, string initialValue = null) =>
            Insert("Parameters", ("SymbolId", symbolId), ("TypeId", typeId), ("ParameterName", name), ("Label", name),
                ("LookupValues", lookupValues), ("Boundaries", boundaries), ("InitialValue", initialValue));

        /// <summary>A Constraints row: (name, value, boundaries) of Parameter1, 2 and 3.</summary>
        public void Constraint(int symbolId, (string name, string value) first, (string name, string value, string boundaries) second,
            (string name, string value, string boundaries) third = default) =>
            Insert("Constraints", ("SymbolId", symbolId), ("Parameter1Name", first.name), ("Parameter1Value", first.value),
                ("Parameter2Name", second.name), ("Parameter2Value", second.value), ("Parameter2Boundaries", second.boundaries),
                ("Parameter3Name", third.name), ("Parameter3Value", third.value), ("Parameter3Boundaries", third.boundaries));

        public void Dispose() => connection.Dispose();

        /// <summary>
        /// The view model as ElementsCommand builds it, over ElementsDbContext on
        /// SQLiteConnectionHelper.Connection. EF6 can't map JalvoTix's model under Mono (Mono lists the
        /// assembly's WPF types lazily, outside EF's catch), so each DbSet holds the rows of its
        /// table, read with SQL on that connection into the entity's properties by column name.
        /// </summary>
        public static ElementsViewModel Load()
        {
            var context = new ElementsDbContext(SQLiteConnectionHelper.Connection);
            // Only the generic properties, the DbSet<T> ones, are filled; T is the entity whose
            // table is read.
            foreach (var set in typeof(ElementsDbContext).GetProperties().Where(it => it.PropertyType.IsGenericType))
            {
                var entity = set.PropertyType.GetGenericArguments()[0];
                set.SetValue(context, Activator.CreateInstance(typeof(Rows<>).MakeGenericType(entity), Read(entity)));
            }

            return new ElementsViewModel(context);
        }

        private static List<object> Read(Type entity)
        {
            var connection = SQLiteConnectionHelper.Connection;
            // The shared connection may still be open from an earlier Load, so it is opened only
            // when it is not.
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            var rows = new List<object>();
            using (var command = connection.CreateCommand())
            {
                // Each entity type needs a [Table] attribute, and its name is the table that is
                // read.
                command.CommandText = $"SELECT * FROM {entity.GetCustomAttribute<TableAttribute>().Name}";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = Activator.CreateInstance(entity, true);
                        foreach (var property in entity.GetProperties())
                        {
                            // Columns are looked up by property name, so every public property of
                            // the entity needs a column of that name.
                            var value = reader[property.Name];
                            // NULL becomes null, and other values are converted to the property's
                            // type, for example a SQLite integer read as Int64 going into an int
                            // property.
                            property.SetValue(row, value is DBNull ? null : Convert.ChangeType(value, property.PropertyType));
                        }

                        rows.Add(row);
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// Derives from DbSet&lt;T&gt; so it can be assigned to the context's DbSet properties.
        /// Enumerating it as IEnumerable&lt;T&gt; yields the loaded list.
        /// </summary>
        private sealed class Rows<T> : DbSet<T>, IEnumerable<T> where T : class
        {
            private readonly List<T> rows;

            public Rows(List<object> rows) { this.rows = rows.Cast<T>().ToList(); }

            IEnumerator<T> IEnumerable<T>.GetEnumerator() => rows.GetEnumerator();
        }

        private void Execute(string sql, params (string column, object value)[] values)
        {
            using (var command = new SQLiteCommand(sql, connection))
            {
                foreach (var (column, value) in values)
                {
                    // A null value is bound as DBNull.Value, so the column gets SQL NULL. The
                    // names match the @column placeholders that Insert builds.
                    command.Parameters.AddWithValue("@" + column, value ?? DBNull.Value);
                }

                command.ExecuteNonQuery();
            }
        }
    }
}
