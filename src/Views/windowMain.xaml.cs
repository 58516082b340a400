/*
 * Main window that hosts the page frame. It removes the keyboard gestures for back and forward
 * navigation and polls the host connection with a one-second timer, switching the frame to the
 * system-init page whenever the connection is down. Closing the window stops the socket's packet
 * parser.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;

using PCCafeHostUI.Network;
using PCCafeHostUI.Contexts;
using PCCafeHostUI.Util;

namespace PCCafeHostUI.Views
{
    /// <summary>
    /// windowMain.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class windowMain : System.Windows.Window
    {
        DispatcherTimer dispatcherTimer = null;

        public windowMain()
        {
            InitializeComponent();

            // These are static commands, so clearing their gestures affects the whole application
            // and stops keys such as Alt+Left from navigating the frame's history.
            NavigationCommands.BrowseBack.InputGestures.Clear();
            NavigationCommands.BrowseForward.InputGestures.Clear();
            
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(SetHostStatus);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();

            if (false == Auth.Instance.IsConnectHost)
            {
                MainFrame.Content = Views.pageSystemInit.Instance;
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // The parser thread is a foreground thread; the process ends only once it stops.
            App curApp = (App)Application.Current;
            if (curApp.m_socket != null)
                curApp.m_socket.StopPacketParser();
        }

        public void SetHostStatus(object sender, EventArgs e)
        {
            // Skipping the reassignment while the system-init page is already shown stops every
            // tick from navigating to it again.
            if (false == (MainFrame.Content is Views.pageSystemInit))
            {
                if (false == Auth.Instance.IsConnectHost)
                {
                    MainFrame.Content = Views.pageSystemInit.Instance;
                }
            }
        }
    }
}
