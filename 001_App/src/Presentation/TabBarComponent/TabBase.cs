using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace App.Presentation.TabBarComponent
{
    /// <summary>
    /// Настоящая ТАБа
    /// </summary>
    public abstract class TabBase : MonoBehaviour
    {
        [SerializeField]
        private Button button;

        /// <summary>
        /// В данный момент объект выбран
        /// </summary>
        public abstract void Select();

        /// <summary>
        /// В данный момент объект НЕ выбран
        /// </summary>
        public abstract void UnSelect();

        /// <summary>
        /// Обсёрвер на события клика по табе
        /// </summary>
        public IObservable<Unit> Click => button.OnClickAsObservable();
    }
}
