/*
 * Login page kept as a lazily created shared Instance. On load it either jumps straight to the
 * cafe IP list when already logged in, or prepares the form: it optionally sends a login using the
 * stored ID and key, restores the last ID, places focus and clears any previously selected cafe
 * and fetched lists. Button clicks and Enter in either box hash the typed password with SHA-256
 * and pass it to SendLogin. SendLogin redirects to the system-init page when the host is not
 * connected; otherwise it records the attempt in Config and sends a login packet over the app
 * socket.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using PCCafeHostUI.Contexts;
using PCCafeHostUI.Network;
using PCCafeHostUI.Util;

namespace PCCafeHostUI.Views
{
    /// <summary>
    /// pageLogin.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class pageLogin : Page
    {
        private static pageLogin m_instance;
        public static pageLogin Instance
        {
            get {
                if (m_instance == null)
                {
                    m_instance = new pageLogin();
                }

                return m_instance;
            }
        }

        public pageLogin ()
        {
            InitializeComponent();
        }

        // Page Events
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (Auth.Instance.IsLogin == true)
            {
                ((windowMain)Application.Current.MainWindow).MainFrame.Content = pageCafeIPList.Instance;
            }
            else
            {
                // Auto-login sends only when both the stored ID and temp key are non-empty. The
                // stored key goes out unchanged, because unlike a typed password it is not hashed
                // here.
                if (Config.Instance.AutoLogin)
                {
                    string id = Config.Instance.PreviousLoginID;
                    string password = Config.Instance.LoginTempKey;
                    if (!id.Equals(""))
                    {
                        if (!password.Equals(""))
                        {
                            SendLogin(id, password);
                        }
                    }
                }
                // This runs even after an automatic send, so the form is filled and focused while
                // the reply is pending.
                textBox_LOGIN_ID.Text = Config.Instance.PreviousLoginID;

                if (textBox_LOGIN_ID.Text.Length > 0)
                {
                    textBox_LOGIN_Password.Focus();
                }
                else
                {
                    textBox_LOGIN_ID.Focus();
                }
                checkBox_AutoLogin.IsChecked = Config.Instance.AutoLogin;
                
                PCCafe cafe = PCCafe.GetInstance();
                // 이전에 로그인 성공했던 post cafe id는 무조건 -1로
                cafe.CurrentCafe = null;
                cafe.CurrentCafeID = -1;
                // 이전에 가져온 카페 리스트를 초기화
                cafe.ClearCafeList();
                cafe.ClearCafeIPList();
            }
        }
        private void OnClick_ButtonLoginOK(object sender, RoutedEventArgs e)
        {
            SendLoginInLoginPage();
        }
        private void OnClick_ButtonGOTOHomepage(object sender, RoutedEventArgs e)
        {
            // Process.Start hands the configured page address to the system's default handler,
            // usually the browser.
            System.Diagnostics.Process.Start(Config.Instance.RegistPage);
        }
        private void OnClick_ButtonSendCSMail(object sender, RoutedEventArgs e)
        {
            // A mailto: target opens the user's default mail client addressed to the configured
            // support address.
            System.Diagnostics.Process.Start("mailto:" + Config.Instance.CSMailAddrress);
        }

        private void SendLoginInLoginPage()
        {
            string id = textBox_LOGIN_ID.Text;
            string password = AppUtil.ComputeSha256Hash(textBox_LOGIN_Password.Password);
            SendLogin(id, password);
        }

        private void SendLogin(string id, string password)
        {
            App app = ((App)Application.Current);
            // Without a host connection nothing is recorded or sent; the frame switches to the
            // system-init page instead.
            if (false == Auth.Instance.IsConnectHost)
            {
                ((windowMain)Application.Current.MainWindow).MainFrame.Content = pageSystemInit.Instance;
                return;
            }
            Config.Instance.LastTrialLoginID = id;
            Config.Instance.LastTrialLoginPassword = password;
            Packet sendPacket = new Packet();
            sendPacket.SetProtocol(Packet.PROTOCOL_ID.PROTOCOL_LOGIN);
            // The ID is written before the password, and each call passes its own fixed field size
            // to WriteData.
            sendPacket.WriteData(id, 33);
            sendPacket.WriteData(password, 257);
            app.m_socket.SendPacket(sendPacket);
        }

        private void OnKeyDown_textBox_LOGIN_ID(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking Enter as handled stops it from routing further; the login is sent only
                // when both fields have text.
                e.Handled = true;

                if (textBox_LOGIN_ID.Text.Length <= 0)
                {
                    return;
                }

                if (textBox_LOGIN_Password.Password.Length <= 0)
                {
                    return;
                }

                SendLoginInLoginPage();
            }
        }

        private void OnKeyDown_textBox_LOGIN_Password(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Same rule as the ID box, so pressing Enter in either field behaves identically.
                e.Handled = true;

                if (textBox_LOGIN_ID.Text.Length <= 0)
                {
                    return;
                }

                if (textBox_LOGIN_Password.Password.Length <= 0)
                {
                    return;
                }

                SendLoginInLoginPage();
            }
        }
    }
}
