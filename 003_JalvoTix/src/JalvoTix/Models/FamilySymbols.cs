/*
 * Entity mapped to the FamilySymbols table. The view model groups its rows under an item by ItemId
 * and resolves FamilyId against Families. Name stands in when Label is null.
 */
namespace JalvoTix.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table(nameof(FamilySymbols))]
    internal class FamilySymbols
    {
        [Key]
        public int Id { get; set; }
        public int FamilyId { get; set; }
        public string Name { get; set; }
        public string PartNumber { get; set; }
        public int ItemId { get; set; }
        public string Label { get; set; }
    }
}
