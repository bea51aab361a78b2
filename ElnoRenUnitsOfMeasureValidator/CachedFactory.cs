/*
 * Caches factory results per key and expires them by generation and age, so that concurrent
 * callers asking for the same missing key run the factory only once. Get runs under the read side
 * of a reader-writer lock. Inside it, plain locks guard the two dictionaries, and a
 * ManualResetEvent per pending key makes later callers wait for the one creating thread.
 * NextGeneration takes the write side of the lock, so eviction never overlaps a Get. Every use
 * stamps an element with the current generation and time, and eviction needs both the generation
 * gap and the age to be exceeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ElnoRen.UnitsOfMeasure.Validator
{
    internal class CachedFactory<TKey, TParameter, TResult>
    {
        private readonly Func<TParameter, TResult> factory;

        /// <summary>
        /// This is how many generations an element may go without use before it can be evicted.
        /// </summary>
        private readonly int cacheGenerationCount;
        private readonly TimeSpan cacheLifetime;

        private int currentGeneration;
        private readonly Dictionary<TKey, CachedElement<TResult>> cachedElements = new Dictionary<TKey, CachedElement<TResult>>();
        /// <summary>
        /// These are keys whose factory call is in progress, mapped to the event that waiting
        /// callers block on.
        /// </summary>
        private readonly Dictionary<TKey, ManualResetEvent> pendingKeys = new Dictionary<TKey, ManualResetEvent>();
        private readonly ReaderWriterLockSlim cachedElementsLock = new ReaderWriterLockSlim();

        public CachedFactory(Func<TParameter, TResult> factory, int cacheGenerationCount, TimeSpan cacheLifetime)
        {
            this.factory = factory;
            this.cacheGenerationCount = cacheGenerationCount;
            this.cacheLifetime = cacheLifetime;
        }

        /// <summary>
        /// Returns the cached value for the key. When createIfNotExists is set and the key is
        /// missing, the value is built from parameter; parameter is used only in that case. When
        /// the key is missing and creation is not requested, the result is default(TResult).
        /// </summary>
        public TResult Get(TKey key, TParameter parameter, bool createIfNotExists)
        {
            CachedElement<TResult> element;
            using (cachedElementsLock.Read())
            {
                lock (cachedElements) { cachedElements.TryGetValue(key, out element); }

                if (element != null)
                {
                    element.Use(currentGeneration);
                }
                else if (createIfNotExists)
                {
                    ManualResetEvent e = null;
                    
                    bool shouldCreateElement;
                    lock (pendingKeys)
                    {
                        // The first caller may have stored its element and left pendingKeys since
                        // the lookup above.
                        lock (cachedElements) { cachedElements.TryGetValue(key, out element); }
                        // A thread claims creation only when no element exists and no other thread
                        // is already creating it. Otherwise e receives the other thread's event,
                        // which this thread then waits on.
                        shouldCreateElement = element == null && !pendingKeys.TryGetValue(key, out e);
                        if (shouldCreateElement)
                        {
                            e = new ManualResetEvent(false);
                            pendingKeys[key] = e;
                        }
                    }

                    if (element != null)
                    {
                        element.Use(currentGeneration);
                    }
                    else if (!shouldCreateElement)
                    {
                        // The creator sets the event after either success or failure. After a
                        // failure no element is stored, so the waiter throws.
                        e.WaitOne();
                        lock (cachedElements)
                        {
                            if (!cachedElements.TryGetValue(key, out element))
                            {
                                throw new Exception();
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            // The factory runs outside the dictionary locks, so lookups and
                            // creations for other keys are not blocked while it works.
                            element = new CachedElement<TResult>(factory.Invoke(parameter), currentGeneration);
                            lock (cachedElements)
                            {
                                cachedElements[key] = element;
                            }
                        }
                        catch (Exception ex)
                        {
                            // On failure the pending entry is removed and the waiters are released
                            // before the exception is rethrown; otherwise they would wait forever.
                            lock (pendingKeys)
                            {
                                pendingKeys.Remove(key);
                            }
                            e.Set();
                            throw ex;
                        }
                        // The element is stored before the pending entry is removed, so a new
                        // caller finds either the element or the pending event.
                        lock (pendingKeys)
                        {
                            pendingKeys.Remove(key);
                        }
                        e.Set();
                    }
                }
            }

            return element != null ? element.Element : default(TResult);
        }

        /// <summary>
        /// Advances the generation and evicts elements that are both more than cacheGenerationCount
        /// generations behind and unused for longer than cacheLifetime. Example: with a count of 2
        /// and an element last used at generation 3, the call that reaches generation 6 gives a gap
        /// of 3, which is more than 2. The element is removed only if its last use was also longer
        /// ago than the lifetime.
        /// </summary>
        public void NextGeneration()
        {
            using (cachedElementsLock.Write())
            {
                currentGeneration++;

                // ToArray collects the matches first, so the dictionary is not changed while it is
                // being enumerated.
                foreach (var cachedElement in cachedElements.Where(e => 
                    Math.Abs(currentGeneration - e.Value.Generation) > cacheGenerationCount &&
                    DateTime.Now - e.Value.CreationTime > cacheLifetime).ToArray())
                {
                    cachedElements.Remove(cachedElement.Key);
                }
            }
        }

        public void AsyncNextGeneration()
        {
            // Eviction runs on a thread-pool thread, and this method returns before it happens.
            ThreadPool.QueueUserWorkItem(o => { NextGeneration(); });
        }
        
        class CachedElement<TElement>
        {
            public CachedElement(TElement element, int generation)
            {
                Element = element;
                Use(generation);
            }
            
            public TElement Element { get; private set; }
            public DateTime CreationTime { get; private set; }
            public int Generation { get; private set; }

            /// <summary>
            /// Use resets both the generation and CreationTime, so CreationTime really holds the
            /// time of last use. The lock keeps the two updates together because several readers
            /// can call Use at the same time.
            /// </summary>
            public void Use(int generation)
            {
                lock (this)
                {
                    CreationTime = DateTime.Now;
                    Generation = generation;
                }
            }
        }
    }
}
