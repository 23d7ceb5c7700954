/*
 * Contract for UI elements that show and hide, raising events at the start and end of each
 * transition.
 */
using System;

namespace App.Presentation
{
	public interface IAnimatedUiEntity
	{
		event Action OnBeginShow;
		event Action OnEndShow;
		event Action OnBeginHide;
		event Action OnEndHide;
		void Show();
		void Hide();
	}
}
