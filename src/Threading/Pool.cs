/*
 * Runs queued ThreadItem delegates on dedicated threads, with at most max_Threads running at once.
 * Callers enqueue items on Queue, and Start launches _RunLoop. Each pass of _RunLoop first calls
 * _CheckLoop to drop finished threads and abort those running longer than max_WaitSec. It then
 * dequeues items and starts a Thread for each while ThreadsRunning is below the cap. Abort stops
 * the loop, aborts every tracked thread and clears the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Threading
{
    public class ThreadItem
    {
        public object _argument;
        /// <summary>
        /// Body run on a new thread; startTime is set when it starts and drives the timeout in
        /// _CheckLoop.
        /// </summary>
        public ThreadStart _delegate;
        public DateTime startTime;
        public bool Running;

        public ThreadItem(ThreadStart _del)
        {
            _delegate = _del;
        }
    }

    /// <summary>
    /// Creates a thread pool where the number of threads can be set, and additional worker threads queue up for an available thread.
    /// </summary>
    public class Pool
    {
        private Thread check;
        private Thread run;
        private bool exit = false;

        public Queue<ThreadItem> Queue = new Queue<ThreadItem>();

        /// <summary>
        /// Gets the number of running threads.
        /// </summary>
        public int ThreadsRunning = 0;

        /// <summary>
        /// time in seconds until thread should be killed
        /// </summary>
        public int max_WaitSec = 10;

        /// <summary>
        /// Cap on ThreadsRunning, checked by _RunLoop before each dequeue.
        /// </summary>
        private int max_Threads = 10;
        private Type type;

        List<KeyValuePair<ThreadItem, Thread>> threads = new List<KeyValuePair<ThreadItem, Thread>>();

        /// <summary>
        /// Initializes a new instance of the Pool class.
        /// </summary>
        /// <param name="max_T">The maximum number of threads currently being used.</param>
        /// <param name="t">The thread type to use.</param>
        public Pool(Type t, int max_T)
        {
            max_Threads = max_T;
            type = t;
        }
        /// <summary>
        /// Starts the Pool thread manager.
        /// </summary>
        public void Start()
        {
            run = new Thread(_RunLoop);
            run.Start();
            check = new Thread(_CheckLoop);
        }

        /// <summary>
        /// Abort all pools and processses
        /// </summary>
        public void Abort()
        {
            exit = true;
            check.Abort();
            run.Abort();

            if (type == Type.Thread)
            {
                // Iterates a copy so entries can be removed from threads inside the loop; each
                // removal decrements ThreadsRunning under the lock.
                foreach (var pair in threads.ToList())
                {
                    if (!object.ReferenceEquals(pair, null))
                    {
                        pair.Value.Abort();
                        lock (this)
                        {
                            threads.Remove(pair);
                            ThreadsRunning--;
                        }
                    }
                }
            }

            Queue.Clear();
        }

        private void RunThread( ThreadItem Item )
        {
            if (type == Type.Thread)
            {
                Thread th = new Thread(Item._delegate);
                
                // Add to starttime and threadpool
                Item.startTime = DateTime.Now;
                threads.Add(new KeyValuePair<ThreadItem,Thread>(Item, th ));
                th.Start();
                // The count rises only here, under the same lock that _CheckLoop and Abort take to
                // lower it.
                lock(this) ThreadsRunning++;
                Console.WriteLine("New Thread started: " + ThreadsRunning);
            }
        }


        private void _RunLoop()
        {
            while (!exit)
            {
                if (this.Queue.Count == 0)
                {
                    Thread.Sleep(50);
                }
                else
                {
                    // Removing finished and timed-out threads first frees their slots, since
                    // ThreadsRunning drops only there or in Abort.
                    _CheckLoop();
                    // Runs once per item counted at the start; each turn either starts one item
                    // when below max_Threads or sleeps 50 ms. Example: with 3 queued, max 10 and 9
                    // running, the first turn starts one and the other two sleep. The outer loop
                    // then calls _CheckLoop again.
                    for (int i = Queue.Count - 1; i >= 0; i--)
                    {
                        if (ThreadsRunning < max_Threads)
                        {
                            Console.WriteLine("Found free thread!");
                            var Item = this.Queue.Dequeue();
                            RunThread(Item);
                        }
                        else
                        {

                            Thread.Sleep(50);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes finished and timed-out threads.
        /// </summary>
        private void _CheckLoop()
        {
            if (threads.Count == 0)
            {
                Thread.Sleep(50);
                return;
            }

            // Walks backwards so that RemoveAt(i) does not shift entries not yet visited.
            for (int i = threads.Count-1; i >= 0; i--)
            {

                var thread = threads[i];
                var item = thread.Key;
                var th = thread.Value;

                if (!object.ReferenceEquals(th, null)){
                    // Finished threads are dropped and their slots returned.
                    if (th.ThreadState == ThreadState.Stopped || th.ThreadState == ThreadState.Aborted){

                          th.Abort();
                          lock (this)
                          {
                                threads.RemoveAt(i);
                                ThreadsRunning--;
                          }
                          Console.WriteLine("Thread stoped: " + ThreadsRunning);
                          continue;
                    }
                }

                // Time since startTime is compared in milliseconds. With max_WaitSec 10 the limit
                // is 10000, so a thread started 12 s ago is aborted and removed.
                if ( DateTime.Now.Subtract( item.startTime ).TotalMilliseconds >= (max_WaitSec * 1000 ))
                {
                    th.Abort();                 
                    
                    lock(this)
                    {
                        threads.RemoveAt(i);
                        ThreadsRunning--;
                    }

                    Console.WriteLine("Thread timeout: " + ThreadsRunning);
                }

            }
        }
    }

    public enum Status
    {
        Stoped = 0,
        Running = 1,
        Completed = 2,
    }

    public enum Type
    {
        Thread = 0,
        BackgroundWorker = 1,
    }
}
