/*
 * Entity mapped to the Families table. The view model uses it to turn a symbol's FamilyId into a
 * family name.
 */
namespace JalvoTix.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table(nameof(Families))]
    internal class Families
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
