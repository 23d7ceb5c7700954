/*
 * Factory for the GameObjects a tour creates, plus one call that destroys all of them.
 */
using UnityEngine;
namespace Core
{
    public interface ITourEnvironment
    {
        GameObject CreateGameObject(string name);
        void DestroyEverythingCreated();
    }
}
