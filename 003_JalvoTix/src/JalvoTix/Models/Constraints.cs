using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoTix.Models {
    /// <summary>
    /// Row of the Constraints table: the value of Parameter1 allowed with the values or ranges of
    /// Parameter2 and, when named, Parameter3.
    /// </summary>
    [Table("Constraints")]
    class Constraints {
        [Key]
        public int Id { get; set; }
        public int SymbolId { get; set; }
        public string Parameter1Name { get; set; }
        public string Parameter1Value { get; set; }
        public string Parameter2Name { get; set; }
        public string Parameter2Value { get; set; }
        public string Parameter2Boundaries { get; set; }
        public string Parameter3Name { get; set; }
        public string Parameter3Value { get; set; }
        public string Parameter3Boundaries { get; set; }
    }
}
