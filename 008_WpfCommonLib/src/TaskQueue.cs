/*
 * Runs queued ThreadStart delegates on a fixed set of worker threads that start in the
 * constructor. AddTask enqueues under a lock and sets a manual-reset event. Each worker wakes,
 * resets the event and drains the queue, running tasks outside the lock. Stop interrupts and joins
 * every worker, and Dispose calls Stop before disposing the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace WpfCommonLib
{
    public class TaskQueue : IDisposable
    {
        private readonly List<Thread>       _threads;
        private readonly Queue<ThreadStart> _taskQueue = new Queue<ThreadStart>();
        private readonly ManualResetEvent   _notifyEvent = new ManualResetEvent(false);
        private readonly object             _lockObject = new object();

        public TaskQueue(int threadCount)
        {
            // A count of zero or less falls back to three workers; the threads are foreground
            // threads, so they keep the process alive until Stop.
            _threads = Enumerable.Range(0, threadCount > 0 ? threadCount : 3).Select(_ => new Thread(ThreadRunning)).ToList();
            _threads.ForEach(t => t.Start());
        }
        ~TaskQueue()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            this.Stop();
            _notifyEvent.Dispose();
        }
        public void Stop()
        {
            if(_threads == null) return;
            // Interrupt wakes a worker blocked in WaitOne, while a worker running a task is
            // interrupted when it next blocks; Join then waits for each thread to exit.
            _threads.ForEach(t => t.Interrupt());
            _threads.ForEach(t => t.Join());
        }
        public void AddTask(ThreadStart inTask)
        {
            lock(_lockObject) 
            {
                _taskQueue.Enqueue(inTask);
            }
            _notifyEvent.Set();
        }
        public int Count
        {
            get
            {
                lock (_lockObject) 
                {
                    return _taskQueue.Count;
                }
            }
        }
        private void ThreadRunning()
        {
            try 
            {
                while (true) 
                {
                    _notifyEvent.WaitOne();
                    // Resetting before draining means a Set from an AddTask that arrives after the
                    // drain finds the queue empty stays signalled, so that task is picked up on
                    // the next wait.
                    _notifyEvent.Reset();
                    for (;;) 
                    {
                        ThreadStart t;
                        lock (_lockObject) 
                        {
                            if (_taskQueue.Any()) {
                                t = _taskQueue.Dequeue();
                            } else {
                                break;
                            }
                        }
                        // Run outside the lock so other workers can dequeue meanwhile. Any
                        // exception other than an interrupt is caught and dropped here, so this
                        // worker goes on with the next task.
                        try { t(); }
                        catch (ThreadInterruptedException) { throw; }
                        catch (Exception) { }
                    }
                }
            }
            catch (ThreadInterruptedException) { }    
        }
    }
}
