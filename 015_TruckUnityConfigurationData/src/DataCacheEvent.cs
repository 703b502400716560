/*
 * Singleton that relays cache changes to subscribers. DataCache raises AddDataEvent when it
 * accepts a discovered device and RemoveDataEvent when it drops an offline one.
 */
using System;
using Truck.Model.Configuration;

namespace Truck.Unity.Configuration.Data
{
    public class DataCacheEvent : IDisposable
    {
        public static DataCacheEvent Instance = new DataCacheEvent();

        private DataCacheEvent()
        {

        }

        public event EventHandler<CommonData> UpdateDataEvent;

        public void OnUpdateDataEvnt(CommonData e)
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot cause a null invocation; each raiser follows this pattern.
            EventHandler<CommonData> handler = UpdateDataEvent;
            if (handler != null) handler(this, e);
        }

        public event EventHandler<CommonData> AddDataEvent;

        public void OnAddDataEvent(CommonData e)
        {
            EventHandler<CommonData> handler = AddDataEvent;
            if (handler != null) handler(this, e);
        }

        public event EventHandler<CommonData> RemoveDataEvent;
        public void OnRemoveDataEvent(CommonData e)
        {
            EventHandler<CommonData> handler = RemoveDataEvent;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Clears only the add and remove subscribers; UpdateDataEvent keeps its handlers.
        /// </summary>
        public void Dispose()
        {
            AddDataEvent = null;
            RemoveDataEvent = null;
        }

        public void DisposeAddDataEvent()
        {
            AddDataEvent = null;
        }

        public void DisposeRemoveDataEvent()
        {
            RemoveDataEvent = null;
        }
    }
}
