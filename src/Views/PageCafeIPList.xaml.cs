/*
 * Shows the cafe list and the registered IP list from shared view-model collections, and lets the
 * user delete an IP, mail customer support or log out. Deleting and logging out only send packets
 * over the application's socket, and neither changes a list on this page. Both list boxes undo
 * each selection straight away, so they behave as display-only lists.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using PCCafeHostUI.ViewModels;

namespace PCCafeHostUI.Views
{
    /// <summary>
    /// Interaction logic for pageCafeIPList.xaml
    /// </summary>
    public partial class pageCafeIPList : Page
    {
		private static pageCafeIPList	m_instance;

		/// <summary>
		/// Creates the page on first access and returns that same page afterwards.
		/// </summary>
		public static pageCafeIPList Instance
		{
			get
			{
				if (m_instance == null)
					m_instance = new pageCafeIPList();

				return m_instance;
			}
		}

		public pageCafeIPList()
        {
            InitializeComponent();

			// Because the shared collections are bound here, the lists follow those collections
			// for the life of the page.
			CAFE_LIST_ListBox.ItemsSource = PCCafeInfos.PCCafeInfoInstance.CafeList;
			IP_List_ListBox.ItemsSource = PCCafeIPInfos.PCCafeIPInfoInstance.IPList;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			System.Resources.ResourceManager res = Properties.Resources.ResourceManager;

			// TEXT CONTENTS INIT
			textBlock_IPList_ID.Text = res.GetString("UI_Page_Login_ID") + " :";
			textBlock_IPList_ID_Value.Text = Config.Instance.PreviousLoginID;
		} // End Of void OnLoaded(object sender, RoutedEventArgs e)

		private void OnItemDeleteButtonClick(object sender, RoutedEventArgs e)
		{
			Button btnSender = sender as Button;

			if (btnSender == null)
				return;

			// The clicked button sits inside a row whose container carries that row's PCCafeIPInfo
			// as its DataContext.
			PCCafeIPInfo selectedIP = (btnSender.Parent as FrameworkElement).DataContext as PCCafeIPInfo;

			if (selectedIP != null)
			{
				
				ulong ip = selectedIP.IPBytes;
				ulong cidr = 0xFFFFFFFF;
				
				App curApp = (App)Application.Current;

				Network.Packet packet = new Network.Packet();
				packet.SetProtocol(Network.Packet.PROTOCOL_ID.PROTOCOL_IP_DELETE);

				// The same address is written twice, followed by a mask with 32 set bits.
				packet.WriteData(ip);
				packet.WriteData(ip);
				packet.WriteData(cidr);

				curApp.m_socket.SendPacket(packet);

			} // End Of if (selectedIP != null)

			return;
		} // End Of void OnItemDeleteButtonClick(object sender, RoutedEventArgs e)

		private void OnClick_ButtonSendCSMail(object sender, RoutedEventArgs e)
		{
			// Hands a mailto link to the shell, which opens the registered mail client.
			System.Diagnostics.Process.Start("mailto:" + Config.Instance.CSMailAddrress);

			return;
		} // End Of OnClick_ButtonSendCSMail(object sender, RoutedEventArgs e)

		private void OnIPListBoxSelectionChanged(object sender, SelectionChangedEventArgs args)
		{
			ListBox listBoxSender = sender as ListBox;

			if (listBoxSender == null)
			{
				return;
			}

			// Clearing the selection raises SelectionChanged once more; that second call finds -1
			// already set and stops, so a row never stays highlighted.
			listBoxSender.SelectedIndex = -1;

			return;
		}
		private void OnCafeListBoxSelectionChanged(object sender, SelectionChangedEventArgs args)
		{
			ListBox listBoxSender = sender as ListBox;

			if (listBoxSender == null)
			{
				return;
			}

			listBoxSender.SelectedIndex = -1;

			return;
		}

		private void OnClickLogoutButton(object sender, RoutedEventArgs e)
		{
			App curApp = (App)Application.Current;

			Network.Packet packet = new Network.Packet();
			// The logout packet carries no payload.
			packet.SetProtocol(Network.Packet.PROTOCOL_ID.PROTOCOL_LOGOUT);

			curApp.m_socket.SendPacket(packet);

			return;
		} // End Of OnClickLogoutButton(object sender, RoutedEventArgs e)
	}
}
