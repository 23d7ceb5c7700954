/*
 * Serializable data pairing a string key, a message and a position offset.
 */
using Domain.Entities;
using UnityEngine;

namespace App.Gateways.VrStuff
{
    [System.Serializable]
    public struct Hint
    {
        public string key;
        public R Message;
        public Vector3 Offset;
    }
}
