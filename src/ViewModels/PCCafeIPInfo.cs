/*
 * Mirrors the cafe IP list held by Contexts.PCCafe into a bindable collection for the UI. A
 * PCCafeIPInfos instance subscribes to PCCafe's IP-list event when constructed. Each event passes
 * its list to the application dispatcher, which rebuilds IPList on the UI thread: it clears the
 * list, adds one PCCafeIPInfo per entry and sorts by expiry time. Each PCCafeIPInfo keeps its
 * address both as a packed 32-bit number and as dotted text, and either setter updates the other.
 * GetItem reads the rebuilt list by position.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System;

namespace PCCafeHostUI.ViewModels
{
    public class PCCafeIPInfo : IComparer, INotifyPropertyChanged
    {
        private UInt32 m_ip;
        private string m_ipStr;
        private DateTime m_expireTime;

        public event PropertyChangedEventHandler PropertyChanged;

        public UInt32 IPBytes
        {
            get { return m_ip; }
            // Only the IP setter called at the end raises a notification, and it is named "IP"; no
            // notification is named "IPBytes".
            set
            {
                m_ip = value;
                // 바이트 배열로 변경
                byte[] bytes = BitConverter.GetBytes(m_ip);

                // 스트링으로 변경
                string tempStr = "";
                tempStr += bytes[3].ToString() + ".";
                tempStr += bytes[2].ToString() + ".";
                tempStr += bytes[1].ToString() + ".";
                tempStr += bytes[0].ToString();

                // 퍼블릭하게 내보내 줌
                IP = tempStr;
            }
        }
        public string IP
        {
            get { return m_ipStr; }
            set
            {
                // Text must have at least four dot-separated parts, each 0 to 255; otherwise
                // Convert.ToByte or the indexing throws after m_ipStr is already set. Parts after
                // the fourth are ignored.
                m_ipStr = value;

                char[] delimit = { '.' };
                string[] bytestring = m_ipStr.Split(delimit);

                // Unsigned 니까 int 에도 못 담아서 일단 바이트 배열에 넣었다가 나중에 합침
                byte[] newIP = new byte[4];
                newIP[3] = Convert.ToByte(bytestring[0]);
                newIP[2] = Convert.ToByte(bytestring[1]);
                newIP[1] = Convert.ToByte(bytestring[2]);
                newIP[0] = Convert.ToByte(bytestring[3]);
                m_ip = BitConverter.ToUInt32(newIP, 0);

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IP"));
                }
            }
        }

        public DateTime IPExpireTime
        {
            get { return m_expireTime; }
            set
            {
                m_expireTime = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IPExpireTime"));
                }
            }
        }

        /// <summary>
        /// Orders by expiry time, earliest first. The instance it is called on plays no part, and
        /// both arguments must be PCCafeIPInfo or the cast throws.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (((PCCafeIPInfo)x).m_expireTime.Ticks > ((PCCafeIPInfo)y).m_expireTime.Ticks)
            {
                return 1;
            }
            else if (((PCCafeIPInfo)x).m_expireTime.Ticks < ((PCCafeIPInfo)y).m_expireTime.Ticks)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
    }

    public class listCafeIP : ObservableCollection<PCCafeIPInfo>
    {
        /// <summary>
        /// Reorders in place with Move, which keeps the same item objects and raises move
        /// notifications instead of a reset. When step i runs, positions 0 to i-1 already hold
        /// their sorted items, so IndexOf finds the next item at i or later. List.Sort is not
        /// stable, so items that compare equal may change order.
        /// </summary>
        public void Sort(Comparison<PCCafeIPInfo> comparison)
        {
            var sortableList = new List<PCCafeIPInfo>(this);
            sortableList.Sort(comparison);

            for (int i = 0; i < sortableList.Count; i++)
            {
                Move(IndexOf(sortableList[i]), i);
            }
        }
    }
    class PCCafeIPInfos
    {
        private static PCCafeIPInfos m_instance;
        private listCafeIP _IpList;
        public listCafeIP IPList
        {
            get
            {
                if (_IpList == null)
                {
                    _IpList = new listCafeIP();
                }
                return _IpList;
            }
        }

        public static PCCafeIPInfos GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new PCCafeIPInfos();
            }
            return m_instance;
        }
        public static PCCafeIPInfos PCCafeIPInfoInstance
        {
            get { return GetInstance(); }
        }
        public PCCafeIPInfos()
        {
            // The handler is a static method. The subscription therefore holds no reference to
            // this instance, and the finalizer's fresh delegate still matches it, because
            // delegates for the same static method compare equal.
            global::PCCafeHostUI.Contexts.PCCafe.GetInstance().AddEventHandlerForPCCafeIPList(new System.EventHandler(UpdateIPInfoList));
        }
        ~PCCafeIPInfos()
        {
            global::PCCafeHostUI.Contexts.PCCafe.GetInstance().SubtractEventHandlerForPCCafeIPList(new System.EventHandler(UpdateIPInfoList));
        }

        private static void UpdateIPInfoList(object sender, System.EventArgs arg)
        {
            // If arg is not a CafeIPListUpdateEventArgs, the 'as' cast yields null and reading
            // .list throws. Dispatcher.Invoke runs the rebuild synchronously on the UI thread,
            // which the bound ObservableCollection needs, and blocks the raising thread until the
            // rebuild finishes.
            List<Contexts.PCCafe.PCCafeIPInfo> list = (arg as Contexts.PCCafe.CafeIPListUpdateEventArgs).list;
            (System.Windows.Application.Current as App).Dispatcher.Invoke(new UpdateCafeIPInfoListDelegate(UpdateIPInfoList), list);
        }
        /// <summary>
        /// Runs on the UI thread and rebuilds the list from scratch, so an empty input leaves the
        /// collection empty. Every Add raises its own change notification before the final sort.
        /// </summary>
        public static void UpdateIPInfoList(List<global::PCCafeHostUI.Contexts.PCCafe.PCCafeIPInfo> list)
        {
            listCafeIP _IpList = PCCafeIPInfoInstance.IPList;

            _IpList.Clear();
            foreach (Contexts.PCCafe.PCCafeIPInfo item in list)
            {
                PCCafeIPInfo newIPInfo = new PCCafeIPInfo
                {
                    IPBytes = (uint)item.IPStart,
                    IPExpireTime = item.ExpireTime
                };

                _IpList.Add(newIPInfo);
            }

            // The anonymous method only adapts Compare's object signature to Comparison<T>;
            // calling it on a rather than on b makes no difference.
            _IpList.Sort(delegate(PCCafeIPInfo a, PCCafeIPInfo b) { return a.Compare(a, b); });
        }

        /// <summary>
        /// Dispatcher.Invoke needs a concrete delegate type. The list-taking signature here makes
        /// the constructor bind to the public overload, not the event handler.
        /// </summary>
        private delegate void UpdateCafeIPInfoListDelegate(List<global::PCCafeHostUI.Contexts.PCCafe.PCCafeIPInfo> list);

        /// <summary>
        /// select PCCafeInfo by index
        /// </summary>
        /// <param name="idx"></param>
        public static PCCafeIPInfo GetItem(int idx)
        {
            PCCafeIPInfos iplist = PCCafeIPInfoInstance;

            listCafeIP _IpList = iplist.IPList;

            // The test idx > Count - 1 is the same as idx >= Count. On an empty list Count - 1 is
            // -1, so every index returns null.
            if (idx < 0 || idx > _IpList.Count - 1)
                return null;

            return _IpList[idx];
        }
    }
}
