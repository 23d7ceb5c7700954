/*
 * Reentry guard for tour moves: a single flag set by Begin and cleared by End. Each method throws
 * when called in the wrong state, so unbalanced calls fail instead of nesting, and callers check
 * IsInProgress before calling Begin.
 */
using System;
using UnityEngine;

namespace Core {
    public class Transaction {
        private bool isInProgress;

        public void Begin() {
            if (isInProgress) throw new Exception("Transaction has has already begun");
            isInProgress = true;
            
            Debug.Log("Transaction :: Begin");
        }

        public bool IsInProgress {
            get {
                return isInProgress;
            }
        }

        public void End() {
            if (!isInProgress) throw new Exception("Transaction is already ended");
            isInProgress = false;
            Debug.Log("Transaction :: End");
        }
    }
}
