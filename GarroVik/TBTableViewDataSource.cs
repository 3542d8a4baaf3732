using System;
using System.Collections.Generic;
using AppKit;

namespace GarroVik
{
    public class TBTableViewDataSource<T> : NSTableViewDataSource
    {
        protected NSTableView _tableView;
        public event EventHandler<bool> IsEmptyEvent;

        public virtual List<T> Items { get; set; }
        public virtual bool InUpdating { get; set; }
        public virtual NSTableView TableView
        {
            get { return _tableView; }
            set { _tableView = value; }
        }

        public void BeginUpdate(Action action = null)
        {
            InUpdating = true;

            if (action != null)
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "TBTableViewDataSource.BeginUpdate");
                }

                InUpdating = false;
            }
        }

        public void EndUpdate()
        {
            InUpdating = false;
        }

        private bool _isEmpty = true;
        public TBTableViewDataSource()
        {
            Items = new List<T>();
        }

       

        public virtual int IndexOf(T item)
        {
            if (Items == null)
                return -1;
            else
                return Items.IndexOf(item);
        }

        #region Predicate methods
        public T Find(Predicate<T> match)
        {
            return this.Items.Find(match);
        }

        public List<T> FindAll(Predicate<T> match)
        {
            return this.Items.FindAll(match);
        }

        public int FindIndex(Predicate<T> match)
        {
            return this.Items.FindIndex(match);
        }

        public int FindLastIndex(Predicate<T> match)
        {
            return this.Items.FindLastIndex(match);
        }

        public int RemoveAll(Predicate<T> match)
        {
            return this.Items.RemoveAll(match);
        }
        #endregion
        public virtual void OnIsEmpty(int count)
        {
            bool isEmpty = (count == 0);
            if (_isEmpty != isEmpty)
            {
                _isEmpty = isEmpty;
                IsEmptyEvent?.Invoke(_tableView, _isEmpty);
            }
        }

        #region DataSource impementation/overrides
        public virtual int Count
        {
            get
            {
                if (Items == null)
                    return 0;
                else
                    return Items.Count;
            }
        }

        /// <summary>
        /// Inserts an Item into the current datastore
        /// </summary>
        /// <param name="item">The item being inserted</param>
        /// <param name="insertRow">The index value to insert at</param>
        public virtual void Insert(T item, int insertRow)
        {
            Items.Insert(insertRow, item);
            OnIsEmpty(Count);
        }

        /// <summary>
        /// Adds an Item to the current datastore
        /// </summary>
        /// <param name="item">The item being added</param>
        public virtual void Add(T item)
        {
            Items.Add(item);
            OnIsEmpty(Count);
        }

        /// <summary>
        /// Removes an Item from the current datastore
        /// </summary>
        /// <param name="item">The item being removed</param>
        public virtual void Remove(T item)
        {
            Items.Remove(item);
            OnIsEmpty(Count);
        }

        /// <summary>
        /// Removes an Item from the current datastore
        /// </summary>
        /// <param name="index">The index of the item being removed</param>
        public virtual void RemoveAt(int index)
        {
            Items.RemoveAt(index);
            OnIsEmpty(Count);
        }

        /// <summary>
        /// Clears the current datastore
        /// </summary>
        public virtual void Clear()
        {
            if (Items != null)
                Items.Clear();

            OnIsEmpty(Count);
        }

        public virtual void SetEmpty()
        {

            if (Items != null)
                Items.Clear();

            Items = new List<T>();

            OnIsEmpty(Count);

            if (_tableView != null)
            {
                _tableView.DataSource = this;
                _tableView.ReloadData();
            }
        }

        /// <summary>
        /// Reloads the specified items into the current datastore.
        /// </summary>
        /// <param name="items">The new items to use.</param>
        public virtual void Reload(List<T> items)
        {
            InUpdating = true;
            if (Items != null && !ReferenceEquals(Items, items))
                Items.Clear();

            // set the Items to use the incoming list
            Items = items;
            OnIsEmpty(Count);

            if (_tableView != null)
            {
                _tableView.DataSource = this;
                _tableView.ReloadData();
            }
            InUpdating = false;
        }


        /// <summary>
        /// Disposes the current datastore and atempts to release all memory
        /// </summary>
        public virtual void Dispose()
        {
            if (Items != null)
            {
                Items.Clear();
                Items = null;
            }
        }

        //Implement the GetRowCount method, NSTableView
        //calls this method to find out how many rows should be displayed.
        public override nint GetRowCount(NSTableView tableView)
        {
            if (Items != null)
                return Items.Count;
            return 0;
        }
        #endregion
    }
}
