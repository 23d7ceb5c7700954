using Domain.Entities;
using UnityEngine;

namespace App.Presentation.BadgesComponents
{
    public static class TourBadgesBinder
    {
        /// <summary>
        /// What the binder applies to a pooled badge: title, preview sprite and the tour model.
        /// </summary>
        public struct TourBadgeBindPayload
        {
            /// <summary>
            /// Название тура
            /// </summary>
            public string Title;

            /// <summary>
            /// Спрайт с превью
            /// </summary>
            public Sprite Preview;

            /// <summary>
            /// Модель данных тура для работы с действиями, созданными вне
            /// локальности датаконтекста.
            /// </summary>
            public TourBadge Model;
        }

        public static void Bind(TourBadgeView badge, TourBadgeBindPayload data)
        {
            if (badge == null)
                // Датаконтекст не биндабле из-за прерванного OnDestroy-вызова.
                return;

            badge.Title = data.Title;
            badge.Preview = data.Preview;

            // Вручную внедряем данные о модельке.
            badge.GetComponent<TourBadgeExtraBehaviour>().BindTourBadge(data.Model);
        }

        /// <summary>
        /// Clears the view and the behaviour so the badge can go back to the pool.
        /// </summary>
        public static void Unbind(TourBadgeView badge)
        {
            badge.Title = string.Empty;
            badge.Preview = null;
            
            badge.GetComponent<TourBadgeExtraBehaviour>().Unbind();
        }
    }
}
