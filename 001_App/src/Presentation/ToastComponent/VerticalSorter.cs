using System.Collections.Generic;
using UnityEngine;

namespace App.Presentation.ToastComponent
{
    public class VerticalSorter : MonoBehaviour
    {
        private const int ItemsListCapacity = 32;

        /// <summary>
        /// Коллекция выстроена от самого нижнего до самого верхнего
        /// </summary>
        private readonly List<SortableComponent> items = new List<SortableComponent>(ItemsListCapacity);

        /// <summary>
        /// Расстояние между элементами
        /// </summary>
        [SerializeField]
        [Tooltip("Расстояние между элементами")]
        private float Spacing;
        [SerializeField]
        private float itemHeight;

        /// <summary>
        /// Добавить View в конец
        /// </summary>
        public void Add(SortableComponent view)
        {
            items.Add(view);
            view.SetAnchoredPosition(Vector2.zero);
            Refresh();
        }

        /// <summary>
        /// Удалить View
        /// </summary>
        public void Remove(SortableComponent view)
        {
            items.Remove(view);
            Refresh();
        }

        /// <summary>
        /// Пересчитать и задать позиции для всех Views. Лучше не вызывать руками лишний раз
        /// </summary>
        public void Refresh()
        {
            for (var i = 0; i < items.Count; i++)
            {
                // Example: with three items, height 50 and spacing 10, items 0, 1 and 2 get y
                // values of 120, 60 and 0.
                var reverseIndex = items.Count - 1 - i;
                items[i].SetTargetAnchoredPosition(
                    Vector2.up * reverseIndex * (itemHeight + Spacing)
                );
            }
        }
    }
}
