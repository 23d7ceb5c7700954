/*
 * Shows an array of items as badge views, six to a page, and serves as the page view's data
 * source. Refresh unbinds the current badges and returns them to the creator that made them. It
 * then clears the page lists, has the page view rebuild, and parents a fresh badge for each item
 * into the page for its index. Pages come from a pool through MakePage and go back to it through
 * Free. A left-button press on a badge emits that item through badgeClick.
 */
using System;
using System.Collections.Generic;
using Domain.Entities;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace App.Presentation.BadgesComponents
{
    public class BadgesController : UIBehaviour, PageView.IPageViewDataSource
    {
        [SerializeField]
        [Tooltip("Ссылка на управляемый PageView")]
        private PageView.PageViewExtended pageView;

        [SerializeField] 
        private Transform poolStash;

        [SerializeField]
        private RectTransform pagePrefab;
        
        private DataRefresher dataRefresher;
        
        private Action<BadgeView> unbindFunc;
        private BadgesCreator badgesCreator;

        public List<RectTransform> pages = new List<RectTransform>();
        public SimplePool<RectTransform> pool;
        /// <summary>
        /// Badges bound by the last Refresh, in item order; each is unbound and pushed back at the
        /// start of the next one.
        /// </summary>
        public List<BadgeView> badges = new List<BadgeView>();

        public void Refresh<T>(
            BadgesCreator creator, 
            T[] data, 
            Action<T, BadgeView> bind, 
            Action<BadgeView> unbind)
        {
            // On the first call the list is empty, so the still-null unbind delegate and creator
            // are never used.
            foreach (var badge in badges)
            {
                unbindFunc(badge);
                
                // Pushed back before the creator field is replaced, so each badge returns to the
                // pool it came from.
                badgesCreator.Push(badge);
            }
            
            this.badgesCreator = creator;
            unbindFunc = unbind;
            
            badges.Clear();
            pages.Clear();
            pageView.Clear();
            
            // Six badges per page: 13 items give ceil(2.17) = 3 pages, and 0 items give 0.
            PagesCount = Mathf.CeilToInt(data.Length / 6f);
            
            // Если нет элементов, то отобразить нечего: the page view still frees the old pages
            // and reports that none are left.
            if (PagesCount < 1)
            {
                pageView.Refresh();
                return;
            }
                
            pages.Capacity = PagesCount;
            pageView.Refresh();
            
            AddBadges(badgesCreator, data, bind);
        }
        
        public int PagesCount { get; private set; }

        public RectTransform MakePage(int index)
        {
            var rect = pool.Pop();
            
            rect.name = $"Page {index}";
            
            pages.Add(rect);
            
            return rect;
        }

        public void Free(RectTransform page)
        {
            pool.Push(page);
        }

        private void Awake()
        {
            pageView.dataSource = this;

            pool = new SimplePool<RectTransform>(
                () => Instantiate(pagePrefab),
                5, 
                poolStash
            );
        }

        
        
        private Transform GetParentForItem(int index)
        {
            // Integer division picks the page: item 13 goes to page 2, so that page must already
            // be in pages.
            var page = index / 6;

            return pages[page].transform;
        }

        private CompositeDisposable badgesSubs = new CompositeDisposable();
        
        public ReactiveCommand<object> badgeClick = new ReactiveCommand<object>();
        
        private void AddBadges<T>(BadgesCreator badgesCreator, T[] data, Action<T, BadgeView> bind)
        {
            // Clearing disposes the click subscriptions of the badges just pooled, so reused views
            // stop emitting their old items.
            badgesSubs.Clear();
            
            for (int i = 0; i < data.Length; i++)
            {
                var badge = badgesCreator.Pop();
                badges.Add(badge);

                badge.transform.SetParent(GetParentForItem(i), false);
                
                // The loop's i is one variable shared by every lambda; this per-iteration copy
                // keeps each click on its own item.
                var capturedKey = i;
                
                badge
                    .OnPointerDownAsObservable()
                    .Where(d => d.button == PointerEventData.InputButton.Left)
                    .Subscribe(key =>
                    {
                        badgeClick.Execute(data[capturedKey]);
                    })
                    .AddTo(badgesSubs);
                
                bind(data[i], badge);
            }
        }
    }
}
