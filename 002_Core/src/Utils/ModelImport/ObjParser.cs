/*
 * Reads the lines of an OBJ file into one shared VertexDataBuffer and a list of ObjectDataBuffer
 * objects. Each object holds the faces of one run of consecutive face lines, plus any group name
 * and material set before that run. Vertex, UV and face lines come in runs, so each branch
 * consumes its whole run in an inner loop and steps back one line for the outer loop. Normals and
 * other directives match no branch and are ignored. ParseObjectsAsync runs the same parse on a
 * thread-pool task.
 */
namespace Core.Utils.ModelImport
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using UnityEngine;
    
    public static class ObjParser
    {
        public static async Task<(List<ObjectDataBuffer> objectBuffers, VertexDataBuffer vertexDataBuffer)>
            ParseObjectsAsync(string[] raw)
        {
            // These locals are overwritten inside the task and read only after the await
            // completes.
            var (objects, vertexData) = ((List<ObjectDataBuffer>) null, (VertexDataBuffer) null);
            
            await Task.Run(() => { (objects, vertexData) = ParseObjects(raw); });

            return (objects, vertexData);
        }

        public static (List<ObjectDataBuffer> objectBuffers, VertexDataBuffer vertexDataBuffer) ParseObjects(string[] raw)
        {
            var objects = new List<ObjectDataBuffer>();
            ObjectDataBuffer currentObjectBuffer = null;

            var vertexDataBuffer = new VertexDataBuffer();

            for (var line = 0; line < raw.Length; line++)
            {
                if(IsUselessLine(raw[line]))continue;
                
                var parseResult = OptimizeAndCut(raw[line]);

                // определяем тип данных, извлекаем, продвигаем итератор
                // проверяем вход в зону потока
                if (parseResult[0] == "v")
                {
                    vertexDataBuffer.AddVertex(ObjImportUtils.GetVector3(parseResult));
                    // Consecutive same-type lines are consumed in an inner loop; line-- undoes the
                    // final step because the for loop increments again. The run also ends at the
                    // end of the file.
                    line++;
                    
                    while (line < raw.Length && OnTheFlow(Flow.Vertex, raw[line]))
                    {
                        parseResult = OptimizeAndCut(raw[line]);
                        vertexDataBuffer.AddVertex(ObjImportUtils.GetVector3(parseResult));
                        line++;
                    }
                    line--;
                }
                else if (parseResult[0] == "vt")
                {
                    vertexDataBuffer.AddTexCoord(ObjImportUtils.GetVector2(parseResult));
                    line++;
                    while (line < raw.Length && OnTheFlow(Flow.Texcoord, raw[line]))
                    {
                        parseResult = OptimizeAndCut(raw[line]);
                        vertexDataBuffer.AddTexCoord(ObjImportUtils.GetVector2(parseResult));
                        line++;
                    }
                    line--;
                }
                else if (parseResult[0] == "g")
                {
                    // A g line starts a fresh buffer. A previous group that never got faces is
                    // dropped, because only the face branch adds buffers to objects.
                    currentObjectBuffer = new ObjectDataBuffer();
                    currentObjectBuffer.ObjectGroup = parseResult.Length < 2 ? "EmptyObjectToken" : parseResult[1];
                }
                else if (parseResult[0] == "f")
                {
                    // Faces with no open group go into a new buffer whose ObjectGroup stays null.
                    if (currentObjectBuffer == null)
                    {
                        Debug.Log("Создан безымянный объект");
                        currentObjectBuffer = new ObjectDataBuffer();
                    }

                    currentObjectBuffer.Polygons.Enqueue(ObjImportUtils.GetPolygon(parseResult));
                    line++;
                    // SkipSmoothingOrEmptyLine skips smoothing ('s') and empty lines inside a face
                    // run by advancing line itself; the bounds checks then stop at file end, and a
                    // line after a skipped one is parsed only if it is a face.
                    while (line < raw.Length && (OnTheFlow(Flow.Face, raw[line]) || SkipSmoothingOrEmptyLine(raw[line], ref line)))
                    {
                        if (line >= raw.Length)
                        {
                            break;
                        }

                        if (!OnTheFlow(Flow.Face, raw[line]))
                        {
                            continue;
                        }

                        parseResult = OptimizeAndCut(raw[line]);
                        currentObjectBuffer.Polygons.Enqueue(ObjImportUtils.GetPolygon(parseResult));
                        line++;
                    }

                    line--;

                    // Each face run closes its object. A later face run with no g line starts a
                    // new unnamed object, and a usemtl after the run finds no object and is
                    // ignored.
                    objects.Add(currentObjectBuffer);
                    currentObjectBuffer = null;
                }
                else if (parseResult[0] == "usemtl")
                {
                    if (currentObjectBuffer == null)
                    {
                        Debug.Log("usemtl вне объекта. Игнор");
                        continue;
                    }

                    if (parseResult.Length < 2)
                    {
                        Debug.Log("Empty usemtl directive");
                        continue;
                    }
                    
                    // A later usemtl on the same open object overwrites the earlier name.
                    currentObjectBuffer.MaterialName = parseResult[1];
                }
            }

            return (objects, vertexDataBuffer);
        }

        #region Обвешка для Parse

        /// <summary>
        /// Lines of three characters or fewer never continue a run. 'v ' matches positions only,
        /// 'vt' texture coordinates, and any line starting with 'f' a face, so 'vn 0 1 0' matches
        /// none of them and ends a vertex run.
        /// </summary>
        static bool OnTheFlow(Flow flow, string raw)
        {
            if (raw.Length <= 3)
            {
                return false;
            }
            
            return (flow == Flow.Vertex && raw[0] == 'v' && raw[1] == ' ') ||
                   (flow == Flow.Texcoord && raw[0] == 'v' && raw[1] == 't') ||
                   (flow == Flow.Face && raw[0] == 'f');
        }

        static bool IsUselessLine(string line)
        {
            // Only lines of two or fewer characters are skipped here. Longer comment lines reach
            // the branches with a first token that matches none of them.
            return line.Length <= 2 || line[0] == '#' && line.Length <= 2 || string.IsNullOrEmpty(line);
        }

        /// <summary>
        /// Trims the line, turns each pair of spaces into one, and splits on single spaces; token 0
        /// is the keyword.
        /// </summary>
        static string[] OptimizeAndCut(string line) => line.Trim().Replace("  ", " ").Split(' ');

        static bool SkipSmoothingOrEmptyLine(string line, ref int idx)
        {
            var result = string.IsNullOrEmpty(line) || line[0] == 's';
            if (result)
            {
                idx += 1;
            }

            return result;
        }
        #endregion
    }
}
