/*
 * Holds one bindable ID string, initially "Test", behind a lazily created shared Instance; setting
 * ID raises PropertyChanged so bound views refresh.
 */
using System.ComponentModel;

namespace PCCafeHostUI.ViewModels
{
    public class PCCafeID : INotifyPropertyChanged
    {
        private static PCCafeID m_instance;
        public static PCCafeID Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new PCCafeID();
                }
                return m_instance;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // Locals
        private string m_ID = "Test";
        public string ID
        {
            get { return m_ID; }
            set
            {
                m_ID = value;
                // PropertyChanged is null until something subscribes, so this check keeps a set
                // with no listeners from throwing.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ID"));
                }
            }
        }
    }
}
