/*
 * Keeps handsets in a thread-safe list sorted by each element's ToString() key, and provides
 * lookups, counts and bulk updates over them. Single calls such as Add, Remove and Clear lock
 * through the synchronized wrapper. Every loop over the values also takes SyncRoot, so no other
 * thread can change the list mid-loop. Callers that need to loop on their own get a snapshot copy
 * from Handsets.
 */
using System;
using System.Collections;
using CALTETIX.FWU.Common;

namespace CALTETIX.FWU.Service
{
    public class HandsetCollection
    {
        #region Properties

        private SortedList handsetCollection;        
        public int CountAll { get { return handsetCollection.Count; } }
        /// <summary>
        /// The ArrayList copy is built under the lock, so callers can enumerate it freely while
        /// other threads add or remove handsets.
        /// </summary>
        public ICollection Handsets { get { lock (handsetCollection.SyncRoot) { return new ArrayList(handsetCollection.Values); } } }

        #endregion

        #region Constructor

        public HandsetCollection()
        {
            this.handsetCollection = SortedList.Synchronized(new SortedList());
        }

        #endregion

        #region Public Methods

        public bool Add(HandsetElement item)
        {
            // The key is item.ToString(), so a second element with an equal string is rejected and
            // false is returned.
            if (this.Find(item.ToString()) == null)
            {
                handsetCollection.Add(item.ToString(), item);
                return true;
            }

            return false;
        }

        public HandsetElement Find(string key)
        {
            // The indexer returns null for a missing key, and the as-cast yields null for a
            // non-HandsetElement value. Either way callers get null.
            return this.handsetCollection[key] as HandsetElement;
        }

        public HandsetElement HandsetWaitingResponse(string dnr)
        {
            HandsetElement result = null;
            lock (handsetCollection.SyncRoot)
            {
                // Values come in key order, so when several handsets share the Dnr and have a call
                // set up, the one with the lowest key is returned.
                foreach (HandsetElement h in this.handsetCollection.Values)
                {
                    if (h.Dnr == dnr && h.ServiceCallSetup)
                    {
                        result = h;
                        break;
                    }
                }
            }
            return result;
        }

        public void Remove(string key)
        {
            handsetCollection.Remove(key);
        }

        public void Remove(HandsetState state)
        {
            // Matches are gathered first because removing from the list while enumerating its
            // values would throw.
            Hashtable removes = Hashtable.Synchronized(new Hashtable());
            lock (handsetCollection.SyncRoot)
            {
                foreach (HandsetElement h in handsetCollection.Values)
                {
                    if (h.State == state)
                        removes.Add(h.Dnr, h);
                }
                foreach (HandsetElement h in removes.Values)
                    this.Remove(h.Dnr);
            }
        }

        public void RemoveAll()
        {            
            this.handsetCollection.Clear();
        }

        public int Count(HandsetState state)
        {
            int result = 0;
            lock (handsetCollection.SyncRoot)
            {
                foreach (HandsetElement h in handsetCollection.Values)
                {
                    if (h.State == state)
                        result++;
                }
            }
            return result;
        }

        public void CopyTo(HandsetCollection newCollection)
        {
            // The target is emptied first, so afterwards it holds exactly this collection's
            // elements. They are the same object references, so later changes to an element show
            // in both collections.
            newCollection.RemoveAll();
            HandsetElement ele;
            lock (handsetCollection.SyncRoot)
            {
                foreach (object key in this.handsetCollection.Keys)
                {
                    ele = (HandsetElement)this.handsetCollection[key];
                    newCollection.Add(ele);
                }
            }
        }

        public void UpdateAllAgentPort(int pari, int fwuAgentPort)
        {
            lock (handsetCollection.SyncRoot)
            {
                foreach (HandsetElement ele in handsetCollection.Values)
                {
                    // Only elements whose Pari matches get the new port; others keep theirs.
                    if (ele.Pari == pari)
                        ele.Port = fwuAgentPort;
                }
            }
        }

        public void ResetProgress(HandsetTypes handsetType)
        {
            lock (handsetCollection.SyncRoot)
            {
                foreach (HandsetElement ele in handsetCollection.Values)
                {
                    if (ele.Type == handsetType)
                        ele.UploadedBytes = 0;
                }
            }
        }

        public HandsetElement FindScheduledHandset()
        {
            int bytes = 0;
            HandsetElement result = null;
            lock (handsetCollection.SyncRoot)
            {
                foreach (HandsetElement ele in handsetCollection.Values)
                {
                    // Picks the scheduled handset not waiting after a failure with the most
                    // uploaded bytes. Because the test is >=, ties go to the later key. Example:
                    // A=0, B=500, C=500 gives C. The threshold starts at 0, so a zero-byte handset
                    // still qualifies, and null means none is eligible.
                    if (ele.State == HandsetState.S1_Scheduled &&
                        !ele.WaitingAfterFailed &&
                        ele.UploadedBytes >= bytes)
                    {
                        result = ele;
                        bytes = result.UploadedBytes;
                    }
                }
            }
            return result;
        }

        public int CountHandsetsInProgress()
        {
            int result = 0;
            lock (handsetCollection.SyncRoot)
            {
                foreach (HandsetElement ele in handsetCollection.Values)
                {
                    // A handset with both flags set is counted once.
                    if (ele.ServiceCallSetup || ele.WaitingToRestart)
                        result++;
                }
            }
            return result;
        }

        public void StopUpdate(bool allow)
        {
            lock (handsetCollection.SyncRoot)
            {
                foreach (HandsetElement ele in handsetCollection.Values)
                {
                    // Sets the flag on every element to the given value, regardless of state or
                    // type.
                    ele.StopUpdate = allow;
                }
            }
        }

        public int Count(HandsetTypes handsetType)
        {
            int result = 0;
            lock (handsetCollection.SyncRoot)
            {
                foreach (HandsetElement ele in handsetCollection.Values)
                {
                    if (ele.Type == handsetType)
                        result++;
                }
            }
            return result;
        }

        public void ChangeState(HandsetState oldState, HandsetState newState)
        {
            lock (handsetCollection.SyncRoot)
            {
                foreach (HandsetElement ele in handsetCollection.Values)
                {
                    // Every element in oldState moves to newState in one pass under the lock.
                    if (ele.State == oldState)
                        ele.State = newState;
                }
            }
        }
        #endregion
    }
}
