/*
 * Tests the thread-mode Pool. Items queued before Start run once each, with no more than the
 * maximum number of threads at a time. An item that runs past max_WaitSec is aborted so that the
 * next item gets its slot. Abort ends running items and empties the queue.
 */
using System.Threading;
using Threading;
using Xunit;

namespace HostMonitor.Tests
{
    public class PoolTests
    {
        [Fact]
        public void Runs_each_queued_item_once_on_at_most_max_threads()
        {
            int ran = 0, running = 0, most = 0;
            Pool pool = new Pool(Type.Thread, 2);
            for (int i = 0; i < 5; i++)
            {
                pool.Queue.Enqueue(new ThreadItem(() =>
                {
                    int now = Interlocked.Increment(ref running);
                    // most is shared by all items, so the maximum is updated under a lock.
                    lock (pool) most = System.Math.Max(most, now);
                    Thread.Sleep(200);
                    Interlocked.Decrement(ref running);
                    Interlocked.Increment(ref ran);
                }));
            }

            pool.Start();
            Assert.True(Wait.Until(() => ran == 5));
            Thread.Sleep(300);
            pool.Abort();

            Assert.Equal(5, ran);
            // Five 200 ms items on two threads must reach exactly two at once, never three.
            Assert.Equal(2, most);
        }

        [Fact]
        public void An_item_past_max_WaitSec_is_aborted_and_its_slot_freed()
        {
            bool finished = false, next = false;
            Pool pool = new Pool(Type.Thread, 1) { max_WaitSec = 1 };
            pool.Queue.Enqueue(new ThreadItem(() => { Thread.Sleep(5000); finished = true; }));
            pool.Queue.Enqueue(new ThreadItem(() => next = true));

            pool.Start();
            // The first item sleeps 5000 ms, so next turning true within 4000 ms shows it was
            // aborted after about 1 s.
            Assert.True(Wait.Until(() => next, 4000));
            pool.Abort();

            Assert.False(finished);
        }

        [Fact]
        public void Abort_ends_the_running_items_and_empties_the_queue()
        {
            int started = 0;
            bool finished = false;
            Pool pool = new Pool(Type.Thread, 2);
            for (int i = 0; i < 3; i++)
            {
                pool.Queue.Enqueue(new ThreadItem(() => { Interlocked.Increment(ref started); Thread.Sleep(2000); finished = true; }));
            }

            pool.Start();
            Assert.True(Wait.Until(() => started == 2 && pool.ThreadsRunning == 2));
            pool.Abort();

            Assert.Equal(0, pool.ThreadsRunning);
            Assert.Empty(pool.Queue);
            // Waiting past the items' 2000 ms sleep shows that the aborted items never finish and
            // that the third item never started.
            Thread.Sleep(2500);
            Assert.False(finished);
            Assert.Equal(2, started);
        }
    }
}
