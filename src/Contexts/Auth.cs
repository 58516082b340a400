using System.Threading;
using System.Windows;

namespace PCCafeHostUI.Contexts
{
    /// <summary>
    /// Process-wide state flags, shared between the socket threads and the UI. The one instance
    /// is made with the class, so every thread sees the same one.
    /// </summary>
    class Auth
    {
        static private Auth m_instance = new Auth();
        static public Auth Instance
        {
            get
            {
                return m_instance;
            } 
        }

        private Mutex m_procServiceMutex = new Mutex();
        private bool m_bExistService = true;
        private bool m_bRunningService = true;

        bool m_bIsConnectHost = false;
        public bool IsConnectHost
        {
            get
            {
                return m_bIsConnectHost;
            }
            set
            {
                m_bIsConnectHost = value;
            }
        }

        bool m_bIsLogin = false;
        public bool IsLogin
        {
            get
            {
                return m_bIsLogin;
            }
            set
            {
                m_bIsLogin = value;
            }
        }

        public bool ExistService
        {
            get { return m_bExistService; }
            set
            {
                m_bExistService = value;
            }
        }

        /// <summary>
        /// SocketClient sets this to false after more than 5 straight connect failures.
        /// </summary>
        public bool RunningService
        {
            get { return m_bRunningService; }
            set
            {
                m_bRunningService = value;
            }
        }
    }
}
