/*
 * Tracks a batch of items through processing with retries, with every piece of shared state
 * guarded by one lock on syncObject so several threads can work on it. Items are taken with
 * GetItemsToDo, counted with AddSuccessfulItems or IncreaseDoneWithErrorListCount, and failures go
 * back through AddToRetryList. A counter raised and lowered around work in progress holds off
 * completion while it is nonzero. CheckIsJobDone, also reached through IsJobDone, reports
 * completion only when nothing is queued or in progress and the done counts reach the total; when
 * only retries remain, it requeues them instead. Errors are merged by kind and announced through
 * ErrorEvent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Cylerio.ASE.DataModel.Errors;
using Cylerio.ASE.DataModel.EventArgs;
using Cylerio.ASE.DataModel.Interfaces;
using Cylerio.CommonLibrary.DataObjects;

namespace Cylerio.ASE.DataModel.DataObject
{
    [ComVisible(false)]
    public class Job<T> : NotifyPropertyChangedObject, IJob where T : IOutputBaseObject
    { 
        private readonly int id;  
        protected readonly object syncObject;
        protected readonly List<T> todoList = new List<T>();       
        private readonly int totalNumberOfItems;

        private readonly List<T> retryList =  new List<T>();
        /// <summary>
        /// Number of units of work in progress; completion is not reported while it is nonzero.
        /// </summary>
        private int counter = 0;

        private int _numberOfTries = 0;
        protected readonly int _maxNumOfTries;
        protected readonly List<IError> errorList;
        private int _doneListCount = 0;
        private int _doneWithErrorListCount =0;

        public event EventHandler<IErrorEventArgs> ErrorEvent;

        /// <summary>
        /// Reading this property has a side effect: it calls CheckIsJobDone, which may move the
        /// retry list back to the to-do list.
        /// </summary>
        public bool IsJobDone
        {
            get
            {
            return CheckIsJobDone();
            }
               
            
           }
       
        public int Id
        {
            get { return id; }
        }

     

        /// <summary>
        /// Returns a snapshot copy taken under the lock, so callers can enumerate it while other
        /// threads keep adding errors.
        /// </summary>
        public IList<IError> ErrorList
        {
            get
            {
                var newErrorList = new List<IError>();
                lock (syncObject)
                {
                    newErrorList.AddRange(errorList);
                }
                return newErrorList;
            }
        }

        public int DoneWithErrorListCount
        {
            get {
                lock (syncObject)
                {
                    return _doneWithErrorListCount;
                }
                
            }
            set {

                lock (syncObject)
                {
                    _doneWithErrorListCount = value;
                }
                
            }
        }

        public int DoneListCount
        {
            get
            {
                lock (syncObject)
                {
                    return _doneListCount;
                }
            }
        }

        public int TotalNumberOfItems
        {
            get { return totalNumberOfItems; }
        }

        public Job(int id, IEnumerable<T> list, int maxNumOfTries)
        {
            this.id = id;            
            _maxNumOfTries = maxNumOfTries;
            todoList = new List<T>();
            todoList.AddRange(list);       
            // Fixed at construction; items added later with AddToToDoList do not raise it, so the
            // completion test still compares against the original count.
            totalNumberOfItems = todoList.Count;
            errorList = new List<IError>();
            syncObject = new object();
        }        

        /// <summary>
        /// Marks every item not yet counted as done as failed and empties both queues. Example:
        /// total 10 and done 4 gives 6 failed, so done plus failed reaches 10. The in-progress
        /// counter is left alone, so CheckIsJobDone still waits for it to return to zero.
        /// </summary>
        public void ForceJobDone()
        {
            lock (syncObject)
            {
                _doneWithErrorListCount = totalNumberOfItems - _doneListCount;
                todoList.Clear();
                retryList.Clear();
            }
        }

        /// <summary>
        /// Only counts the items; EmailJob extends it to update its errors.
        /// </summary>
        public virtual void AddSuccessfulItems(IList<T> items)
        {
            IncreaseDoneListCount(items.Count);            
        }
      

        public void AddToRetryList(IEnumerable<T> itemList)
        {
            lock (syncObject)
            {
                retryList.AddRange(itemList);
            }
        }

        public void RaiseCounter()
        {
            lock (syncObject)
            {
                counter++;
            }
        }

        public void LowerCounter()
        {
            lock (syncObject)
            {
                counter--;
            }
        }

        /// <summary>
        /// Removes and returns up to count items from the front of the to-do list, in order.
        /// Example: 5 queued and count 3 gives the first 3 and leaves 2; an empty list, or a count
        /// of zero or less, gives an empty list.
        /// </summary>
        public IList<T> GetItemsToDo(int count)
        {
            var rangeList = new List<T>();
            lock (syncObject)
            {
                int itemCount = Math.Min(count, todoList.Count);
                if (itemCount > 0)
                {
                    rangeList.AddRange(todoList.GetRange(0, itemCount));
                    todoList.RemoveRange(0, itemCount);
                }
            }

            return rangeList;
        }

        public void AddError(IError error)
        {
            lock (syncObject)
            {
                // Errors are merged by IsSameKind, so repeated failures of one kind are kept as
                // one entry.
                var foundError = GetError(error);
                if (foundError == null)
                {
                    errorList.Add(error);
                }
                else
                {
                    foundError.MergeError(error);
                }


                // Handlers run while syncObject is held; the lock is reentrant, so a handler on
                // the same thread can still call back into this job.
                OnErrorEvent(new IErrorEventArgs(error));
            }
        }

        public bool CheckIsJobDone()
        {
            lock (syncObject)
            {
                // With nothing queued or in progress, an empty retry list lets the done counts
                // decide. A non-empty one starts another retry round, and this call still returns
                // false.
                if (counter == 0 && todoList.Count == 0)
                {
                    if (retryList.Count == 0)
                    {
                        if ((_doneListCount + _doneWithErrorListCount) >= totalNumberOfItems)
                            return true;

                    }
                    else
                    {
                        Retry();
                    }
                }
            }
            return false;
        }

        public void AddToToDoList(T item)
        {
            lock (syncObject)
            {
                todoList.Add(item);
            }
        }

        public void AddToToDoList(IEnumerable<T> items)
        {
            lock (syncObject)
            {
                todoList.AddRange(items);
            }
        }

        public void IncreaseDoneListCount(int count = 1)
        {
            lock (syncObject)
            {
                _doneListCount += count;
            }
        }

        public void IncreaseDoneWithErrorListCount(int count =1)
        {
            lock (syncObject)
            {
                _doneWithErrorListCount += count;
            }
        }


        private void OnErrorEvent(IErrorEventArgs args)
        {
            if (ErrorEvent != null)
            {
                ErrorEvent(this, args);
            }
        }

        private IError GetError(IError error)
        {
            foreach (IError existingError in errorList)
            {
                if (existingError.IsSameKind(error))
                    return existingError;

            }
            return null;
        }
               

        /// <summary>
        /// Only called from CheckIsJobDone, under syncObject. Each call with pending retries uses
        /// up one try. Example with _maxNumOfTries 3: rounds 1 and 2 requeue the items, and round 3
        /// counts them as failed, so an item gets its first pass plus two retries. With 1 or less,
        /// the first round already fails them.
        /// </summary>
        private bool Retry()
        {

            if (retryList.Count > 0)
            {
                _numberOfTries++;
                if (_numberOfTries < _maxNumOfTries)
                {
                    todoList.AddRange(retryList);
                    retryList.Clear();

                    return true;
                }
                else
                {
                    _doneWithErrorListCount += retryList.Count;
                    retryList.Clear();
                }
            }


            return false;

        }


       
    }
}
