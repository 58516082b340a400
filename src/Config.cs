using PCCafeHostUI.Properties;

namespace PCCafeHostUI
{
    /// <summary>
    /// Single shared instance for the program's settings. The login values are user settings,
    /// saved as soon as they are set; the host and page values come from App.config; the last
    /// tried login is held in memory only.
    /// </summary>
    class Config
    {
        static private Config m_instance = null;
        static public Config Instance
        {
            get
            {
                if (m_instance == null)
                    m_instance = new Config();
                return m_instance;
            }
        }

        public string PreviousLoginID
        {
            get { return Settings.Default.PreviousLoginID; }
            set
            {
                Settings.Default.PreviousLoginID = value;
                Settings.Default.Save();
            }
        }

        public bool AutoLogin
        {
            get { return Settings.Default.AutoLogin; }
            set
            {
                Settings.Default.AutoLogin = value;
                Settings.Default.Save();
            }
        }

        public string LoginTempKey
        {
            get { return Settings.Default.LoginTempKey; }
            set
            {
                Settings.Default.LoginTempKey = value;
                Settings.Default.Save();
            }
        }

        public string LastTrialLoginID { get; set; }
        public string LastTrialLoginPassword { get; set; }

        public string HostIP
        {
            get { return Settings.Default.HostIP; }
        }

        public int HostPort
        {
            get { return Settings.Default.HostPort; }
        }

        public string CSMailAddrress
        {
            get { return Settings.Default.CSMailAddrress; }
        }

        public string RegistPage
        {
            get { return Settings.Default.RegistPage; }
        }
    }
}
