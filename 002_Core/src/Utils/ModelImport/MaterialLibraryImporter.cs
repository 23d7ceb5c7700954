/*
 * Builds a map from material name to diffuse texture name out of the lines of an MTL file. A
 * buffer collects one material at a time: each newmtl line flushes the previous material and
 * starts a new one, map_Kd fills in its texture, and the last material is flushed after the loop.
 * Materials without a texture are left out.
 */
using System.Collections.Generic;

namespace Core.Utils.ModelImport
{
    public static class MaterialLibraryImporter
    {
        public static MaterialLibrary GetMaterialLibrary(IEnumerable<string> rawData)
        {
            var mtl = new MaterialLibrary();

            // Dictionary.Add throws ArgumentException if a material name repeats.
            void AddIfFull((string MaterialName, string TextureName) item)
            {
                if (!string.IsNullOrEmpty(item.MaterialName) && !string.IsNullOrEmpty(item.TextureName)) 
                    mtl.Add(item.MaterialName, item.TextureName);
            }

            var buffer = (MaterialName: string.Empty, TextureName: string.Empty);
            foreach (string line in rawData)
            {
                // Only lines whose first character is '#' are skipped here; an indented comment is
                // trimmed to a '#' token that matches no case below.
                if(line.Length == 0 || line[0] == '#')continue;

                var parseResult = line.Trim().Replace("  ", " ").Split(' ');

                switch (parseResult[0])
                {
                    case "newmtl":
                        AddIfFull(buffer);
                        buffer = (parseResult[1], string.Empty);
                        break;
                    // A map_Kd before any newmtl fills a buffer with no material name, which
                    // AddIfFull then drops.
                    case "map_Kd":
                        buffer.TextureName = parseResult[1];
                        break;
                }
            }
            AddIfFull(buffer);
            
            return mtl;
        }

        public class MaterialLibrary : Dictionary<string, string>
        {
            
        }
    }
}
