/*
 * Creates named GameObjects under a common root and remembers them so they can be destroyed
 * together. Each created object is parented to the root and queued, and DestroyEverythingCreated
 * destroys every queued object through Unity, which takes effect at the end of the frame.
 */
using System.Collections.Generic;

using UnityEngine;
namespace Core.DefaultBehaviours
{
    public class DefaultTourEnvironment : ITourEnvironment
    {
        private readonly Transform root;
        private readonly Queue<GameObject> objects = new Queue<GameObject>();
        public DefaultTourEnvironment(Transform root)
        {
            this.root = root;
        }

        public GameObject CreateGameObject(string name)
        {
            var go = new GameObject(name);
            go.transform.parent = root;
            objects.Enqueue(go);
            return go;
        }

        public void DestroyEverythingCreated()
        {
            foreach (var obj in objects)
            {
                Object.Destroy(obj);
            }
        }
    }
}
