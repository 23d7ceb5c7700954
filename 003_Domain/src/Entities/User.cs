/*
 * Mutable user entity that carries only an integer Id.
 */
namespace Domain.Entities
{
    public class User
    {
        public int Id { get; set; }
    }
}
