/*
 * Supplies tab data, builds a tab for each index and its data, and holds the selected tab index as
 * a reactive property.
 */
using System.Collections.Generic;
using UniRx;

namespace App.Presentation.TabBarComponent
{
    public interface ITabBarDelegate
    {
        IList<TabDataBase> TabsData { get; }
        TabBase MakeTab(int index, TabDataBase data);

        ReactiveProperty<int> CurrentTab { get; }
    }
}
