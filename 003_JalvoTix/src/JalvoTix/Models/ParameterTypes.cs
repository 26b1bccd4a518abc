/*
 * Entity mapped to the ParameterTypes table, holding an Id and a Name for each parameter type.
 */
namespace JalvoTix.Models
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table(nameof(ParameterTypes))]
    internal class ParameterTypes
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
