// Stand-in for SmartThreadPool (Amib.Threading), which no registry serves here: the members TaskService
// calls. Queued items really run, on at most MaxThreads threads at once; like a pool's work item, an
// item's exception ends that item only.
using System.Collections.Generic;
using System.Threading;

namespace Amib.Threading
{
    public delegate void Action<T1, T2>(T1 arg1, T2 arg2);

    public class SmartThreadPool
    {
        readonly Queue<System.Action> queue = new Queue<System.Action>();
        int threads;

        public int MaxThreads { get; set; } = 25;

        public void QueueWorkItem<T1, T2>(Action<T1, T2> callback, T1 arg1, T2 arg2)
        {
            lock (queue)
            {
                queue.Enqueue(() => callback(arg1, arg2));
                if (threads >= MaxThreads)
                {
                    return;
                }
                threads++;
            }
            new Thread(Work) { IsBackground = true }.Start();
        }

        void Work()
        {
            while (true)
            {
                System.Action item;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        threads--;
                        return;
                    }
                    item = queue.Dequeue();
                }
                try
                {
                    item();
                }
                catch
                {
                }
            }
        }
    }
}
