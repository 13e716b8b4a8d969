// Ripple.Operation: actions posted from any thread, run on the thread that steps the timer.
using System;
using System.Collections.Generic;

namespace Ripple.Operation
{
    /// <summary>
    /// Fire may be called on any thread. Step advances the clock and runs due actions on the
    /// stepping thread.
    /// </summary>
    public class Timer
    {
        readonly object sync = new object();
        readonly List<KeyValuePair<double, Action>> actions = new List<KeyValuePair<double, Action>>();
        /// <summary>
        /// This is the sum of all Step deltas, so delays count stepped time, not wall time.
        /// </summary>
        double time;

        public void Fire(float delay, Action action)
        {
            lock (sync)
            {
                double due = time + delay;
                // Walking back from the end keeps the list sorted by due time, and equal due times
                // keep Fire order. Example: at time 2, Fire(0.5, a) then Fire(0.5, b) both get
                // 2.5, and b runs after a.
                int i = actions.Count;
                while (i > 0 && actions[i - 1].Key > due) i--;
                actions.Insert(i, new KeyValuePair<double, Action>(due, action));
            }
        }

        public void Step(float deltaTime)
        {
            List<Action> ready = new List<Action>();
            lock (sync)
            {
                time += deltaTime;
                while (actions.Count > 0 && actions[0].Key <= time)
                {
                    ready.Add(actions[0].Value);
                    actions.RemoveAt(0);
                }
            }
            // Actions run after the lock is released, so one may call Fire. Anything it schedules
            // runs at a later Step, even with zero delay.
            foreach (Action action in ready)
            {
                action();
            }
        }
    }
}
