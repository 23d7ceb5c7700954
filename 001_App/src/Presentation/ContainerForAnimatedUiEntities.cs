using System;
using UnityEngine;

namespace App.Presentation
{
    public class ContainerForAnimatedUiEntities : MonoBehaviour, IContainer<IAnimatedUiEntity>
    {
        private IAnimatedUiEntity previous;
        private IAnimatedUiEntity current;
        private Action showNext;

        /// <summary>
        /// The next entity shows only after the previous one has finished hiding, so two entities
        /// never show at once.
        /// </summary>
        public void Replace(IAnimatedUiEntity co)
        {
            previous = current;

            if (previous != null)
            {
                // The handler is added before Hide is called, so an entity that finishes hiding at
                // once still triggers it; one from a Replace still waiting for that hide is dropped.
                previous.OnEndHide -= showNext;
                showNext = ShowReplacement;
                previous.OnEndHide += ShowReplacement;
                previous.Hide();
            }
            else
            {
                ShowReplacement();
            }

            // ReSharper disable once InconsistentNaming
            void ShowReplacement()
            {
                current = co;
                // The null check lets Clear hide the current entity without showing anything.
                current?.Show();

                if (previous != null)
                {
                    // Removes the handler so a later hide of the same entity does not show this
                    // one again.
                    previous.OnEndHide -= ShowReplacement;
                }
            }
        }

        public void Add(IAnimatedUiEntity co)
        {
            throw new NotSupportedException();
        }

        public void Remove(IAnimatedUiEntity co)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            Replace(null);
        }
    }
}
