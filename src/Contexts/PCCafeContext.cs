/*
 * Keeps one shared PCCafe object that holds two lists: cafes keyed by CID, and IP ranges keyed by
 * start, end and CIDR together. Each list also has a "current" entry and an index or ID that is
 * stored separately from it. AddCafe and AddCafeIP replace an entry with the same key where it
 * stands, or append the entry if no key matches. Setting CurrentCafe or CurrentIP raises that
 * side's event with a list holding the new value, or an empty list for null. The ErrorCode enum
 * lists result codes: non-negative ones for success and login status, and negative ones that count
 * up from Int32.MinValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PCCafeHostUI.Contexts
{
    public class PCCafe
    {
	/// <summary>
	/// Holds the shared instance. GetInstance fills it on first use, and the static field keeps it
	/// from then on.
	/// </summary>
	private static PCCafe m_instance;

        #region PCCafe 변수
        /// <summary>
        /// Only CurrentCafeID reads and writes this field. Nothing here keeps it in step with
        /// m_currentCafe or CafeList.
        /// </summary>
        private int m_currentCafeId;
        private PCCafeInfo m_currentCafe;
	private List<PCCafeInfo> m_CafeList;
 
        #endregion

        #region PCCafeIP 변수
        /// <summary>
        /// Only CurrentIPIdx reads and writes this field. Nothing here ties it to m_currentIP or to
        /// a position in CafeIPList.
        /// </summary>
        private int m_currentIPIdx;
        private PCCafeIPInfo m_currentIP;
        private List<PCCafeIPInfo> m_CafeIPList;
        #endregion

        /// <summary>
        /// The class declares no private constructor, so new PCCafe() still works. Such an instance
        /// gets its own lists and events; only callers that come through here share state.
        /// </summary>
        public static PCCafe GetInstance()
        {
            if( m_instance == null )
            {
                m_instance = new PCCafe();
            }

            return m_instance;
        }

        public static PCCafe PCCafeInstance
        {
            get { return GetInstance(); }
        }

        #region PCCafe Method
        /// <summary>
        /// CID alone identifies a cafe: FindCafeIdx and AddCafe compare only CID, never Cafename.
        /// </summary>
        public class PCCafeInfo : IComparer
        {
            private Int32 m_CID;//pccafe ID
            private String m_Cafename;//pccafe name

            public Int32 CID { get { return m_CID; } set { m_CID = value; } }
            public String Cafename { get { return m_Cafename; } set { m_Cafename = value; } }

            /// <summary>
            /// The sign of the CID difference gives the order, e.g. CIDs 3 and 7 give -4, so 3
            /// sorts first. Arguments that are not PCCafeInfo fail the cast with
            /// InvalidCastException.
            /// </summary>
            public Int32 Compare(Object x, Object y)
            {
                return (((PCCafeInfo)x).CID - ((PCCafeInfo)y).CID);
            }
        }

        public class CafeListUpdateEventArgs : EventArgs
        {
            public List<PCCafeInfo> list;

            public CafeListUpdateEventArgs(List<PCCafeInfo> list)
            {
                this.list = list;
            }
        }
        /// <summary>
        /// Declared as a plain EventHandler, so handlers get EventArgs and must cast it to
        /// CafeListUpdateEventArgs to reach the list.
        /// </summary>
        public event EventHandler CafeListUpdateEvent;

        public PCCafeInfo CurrentCafe
        {
            get { return m_currentCafe; }
            // The value is stored before handlers run, so they see it through CurrentCafe. AddCafe
            // and ClearCafeList never raise this event; only this setter does.
            set
            {
                m_currentCafe = value;
                // With no subscribers the event field is null, and invoking it would throw
                // NullReferenceException.
                if (CafeListUpdateEvent != null)
                {
                    List<PCCafeInfo> list = new List<PCCafeInfo>();
                    if (value != null)
                    {
                        list.Add(value);
                    }
                    CafeListUpdateEvent(this, new CafeListUpdateEventArgs(list));
                }
            }
        }

        public Int32 CurrentCafeID
        {
            get { return m_currentCafeId; }
            set
            {
                m_currentCafeId = value;
            }
        }

        /// <summary>
        /// Returns the live list, so callers who add to it directly skip the key check in AddCafe.
        /// </summary>
        public List<PCCafeInfo> CafeList
        {
            get
            {
                if (m_CafeList == null)
                {
                    m_CafeList = new List<PCCafeInfo>();
                }
                return m_CafeList;
            }
        }

        /// <summary>
        /// Leaves CurrentCafe and CurrentCafeID as they were, even if they named a cafe that was in
        /// the list.
        /// </summary>
        public void ClearCafeList()
        {
            this.CafeList.Clear();
        }

        /// <summary>
        /// For example, with CIDs [1, 2] in the list, adding CID 2 under a new name replaces index
        /// 1 and the count stays 2. On an empty list the lookup lambda never runs, so even a null
        /// cafe gets appended.
        /// </summary>
        public void AddCafe(PCCafeInfo cafe)
        {
            int i = FindCafeIdx(cafe);
            if (i >= 0)
            {
                this.CafeList[i] = cafe;
                return;
            }
            this.CafeList.Add(cafe);
        }

        /// <summary>
        /// FindIndex gives the first match or -1 when no entry has the CID.
        /// </summary>
        public Int32 FindCafeIdx(PCCafeInfo cafe)
        {
            return this.CafeList.FindIndex(info => info.CID == cafe.CID);
        }

        /// <summary>
        /// Builds a throwaway probe with only CID set, since the lookup reads nothing else.
        /// </summary>
        public Int32 FindCafeIdx(Int32 CID)
        {
            PCCafeInfo cafe = new PCCafeInfo();
            cafe.CID = CID;
            return FindCafeIdx(cafe);
        }

        public void AddEventHandlerForPCCafeList(EventHandler handler)
        {
            CafeListUpdateEvent += handler;
        }

        public void SubtractEventHandlerForPCCafeList(EventHandler handler)
        {
            CafeListUpdateEvent -= handler;
        }


        #endregion


        #region PCCafeIP Method
        /// <summary>
        /// IPStart, IPEnd and CIDR together form the key. Compare below looks only at ExpireTime.
        /// </summary>
        public class PCCafeIPInfo : IComparer
        {
            /*
             [IP 주소 저장하기]
             Int(127.0.0.1) = (127 * 16777216) + (0 * 65536) + (0 * 256) + 1
             Int(192.168.10.1) = (192 * 16777216) + (168 * 65536) + (10 * 256) + 1
             */
            private UInt64 m_IPStart;
            private UInt64 m_IPEnd;
            private UInt64 m_CIDR;
            private DateTime m_ExpireTime;

            public UInt64 IPStart { get { return m_IPStart; } set { m_IPStart = value; } }
            public UInt64 IPEnd { get { return m_IPEnd; } set { m_IPEnd = value; } }
            public UInt64 CIDR { get { return m_CIDR; } set { m_CIDR = value; } }

            public DateTime ExpireTime { get { return m_ExpireTime; } set { m_ExpireTime = value; } }
            /// <summary>
            /// Packs the time into decimal digits: year minus 2000 from 10^13 up, then two digits
            /// each for month, day, hour, minute and second, and three for milliseconds. E.g. hour
            /// 14, minute 5, second 30 and millisecond 250 add 140000000 + 500000 + 30000 + 250 =
            /// 140530250.
            /// </summary>
            public UInt64 ulExpireTime
            {
                get
                {
                    return ((UInt64)(m_ExpireTime.Year - 2000) * 10000000000000) + ((UInt64)(m_ExpireTime.Month * 100000000000))
                        + ((UInt64)m_ExpireTime.Day * 1000000000) + ((UInt64)(m_ExpireTime.Hour * 10000000))
                        + ((UInt64)(m_ExpireTime.Minute * 100000)) + ((UInt64)(m_ExpireTime.Second * 1000)) + ((UInt64)(m_ExpireTime.Millisecond));
                }
                // Peels fields off the low end: three digits for milliseconds, then two digits
                // each. For 140530250 that gives 250, 30, 5, 14. The year keeps only two digits,
                // so only 2000–2099 come back unchanged. Zero or out-of-range parts, such as month
                // 0, make the DateTime constructor throw ArgumentOutOfRangeException.
                set
                {
                    UInt64 temp = value;
                    int millisecond = (int)(temp % 1000);
                    temp /= 1000;
                    int sec = (int)(temp % 100);
                    temp /= 100;
                    int minute = (int)(temp % 100);
                    temp /= 100;
                    int hour = (int)(temp % 100);
                    temp /= 100;
                    int day = (int)(temp % 100);
                    temp /= 100;
                    int month = (int)(temp % 100);
                    temp /= 100;
                    int year = 2000 + (int)(temp % 100);
                    m_ExpireTime = new DateTime(year, month, day, hour, minute, sec, millisecond);
                }
            }

            /// <summary>
            /// Orders by expiry ticks, earlier first, and returns 0 for equal times whatever the
            /// ranges are.
            /// </summary>
            public Int32 Compare(Object x, Object y)
            {
                if (((PCCafeIPInfo)x).ExpireTime.Ticks > ((PCCafeIPInfo)y).ExpireTime.Ticks)
                    return 1;
                if (((PCCafeIPInfo)x).ExpireTime.Ticks < ((PCCafeIPInfo)y).ExpireTime.Ticks)
                    return -1;
                return 0;
            }
        }

        public class CafeIPListUpdateEventArgs : EventArgs
        {
            public List<PCCafeIPInfo> list;

            public CafeIPListUpdateEventArgs(List<PCCafeIPInfo> list)
            {
                this.list = list;
            }
        }
        /// <summary>
        /// Same pattern as CafeListUpdateEvent: handlers must cast EventArgs to
        /// CafeIPListUpdateEventArgs.
        /// </summary>
        public event EventHandler CafeIPListUpdateEvent;

        public PCCafeIPInfo CurrentIP
        {
            get { return m_currentIP; }
            // Stores the value, then gives handlers a list with it, or an empty list for null.
            // AddCafeIP and ClearCafeIPList never raise this event.
            set
            {
                m_currentIP = value;
                if (CafeIPListUpdateEvent != null)
                {
                    List<PCCafeIPInfo> list = new List<PCCafeIPInfo>();
                    if (value != null)
                    {
                        list.Add(value);
                    }
                    CafeIPListUpdateEvent(this, new CafeIPListUpdateEventArgs(list));
                }
            }
        }

        public Int32 CurrentIPIdx
        {
            get { return m_currentIPIdx; }
            set
            {
                m_currentIPIdx = value;
            }
        }

        /// <summary>
        /// Created on first access and returned live, like CafeList.
        /// </summary>
        public List<PCCafeIPInfo> CafeIPList
        {
            get
            {
                if (m_CafeIPList == null)
                {
                    m_CafeIPList = new List<PCCafeIPInfo>();
                }
                return m_CafeIPList;
            }
        }

        public void ClearCafeIPList()
        {
            this.CafeIPList.Clear();
        }

        /// <summary>
        /// For example, re-adding a range with the same start, end and CIDR but a later ExpireTime
        /// replaces the old entry where it stands instead of adding a duplicate.
        /// </summary>
        public void AddCafeIP(PCCafeIPInfo cafeIP)
        {
            int i = FindCafeIPIdx(cafeIP);
            if (i >= 0)
            {
                this.CafeIPList[i] = cafeIP;
                return;
            }
            this.CafeIPList.Add(cafeIP);
        }

        public Int32 FindCafeIPIdx(PCCafeIPInfo cafeIP)
        {
            // All three values must be equal. A range that merely contains an address does not
            // match.
            return this.CafeIPList.FindIndex(info => info.IPStart == cafeIP.IPStart && info.IPEnd == cafeIP.IPEnd && info.CIDR == cafeIP.CIDR);
        }

        /// <summary>
        /// The probe sets start and end to IP and CIDR to 0xFFFFFFFF. It finds only entries stored
        /// in exactly that form, not an entry whose wider range holds IP.
        /// </summary>
        public Int32 FindCafeIPIdx(UInt64 IP)
        {
            PCCafeIPInfo cafeIP = new PCCafeIPInfo();
            cafeIP.IPStart = IP;
            cafeIP.IPEnd = IP;
            cafeIP.CIDR = 0xFFFFFFFF;
            return FindCafeIPIdx(cafeIP);
        }

        public void AddEventHandlerForPCCafeIPList(EventHandler handler)
        {
            CafeIPListUpdateEvent += handler;
        }

        public void SubtractEventHandlerForPCCafeIPList(EventHandler handler)
        {
            CafeIPListUpdateEvent -= handler;
        }
        #endregion
    }


    #region ErrorCode
    /// <summary>
    /// Each member has an explicit value, so reordering members keeps every number the same. A new
    /// code needs a value not yet used; the next free one is -0x7FFFFFD1 - 1.
    /// </summary>
    enum ErrorCode : Int32
    {
        RESULT_SUCCESS = 0,
        RESULT_DB_LOGIN_IP_NO_REGISTED= 1,
        RESULT_DB_LOGIN_IP_NO_EXTENDED = 2,
        RESULT_DB_LOGIN_KEY_NO_REGISTED = 3,
        RESULT_DB_LOGIN_KEY_NO_EXTENDED = 4,
        RESULT_DB_LOGIN_KEY_MAC_DIFFERENT = 5,

        /// <summary>
        /// Written as -0x7FFFFFFF - 1 because 0x80000000 is a uint literal, and negating it gives a
        /// long that cannot be an Int32 enum value. The result is Int32.MinValue.
        /// </summary>
        RESULT_FAIL = -0x7FFFFFFF - 1,
        RESULT_NO_LOGIN = -0x7FFFFFFE - 1,//(-2147483647),
        RESULT_SERVICE_DIFFERENT = -0x7FFFFFFD - 1, //(-2147483646),
        RESULT_CANNOT_DELETE_IP_IN_USE = -0x7FFFFFFC - 1,	//(-2147483645),
        RESULT_HAS_NO_CAFE = -0x7FFFFFFB - 1,	//(-2147483644),

        /// <summary>
        /// The startup failure group continues the sequence one above RESULT_HAS_NO_CAFE.
        /// </summary>
        RESULT_SYSTEM_INIT_WINSOCK_FAIL = -0x7FFFFFFA - 1, //(-2147483643),
        RESULT_SYSTEM_INIT_CREATE_FAIL_LISTENSOCKET = -0x7FFFFFF9 - 1, //(-2147483642),
	    RESULT_SYSTEM_INIT_BIND_FAIL_LISTENSOCKET= -0x7FFFFFF8 - 1, //(-2147483641),
		RESULT_SYSTEM_INIT_LISTEN_FAIL_LISTENSOCKET= -0x7FFFFFF7- 1, //(-2147483640),
        RESULT_SYSTEM_INIT_CREATE_FAIL_ACCEPT_THREAD = -0x7FFFFFF6 - 1,	//(-2147483639),
        RESULT_SYSTEM_INIT_CREATE_FAIL_WORK_THREAD = -0x7FFFFFF5 - 1,	//(-2147483638),
        RESULT_SYSTEM_INIT_CREATE_FAIL_DB_THREAD = -0x7FFFFFF4 - 1,	//(-2147483637),
        RESULT_SYSTEM_INIT_CREATE_FAIL_IOCP_THREAD = -0x7FFFFFF3 - 1,	//(-2147483636),
        RESULT_SYSTEM_INIT_CREATE_FAIL_IOCP_HANDLE = -0x7FFFFFF2 - 1,	//(-2147483635),
        RESULT_SYSTEM_INIT_DB_CONNECT_FAIL = -0x7FFFFFF1 - 1, //(-2147483634),
        RESULT_SYSTEM_INIT_CREATE_FAIL_CLIENTSOCKET = -0x7FFFFFF0 - 1, //(-2147483633),
        RESULT_SYSTEM_INIT_CONNECT_FAIL_CLIENTSOCKET = -0x7FFFFFEF - 1, //(-2147483632),
        RESULT_SYSTEM_INIT_CREATE_FAIL_CLIENTSOCKET_THREAD = -0x7FFFFFEE - 1,	//(-2147483631),
        RESULT_SYSTEM_INIT_CREATE_LOGFILE_FAIL = -0x7FFFFFED - 1,	//(-2147483630),
	    RESULT_SYSTEM_INIT_GET_MACADDR_FAIL= -0x7FFFFFEC - 1, //(-2147483629)

        /// <summary>
        /// Socket codes come next, each one above the last.
        /// </summary>
        RESULT_SOCKET_NOT_ACTIVE = -0x7FFFFFEB - 1, //(-2147483628),
        RESULT_SOCKET_NOT_INIT = -0x7FFFFFEA - 1, //(-2147483627),
        RESULT_SOCKET_CREATE_FAIL = -0x7FFFFFE9 - 1, //(-2147483626),
        RESULT_SOCKET_CONNECT_FAIL = -0x7FFFFFE8 - 1, //(-2147483625),
        RESULT_SOCKET_DISCONNECTED = -0x7FFFFFE7 - 1, //(-2147483624),
        RESULT_SOCKET_READ_FAIL = -0x7FFFFFE6 - 1, //(-2147483623),
        RESULT_SOCKET_WRITE_FAIL = -0x7FFFFFE5 - 1, //(-2147483622),
        RESULT_SOCKET_TIMEOUT = -0x7FFFFFE4 - 1, //(-2147483621)

        /// <summary>
        /// Database query and login codes follow. Unlike the small positive login statuses, these
        /// are failures.
        /// </summary>
        RESULT_DB_QUERY_EXECUTE_FAIL = -0x7FFFFFE3 - 1, //(-2147483620),
        RESULT_DB_QUERY_NORESULT = -0x7FFFFFE2 - 1, //(-2147483619),
	    RESULT_DB_SYSTEM_FAIL= -0x7FFFFFE1 - 1, //(-2147483618),
        RESULT_DB_LOGIN_ID_NOT_EXIST = -0x7FFFFFE0 - 1, //(-2147483617),
        RESULT_DB_LOGIN_PASSWORD_WRONG = -0x7FFFFFDF - 1, //(-2147483616),
        RESULT_DB_PCCAFE_ID_WRONG = -0x7FFFFFDE - 1, //(-2147483615)
        RESULT_DB_PCCAFE_IP_EXIST = -0x7FFFFFDD - 1, //(-2147483614),
        RESULT_DB_LOGIN_KEY_EXPIRED = -0x7FFFFFDC - 1, //(-2147483613)
	    RESULT_DB_LOGIN_KEY_NODATA= -0x7FFFFFDB - 1, //(-2147483612),

        /// <summary>
        /// Host name lookup codes follow, up to RESULT_HOSTNAME_IS_IPV6.
        /// </summary>
        RESULT_HOSTNAME_FAULT = -0x7FFFFFDA - 1, //(-2147483611),
	    RESULT_HOSTNAME_ISNOT_IPADDR= -0x7FFFFFD9 - 1, //(-2147483610),
	    RESULT_HOSTNAME_WSAHOST_NOT_FOUND = -0x7FFFFFD8 - 1, //(-2147483609),
		RESULT_HOSTNAME_WSANO_DATA= -0x7FFFFFD7 - 1, //(-2147483608),
		RESULT_HOSTNAME_GET_HOST_FAIL = -0x7FFFFFD6 - 1, //(-2147483607),
        RESULT_HOSTNAME_UNKNOWN = -0x7FFFFFD5 - 1, //(-2147483606),
        RESULT_HOSTNAME_EMPTY_LIST = -0x7FFFFFD4 - 1, //(-2147483605),
		RESULT_HOSTNAME_IS_IPV6	= -0x7FFFFFD3 - 1, //(-2147483604)
        /// <summary>
        /// This is the last and highest negative value, -2147483603, even though it belongs with
        /// the database login codes.
        /// </summary>
        RESULT_DB_LOGIN_TRIAL_ID_USED = -0x7FFFFFD2 - 1, //(-2147483603)
    };

    #endregion
}
