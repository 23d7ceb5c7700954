/*
 * Closes the injected database from this MonoBehaviour's OnApplicationQuit hook when the Unity
 * application quits.
 */
using App.Gateways.Database;
using UnityEngine;
using Zenject;

namespace App.Gateways
{
    public class MonoDbCloser : MonoBehaviour
    {
        [Inject] private Database.Database db;

        private void OnApplicationQuit()
        {
            db.Close();
        }
    }
}
