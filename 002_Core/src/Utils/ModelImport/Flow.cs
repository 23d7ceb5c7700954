namespace Core.Utils.ModelImport
{
    /// <summary>
    /// The kind of line run that ObjParser is consuming.
    /// </summary>
    public enum Flow
    {
        Vertex,
        Texcoord,
        Face
    }
}
