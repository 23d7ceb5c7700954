/*
 * Mutable value struct pairing a content URL with its size.
 */
namespace App.Gateways.Server.Entities
{
    public struct ContentItem
    {
        public int Size;
        public string Url;
    }
}
