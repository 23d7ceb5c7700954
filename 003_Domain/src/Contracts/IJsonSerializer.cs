/*
 * Turns any object into a JSON string; value types are boxed when passed in.
 */
namespace Domain.Contracts
{
    public interface IJsonSerializer
    {
        string Serialize(object value);
    }
}
