using System.Windows;
using PCCafeHostUI.Network;
using PCCafeHostUI.ViewModels;

namespace PCCafeHostUI
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Link to the host service; pageSystemInit creates it on the first connect.
        /// </summary>
        public SocketClient m_socket = null;

        protected override void OnStartup(StartupEventArgs e)
        {
            // The list view-models subscribe to PCCafe's updates when created, so they are made
            // before any reply can arrive.
            PCCafeInfos.GetInstance();
            PCCafeIPInfos.GetInstance();

            base.OnStartup(e);
        }
    }
}
