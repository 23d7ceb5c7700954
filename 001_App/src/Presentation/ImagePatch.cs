/*
 * Replaces the Sliced mode of a UI Image with a three-by-three mesh whose left and right columns
 * are each as wide as half the rect's height, so the sprite's corners are stretched into end caps
 * that track the height. Its top and bottom rows still come from the sprite's borders. Those
 * borders are rescaled by GetAdjustedBorders, and each cell is written through AddQuad. Other fill
 * types, and images without a sprite, fall back to the base Image mesh.
 */
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

namespace App.Presentation 
{
    public class ImagePatch : Image
    {
        /// <summary>
        /// Scratch arrays shared by every instance; each call to the sliced builder refills them
        /// before reading them. Vertices hold the four grid lines per axis, UVs the matching outer
        /// and inner sprite UV bounds.
        /// </summary>
        private static readonly Vector2[] s_VertScratch = new Vector2[4];
        private static readonly Vector2[] s_UVScratch = new Vector2[4];

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            if (overrideSprite == null)
            {
                base.OnPopulateMesh(toFill);
                return;
            }

            if (type == Type.Sliced) { GenerateSlicedSprite_Custom(toFill); }
            else { base.OnPopulateMesh(toFill); }
        }

        private void GenerateSlicedSprite_Custom(VertexHelper toFill)
        {
            // Without sprite borders there are no rows to slice, so the method logs and returns
            // before generating any geometry.
            if (!hasBorder)
            {
                Debug.LogError("Boreder required!");
                return;
            }

            Vector4 outer, inner, border;

            if (overrideSprite != null)
            {
                outer = DataUtility.GetOuterUV(overrideSprite);
                inner = DataUtility.GetInnerUV(overrideSprite);
                border = overrideSprite.border;
            }
            else
            {
                outer = Vector4.zero;
                inner = Vector4.zero;
                border = Vector4.zero;
            }

            Rect rect = GetPixelAdjustedRect();
            // Borders are in sprite pixels; dividing by pixelsPerUnit puts them in rect units
            // before they are scaled to the rect.
            Vector4 adjustedBorders = GetAdjustedBorders(border / pixelsPerUnit, rect);

            s_VertScratch[0] = new Vector2(0f, 0f);
            s_VertScratch[3] = new Vector2(rect.width, rect.height);

            // The x split points ignore the sprite's left and right borders. For a 200 by 40 rect
            // at the origin, the columns split at x 20 and 180, so each end column is 20 wide. The
            // y split points use the adjusted bottom (y) and top (w) borders.
            s_VertScratch[1].x = rect.height / 2;
            s_VertScratch[1].y = adjustedBorders.y;
            s_VertScratch[2].x = rect.width - rect.height / 2;
            s_VertScratch[2].y = rect.height - adjustedBorders.w;

            // Grid lines were built relative to the rect's corner; this shifts them by the rect's
            // position in local space.
            for (int i = 0; i < 4; ++i)
            {
                s_VertScratch[i].x += rect.x;
                s_VertScratch[i].y += rect.y;
            }

            s_UVScratch[0] = new Vector2(outer.x, outer.y);
            s_UVScratch[1] = new Vector2(inner.x, inner.y);
            s_UVScratch[2] = new Vector2(inner.z, inner.w);
            s_UVScratch[3] = new Vector2(outer.z, outer.w);

            toFill.Clear();

            // j picks the column (x lines j and j+1), k picks the row (y lines k and k+1). UVs use
            // the same indices, so each cell maps to the matching sprite region. The middle cell
            // (1,1) is skipped when fillCenter is off.
            for (int j = 0; j < 3; ++j)
            {
                int y = j + 1;

                for (int k = 0; k < 3; ++k)
                {
                    if (!fillCenter && j == 1 && k == 1) continue;

                    int w = k + 1;

                    AddQuad(toFill,
                        new Vector2(s_VertScratch[j].x, s_VertScratch[k].y),
                        new Vector2(s_VertScratch[y].x, s_VertScratch[w].y),
                        color,
                        new Vector2(s_UVScratch[j].x, s_UVScratch[k].y),
                        new Vector2(s_UVScratch[y].x, s_UVScratch[w].y));
                }
            }
        }

        /// <summary>
        /// Border components follow the sprite order x left, y bottom, z right, w top, so axis i
        /// pairs border[i] with border[i+2]. Each pair is first scaled by the ratio of the
        /// pixel-adjusted size to the RectTransform size, skipped when that size is zero. It is
        /// then shrunk proportionally if the two borders overflow the size. For example, a height
        /// of 40 with bottom 30 and top 30 sums to 60, so the factor is 40/60 and each border
        /// becomes 20.
        /// </summary>
        private Vector4 GetAdjustedBorders(Vector4 border, Rect adjustedRect)
        {
            Rect rect = base.rectTransform.rect;

            for (int i = 0; i <= 1; i++)
            {
                float num;

                if (rect.size[i] != 0.0)
                {
                    num = adjustedRect.size[i] / rect.size[i];
                    border[i] *= num;
                    border[i + 2] *= num;
                }

                num = border[i] + border[i + 2];

                if (adjustedRect.size[i] < num && (num != 0.0))
                {
                    num = adjustedRect.size[i] / num;
                    border[i] *= num;
                    border[i + 2] *= num;
                }
            }

            return border;
        }

        private static void AddQuad(VertexHelper vertexHelper, Vector3[] quadPositions, Color32 color, Vector3[] quadUVs)
        {
            int currentVertCount = vertexHelper.currentVertCount;

            for (int i = 0; i < 4; i++)
                vertexHelper.AddVert(quadPositions[i], color, quadUVs[i]);

            vertexHelper.AddTriangle(currentVertCount, currentVertCount + 1, currentVertCount + 2);
            vertexHelper.AddTriangle(currentVertCount + 2, currentVertCount + 3, currentVertCount);
        }

        private static void AddQuad(VertexHelper vertexHelper, Vector2 posMin, Vector2 posMax, Color32 color, Vector2 uvMin, Vector2 uvMax)
        {
            // Vertices go bottom-left, top-left, top-right, bottom-right. The two triangles 0-1-2
            // and 2-3-0 cover the quad using offsets from the vertex count taken before adding.
            int currentVertCount = vertexHelper.currentVertCount;

            vertexHelper.AddVert(new Vector3(posMin.x, posMin.y, 0.0f), color, new Vector2(uvMin.x, uvMin.y));
            vertexHelper.AddVert(new Vector3(posMin.x, posMax.y, 0.0f), color, new Vector2(uvMin.x, uvMax.y));
            vertexHelper.AddVert(new Vector3(posMax.x, posMax.y, 0.0f), color, new Vector2(uvMax.x, uvMax.y));
            vertexHelper.AddVert(new Vector3(posMax.x, posMin.y, 0.0f), color, new Vector2(uvMax.x, uvMin.y));

            vertexHelper.AddTriangle(currentVertCount, currentVertCount + 1, currentVertCount + 2);
            vertexHelper.AddTriangle(currentVertCount + 2, currentVertCount + 3, currentVertCount);
        }
    }
}
