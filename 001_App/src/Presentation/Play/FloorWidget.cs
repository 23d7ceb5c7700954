/*
 * Empty component for floor widgets, with no fields or behavior of its own.
 */
using UnityEngine;

namespace App.Presentation.Play
{
	public class FloorWidget : MonoBehaviour
	{
	}
}
