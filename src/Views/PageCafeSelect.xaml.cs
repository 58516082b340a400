/*
 * When the user picks a cafe from the list, sends a cafe-select packet carrying that cafe's CID
 * over the application's socket, then clears the selection.
 */
using System.Windows;
using System.Windows.Controls;
using PCCafeHostUI.ViewModels;
using PCCafeHostUI.Network;

namespace PCCafeHostUI.Views
{
    /// <summary>
    /// Interaction logic for PageCafeSelect.xaml
    /// </summary>
    public partial class pageCafeSelect : Page
    {
		private static pageCafeSelect	m_instance;

		public static pageCafeSelect Instance
		{
			get
			{
				if (m_instance == null)
					m_instance = new pageCafeSelect();

				return m_instance;
			}
		}

		public pageCafeSelect()
        {
            InitializeComponent();
		}

        public void refreshPCCafeList()
		{

		}
		private void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs args)
		{
			ListBox listBoxSender = sender as ListBox;

			if (listBoxSender == null)
			{
				return;
			}

			int selectedIndex = listBoxSender.SelectedIndex;

			// An index of -1 comes from the reset below re-raising this event, and it sends
			// nothing.
			if (selectedIndex >= 0)
			{
				App curApp = (App)Application.Current;

				Packet packet = new Packet();
				packet.SetProtocol(Packet.PROTOCOL_ID.PROTOCOL_LOGIN_PCCAFE_SELECT);

				PCCafeInfo item = PCCafeInfos.GetItem(selectedIndex);
				// Returning here skips the selection reset, so a missing item leaves its row
				// selected.
				if (item == null)
					return;

				packet.WriteData(item.CID);

				curApp.m_socket.SendPacket(packet);
			}

			listBoxSender.SelectedIndex = -1;
		}
	}
}
