/*
 * Exposes the auto-login choice as a bindable property behind a lazily created shared Instance.
 * Each set writes the value through to Config.Instance.AutoLogin and then notifies listeners.
 */
using System.ComponentModel;

namespace PCCafeHostUI.ViewModels
{
    public class PCCafeSetting_AutoLogin : INotifyPropertyChanged
    {
        private static PCCafeSetting_AutoLogin m_instance;
        public static PCCafeSetting_AutoLogin Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new PCCafeSetting_AutoLogin();
                }
                return m_instance;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // Locals
        private bool m_bAutoLogin;
        /// <summary>
        /// The backing field starts false and is never read back from Config, so the getter reports
        /// Config's value only after something sets this property.
        /// </summary>
        public bool AutoLogin
        {
            get { return m_bAutoLogin; }
            set
            {
                m_bAutoLogin = value;
                Config.Instance.AutoLogin = m_bAutoLogin;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("AutoLogin"));
                }
            }
        }
    }
}
