/*
 * Position and texture-coordinate lists shared by a whole OBJ file; the faces of every object
 * index into them by 1-based position, in the order the lines were added.
 */
namespace Core.Utils.ModelImport
{
    using System.Collections.Generic;
    using UnityEngine;

    public class VertexDataBuffer
    {
        public readonly List<Vector3> Vertex;
        public readonly List<Vector2> TexCoord;

        public VertexDataBuffer()
        {
            Vertex = new List<Vector3>();
            TexCoord = new List<Vector2>();
        }

        public void AddVertex(Vector3 value) => Vertex.Add(value);
        public void AddTexCoord(Vector2 value) => TexCoord.Add(value);
    }
}
