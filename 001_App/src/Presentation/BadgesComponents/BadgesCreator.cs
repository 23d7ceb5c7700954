/*
 * Hands out badge views from a pool filled by instantiating the prefab and takes them back, so
 * views are reused across refreshes.
 */
using UnityEngine;

namespace App.Presentation.BadgesComponents
{
    public class BadgesCreator : MonoBehaviour
    {
        [SerializeField] 
        private BadgeView prefab;

        private SimplePool<BadgeView> pool;

        private void Awake()
        {
            pool = new SimplePool<BadgeView>(() => Instantiate(prefab), 20, null);
        }

        public BadgeView Pop()
        {
            return pool.Pop();
        }

        public void Push(BadgeView badge)
        {
            pool.Push(badge);
        }
    }
}
