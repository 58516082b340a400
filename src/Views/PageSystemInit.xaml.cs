/*
 * Connects to the local host service at startup, launches the service program when no connection
 * can be made, and moves on to the login page once connected. A one-second DispatcherTimer runs
 * Check on the UI thread, and Check acts on m_CurrentStatus. The connect callback and the service
 * process's Exited handler also change that state from other threads, so every read and write goes
 * through m_CurrentStatusMutex. The usual path is CHECK_CONNECT_SERVICE, then CONNECTING_SERVICE,
 * then OK on success; on failure it goes to CHECK_SERVICE, START_SERVICE, WAIT_SERVICE_INIT and
 * WAITING_SERVICE_INIT, then back to the connect check.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics;
using PCCafeHostUI.Network;
using PCCafeHostUI.Util;
using PCCafeHostUI.Contexts;

namespace PCCafeHostUI.Views
{
    /// <summary>
    /// Interaction logic for pageSystemInit.xaml
    /// </summary>
    public partial class pageSystemInit : Page
    {
		/// <summary>
		/// These are the startup check states; Check advances some of them on each tick, and
		/// callbacks set the others.
		/// </summary>
		enum CHECK_STATUS
		{
			CHECK_CONNECT_SERVICE = 0,
			CONNECTING_SERVICE,
			CHECK_SERVICE,
			START_SERVICE,
			WAIT_SERVICE_INIT,
			WAITING_SERVICE_INIT,
			OK,
		}

		private static pageSystemInit	m_instance;

		DispatcherTimer m_dispatcherTimer;

		/// <summary>
		/// A System.Threading.Mutex can be re-entered by the thread that owns it, so a connect
		/// callback arriving on the UI thread while Check holds the mutex would not block.
		/// </summary>
		Mutex m_CurrentStatusMutex = new Mutex();
		CHECK_STATUS m_CurrentStatus;
		/// <summary>
		/// Counts ticks spent in WAITING_SERVICE_INIT, which drives the countdown.
		/// </summary>
		int m_waitCount;

		public static pageSystemInit Instance
		{
			get
			{
				if (m_instance == null)
					m_instance = new pageSystemInit();

				return m_instance;
			}
		}

		public pageSystemInit()
        {
			InitializeComponent();
		}

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
			// Each load resets the state and starts a fresh timer, so coming back to the page
			// reruns the whole check.
			m_CurrentStatusMutex.WaitOne();
			m_CurrentStatus = CHECK_STATUS.CHECK_CONNECT_SERVICE;
			m_CurrentStatusMutex.ReleaseMutex();

			m_waitCount = 0;

			m_dispatcherTimer = new DispatcherTimer();
			m_dispatcherTimer.Tick += new EventHandler(Check);
			m_dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
			m_dispatcherTimer.Start();
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// In the OK state, replacing the frame content unloads this page, and the timer is
			// stopped here.
			m_dispatcherTimer.Stop();
		}

		private void Check(object sender, EventArgs e)
		{
			System.Resources.ResourceManager res	 = Properties.Resources.ResourceManager;
			App curApp					 = (App)Application.Current;

			m_CurrentStatusMutex.WaitOne();

			switch (m_CurrentStatus)
			{
				case CHECK_STATUS.CHECK_CONNECT_SERVICE:
					textBlock_Description.Text = res.GetString("UI_Page_SystemInit_Des_CheckNetwork");
					// A host connection that is already open goes straight to OK.
					if (!Auth.Instance.IsConnectHost)
					{
						// If Connect returns false the state stays here, and the next tick tries
						// again.
						if (CreateConnectionToHostService() == true)
						{
							m_CurrentStatus = CHECK_STATUS.CONNECTING_SERVICE;
						}
					}
					else
					{
						m_CurrentStatus = CHECK_STATUS.OK;
					}
					break;

				// This only shows text; the connect callback moves the state on.
				case CHECK_STATUS.CONNECTING_SERVICE:
					textBlock_Description.Text = res.GetString("UI_Page_SystemInit_Des_Connect");
					break;

				case CHECK_STATUS.CHECK_SERVICE:
					textBlock_Description.Text = res.GetString("UI_Page_SystemInit_Des_CheckService");

					CheckHostServiceAndRun();

					// The process is only started here, and its Exited handler later moves the
					// state on from START_SERVICE.
					m_CurrentStatus = CHECK_STATUS.START_SERVICE;
					break;
				case CHECK_STATUS.START_SERVICE:
					textBlock_Description.Text = res.GetString("UI_Page_SystemInit_Des_StartService");
					break;

				case CHECK_STATUS.WAIT_SERVICE_INIT:
					m_waitCount = 0;
					m_CurrentStatus = CHECK_STATUS.WAITING_SERVICE_INIT;
					textBlock_Description.Text = res.GetString("UI_Page_SystemInit_Des_WaitServiceLoading");
					break;
				case CHECK_STATUS.WAITING_SERVICE_INIT:
					// Counting from 0, ticks with counts 0 to 9 show 10 down to 1 and each retry
					// the connection; the tick with count 10 clears the notice and goes back to
					// the connect check. A success on any retry sets OK through the callback.
					if (m_waitCount >= 10)
					{
						m_CurrentStatus = CHECK_STATUS.CHECK_CONNECT_SERVICE;
						textBlock_Notice.Text = "";
					}
					else
					{
						textBlock_Notice.Text = res.GetString("UI_Page_SystemInit_Noti_WaitServiceLoading") + (10 - m_waitCount);
						CreateConnectionToHostService();
					}
					m_waitCount++;
					break;

				case CHECK_STATUS.OK:
					// This assignment repeats every second until the page unloads.
					windowMain winMain = ((windowMain)curApp.MainWindow);
					winMain.MainFrame.Content = pageLogin.Instance;
					break;

			}

			m_CurrentStatusMutex.ReleaseMutex();
		}

		private bool CreateConnectionToHostService()
		{
			App curApp = (App)Application.Current;

			if (curApp.m_socket == null)
			{
				// One socket is created and then reused for every later attempt.
				curApp.m_socket = new SocketClient();
			}

			curApp.m_socket.StartPacketParser();

			return curApp.m_socket.Connect(Config.Instance.HostIP, Config.Instance.HostPort, (socketHandler, eventConnect) => {
				SocketClient.ConnectEventArgs connectEvent = eventConnect as SocketClient.ConnectEventArgs;

				if (connectEvent != null)
				{
					// A success sets OK from any state, including during the wait countdown.
					if (connectEvent.bSuccess == true)
					{
						m_CurrentStatusMutex.WaitOne();
						m_CurrentStatus = CHECK_STATUS.OK;
						m_CurrentStatusMutex.ReleaseMutex();
					}
					else
					{
						// The notice is a UI element, so the message is written through the
						// dispatcher, which runs the write on the UI thread.
						curApp.Dispatcher.Invoke(new Action(() => {
							textBlock_Notice.Text = connectEvent.errMessage;
						}));

						m_CurrentStatusMutex.WaitOne();
						// Failures during the wait countdown leave the state alone; only an
						// attempt made in CONNECTING_SERVICE moves on to launching the service.
						if(m_CurrentStatus == CHECK_STATUS.CONNECTING_SERVICE)
						{
							m_CurrentStatus = CHECK_STATUS.CHECK_SERVICE;
						}
						m_CurrentStatusMutex.ReleaseMutex();
					}
				}
			});
		}

		private void CheckHostServiceAndRun()
		{
			Process runCommand = new Process();
			// The program is looked for in the current working directory and is run with "-c".
			string filePath = Environment.CurrentDirectory + @"\PCCafeHost.exe";

			try
			{
				// SET RUN COMMAND INFO
				runCommand.StartInfo.UseShellExecute = false;
				runCommand.StartInfo.FileName = filePath;
				runCommand.StartInfo.Arguments = "-c";
				// SET RUN OPTION
				runCommand.StartInfo.UseShellExecute = true;
				runCommand.StartInfo.WindowStyle = ProcessWindowStyle.Normal;

				// SET EXITED EVENT HANDLER
				runCommand.EnableRaisingEvents = true;
				// No SynchronizingObject is set, so Exited is raised on a thread-pool thread,
				// which is why each branch takes the mutex.
				runCommand.Exited += (sender, e) => {
					Process processHandler = sender as Process;

					switch (processHandler.ExitCode)
					{
						// OK : WAIT SERVICE READY
						case 0:
							// Exit code 0 and the already-running code both lead into the wait
							// countdown.
							m_CurrentStatusMutex.WaitOne();
							m_CurrentStatus = CHECK_STATUS.WAIT_SERVICE_INIT;
							m_CurrentStatusMutex.ReleaseMutex();
							break;

						// SERVICE ALREADY STARTED STATUS : ALSO WAIT SERVICE READY
						case 0x420:		// 1056 == ERROR_SERVICE_ALREADY_RUNNING
							m_CurrentStatusMutex.WaitOne();
							m_CurrentStatus = CHECK_STATUS.WAIT_SERVICE_INIT;
							m_CurrentStatusMutex.ReleaseMutex();
							break;

						// ERROR STATUS : SHOW ERROR MESSAGE
						default:
							try
							{
								System.Resources.ResourceManager res = Properties.Resources.ResourceManager;
								string strTitle = res.GetString("Popup_EnvInitFail_Title");
								// The exit code is shown in hex, so 5 appears as "0x5".
								string strMessage = res.GetString("Popup_EnvInitFail_Main") + "\n"
									+ string.Format(res.GetString("Popup_EnvInitFail_Desc_LaunchServiceFail"), string.Format("0x{0:X}", processHandler.ExitCode));

								MessageBox.Show(strMessage, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
							}
							catch (Exception ex)
							{
								System.Resources.ResourceManager res = Properties.Resources.ResourceManager;
								string strTitle = res.GetString("Popup_Exception_Title");
								string strMessage = res.GetString("Popup_Exception_Main") + "\n";
								string[] stackLines = ex.StackTrace.Split(new char[] { '\n' });
								string sourceLines = string.Join("\n", stackLines, 0, 3); // system로 시작되는 stacktrace를 보여주지 않기 위해 앞부분 3줄만 사용
								strMessage += string.Format(res.GetString("Popup_Exception_Desc"), ex.Message, sourceLines);
								MessageBox.Show(strMessage, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
							}
							// Once the popup is closed, start over from the connect check.
							m_CurrentStatusMutex.WaitOne();
							m_CurrentStatus = CHECK_STATUS.CHECK_CONNECT_SERVICE;
							m_CurrentStatusMutex.ReleaseMutex();
							break;
					}
				};

				// RUN COMMAND
				runCommand.Start();
			}
			catch (Exception ex)
			{
				try
				{
					System.Resources.ResourceManager res = Properties.Resources.ResourceManager;
					string strTitle = res.GetString("Popup_EnvInitFail_Title");
					string strMessage = res.GetString("Popup_EnvInitFail_Main") + "\n"
						+ string.Format(res.GetString("Popup_EnvInitFail_Desc_LaunchServiceFail"), ex.Message);

					MessageBox.Show(strMessage, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
				}
				catch (Exception ex2)
				{
					System.Resources.ResourceManager res = Properties.Resources.ResourceManager;
					string strTitle = res.GetString("Popup_Exception_Title");
					string strMessage = res.GetString("Popup_Exception_Main") + "\n";
					string[] stackLines = ex2.StackTrace.Split(new char[] { '\n' });
					string sourceLines = string.Join("\n", stackLines, 0, 3);
					strMessage += string.Format(res.GetString("Popup_Exception_Desc"), ex2.Message, sourceLines);
					MessageBox.Show(strMessage, strTitle, MessageBoxButton.OK, MessageBoxImage.Error);
				}

				// A launch that cannot start at all, such as one with a missing program file,
				// shows the popup and then ends the application.
				Application.Current.Shutdown();
			}
		}
	}
}
