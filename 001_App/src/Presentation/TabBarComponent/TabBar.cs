/*
 * Builds one tab per entry of the delegate's TabsData and selects the tab whose index equals the
 * delegate's CurrentTab. Assigning Delegate tears down the existing tabs and their subscriptions
 * and, when the new delegate isn't null, rebuilds them. Each tab watches CurrentTab to select or
 * unselect itself, and a click writes its index back to CurrentTab, so selection flows through
 * that one reactive value.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace App.Presentation.TabBarComponent
{
    /// <summary>
    /// Таббар 
    /// </summary>
    public class TabBar : MonoBehaviour
    {
        /// <summary>
        /// Tabs built by Create; they are destroyed and cleared together with their subscriptions.
        /// </summary>
        private readonly Boo.Lang.List<TabBase> tabs = new Boo.Lang.List<TabBase>();
        private readonly CompositeDisposable tabClickDisposable = new CompositeDisposable();

        private ITabBarDelegate _delegate;
        
        /// <summary>
        /// Делегат таббара
        /// </summary>
        public ITabBarDelegate Delegate
        {
            get => _delegate;
            set
            {
                _delegate = value;
                OnDelegateChanged();
            }
        }

        private void OnDelegateChanged()
        {
            if (_delegate == null)
            {
                Destroy();
                return;
            }

            // Old tabs go before new ones are made, so assigning the same delegate again doesn't
            // duplicate tabs.
            Destroy();
            Create();
        }

        private void OnDestroy()
        {
            tabClickDisposable.Clear();
        }

        private void Destroy()
        {
            foreach (var tab in tabs)
                Object.Destroy(tab.gameObject);

            tabs.Clear();

            tabClickDisposable.Clear();
        }

        private void Create()
        {
            for (var index = 0; index < Delegate.TabsData.Count; index++)
            {
                // создаём таб
                var tab = Delegate.MakeTab(index, Delegate.TabsData[index]);

                // назначаем родителя
                tab.transform.SetParent(transform, false);

                // назначаем слой
                tab.gameObject.layer = transform.gameObject.layer;

                // The for-loop variable is shared across iterations, so without this copy every
                // closure below would see the final index.
                var key = index;

                // подписка на текущую вкладку
                Delegate.CurrentTab.Subscribe(tabKey =>
                {
                    // селект если совпадают индексы (ключи)
                    if (tabKey == key)
                        tab.Select();
                    else
                        tab.UnSelect();
                }).AddTo(tabClickDisposable);

                // подписка на клик по вкладке
                tab.Click.Subscribe(unit =>
                {
                    // переключем вкладку
                    Delegate.CurrentTab.Value = key;
                }).AddTo(tabClickDisposable);

                // добавляем в обший лист
                tabs.Add(tab);
            }
        }
    }
}
