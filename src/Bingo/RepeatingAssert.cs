using UnityEngine;
using System;
using System.Collections.Generic;

namespace Bingo
{
    /// <summary>
    /// Polls conditions from the owner's Update. Each assertion fires its OnComplete callback once,
    /// on the first check that finds its condition true, and is then dropped; re-arm it with a new
    /// AssertUntil to wait again.
    /// </summary>
    public class RepeatingAssert
    {
        public class AssertInfo
        {
            internal Func<bool> condition;
            internal Action onComplete;

            internal AssertInfo(Func<bool> condition)
            {
                this.condition = condition;
            }

            /// <summary>
            /// Sets the callback run when the condition turns true.
            /// </summary>
            public AssertInfo OnComplete(Action callback)
            {
                onComplete = callback;
                return this;
            }
        }

        /// <summary>
        /// Conditions are checked on every interval-th call of Update, starting with the first call.
        /// </summary>
        private int interval;
        private int updateCount;
        private List<AssertInfo> pending = new List<AssertInfo>();

        public RepeatingAssert(int interval)
        {
            this.interval = Mathf.Max(1, interval);
        }

        public AssertInfo AssertUntil(Func<bool> condition)
        {
            AssertInfo info = new AssertInfo(condition);
            pending.Add(info);
            return info;
        }

        public void Update()
        {
            bool check = updateCount % interval == 0;
            updateCount++;
            if (!check || pending.Count == 0)
            {
                return;
            }

            // A callback may re-arm with AssertUntil; the new assertion waits for the next check.
            AssertInfo[] current = pending.ToArray();
            for (int i = 0; i < current.Length; i++)
            {
                AssertInfo info = current[i];
                if (info.condition())
                {
                    pending.Remove(info);
                    if (info.onComplete != null)
                    {
                        info.onComplete();
                    }
                }
            }
        }
    }
}
