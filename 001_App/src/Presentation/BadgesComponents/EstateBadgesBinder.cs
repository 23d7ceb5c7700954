/*
 * Copies an estate payload onto a badge and clears it on unbind, so a pooled badge carries nothing
 * to its next item.
 */
using Domain.Entities;
using UnityEngine;

namespace App.Presentation.BadgesComponents
{
    public static class EstateBadgesBinder
    {
        public struct EstateBadgeBindPayload
        {
            public string Title;
            public Sprite Preview;
            /// <summary>
            /// Not shown on the badge; it travels with the payload that badge clicks emit.
            /// </summary>
            public Estate Model;
        }

        public static void Bind(EstateBadgeView badge, EstateBadgeBindPayload data)
        {
            badge.Title = data.Title;
            badge.Preview = data.Preview;
        }

        public static void Unbind(EstateBadgeView badge)
        {
            badge.Title = string.Empty;
            badge.Preview = null;
        }
    }
}
