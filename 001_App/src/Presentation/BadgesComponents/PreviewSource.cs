/*
 * Turns preview URIs into sprites through an injected texture loader and caches each sprite by its
 * URI.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UniRx.Async;

namespace App.Presentation.BadgesComponents
{
    public class PreviewSource
    {
        public PreviewSource(Func<Uri, CancellationToken, UniTask<Texture2D>> texture)
        {
            getTexture = texture;
        }

        protected Func<Uri, CancellationToken, UniTask<Texture2D>> getTexture { get; }

        private Sprite nullSprite = null;

        private readonly Dictionary<Uri, Sprite> cache = new Dictionary<Uri, Sprite>();

        public async UniTask<Sprite> GetPreview(Uri preview)
        {
            if (cache.ContainsKey(preview))
                return cache[preview];

            var texture = await getTexture(preview, CancellationToken.None);

            // The cache is checked again after the await because another call for the same URI may
            // have finished in the meantime; without this check, Dictionary.Add would throw on the
            // duplicate key.
            if (cache.ContainsKey(preview))
                return cache[preview];

            // A null texture yields a sprite over Unity's white texture. That sprite is not
            // cached, so the next request for the URI loads again.
            if (texture == null)
            {
                nullSprite = CreateSprite(Texture2D.whiteTexture);
                return nullSprite;
            }

            var sprite = CreateSprite(texture);

            cache.Add(preview, sprite);

            return sprite;
        }

        private Sprite CreateSprite(Texture2D tex)
        {
            // The sprite spans the whole texture, with its pivot at the centre.
            return Sprite.Create(tex, new Rect(Vector2.zero, new Vector2(tex.width, tex.height)), Vector2.one * .5f);
        }
    }
}
