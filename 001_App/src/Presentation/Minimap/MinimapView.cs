/*
 * Sizes a layout element to a minimap texture and shows the texture in a RawImage. A null texture
 * collapses the element to zero size.
 */
using UnityEngine;
using UnityEngine.UI;

namespace App.Presentation.Minimap
{
	[RequireComponent(typeof(LayoutElement))]
	public class MinimapView : MonoBehaviour
	{
		[SerializeField] private RawImage image;

		private LayoutElement layoutElement;

		private LayoutElement LayoutElement
		{
			get
			{
				if (layoutElement == null)
				{
					layoutElement = GetComponent<LayoutElement>();
				}

				return layoutElement;
			}
		}

		public Vector2 Size => new Vector2(LayoutElement.preferredWidth, LayoutElement.preferredHeight);

		public void SetTexture(Texture2D tex)
		{
			if (tex == null)
			{
				LayoutElement.preferredWidth = 0;
				LayoutElement.preferredHeight = 0;
				image.texture = null;
				return;
			}

			// Narrow textures are widened to minWidth, and their height is scaled to keep the
			// aspect ratio. For example, a 100x50 texture with minWidth 300 becomes 300x150.
			if (tex.width < LayoutElement.minWidth)
			{
				LayoutElement.preferredWidth = LayoutElement.minWidth;
				var scale = LayoutElement.minWidth / tex.width;
				LayoutElement.preferredHeight = tex.height * scale;
			}
			else
			{
				LayoutElement.preferredWidth = tex.width;
				LayoutElement.preferredHeight = tex.height;
			}

			image.texture = tex;
		}
	}
}
