/*
 * Runs one background thread that hands queued objects, in arrival order, to OnQue subscribers.
 * Start creates the thread, the queue and two auto-reset events. AddQue enqueues under a lock on
 * the queue and signals the data event, and the worker drains the queue each time it wakes. Stop
 * signals the worker, waits briefly, aborts it if needed and discards what is left. OnQue handlers
 * run on the worker thread, not on the caller's, and objects added before Start or after Stop are
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;

namespace Pixel.Queuer
{
    public delegate void QueuerEventHandler(object source, QueuerEventArgs args);
    /// <summary>
    /// Carries one dequeued object to OnQue handlers. Que is whatever was passed to AddQue, null
    /// included.
    /// </summary>
    public class QueuerEventArgs : EventArgs
    {
        object m_Que = null;
        public QueuerEventArgs(object Que)
        {
            m_Que = Que;
        }
        public object Que { get { return m_Que; } }
    }

    public class CQueuer
    {
        protected Thread m_Thread = null;
        AutoResetEvent m_StopEvent = null;
        AutoResetEvent m_QueEvent = null;

        protected Queue m_Queue = null;

        /// <summary>
        /// With the parameterless constructor this keeps the enum's default value,
        /// ThreadPriority.Lowest, not Normal.
        /// </summary>
        protected ThreadPriority m_ThreadPriority;

        protected string m_Name = "QUEUER_THREAD";

        public event QueuerEventHandler OnQue;

        public CQueuer()
        {
        }
        public CQueuer(ThreadPriority thredPriority)
        {
            m_ThreadPriority = thredPriority;
        }
        public CQueuer(ThreadPriority thredPriority, string name)
            : this(thredPriority)
        {
            m_Name = name;
        }

        /// <summary>
        /// Exceptions from Stop are swallowed because an exception escaping a finalizer ends the
        /// process.
        /// </summary>
        ~CQueuer()
        {
            try
            {
                this.Stop();
            }
            catch (Exception)
            {
            }
        }
        public void Start()
        {
            // A second Start while a worker exists does nothing. Every field is set before t.Start
            // because OnThread reads the events and the queue once, when it begins.
            if (this.m_Thread == null)
            {
                Thread t = new Thread(new ThreadStart(this.OnThread));
                t.Priority = this.m_ThreadPriority;
                t.Name = m_Name;
                AutoResetEvent stop = new AutoResetEvent(false);
                AutoResetEvent signal = new AutoResetEvent(false);
                Queue que = new Queue();
                this.m_Thread = t;
                this.m_StopEvent = stop;
                this.m_QueEvent = signal;
                this.m_Queue = que;
                t.Start();
            }
        }
        /// <summary>
        /// Waits up to 500 ms for the worker to end and aborts it if it is still running. Items
        /// still queued are discarded. Clearing the fields lets a later Start create a fresh
        /// worker.
        /// </summary>
        public void Stop()
        {
            if (this.m_Thread != null)
            {
                if (this.m_StopEvent != null)
                {
                    this.m_StopEvent.Set();
                }
                this.m_Thread.Join(500);
                if (this.m_Thread.IsAlive)
                {
                    this.m_Thread.Abort();
                }
                if (this.m_Queue != null)
                {
                    lock (this.m_Queue)
                    {
                        this.m_Queue.Clear();
                    }
                }
                this.m_StopEvent = null;
                this.m_QueEvent = null;
                this.m_Thread = null;
                this.m_Queue = null;

            }
        }
        void OnThread()
        {
            try
            {

                // The worker uses local copies of the events and the queue, so Stop clearing the
                // fields does not affect a running drain. The stop event sits at index 0, and
                // WaitAny reports the lowest signalled index. A stop therefore wins over pending
                // data, and the worker exits without draining it.
                AutoResetEvent[] evnts = new AutoResetEvent[2];
                evnts[0] = this.m_StopEvent;
                evnts[1] = this.m_QueEvent;
                Queue que = this.m_Queue;
                while (true)
                {
                    int evntTrigered = WaitHandle.WaitAny(evnts);
                    if (evntTrigered == 0)
                    {
                        break;
                    }
                    bool queIsEmpty = false;
                    // The event is auto-reset, and several AddQue calls can set it before one
                    // wake, so each wake drains the whole queue. Dequeue throws on an empty queue,
                    // which ends the drain. An exception from an OnQue handler drops only its item,
                    // and the drain goes on while items are left.
                    while (!queIsEmpty)
                    {
                        try
                        {
                            object o;
                            lock (que)
                            {
                                o = que.Dequeue();
                            }
                            if (OnQue != null)
                            {
                                OnQue(this, new QueuerEventArgs(o));
                            }
                        }
                        catch (Exception)
                        {
                            queIsEmpty = que.Count == 0;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Items are dropped without error when no worker exists. The event is set after every
        /// enqueue, but several sets before one wake count as one, which the worker's full drain
        /// covers.
        /// </summary>
        public virtual void AddQue(object o)
        {
            if ((this.m_Thread != null) &&
                (this.m_Queue != null))
            {
                lock (this.m_Queue)
                {
                    this.m_Queue.Enqueue(o);
                    this.m_QueEvent.Set();
                }
            }
        }
        /// <summary>
        /// Removes only items not yet dequeued. An item already handed to OnQue still finishes, and
        /// the worker keeps running.
        /// </summary>
        public void ClearQue()
        {
            if (this.m_Queue != null)
            {
                lock (this.m_Queue)
                {
                    this.m_Queue.Clear();
                }
            }
        }
    }
}

namespace zenviFen
{
    /// <summary>
    /// Signature for Engine's OnReaciveData event, whose handlers receive one string.
    /// </summary>
    public delegate void OnReciveHendler(string data);
}
