/*
 * Entity for a row of the Types table: an Id key and a Name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalvoTix.Models {
    [Table("Types")]
    class Types {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
