/*
 * One OBJ face as 1-based indices: V points into positions and, when HasTexCoords is set, Vt
 * points into texture coordinates with one entry per corner. The single-argument constructor
 * leaves Vt null.
 */
namespace Core.Utils.ModelImport
{
    public struct Polygon
    {
        public readonly int[] V;
        public readonly int[] Vt;

        public bool IsTriangle => V.Length == 3;
        public bool HasTexCoords { get; }

        public Polygon(int[] vertexIndices)
        {
            V = vertexIndices;
            HasTexCoords = false;
            Vt = null;
        }

        public Polygon(int[] vertexIndices, int[] texCoordsIndices)
        {
            V  = vertexIndices;
            Vt = texCoordsIndices;
            HasTexCoords = true;
        }
    }
}
