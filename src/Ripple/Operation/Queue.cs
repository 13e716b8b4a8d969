// Ripple.Operation: starts entries and runs their callbacks on the thread that calls Update.
using System.Collections.Generic;

namespace Ripple.Operation
{
    /// <summary>
    /// Add may be called from any thread, and every list is guarded by sync. Update both starts
    /// entries and delivers their callbacks.
    /// </summary>
    public class Queue
    {
        readonly object sync = new object();
        readonly List<Entry> immediate = new List<Entry>();
        readonly List<Entry> serial = new List<Entry>();
        readonly List<Entry> running = new List<Entry>();
        /// <summary>
        /// This is the serial entry now started. Example: with A then B added serially, B starts in
        /// the Update after the one whose Deliver fires A's OnComplete, because dead entries are
        /// removed before delivery.
        /// </summary>
        Entry current;

        // immediate: starts at the next Update; else waits, one at a time, in the order added.
        public void Add(Entry entry, bool immediate)
        {
            lock (sync)
            {
                (immediate ? this.immediate : serial).Add(entry);
            }
        }

        public void Update()
        {
            Entry[] list;
            lock (sync)
            {
                running.RemoveAll(e => !e.live);
                serial.RemoveAll(e => !e.live);
                if (current != null && !current.live) current = null;
                foreach (Entry e in immediate)
                {
                    Begin(e);
                }
                immediate.Clear();
                if (current == null && serial.Count > 0)
                {
                    current = serial[0];
                    serial.RemoveAt(0);
                    Begin(current);
                }
                // Callbacks run outside the lock and over a copy, so a callback may call Add or
                // Clear, and Add calls from other threads are not held up meanwhile.
                list = running.ToArray();
            }
            foreach (Entry e in list)
            {
                e.Deliver();
            }
        }

        public void Clear()
        {
            lock (sync)
            {
                // Entries are cancelled, not just dropped, so a running Request also aborts its
                // web call.
                foreach (Entry e in immediate) e.Cancel();
                foreach (Entry e in serial) e.Cancel();
                foreach (Entry e in running) e.Cancel();
                immediate.Clear();
                serial.Clear();
                running.Clear();
                current = null;
            }
        }

        void Begin(Entry e)
        {
            // An entry cancelled before its turn is discarded here and never started.
            if (!e.live) return;
            e.Start();
            running.Add(e);
        }
    }
}
