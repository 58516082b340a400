/*
 * Mirrors the cafe list held by Contexts.PCCafe into a bindable collection for the UI, sorted by
 * CID. A PCCafeInfos instance subscribes to PCCafe's cafe-list event when constructed. Each event
 * passes its list through the application dispatcher, so the collection is cleared, refilled with
 * one PCCafeInfo per entry and sorted on the UI thread. GetItem then returns entries by position,
 * or null when out of range.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;

namespace PCCafeHostUI.ViewModels
{
    /// <summary>
    /// PCCafe 리스트를 보여주기 위한 ViewModel
    /// </summary>
    public class PCCafeInfo : IComparer, INotifyPropertyChanged
    {
        private int m_CID;
        private string m_Cafename;

        public event PropertyChangedEventHandler PropertyChanged;

        public int CID
        {
            get { return m_CID; }
            set
            {
                m_CID = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CID"));
                }
            }
        }

        public string Cafename
        {
            get { return m_Cafename; }
            set
            {
                m_Cafename = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Cafename"));
                }
            }
        }

        public int Compare(object x, object y)
        {
            // Returns the CID difference, so its sign gives the order: CIDs 5 and 3 give 2, which
            // places 5 after 3. Both arguments must be PCCafeInfo or the cast throws.
            return ((PCCafeInfo)x).CID - ((PCCafeInfo)y).CID;
        }
    }

    public class listCafe : ObservableCollection<PCCafeInfo>
    {
        /// <summary>
        /// Moves items to their sorted positions instead of clearing and re-adding them, so bound
        /// views see moves of the same objects. Earlier positions are already settled, so IndexOf
        /// always finds the next item at index i or later.
        /// </summary>
        public void Sort(Comparison<PCCafeInfo> comparison)
        {
            var sortableList = new List<PCCafeInfo>(this);
            sortableList.Sort(comparison);

            for (int i = 0; i < sortableList.Count; i++)
            {
                Move(IndexOf(sortableList[i]), i);
            }
        }
    }
    class PCCafeInfos
    {
        private static PCCafeInfos m_instance;
        private listCafe _CafeList;
        public listCafe CafeList
        {
            get
            {
                if (_CafeList == null)
                {
                    _CafeList = new listCafe();
                }
                return _CafeList;
            }
        }

        public static PCCafeInfos GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new PCCafeInfos();
            }
            return m_instance;
        }
        public static PCCafeInfos PCCafeInfoInstance
        {
            get { return GetInstance(); }
        }
        public PCCafeInfos()
        {
            // The static handler keeps the publisher from referencing this instance. The matching
            // removal in the finalizer works because delegates for the same static method compare
            // equal.
            global::PCCafeHostUI.Contexts.PCCafe.GetInstance().AddEventHandlerForPCCafeList(new System.EventHandler(UpdateCafeInfoList));
        }
        ~PCCafeInfos()
        {
            global::PCCafeHostUI.Contexts.PCCafe.GetInstance().SubtractEventHandlerForPCCafeList(new System.EventHandler(UpdateCafeInfoList));
        }

        /// <summary>
        /// update PCCafeInfo list from global::PCCafeHostUI.Contexts.PCCafe
        /// </summary>
        private static void UpdateCafeInfoList(object sender, System.EventArgs arg)
        {
            // Event args of any other type make the 'as' cast null and throw here. Invoke blocks
            // the raising thread until the UI thread has rebuilt the list.
            List<Contexts.PCCafe.PCCafeInfo> list = (arg as Contexts.PCCafe.CafeListUpdateEventArgs).list;
            (System.Windows.Application.Current as App).Dispatcher.Invoke(new UpdateCafeInfoListDelegate(UpdateCafeInfoList), list);
        }
        public static void UpdateCafeInfoList(List<global::PCCafeHostUI.Contexts.PCCafe.PCCafeInfo> list)
        {
            listCafe _CafeList = PCCafeInfoInstance.CafeList;

            // Clearing first means each event fully replaces the displayed cafes; entries from an
            // earlier list never survive.
            _CafeList.Clear();
            for (int i = 0; i < list.Count; i++)
            {
                PCCafeInfo item = new PCCafeInfo
                {
                    CID = list[i].CID,
                    Cafename = list[i].Cafename,
                };
                _CafeList.Add(item);
            }

            // Sorting runs after all adds, so the view briefly holds the entries in arrival order
            // before they are moved into CID order.
            _CafeList.Sort(delegate(PCCafeInfo a, PCCafeInfo b) { return a.Compare(a, b); });
        }

        private delegate void UpdateCafeInfoListDelegate(List<global::PCCafeHostUI.Contexts.PCCafe.PCCafeInfo> list);

        /// <summary>
        /// select PCCafeInfo by index
        /// </summary>
        /// <param name="idx"></param>
        public static PCCafeInfo GetItem(int idx)
        {
            listCafe _CafeList = PCCafeInfoInstance.CafeList;

            if (idx < 0 || idx >= _CafeList.Count)
                return null;

            return _CafeList[idx];
        }
    }
}
