/*
 * Entity for a row of the Parameters table, keyed by Id; Entity Framework maps each property to a
 * column of the same name, and ElementsDbContext exposes the set.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoTix.Models {
    [Table("Parameters")]
    class Parameters {
        [Key]
        public int Id { get; set; }
        public int SymbolId { get; set; }
        public int TypeId { get; set; }
        public string LookupValues { get; set; }
        public string Label { get; set; }
        public string ParameterName { get; set; }
        public string InitialValue { get; set; }
        public string Boundaries { get; set; }
    }
}
