/*
 * Provides a generic first-in-first-out queue built from Node<T> links: EnQueue appends at rear,
 * DeQueue removes from head, and length counts the nodes between them. Head, rear and length are
 * the state shared by all three mutators, and each mutator changes them together inside the same
 * lock.
 */
using System;

namespace GarviVo.Converter.ConvertTools
{
    /// <summary>
    /// Singly linked FIFO. InitQueue, EnQueue and DeQueue take lockQueue so they can be called from
    /// different threads on one instance.
    /// </summary>
    public class Queue<T> : IDisposable
    {
        private Node<T> head;
        private Node<T> rear;

        private int length;
        public int Length { get { return length; } }
        private object lockQueue = new object();

        public Queue()
        {
            head = rear = null;
            length = 0;
        }

        public void InitQueue()
        {
            lock (lockQueue)
            {
                head = rear = null;
                length = 0;
            }
            // Clearing head and rear drops every node at once; the forced collection then runs
            // after the lock is released.
            GC.Collect();
        }

        public void EnQueue(T data)
        {
            lock (lockQueue)
            {
                if (this.rear == null)
                {//队列为空时
                    this.rear = new Node<T>();
                    this.head = this.rear;
                    this.rear.data = data;
                    length++;
                    return;
                }
                else
                {
                    if (this.head == null)
                    {
                        this.head = this.rear;
                    }
                    this.rear.next = new Node<T>();
                    this.rear.next.data = data;
                    length++;
                    this.rear = this.rear.next;
                }
            }
        }

        public T DeQueue()
        {
            lock (lockQueue)
            {
                // An empty queue returns default(T), which for value types equals a stored
                // default, so Length is the way to tell them apart.
                if (length <= 0)
                {
                    rear = head = null;
                    return default(T);
                }
                T ret = head.data;
                head = head.next;
                // When the last node leaves, rear is cleared too, so the next EnQueue takes the
                // empty branch; for example, enqueue a and b, dequeue twice, and both head and
                // rear are null.
                if (head == null)
                {
                    rear = null;
                }
                length--;
                return ret;
            }
        }

        public void Dispose()
        {
        }
    }

    public class Node<T>
    {
        public T data;
        /// <summary>
        /// The queue never sets prior; links run forward only, through next.
        /// </summary>
        public Node<T> prior;
        public Node<T> next;

        public Node()
        {
            prior = null;
            next = null;
            data = default(T);
        }
    }
}
