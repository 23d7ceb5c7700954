/*
 * Holds one material per eye, both made from the same cubemap projector shader, and the cached
 * shader property IDs used to drive them. ApplyCubemaps loads six face textures per eye and one
 * shared rotation matrix, then sets alpha to 0. SetAlpha fades both eyes together, UpdatePosition
 * gives each eye material its own projection origin, and Dispose destroys both materials.
 */
using System;
using System.Linq;
using Core.Utils;
using UnityEngine;

namespace Core.TourModules.BinocularModule
{
    public class BinocularMaterial : IDisposable
    {
        private readonly int prop_alpha;
        private readonly int prop_matrix;
        private readonly int prop_position;
        private readonly int[] prop_textureArray;

        public Material LeftValue { get; }
        public Material RightValue { get; }

        public BinocularMaterial()
        {
            var shader = Shader.Find("Velvovex/BinocularCubemapProjector");
            LeftValue = new Material(shader);
            RightValue = new Material(shader);
            // Six IDs, txA0 to txA5, one per cube face. ApplyCubemaps reads indices 0 to 5 from
            // each texture array, so each array needs at least six entries.
            prop_textureArray = Enumerable.Range(0, 6).Select(i => Shader.PropertyToID($"txA{i}")).ToArray();
            prop_matrix = Shader.PropertyToID("mxA");
            prop_position = Shader.PropertyToID("posA");
            prop_alpha = Shader.PropertyToID("_Alpha");
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(LeftValue);
            UnityEngine.Object.Destroy(RightValue);
        }

        public void UpdatePosition(Vector3 left, Vector3 right)
        {
            LeftValue.SetVector(prop_position, left);
            RightValue.SetVector(prop_position, right);
        }

        /// <summary>
        /// Both eyes get the same rotation matrix, so only the textures differ between left and
        /// right.
        /// </summary>
        public void ApplyCubemaps(Texture2D[] ltexture, Texture2D[] rtexture, Quaternion quaternion)
        {
            for (int i = 0; i < 6; i++)
            {
                LeftValue.SetTexture(prop_textureArray[i], ltexture[i]);
                RightValue.SetTexture(prop_textureArray[i], rtexture[i]);
            }
            
            var matrix = quaternion.QuaternionToMatrix();
            LeftValue.SetMatrix(prop_matrix, matrix);
            RightValue.SetMatrix(prop_matrix, matrix);
            // New cubemaps start fully transparent, so the caller has to fade them in with
            // SetAlpha.
            SetAlpha(0);
        }

        public void SetAlpha(float value)
        {
            LeftValue.SetFloat(prop_alpha, value);
            RightValue.SetFloat(prop_alpha, value);
        }
    }
}
