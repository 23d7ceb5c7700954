/*
 * Sends the same state change to every assigned CamBox at once and completes when all of them have
 * finished. IsCubemapReady is true only when every box has loaded its faces, and it is also true
 * for an empty array.
 */
using System.Linq;
using UniRx.Async;
using UnityEngine;

namespace App.Violation
{
    public class CamBoxController : MonoBehaviour
    {
        [SerializeField] private CamBox[] camboxes;

        public bool IsCubemapReady => camboxes.All(box => box.IsCubemapReady);
        
        [ContextMenu("ToBlack")]
        public UniTask ToBlack()
        {
            return UniTask.WhenAll(camboxes.Select(box =>box.To(CamBox.BoxState.Black)));
        }

        [ContextMenu("ToCubemap")]
        public UniTask ToCubemap()
        {
            return UniTask.WhenAll(camboxes.Select(box => box.To(CamBox.BoxState.Cubemap)));
        }

        [ContextMenu("ToClear")]
        public UniTask ToClear()
        {
            return UniTask.WhenAll(camboxes.Select(box => box.To(CamBox.BoxState.Clear)));
        }
    }
}
