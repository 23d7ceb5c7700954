/*
 * Exposes minimap clicks as an observable of 2D positions.
 */
using System;
using UnityEngine;

namespace App.Presentation.Minimap.Input
{
	public interface IMinimapInput
	{
		IObservable<Vector2> Click { get; }
	}
}
