/*
 * Pins the GarviVo queue's contract: first-in first-out order, and a Length that tracks the items
 * held. DeQueue on an empty queue returns default(T) instead of throwing, and InitQueue empties
 * the queue for reuse. No item is lost when several threads enqueue at once.
 */
using System.Threading.Tasks;
using GarviVo.Converter.ConvertTools;
using Xunit;

namespace GarviVo.Tests
{
    public class QueueTests
    {
        [Fact]
        public void ItemsComeOutInTheOrderTheyWentIn()
        {
            Queue<string> queue = new Queue<string>();
            queue.EnQueue("a");
            queue.EnQueue("b");
            queue.EnQueue("c");

            Assert.Equal(3, queue.Length);
            Assert.Equal("a", queue.DeQueue());
            Assert.Equal("b", queue.DeQueue());
            Assert.Equal("c", queue.DeQueue());
            Assert.Equal(0, queue.Length);
        }

        [Fact]
        public void EmptyQueueGivesDefaultAndRefillsAfterDraining()
        {
            Queue<int> queue = new Queue<int>();
            // An empty queue yields 0 here and null for strings, which can't be told apart from a
            // stored default, so callers check Length first, as Program does.
            Assert.Equal(0, queue.DeQueue());

            queue.EnQueue(1);
            Assert.Equal(1, queue.DeQueue());
            Assert.Equal(0, queue.DeQueue());
            Assert.Equal(0, queue.Length);

            queue.EnQueue(2);
            queue.EnQueue(3);
            Assert.Equal(2, queue.DeQueue());
            Assert.Equal(3, queue.DeQueue());
        }

        [Fact]
        public void InitQueueDropsEverything()
        {
            Queue<string> queue = new Queue<string>();
            queue.EnQueue("a");
            queue.EnQueue("b");

            queue.InitQueue();

            Assert.Equal(0, queue.Length);
            Assert.Null(queue.DeQueue());
            queue.EnQueue("c");
            Assert.Equal("c", queue.DeQueue());
        }

        [Fact]
        public void ItemsFromSeveralThreadsAllComeOut()
        {
            Queue<int> queue = new Queue<int>();
            // Four workers add 1000 values each, computed as t * 1000 + i + 1. Thread 2's first
            // value is 2001, and all 4000 values are distinct.
            Parallel.For(0, 4, t =>
            {
                for (int i = 0; i < 1000; i++)
                    queue.EnQueue(t * 1000 + i + 1);
            });

            Assert.Equal(4000, queue.Length);
            // HashSet is spelled out in full because only the GarviVo Queue is imported in this
            // file.
            System.Collections.Generic.HashSet<int> seen = new System.Collections.Generic.HashSet<int>();
            for (int i = 0; i < 4000; i++)
                seen.Add(queue.DeQueue());
            // Getting 4000 distinct values back shows that concurrent EnQueue calls dropped or
            // repeated none.
            Assert.Equal(4000, seen.Count);
            Assert.Equal(0, queue.Length);
        }
    }
}
