/*
 * Moves a RectTransform's anchored position toward a target set from outside, by at most
 * moveTowardsMaxDelta units per frame. SetTargetAnchoredPosition starts the motion and
 * SetAnchoredPosition jumps and stops it. Update stops once the squared distance falls below 0.01.
 */
using UnityEngine;

namespace App.Presentation.ToastComponent
{
    public class SortableComponent : MonoBehaviour
    {
        private const float SqrMagnitudeTolerance = 0.01f;

        [SerializeField] private RectTransform self;
        /// <summary>
        /// The step is per frame, not per second: covering 100 units at 20 takes 5 frames whatever
        /// the frame rate.
        /// </summary>
        [SerializeField] private int moveTowardsMaxDelta = 20;

        private Vector2 targetAnchoredPosition;
        private bool dirtyFlag;

        /// <summary>
        /// Задать target — туда плавно налетит элемент
        /// </summary>
        public void SetTargetAnchoredPosition(Vector2 target)
        {
            targetAnchoredPosition = target;
            dirtyFlag = true;
        }

        /// <summary>
        /// А задать значение сразу
        /// </summary>
        public void SetAnchoredPosition(Vector2 value)
        {
            self.anchoredPosition = value;
            dirtyFlag = false;
        }

        public void Update()
        {
            if (!dirtyFlag) return;

            self.anchoredPosition = Vector2.MoveTowards(self.anchoredPosition, targetAnchoredPosition,
                moveTowardsMaxDelta);
            if ((self.anchoredPosition - targetAnchoredPosition).sqrMagnitude < SqrMagnitudeTolerance)
                dirtyFlag = false;
        }
    }
}
