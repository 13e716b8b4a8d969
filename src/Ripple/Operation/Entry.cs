// Ripple.Operation: work run on a worker thread; its callbacks run from Queue.Update.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Ripple.Operation
{
    /// <summary>
    /// Subclasses put their work in Run. Start runs it once, on a thread-pool thread, and ignores
    /// later calls. Deliver is called from the updating thread and turns the worker's progress and
    /// finish flags into OnProgress and OnComplete calls on that thread.
    /// </summary>
    public abstract class Entry
    {
        public readonly List<Action<Entry>> OnComplete = new List<Action<Entry>>();
        public readonly List<Action<Entry, float>> OnProgress = new List<Action<Entry, float>>();

        /// <summary>
        /// These are volatile because the worker thread writes progress and finished while Deliver
        /// reads them on another thread.
        /// </summary>
        volatile bool started, finished, cancelled, delivered;
        volatile float progress = -1f;
        /// <summary>
        /// Only Deliver touches this. It starts at -1 like progress, so no OnProgress fires until
        /// Run first calls Progress, and the same value is never reported twice in a row.
        /// </summary>
        float reported = -1f;

        public bool live
        {
            get { return !cancelled && !delivered; }
        }

        protected bool IsCancelled
        {
            get { return cancelled; }
        }

        public virtual void Cancel()
        {
            cancelled = true;
        }

        protected abstract void Run();

        protected void Progress(float value)
        {
            progress = value;
        }

        internal void Start()
        {
            if (started) return;
            started = true;
            ThreadPool.QueueUserWorkItem(delegate
            {
                Run();
                finished = true;
            });
        }

        internal void Deliver()
        {
            float p = progress;
            if (live && p != reported)
            {
                reported = p;
                // Iterating a copy lets a callback add or remove handlers without breaking the
                // loop.
                foreach (Action<Entry, float> action in OnProgress.ToArray())
                {
                    action(this, p);
                }
            }
            // live is checked again because a progress callback may have cancelled. delivered is
            // set before the callbacks run, so OnComplete fires at most once.
            if (live && finished)
            {
                delivered = true;
                foreach (Action<Entry> action in OnComplete.ToArray())
                {
                    action(this);
                }
            }
        }
    }
}
