/*
 * Recycles Unity components. Push hides an instance and parks it under the stash transform. Pop
 * reuses a parked instance, or calls the creator when none is left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace App.Presentation.BadgesComponents
{
    public class SimplePool<T> where T : Component
    {
        private Stack<T> inactive;
        private Func<T> creator;
        private Transform stash;

        public SimplePool(Func<T> creator, int capacity, Transform poolStash = null)
        {
            this.creator = creator;
            inactive = new Stack<T>(capacity);
            stash = poolStash;
        }

        public T Pop()
        {
            T res;
            if (inactive.Count == 0)
            {
                res = creator();
            }
            else
            {
                res = inactive.Pop();
                // A pooled object destroyed since its Push compares equal to null, so it is
                // dropped and the next one is tried recursively.
                if (res == null) return Pop();
            }


            res.gameObject.SetActive(true);
            return res;
        }

        public void Push(T o)
        { 
            if (o == null)
            {
                return;
            }
            // With no stash given, the object is moved to the scene root.
            o.transform.SetParent(stash, false);
            o.gameObject.SetActive(false);
            inactive.Push(o);
        }
    }
}
