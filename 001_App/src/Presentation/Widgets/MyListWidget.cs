/*
 * Builds a list of item widgets from an array of item data and republishes any item's click as
 * OnItemClicked with that item's data. ProvideItems first clears the old widgets and their merged
 * click subscription. It then instantiates one prefab per entry under grid and subscribes to the
 * merged clicks. Clear also scrolls the content back to the top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Async;
using UnityEngine;

namespace App.Presentation.Widgets
{
    public class MyListWidget : MonoBehaviour
    {
        [SerializeField]
        public MyListItemWidget itemPrefab;

        public RectTransform grid;

        public IObservable<ItemData> OnItemClicked => _click;
        private readonly List<MyListItemWidget> widgets = new List<MyListItemWidget>();
        private readonly ReactiveCommand<ItemData> _click = new ReactiveCommand<ItemData>();

        public System.IDisposable Subscription;

        [SerializeField]
        private RectTransform Content;

        [ContextMenu("ResetScroll")]
        private void ResetScroll()
        {
            Content.anchoredPosition = new Vector2(Content.anchoredPosition.x, 0);
        }
        public void ProvideItems(ItemData[] data)
        {
            Clear();
            Debug.Log($"Providing {data.Length} {gameObject.name}");
            foreach (var itemData in data)
            {
                var inst = Instantiate(itemPrefab, grid.transform);
                inst.SetItemData(itemData);
                widgets.Add(inst);
            }

            // Merges every widget's click into one stream carrying that widget's ItemData as read
            // at click time.
            var output = widgets.Select(widget => widget.ObserveClick().Select(unit => widget.ItemData)).Merge();
            Subscription = output.Subscribe(i =>
            {
                _click.Execute(i);
            });
            grid.gameObject.SetActive(true);

        }
        public void Clear()
        {
            // Disposing first stops clicks from widgets that are about to be destroyed.
            Subscription?.Dispose();
            if (widgets == null) return;
            foreach (var widget in widgets)
            {
                Destroy(widget.gameObject);
            }

            widgets.Clear();
            ResetScroll();
        }
        public struct ItemData
        {
            public string title;
            /// <summary>
            /// Awaited by each item widget to build its sprite.
            /// </summary>
            public UniTask<Texture2D> preview;

            public int key;
        }
    }
}
