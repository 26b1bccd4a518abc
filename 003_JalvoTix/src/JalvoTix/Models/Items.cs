/*
 * Entity mapped to the Items table. Each row becomes one catalog entry. TypeId is resolved to a
 * type name, and Description sets the sort order.
 */
namespace JalvoTix.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table(nameof(Items))]
    internal class Items
    {
        [Key]
        public int Id { get; set; }
        public int TypeId { get; set; }
        public string Description { get; set; }
        public string FamilySymbolLabel { get; set; }
        public string Preview { get; set; }
    }
}
