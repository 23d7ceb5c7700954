using System.Collections.Generic;
using UnityEngine;

namespace App.Presentation
{
    /// <summary>
    /// Shows any number of panels as its children, in the order they are added; Replace shows only
    /// the given one.
    /// </summary>
    public class ListContainer : MonoBehaviour, IContainer<RectTransform>
    {
        private readonly List<RectTransform> shown = new List<RectTransform>();

        public void Add(RectTransform co)
        {
            co.SetParent(transform, false);
            co.SetAsLastSibling();
            co.gameObject.SetActive(true);
            shown.Remove(co);
            shown.Add(co);
        }

        public void Remove(RectTransform co)
        {
            co.gameObject.SetActive(false);
            shown.Remove(co);
        }

        public void Clear()
        {
            foreach (var co in shown) co.gameObject.SetActive(false);
            shown.Clear();
        }

        public void Replace(RectTransform co)
        {
            Clear();
            Add(co);
        }
    }
}
