/*
 * Keeps a set of ImportRecord items keyed by Id, with running size totals per asset type and the
 * earliest and latest CreateTime, and raises PropertyChanged for each derived value so bound views
 * can refresh. Add and Remove change one item and notify at once, while AddList and RemoveList
 * loop over many and raise each affected property at most once after the loop. FitDate maintains
 * MinDate and MaxDate: adding only widens the range, and removing a boundary date rescans the
 * items that remain. Every public method that touches the items is marked Synchronized, so it
 * locks on the instance, and events are raised while that lock is held.
 */
using Braveren.NGStudio.Api.Import.ImportManagement;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    // Collection of checked import records with change notifications.
    public class CheckCollection : INotifyPropertyChanged, IEnumerable<ImportRecord>
    {
        #region Properties

        /// <summary>
        /// Running sums of item.Size for records of this asset type; records of any other asset
        /// type are held and counted in Count but added to none of the three sums.
        /// </summary>
        public long PictureSize { get; private set; }
        public long AudioSize { get; private set; }
        public long VideoSize { get; private set; }
        /// <summary>
        /// Computed on each read and has no setter, so every method that changes a size raises
        /// "TotalSize" itself; otherwise bindings would show a stale total.
        /// </summary>
        public long TotalSize
        {
            get
            {
                return (PictureSize + AudioSize + VideoSize);
            }
        }
        public int Count
        {
            get
            {
                return _items.Count;
            }
        }
        /// <summary>
        /// Null while the collection is empty; set and cleared only through FitDate and Clear.
        /// </summary>
        public DateTime? MinDate { get; private set; }
        public DateTime? MaxDate { get; private set; }
        /// <summary>
        /// Gives an empty string when there is no date, otherwise the short date in the current
        /// culture's format.
        /// </summary>
        public string MinDateAsString
        {
            get
            {
                return (MinDate.HasValue ? MinDate.Value.ToShortDateString() : "");
            }
        }
        public string MaxDateAsString
        {
            get
            {
                return (MaxDate.HasValue ? MaxDate.Value.ToShortDateString() : "");
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Queried here by Id through Contains, the indexer and Remove; the size and date fields
        /// above must stay in step with its contents.
        /// </summary>
        private InternalCheckCollection _items = new InternalCheckCollection();

        #endregion

        #region Inst Methods

        public CheckCollection()
        {
            PictureSize = 0;
            AudioSize = 0;
            VideoSize = 0;
            MinDate = null;
            MaxDate = null;
        }

        // Return true if collection contains the item else false.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Contains(string id)
        {
            return this._items.Contains(id);
        }

        // Add item.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Add(ImportRecord item)
        {
            // A record whose Id is already present is rejected: nothing changes, no event is
            // raised and the method returns false.
            if (this._items.Contains(item.Id) == false)//use Id instead of SourcePath!!!
            {
                this._items.Add(item);

                // Records of asset types other than Picture, Audio and Video fall through the
                // switch and affect only Count.
                switch (item.AssetType)
                {
                    case ImportItemAssetType.Picture:
                        {
                            this.PictureSize += item.Size;
                            this.OnPropertyChanged("PictureSize");
                            break;
                        }

                    case ImportItemAssetType.Audio:
                        {
                            this.AudioSize += item.Size;
                            this.OnPropertyChanged("AudioSize");
                            break;
                        }

                    case ImportItemAssetType.Video:
                        {
                            this.VideoSize += item.Size;
                            this.OnPropertyChanged("VideoSize");
                            break;
                        }
                }

                // FitDate returns true when either bound moved, which includes the first record
                // setting both bounds; then all four date properties are raised.
                if (FitDate(item.CreateTime, true))
                {
                    NotifyDate();
                }

                OnPropertyChanged("TotalSize");
                OnPropertyChanged("Count");
                return true;
            }

            return false;
        }

        // Add items.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool AddList(List<ImportRecord> items)
        {
            // Flags record which properties changed so each is raised once after the loop; adding
            // three pictures raises PictureSize once, not three times.
            bool bP = false;
            bool bA = false;
            bool bV = false;
            bool bD = false;
            foreach (ImportRecord item in items)
            {
                if (this._items.Contains(item.Id) == false)//use Id instead of SourcePath!!!
                {
                    this._items.Add(item);

                    switch (item.AssetType)
                    {
                        case ImportItemAssetType.Picture:
                            {
                                this.PictureSize += item.Size;
                                if (bP == false)
                                {
                                    bP = true;
                                }
                                break;
                            }

                        case ImportItemAssetType.Audio:
                            {
                                this.AudioSize += item.Size;
                                if (bA == false)
                                {
                                    bA = true;
                                }
                                break;
                            }

                        case ImportItemAssetType.Video:
                            {
                                this.VideoSize += item.Size;
                                if (bV == false)
                                {
                                    bV = true;
                                }
                                break;
                            }
                    }

                    // FitDate is left of && so it runs for every added record even after bD is
                    // set; swapping the operands would stop later records from widening the date
                    // range.
                    if (FitDate(item.CreateTime, true) && !bD)
                    {
                        bD = true;
                    }
                }
            }
            if (bD)
            {
                NotifyDate();
            }
            if (bP)
            {
                OnPropertyChanged("PictureSize");
            }
            if (bA)
            {
                OnPropertyChanged("AudioSize");
            }
            if (bV)
            {
                OnPropertyChanged("VideoSize");
            }
            // Raised even when nothing was added, such as an empty list or only duplicate Ids.
            OnPropertyChanged("TotalSize");
            OnPropertyChanged("Count");
            // True only if at least one newly added record was a picture, audio or video; a call
            // that adds only records of other asset types, or only duplicates, returns false.
            return bP || bA || bV;
        }

        // Remove item.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Remove(string id)
        {
            // Stays empty for asset types outside the switch, so only TotalSize and Count are
            // raised for them.
            string name = "";
            if (this._items.Contains(id) == true)
            {
                ImportRecord item = this._items[id];

                switch (item.AssetType)
                {
                    case ImportItemAssetType.Picture:
                        {
                            this.PictureSize -= item.Size;
                            name = "PictureSize";
                            break;
                        }
                    case ImportItemAssetType.Audio:
                        {
                            this.AudioSize -= item.Size;
                            name = "AudioSize";
                            break;
                        }

                    case ImportItemAssetType.Video:
                        {
                            this.VideoSize -= item.Size;
                            name = "VideoSize";
                            break;
                        }
                }

                // Removed before FitDate runs so that its rescan sees only the records that
                // remain.
                this._items.Remove(id);

                // Example: records dated days 1, 3 and 5; removing day 1 rescans {3, 5}, MinDate
                // becomes day 3 and the date properties are raised, while removing day 3 leaves
                // both bounds and raises nothing.
                if (FitDate(item.CreateTime, false))
                {
                    NotifyDate();
                }

                if (!string.IsNullOrEmpty(name))
                {
                    OnPropertyChanged(name);
                }
                OnPropertyChanged("TotalSize");
                OnPropertyChanged("Count");
                return true;
            }

            return false;
        }

        // Remove items.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool RemoveList(List<string> ids)
        {
            bool bP = false;
            bool bA = false;
            bool bV = false;
            bool bD = false;
            // Ids that are not present are skipped; a null list throws when the loop starts.
            foreach (string id in ids)
            {
                if (this._items.Contains(id) == true)
                {
                    ImportRecord item = this._items[id];

                    switch (item.AssetType)
                    {
                        case ImportItemAssetType.Picture:
                            {
                                this.PictureSize -= item.Size;
                                if (bP == false)
                                {
                                    bP = true;
                                }
                                break;
                            }

                        case ImportItemAssetType.Audio:
                            {
                                this.AudioSize -= item.Size;
                                if (bA == false)
                                {
                                    bA = true;
                                }
                                break;
                            }

                        case ImportItemAssetType.Video:
                            {
                                this.VideoSize -= item.Size;
                                if (bV == false)
                                {
                                    bV = true;
                                }
                                break;
                            }
                    }
                    this._items.Remove(id);

                    // As in AddList, FitDate sits left of && so it runs for every removal, and
                    // each record is removed before its date is checked.
                    if (FitDate(item.CreateTime, false) && !bD)
                    {
                        bD = true;
                    }
                }
            }
            if (bD)
            {
                NotifyDate();
            }
            if (bP)
            {
                OnPropertyChanged("PictureSize");
            }
            if (bA)
            {
                OnPropertyChanged("AudioSize");
            }
            if (bV)
            {
                OnPropertyChanged("VideoSize");
            }
            OnPropertyChanged("TotalSize");
            OnPropertyChanged("Count");
            // Same rule as AddList: true only if a removed record was a picture, audio or video.
            return bP || bA || bV;
        }

        // Clear items.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Clear()
        {
            // Resets every total and both dates and raises every property, even when the
            // collection was already empty.
            this._items.Clear();
            this.PictureSize = 0;
            this.AudioSize = 0;
            this.VideoSize = 0;
            this.MinDate = null;
            this.MaxDate = null;
            OnPropertyChanged("PictureSize");
            OnPropertyChanged("AudioSize");
            OnPropertyChanged("VideoSize");
            OnPropertyChanged("TotalSize");
            NotifyDate();
            OnPropertyChanged("Count");
        }

        // Return List<string> of Ids.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<string> GetIds()
        {
            // Builds a new list under the lock, so later changes to the collection do not alter
            // the returned ids.
            var ret = new List<string>();
            foreach (ImportRecord item in this._items)
            {
                ret.Add(item.Id);
            }
            return ret;
        }

        // Add or remove dates of items.
        [MethodImpl(MethodImplOptions.Synchronized)]
        private bool FitDate(DateTime createDate, bool isAdd)
        {
            // Returns whether MinDate or MaxDate changed; for a removal the record must already be
            // gone from _items, because the rescans read the current items.
            var ret = false;
            // A null bound means the collection was empty, so the first record sets both bounds to
            // its own date.
            if (MinDate == null)
            {
                MinDate = createDate;
                ret = true;
            }
            if (MaxDate == null)
            {
                MaxDate = createDate;
                ret = true;
            }
            // Adding can only widen the range, so comparing against the two bounds is enough and
            // no scan is needed.
            if (isAdd == true)
            {
                if (createDate < MinDate)
                {
                    MinDate = createDate;
                    ret = true;
                }
                if (createDate > MaxDate)
                {
                    MaxDate = createDate;
                    ret = true;
                }
            }
            else
            {
                // Only a removed date at or beyond a bound can move it; an interior date leaves
                // both unchanged, and the other bound is checked separately below.
                if (createDate <= MinDate)
                {
                    DateTime min = DateTime.MaxValue;
                    foreach (ImportRecord item in this._items)
                    {
                        if (item.CreateTime < min)
                        {
                            min = item.CreateTime;
                        }
                    }
                    // Min still at DateTime.MaxValue means the scan found no items, so the
                    // collection is now empty and the bound goes back to null.
                    if (min == DateTime.MaxValue)
                    {
                        MinDate = null;
                    }
                    else
                    {
                        MinDate = min;
                    }
                    ret = true;
                }
                // Mirror of the minimum case: DateTime.MinValue is the starting point, and if no
                // item exceeds it the bound becomes null.
                if (createDate >= MaxDate)
                {
                    DateTime max = DateTime.MinValue;
                    foreach (ImportRecord item in this._items)
                    {
                        if (item.CreateTime > max)
                        {
                            max = item.CreateTime;
                        }
                    }
                    if (max == DateTime.MinValue)
                    {
                        MaxDate = null;
                    }
                    else
                    {
                        MaxDate = max;
                    }
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// The string properties derive from the dates, so all four are raised together whenever
        /// either bound changes.
        /// </summary>
        private void NotifyDate()
        {
            OnPropertyChanged("MinDate");
            OnPropertyChanged("MaxDate");
            OnPropertyChanged("MinDateAsString");
            OnPropertyChanged("MaxDateAsString");
        }
        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handlers run synchronously on the calling thread, inside the caller's lock; with no
        /// subscribers this does nothing.
        /// </summary>
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
        #endregion

        #region IEnumerable<Item> Members
        [MethodImpl(MethodImplOptions.Synchronized)]
        public IEnumerator<ImportRecord> GetEnumerator()
        {
            return ((IEnumerable<ImportRecord>)this._items).GetEnumerator();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)this._items).GetEnumerator();
        }
        #endregion
    }
}
