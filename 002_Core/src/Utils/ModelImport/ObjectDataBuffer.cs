/*
 * Collects one parsed object: its group name, its material name, and its face polygons in file
 * order.
 */
namespace Core.Utils.ModelImport
{
    using System.Collections.Generic;

    public class ObjectDataBuffer
    {
        public string ObjectGroup { get; set; }
        public string MaterialName { get; set; }

        public readonly Queue<Polygon> Polygons = new Queue<Polygon>();
    }
}
