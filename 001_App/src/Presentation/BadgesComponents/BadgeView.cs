/*
 * Base for pooled badges, exposing pointer presses as observables.
 */
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace App.Presentation.BadgesComponents
{
    public abstract class BadgeView : ObservablePointerDownTrigger
    {
    }
}
