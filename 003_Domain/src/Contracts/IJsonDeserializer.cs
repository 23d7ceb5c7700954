/*
 * Turns raw JSON text into T; with out, a deserializer of a derived type can stand in for its base
 * type.
 */
namespace Domain.Contracts
{
    public interface IJsonDeserializer<out T>
    {
        T Deserialize(string raw);
    }
}
