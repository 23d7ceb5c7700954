/*
 * Pulses the _ColorLevel shader float on this object's mesh material between 0 and 1 as a sine of
 * time. With blinkRate 5, one full cycle takes about 1.26 seconds (2π/5).
 */
using UnityEngine;
using ModestTree;

namespace App.Gateways.VrStuff
{
    public class HintBlinker : MonoBehaviour
    {
        public float blinkRate = 5f;

        private float level;
        private Material material;

        private static readonly int ColorLevel = Shader.PropertyToID("_ColorLevel");

        void Start()
        {
            material = GetComponent<MeshRenderer>().material;
            Assert.IsNotNull(material);
        }

        void Update()
        {
            level = Mathf.Sin(Time.time * blinkRate) * 0.5f + 0.5f;
            material.SetFloat(ColorLevel, level);
        }
    }
}
