/*
 * Base content component that exposes the RectTransform of its linked modal frame.
 */
using UnityEngine;

namespace App.Presentation.ModalComponent
{
	public class ModalContent : MonoBehaviour
	{
		[SerializeField] protected Modal modal;
		public RectTransform ModalTransform => (RectTransform)modal.transform;
		
	}
}
