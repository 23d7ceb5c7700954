/*
 * Maps screen clicks on the minimap to normalized minimap coordinates. Click assumes the image
 * sits against the right edge of the screen, and it uses the screen width and image size rather
 * than a camera.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

namespace App.Presentation.Minimap.Input
{
    public class ScreenInput : MonoBehaviour, IMinimapInput
    {
	    [SerializeField, Tooltip("Триггер на миникарте")]
	    private ObservablePointerClickTrigger trigger;
	    [SerializeField] private RectTransform minimapImageTransform;
	    [SerializeField, Tooltip("Камера, которая отрисовывает канвас, на котором висит миникарта и SpaceInput")]
	    private Camera screenCamera;

	    /// <summary>
	    /// Each access builds a new observable over the trigger, so each subscriber gets its own
	    /// mapping.
	    /// </summary>
	    public IObservable<Vector2> Click =>
			trigger.OnPointerClickAsObservable().Select(data => 
			    GetLocalNormalPositionAtRightEdge(data.position, minimapImageTransform))
		    ;

	    /// <summary>
	    /// Converts through the given camera. Dividing by the size and adding the pivot gives 0 to
	    /// 1 across the rect.
	    /// </summary>
	    static Vector2 GetLocalNormalPosition(Vector2 screenPosition, RectTransform rect, Camera eventCam)
	    {
		    var factor = rect.sizeDelta;
		    RectTransformUtility.ScreenPointToLocalPointInRectangle(
			    rect, 
			    screenPosition, 
			    eventCam, 
			    out var localPosition 
			    );
		    return localPosition / factor + rect.pivot;
	    }

	    /// <summary>
	    /// Example: with screen width 1920, a 400x300 image with pivot (0,0) and a click at (1720,
	    /// 150), x is 200, which gives (0.5, 0.5).
	    /// </summary>
	    static Vector2 GetLocalNormalPositionAtRightEdge(Vector2 screenPosition, RectTransform rect)
	    {
		    var factor = rect.sizeDelta;
		    var screenWidth = Screen.width;

		    var x = screenPosition.x - (screenWidth - factor.x);
		    var y = screenPosition.y;

		    return new Vector2(x, y) / factor + rect.pivot;
	    }
    }
}
