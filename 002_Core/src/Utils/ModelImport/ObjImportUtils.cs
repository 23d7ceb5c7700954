/*
 * Helpers that turn the tokens of OBJ lines into numbers, vectors and Polygon values. They use the
 * invariant culture, so '.' is the decimal separator whatever the device locale. Token 0 is the
 * line keyword and every helper skips it. GetPolygon picks a face parser from the slash count of
 * the first corner, and that parser then reads every corner of the face the same way.
 */
namespace Core.Utils.ModelImport
{
    using System;
    using System.Globalization;
    using UnityEngine;

    public static class ObjImportUtils
    {
        /// <summary>
        /// Writes the exception to the console and rethrows it unchanged.
        /// </summary>
        public static int GetInt(string value)
        {
            try
            {
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

        }

        public static float GetFloat(string value)
        {
            return float.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads tokens 1-3 and passes x, y, z through ToUnitySpaceConverter, unlike GetVector2,
        /// which builds its vector directly.
        /// </summary>
        public static Vector3 GetVector3(string[] token)
        {
            var x = GetFloat(token[1]);
            var y = GetFloat(token[2]);
            var z = GetFloat(token[3]);

            return ToUnitySpaceConverter.Vector3(x, y, z);
        }

        public static Vector2 GetVector2(string[] token)
        {
            var x = GetFloat(token[1]);
            var y = GetFloat(token[2]);

            return new Vector2(x, y);
        }

        /// <summary>
        /// Keeps only the part before the first '/' of each corner: 'f 1 2 3' gives V = [1,2,3] and
        /// no UVs.
        /// </summary>
        public static Polygon ParseVertexIndices(string[] parseToken)
        {
            var faceIndices = new int[parseToken.Length - 1];

            for (var i = 1; i < parseToken.Length; i++)
            {
                var tupleLine = parseToken[i].Split('/');
                faceIndices[i - 1] = GetInt(tupleLine[0]);
            }

            return new Polygon(faceIndices);
        }

        /// <summary>
        /// 'f 1/4 2/5 3/6' gives V = [1,2,3] and Vt = [4,5,6].
        /// </summary>
        public static Polygon ParseVertexUvIndices(string[] parseToken)
        {
            var faceIndices = new int[parseToken.Length - 1];
            var uvIndices = new int[parseToken.Length - 1];

            for (var i = 1; i < parseToken.Length; i++)
            {
                var doubleLine = parseToken[i].Split('/');

                faceIndices[i - 1] = GetInt(doubleLine[0]);
                uvIndices[i - 1] = GetInt(doubleLine[1]);
            }

            return new Polygon(faceIndices, uvIndices);
        }

        /// <summary>
        /// v/vt/vn format: the middle field is the UV index and the normal index is ignored. The
        /// "v//vn" form gives an empty middle field.
        /// </summary>
        public static Polygon ParseVertexUvNormalIndices(string[] parseToken)
        {
            var faceIndices = new int[parseToken.Length - 1];
            var uvIndices = new int[parseToken.Length - 1];

            for (var i = 1; i < parseToken.Length; i++)
            {
                var tripleLine = parseToken[i].Split('/');

                faceIndices[i - 1] = GetInt(tripleLine[0]);
                uvIndices[i - 1] = GetInt(tripleLine[1]);
            }

            return new Polygon(faceIndices, uvIndices);
        }

        /// <summary>
        /// Dispatches on the first corner only: '1' has one part, '1/4' two and '1/4/7' three, and
        /// more slashes throw. The line needs at least one corner after the keyword.
        /// </summary>
        public static Polygon GetPolygon(string[] line)
        {
            var firstPolyData = line[1].Split('/');

            switch (firstPolyData.Length)
            {
                case 1:
                    return ParseVertexIndices(line);
                case 2:
                    return ParseVertexUvIndices(line);
                case 3:
                    return ParseVertexUvNormalIndices(line);
                default:
                    throw new Exception();
            }
        }
    }
}
