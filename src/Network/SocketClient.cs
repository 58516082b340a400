/*
 * Keeps one TCP link to the host service and turns its byte stream into protocol packets that
 * drive login and page state. Connect starts an asynchronous connect, and AsyncConnect completes
 * it, starts the receive chain and fires ConnectEvent. Each AsyncReceive copies its chunk onto a
 * mutex-guarded queue and re-arms the receive. The thread started by StartPacketParser drains that
 * queue, reassembles packets in a 16384-byte buffer, sends a keep-alive when ten seconds pass
 * without a send, and hands each complete packet to PacketParsing. PacketParsing updates the
 * shared Auth, Config and PCCafe instances and switches the main window's page through the
 * application dispatcher.
 */
using PCCafeHostUI.Contexts;
using PCCafeHostUI.Views;
using System.Windows;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;

namespace PCCafeHostUI.Network
{
    /// <summary>
    /// Code here runs on three kinds of thread: socket callbacks on pool threads, the parser loop
    /// on its own thread, and page changes marshalled onto the UI thread with Dispatcher.Invoke.
    /// </summary>
    public class SocketClient
    {
        /// <summary>
        /// Guards m_PacketQueue between AsyncReceive, which enqueues, UpdatePacketQueue, which
        /// dequeues, and Connect, which clears it.
        /// </summary>
        private Mutex m_queueMutex = new Mutex();
        private Queue<byte[]> m_PacketQueue = new Queue<byte[]>();

        /// <summary>
        /// Replaced by each Connect and set to null by Disconnect, so AsyncReceive and SendPacket
        /// test for null before using it.
        /// </summary>
        private Socket m_socket = null;
        /// <summary>
        /// Count of valid, not yet parsed bytes at the start of m_procBuffer. It carries over
        /// between loop passes, so a packet split across two received chunks is joined before
        /// parsing.
        /// </summary>
        private int m_iProcSize = 0;
        /// <summary>
        /// Reassembly buffer of 16384 bytes, twice the largest receive. A single chunk longer than
        /// this is dropped, and leftover bytes plus a new chunk that would not fit cause the
        /// leftover to be discarded.
        /// </summary>
        byte[] m_procBuffer = new byte[16384];
        /// <summary>
        /// Shared by every receive. BeginReceive asks for at most 8192 bytes, so the last byte of
        /// the 8193 is never written. AsyncReceive copies the data out before re-arming, so the
        /// next receive cannot overwrite bytes that are already queued.
        /// </summary>
        byte[] m_receiveBuffer = new byte[8193];
        
        /// <summary>
        /// Set once by StartPacketParser; its null check keeps a second parser thread from
        /// starting.
        /// </summary>
        public Thread m_UpdateThread = null;
        /// <summary>
        /// Loop condition of UpdatePacketQueue. StopPacketParser and the finalizer clear it, and
        /// the thread exits at the next check.
        /// </summary>
        private bool m_bRunning = false;
        /// <summary>
        /// Taken around every write of m_beingConnectHost in the constructor, Connect and the
        /// failure path of AsyncConnect.
        /// </summary>
        private Mutex m_ConnectStatusMutex = new Mutex();
        /// <summary>
        /// Time the last connect attempt began. DateTime.MinValue means no attempt is pending. A
        /// successful connect leaves the start time in place; only a failure resets it.
        /// </summary>
        DateTime m_beingConnectHost;

        /// <summary>
        /// Consecutive failed connects. A success resets it to zero, and more than five failures
        /// clear Auth.RunningService.
        /// </summary>
        int m_connectTryCount;

        //for keep alive
        DateTime m_LastSendTime;
        /// <summary>
        /// Updated on every non-empty read in AsyncReceive.
        /// </summary>
        DateTime m_LastRecvTime;

        //event delegate
        public event EventHandler ConnectEvent;
        /// <summary>
        /// ConnectEvent is declared as a plain EventHandler, so handlers receive this as EventArgs
        /// and must cast it to read the fields. errMessage is null on success and holds the
        /// exception message on failure.
        /// </summary>
        public class ConnectEventArgs : EventArgs
        {
            public bool bSuccess;
            public string errMessage;

            public ConnectEventArgs(bool bSuccess, string errMessage)
            {
                this.bSuccess = bSuccess;
                this.errMessage = errMessage;
            }
        }

        /// <summary>
        /// True for ten seconds after m_beingConnectHost. Example: an attempt started at 12:00:00
        /// reads true until 12:00:10. MinValue plus ten seconds is always in the past, so it reads
        /// false. Because success leaves the timestamp set, another Connect is also refused for ten
        /// seconds after a successful start.
        /// </summary>
        public bool BeingConnectHost
        {
            get
            {
                Console.WriteLine("Check BeingConnectHost - " + m_beingConnectHost.Ticks.ToString() + " + " + TimeSpan.FromSeconds(10) + " < " + DateTime.Now.Ticks.ToString());
                // Both sides are compared as tick counts, so this is a strict "more than ten
                // seconds ago" test.
                if ((m_beingConnectHost + TimeSpan.FromSeconds(10)).Ticks < DateTime.Now.Ticks)
                {
                    Console.WriteLine("Check BeingConnectHost - " + false.ToString());
                    return false;
                }
                else
                {
                    Console.WriteLine("Check BeingConnectHost - " + true.ToString());
                    return true;
                }
            }
        }

        /// <summary>
        /// Starts with no pending attempt, so the first Connect is not refused, and with no
        /// failures counted.
        /// </summary>
        public SocketClient()
        {
            m_ConnectStatusMutex.WaitOne();
            Console.WriteLine("Set BeingConnectHost - " + DateTime.MinValue.ToString());
            m_beingConnectHost = DateTime.MinValue;
            m_ConnectStatusMutex.ReleaseMutex();

            m_connectTryCount = 0;
        }

        /// <summary>
        /// Runs only when the object is collected; it closes the socket and lets a running parser
        /// loop end.
        /// </summary>
        ~SocketClient()
        {
            if (m_socket != null)
                m_socket.Close();
            m_bRunning = false;
        }

        /// <summary>
        /// Starts an asynchronous connect and returns without waiting. A false return means an
        /// attempt is already pending or BeginConnect threw. The handler is added to ConnectEvent,
        /// taken off again if BeginConnect throws, and otherwise fires once from AsyncConnect,
        /// which then clears all subscribers. Host must be a
        /// literal IPv4 address; IPAddress.Parse throws on anything else, outside the try.
        /// </summary>
        public bool Connect(string host, int port, EventHandler handler = null)
        {
            // Refuses a second attempt while one is pending, which stops two BeginConnect calls
            // from racing on m_socket.
            if (BeingConnectHost)
                return false;

            // The old link is closed first, and that also clears Auth's connect and login flags
            // before the new attempt starts.
            if (m_socket != null)
                Disconnect();

            m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // KeepAlive asks the OS for TCP keep-alive probes. DontLinger makes Close return
            // without waiting for unsent data. ReuseAddress lets the local endpoint be rebound
            // while an old one lingers.
            m_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
            m_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontLinger, true);
            m_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

            // Drops chunks still queued from the previous link so they are not parsed as data from
            // the new one.
            m_queueMutex.WaitOne();
            m_PacketQueue.Clear();
            m_queueMutex.ReleaseMutex();

            IPAddress address = IPAddress.Parse(host);

            try
            {
                if (handler != null)
                    ConnectEvent += handler;

                // No state object is passed; AsyncConnect reads the m_socket field instead.
                m_socket.BeginConnect(address, port, new AsyncCallback(AsyncConnect), null);
            }
            catch
            {
                ConnectEvent -= handler;
                return false;
            }
            // The pending-attempt timestamp is only set once BeginConnect has returned without
            // throwing, so a failed start leaves BeingConnectHost as it was.
            m_ConnectStatusMutex.WaitOne();
            Console.WriteLine("Set Connect BeingConnectHost - " + DateTime.Now.ToString());
            m_beingConnectHost = DateTime.Now;
            m_ConnectStatusMutex.ReleaseMutex();
            return true;
        }

        /// <summary>
        /// Tears down the link and always ends with no socket and with IsConnectHost and IsLogin
        /// false. When m_socket is already null, Shutdown throws and the empty catch absorbs it, so
        /// the call still clears the flags. It is called from Connect, StopPacketParser and the
        /// receive path.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                m_socket.Shutdown(SocketShutdown.Both);
                m_socket.Disconnect(true);
            }
            catch
            {
            }
            finally
            {
                if (m_socket != null)
                {
                    m_socket.Close();
                    m_socket = null;
                }

                // A login is tied to one link, so both flags drop together whenever the socket
                // goes away.
                Auth.Instance.IsConnectHost = false;
                Auth.Instance.IsLogin = false;
            }
        }

        /// <summary>
        /// m_bRunning is set before Start so the new thread does not see false and exit at once.
        /// After StopPacketParser, m_UpdateThread stays non-null, so calling this again does not
        /// start a new thread.
        /// </summary>
        public void StartPacketParser()
        {
            try
            {
                if (m_UpdateThread == null)
                {
                    m_UpdateThread = new Thread(UpdatePacketQueue);
                    m_bRunning = true;
                    m_UpdateThread.Start();
                }
            }
            catch (OutOfMemoryException ex)
            {
                try
                {
                    System.Resources.ResourceManager rm = PCCafeHostUI.Properties.Resources.ResourceManager;
                    // Thread creation failed, so the window reports the error with resource
                    // strings, using the exception message as the description argument.
                    MessageBox.Show(rm.GetString("Popup_EnvInitFail_Main") + "\n" + string.Format(rm.GetString("Popup_EnvInitFail_Desc_ConnectServiceFail"), ex.Message), rm.GetString("Popup_EnvInitFail_Title"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
                catch (Exception ex1)
                {
                    System.Resources.ResourceManager rm = PCCafeHostUI.Properties.Resources.ResourceManager;
                    string str = rm.GetString("Popup_Exception_Main") + "\n";
                    // Only the first three lines of the popup failure's stack trace go into the
                    // fallback message.
                    string[] arrStackTrace = ex1.StackTrace.Split(new char[] { '\n' });
                    string stackTrace = String.Join("\n", arrStackTrace, 0, 3);
                    str += string.Format(rm.GetString("Popup_Exception_Desc"), ex1.Message, stackTrace);
                    MessageBox.Show(str, rm.GetString("Popup_Exception_Title"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
                // Reached after either popup, so the application ends whenever the parser thread
                // cannot be created.
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// The socket is closed first, and the loop then stops at its next check of m_bRunning.
        /// </summary>
        public void StopPacketParser()
        {
            Disconnect();
            m_bRunning = false;
        }

        /// <summary>
        /// Completion callback of BeginConnect, run on a pool thread. On success it resets the
        /// failure count and arms the first receive before firing ConnectEvent, so data sent at
        /// once by the host is not missed. Both paths then set ConnectEvent to null, so each
        /// handler passed to Connect fires at most once. Handlers run on this callback thread, not
        /// the UI thread.
        /// </summary>
        void AsyncConnect(IAsyncResult ar)
        {
            try
            {
                m_socket.EndConnect(ar);
                m_connectTryCount = 0;
                WaitReceive();
                if (ConnectEvent != null)
                    ConnectEvent(this, new ConnectEventArgs(true, null));
            }
            catch (Exception ex)
            {
                // Resetting to MinValue makes BeingConnectHost false at once, so the caller may
                // retry without waiting ten seconds.
                m_ConnectStatusMutex.WaitOne();
                Console.WriteLine("Set Connect fail BeingConnectHost - " + DateTime.MinValue.ToString());
                m_beingConnectHost = DateTime.MinValue;
                m_ConnectStatusMutex.ReleaseMutex();
                m_connectTryCount++;
                // Example: six failures in a row raise the count to 6, which is above 5, so
                // RunningService goes false. A success between them resets the count to 0.
                if (m_connectTryCount > 5)
                {
                    Auth.Instance.RunningService = false;
                }
                if (ConnectEvent != null)
                    ConnectEvent(this, new ConnectEventArgs(false, ex.Message));
                ConnectEvent = null;
                return;
            }

            ConnectEvent = null;
        }

        /// <summary>
        /// A read of zero bytes means the peer closed the link, so it disconnects as the failures
        /// do; otherwise the chunk is queued and the receive re-armed.
        /// </summary>
        void AsyncReceive(IAsyncResult ar)
        {
            int bytesRead = 0;

            try
            {
                // A null socket means Disconnect already ran. Calling it again keeps the flags
                // cleared, and returning without WaitReceive ends the receive chain.
                if (m_socket != null)
                    bytesRead = m_socket.EndReceive(ar);
                else
                {
                    Disconnect();
                    return;
                }
            }
            catch (ObjectDisposedException)
            {
                Disconnect();
                return;
            }
            catch (SocketException)
            {
                Disconnect();
                return;
            }

            if (bytesRead <= 0)
            {
                Disconnect();
                return;
            }

            m_LastRecvTime = DateTime.Now;

            // The copy is needed because WaitReceive below reuses m_receiveBuffer for the next
            // read.
            byte[] buffer = new byte[bytesRead];

            Buffer.BlockCopy(m_receiveBuffer, 0, buffer, 0, bytesRead);

            m_queueMutex.WaitOne();
            m_PacketQueue.Enqueue(buffer);
            m_queueMutex.ReleaseMutex();

            // Re-arming only after the enqueue keeps a single receive outstanding, so chunks reach
            // the queue in stream order.
            WaitReceive();
        }

        /// <summary>
        /// Arms one read of up to 8192 bytes at offset 0. When the socket is no longer connected it
        /// does nothing, so the receive chain stops quietly without calling Disconnect.
        /// </summary>
        void WaitReceive()
        {
            if (m_socket.Connected)
            {
                try
                {
                    m_socket.BeginReceive(m_receiveBuffer, 0, 8192, SocketFlags.None, new AsyncCallback(AsyncReceive), null);
                }
                catch
                {
                    Disconnect();
                    return;
                }
            }
        }

        /// <summary>
        /// Body of the parser thread. Each pass may send a keep-alive, takes at most one chunk from
        /// the queue, appends it to m_procBuffer, parses every complete packet it can, and keeps
        /// the leftover bytes for the next pass.
        /// </summary>
        void UpdatePacketQueue()
        {
            while (m_bRunning)
            {
                // Proc Check
                if (m_LastSendTime + TimeSpan.FromSeconds(10) < DateTime.Now)
                {
                    // m_LastSendTime starts at the default DateTime, so the first pass sends a
                    // keep-alive at once. Example: a last send at 12:00:00 brings the next one at
                    // the first pass after 12:00:10. While disconnected, SendPacket returns before
                    // updating the time, so each pass tries again.
                    Packet packet = new Packet();
                    packet.SetProtocol(Packet.PROTOCOL_ID.PROTOCOL_KEEP_ALIVE);
                    SendPacket(packet);
                }

                // The queue is polled every millisecond, and the keep-alive check above still runs
                // on each empty pass.
                if (m_PacketQueue.Count == 0)
                {
                    Thread.Sleep(1);
                    continue;
                }

                // Count was read without the lock. If Connect clears the queue in between, Dequeue
                // throws, and the catch releases the mutex and polls again.
                m_queueMutex.WaitOne();

                byte[] buffer = null;
                try { buffer = m_PacketQueue.Dequeue(); }
                catch {
                    m_queueMutex.ReleaseMutex();
                    continue;
                }

                m_queueMutex.ReleaseMutex();

                // For a byte array this is simply its length.
                int bufferSize = Buffer.ByteLength(buffer);

                // A chunk this large cannot fit even into an empty buffer, so it is dropped along
                // with any leftover bytes. Chunks from AsyncReceive are at most 8192 bytes, so
                // they never take this path.
                if (bufferSize > m_procBuffer.Length)
                {
                    m_iProcSize = 0;
                    Thread.Sleep(1);
                    continue;
                }

                // Example: 10000 leftover bytes plus an 8192-byte chunk would need 18192 bytes,
                // more than 16384, so the chunk is written at offset 0.
                if (m_iProcSize + bufferSize > m_procBuffer.Length)
                {
                    // 버퍼에 남은 미완성 데이터가 너무 큼 - 버리고 다시 동기화
                    m_iProcSize = 0;
                }

                // Appends the new chunk right after the unparsed bytes kept from earlier passes.
                Buffer.BlockCopy(buffer, 0, m_procBuffer, m_iProcSize, bufferSize);
                m_iProcSize += bufferSize;

                // Offset in m_procBuffer of the first byte not yet consumed in this pass.
                int iProcessed = 0;
                // SetPacketFromBuffer returns the packet length when a packet is complete, 0 when
                // more bytes are needed, and a negative value when the data is malformed. A
                // negative result makes the loop skip ahead to the next marker after the current
                // offset, the bytes 0xCF 0xFA as SetProtocol writes 0xFACF, or to the end if there
                // is none. Example: bad bytes at offset 0 with 0xCF 0xFA at offset 7 resume
                // parsing at 7.
                while ((m_iProcSize - iProcessed) >= Packet.PACKET_HEADER_SIZE)
                {
                    // SetPacketFromBuffer reads from index 0, so the unconsumed tail is copied
                    // into a fresh array each time. Example: 300 valid bytes with 120 consumed
                    // gives a 180-byte copy.
                    byte[] tempBuffer = new byte[m_iProcSize - iProcessed];
                    Buffer.BlockCopy(m_procBuffer, iProcessed, tempBuffer, 0, (m_iProcSize - iProcessed));

                    int iPacketSize = 0;
                    Packet packet = new Packet();
                    iPacketSize = packet.SetPacketFromBuffer(tempBuffer);

                    // An incomplete packet stops the pass, and its bytes are kept as leftover for
                    // the next chunk.
                    if (iPacketSize == 0)
                    {
                        break;
                    }
                    else if(iPacketSize < 0)
                    {
                        // 패킷이 잘못 들어온 상황
                        int iNext = m_iProcSize;
                        // The search starts one past the current offset, so the marker that began
                        // the bad packet is not found again. It stops two bytes before the end so
                        // that i+1 stays within the valid data.
                        for (int i = iProcessed + 1; i < m_iProcSize - 1; ++i)
                        {
                            if (Buffer.GetByte(m_procBuffer, i) == 0xCF && Buffer.GetByte(m_procBuffer, i+1) == 0xFA)
                            {
                                iNext = i;
                                break;
                            }
                        }
                        iProcessed = iNext;
                        continue;
                    }
                    else
                    {
                        // Runs on this thread. Page changes inside go through Dispatcher.Invoke,
                        // which blocks here until the UI thread has run them.
                        PacketParsing(packet);
                        // Moves past the whole packet to the start of the next one.
                        iProcessed += iPacketSize;
                    }
                }

                // Bytes left unconsumed after the pass; a skip to the end makes this zero.
                m_iProcSize = m_iProcSize - iProcessed;
                if (m_iProcSize < 0)
                    m_iProcSize = 0;

                // Moves the leftover to the front of a new buffer, so the next chunk is appended
                // at m_iProcSize. Example: 300 valid and 250 consumed copies 50 bytes from offset
                // 250 to offset 0.
                if (m_iProcSize > 0)
                {
                    byte[] temporary = new byte[16384];
                    Buffer.BlockCopy(m_procBuffer, iProcessed, temporary, 0, m_iProcSize);
                    m_procBuffer = temporary;
                }

                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Sends synchronously on the calling thread, which is either the parser thread or
        /// PacketParsing. It returns true only when Send reports the full packet size. A thrown
        /// send leaves nBytesSend at 0, so the call returns false and also clears IsConnectHost.
        /// </summary>
        public bool SendPacket(Packet packet)
        {
            if (m_socket == null || m_socket.Connected == false)
            {
                Auth.Instance.IsConnectHost = false;
                return false;
            }

            // The time is recorded before the send, so a failed send also postpones the next
            // keep-alive by ten seconds.
            m_LastSendTime = DateTime.Now;

            int nSize = packet.GetPacketSize();
            int nBytesSend = 0;

            try
            {
                nBytesSend = m_socket.Send(packet.GetPacketBinary());
            }
            catch
            {
                Auth.Instance.IsConnectHost = false;
            }
            if (nBytesSend != nSize)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Dispatches one complete packet by protocol ID. Each case reads fields with ReadData in a
        /// fixed order, and that order must match the layout the host writes. Size 0 is passed for
        /// fixed-size types and 257 for the cafe name string.
        /// </summary>
        private void PacketParsing(Packet packet)
        {
            Packet.PROTOCOL_ID protocol = (Packet.PROTOCOL_ID)packet.GetPacketProtocolID();

            switch (protocol)
            {
                case Packet.PROTOCOL_ID.PROTOCOL_CONNECT:
                    {
                        // On a new link the selected cafe is reset before the auto-login fields
                        // are read: a bool, then an int cafe ID.
                        Auth.Instance.IsConnectHost = true;
                        App curApp = Application.Current as App;

                        Contexts.PCCafe instance = Contexts.PCCafe.GetInstance();
                        instance.CurrentCafeID = -1;
                        instance.CurrentCafe = null;
                        
                        // 자동 로그인 확인
                        bool bAutoLoginWillProc = (bool)packet.ReadData(typeof(bool), 0);
                        int cid = (int)packet.ReadData(typeof(int), 0);
                        // Example: true with cid 42 selects cafe 42, marks the user logged in,
                        // requests the IP list and shows the IP list page. False, or a cid of -1,
                        // shows the login page instead.
                        if (bAutoLoginWillProc && cid >= 0)
                        {
                            // 저장된 cid가 있으니 선택된 CID 업데이트
                            instance.CurrentCafeID = cid;
                            Auth.Instance.IsLogin = true;

                            Packet packetIplist = new Packet();
                            packetIplist.SetProtocol(Packet.PROTOCOL_ID.PROTOCOL_IPLIST_REQUEST);
                            SendPacket(packetIplist);

                            // 계정만 있는 로그인
                            if (curApp != null)
                            {
                                curApp.Dispatcher.Invoke(() =>
                                {
                                    windowMain wnd = curApp.MainWindow as windowMain;
                                    wnd.MainFrame.Content = pageCafeIPList.Instance;
                                });
                            }
                        }
                        else
                        {
                            // 계정 없는 로그인
                            if (curApp != null)
                            {
                                curApp.Dispatcher.Invoke(() =>
                                {
                                    windowMain wnd = curApp.MainWindow as windowMain;
                                    // Setting Content only when it differs keeps the login page
                                    // from being reloaded when it is already shown.
                                    if (wnd.MainFrame.Content != pageLogin.Instance)
                                        wnd.MainFrame.Content = pageLogin.Instance;
                                });
                            }
                        }
                    }
                    break;

                case Packet.PROTOCOL_ID.PROTOCOL_LOGIN:
                    {
                        // A negative result is an error code; zero or more means success, and the
                        // cafe data follows.
                        int result = (int)packet.ReadData(typeof(int), 0);
                        if (result < 0)
                        {
                            // A wrong password or an unknown ID clears the saved ID, auto-login
                            // and temp key. A used trial ID clears only auto-login and the temp
                            // key, so the saved ID stays.
                            if (result == (int)Contexts.ErrorCode.RESULT_DB_LOGIN_PASSWORD_WRONG || result == (int)Contexts.ErrorCode.RESULT_DB_LOGIN_ID_NOT_EXIST)
                            {
                                Config.Instance.PreviousLoginID = "";
                                Config.Instance.AutoLogin = false;
                                Config.Instance.LoginTempKey = "";
                            }
                            if (result == (int)Contexts.ErrorCode.RESULT_DB_LOGIN_TRIAL_ID_USED)
                            {
                                Config.Instance.AutoLogin = false;
                                Config.Instance.LoginTempKey = "";
                            }
                            try
                            {
                                System.Resources.ResourceManager rm = PCCafeHostUI.Properties.Resources.ResourceManager;
                                // The error text is looked up under "ErrorCode_" plus the enum
                                // name of the result, and the raw number is shown as well.
                                MessageBox.Show(rm.GetString("Popup_LoginFail_Main") + "\n" + string.Format(rm.GetString("Popup_LoginFail_Desc"), 
                                    rm.GetString("ErrorCode_" + Enum.GetName(typeof(PCCafeHostUI.Contexts.ErrorCode), result)), 
                                    result), 
                                    rm.GetString("Popup_LoginFail_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            catch (Exception ex)
                            {
                                System.Resources.ResourceManager rm = PCCafeHostUI.Properties.Resources.ResourceManager;
                                string strOut = rm.GetString("Popup_Exception_Main") + "\n";
                                string[] arrStackTrace = ex.StackTrace.Split(new char[] { '\n' });
                                string stackTrace = String.Join("\n", arrStackTrace, 0, 3);
                                strOut += string.Format(rm.GetString("Popup_Exception_Desc"), ex.Message, stackTrace);
                                MessageBox.Show(strOut, rm.GetString("Popup_Exception_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            // A failed login returns before any cafe state or page changes, so the
                            // current page stays.
                            return;
                        }
                        else
                        {
                            // The ID and password from the last login attempt become the saved ID
                            // and temp key.
                            Config.Instance.PreviousLoginID = Config.Instance.LastTrialLoginID;
                            Config.Instance.LoginTempKey = Config.Instance.LastTrialLoginPassword;
                        }
                        Contexts.PCCafe cafeIPInfo = Contexts.PCCafe.GetInstance();
                        cafeIPInfo.ClearCafeList();
                        // parsing
                        int cid = (int)packet.ReadData(typeof(int), 0);
                        // Layout after the result: cafe ID, cafe name in a 257-sized field, IP
                        // entry count, current entry index, then four UInt64 values per entry.
                        var cafeName = (string)packet.ReadData(typeof(string), 257);
                        PCCafe.PCCafeInfo item = new PCCafe.PCCafeInfo()
                        {
                            CID = cid,
                            Cafename = cafeName.ToString()
                        };
                        cafeIPInfo.AddCafe(item);

                        if(cid >= 0)
                        {
                            cafeIPInfo.CurrentCafeID = cid;
                            // The cafe list was cleared just above, so index 0 is the item added
                            // from this packet.
                            cafeIPInfo.CurrentCafe = cafeIPInfo.CafeList[0];
                        }
                        else
                        {
                            cafeIPInfo.CurrentCafeID = -1;
                            cafeIPInfo.CurrentCafe = null;
                        }

                        // 성공
                        Auth.Instance.IsLogin = true;

                        int iplistCount = (int)packet.ReadData(typeof(int), 0);
                        int iCurIPIdx = (int)packet.ReadData(typeof(int), 0);
                        // Example: a count of 3 with index 3 becomes -1, and no entry is marked
                        // current. A negative index never matches i in the loop either.
                        if (iCurIPIdx >= iplistCount)
                            iCurIPIdx = -1;

                        cafeIPInfo.ClearCafeIPList();
                        for (int i = 0; i < iplistCount; ++i)
                        {
                            UInt64 ipStart = (UInt64)packet.ReadData(typeof(UInt64), 0);
                            UInt64 ipEnd = (UInt64)packet.ReadData(typeof(UInt64), 0);
                            UInt64 CIDR = (UInt64)packet.ReadData(typeof(UInt64), 0);
                            UInt64 expireTime = (UInt64)packet.ReadData(typeof(UInt64), 0);

                            PCCafe.PCCafeIPInfo cafeIPInfoItem = new PCCafe.PCCafeIPInfo
                            {
                                IPStart = ipStart,
                                IPEnd = ipEnd,
                                CIDR = CIDR,
                                ulExpireTime = expireTime
                            };
                            cafeIPInfo.AddCafeIP(cafeIPInfoItem);

                            // Marks the entry whose position equals the index the host sent as the
                            // current one.
                            if (iCurIPIdx == i)
                            {
                                cafeIPInfo.CurrentIPIdx = iCurIPIdx;
                                cafeIPInfo.CurrentIP = cafeIPInfoItem;
                            }
                        }

                        // Clears any current-IP selection left from an earlier packet when none is
                        // given.
                        if (iCurIPIdx < 0)
                        {
                            cafeIPInfo.CurrentIPIdx = -1;
                            cafeIPInfo.CurrentIP = null;
                        }

                        // A successful login ends on the IP list page.
                        App curApp = Application.Current as App;
                        if (curApp != null)
                        {
                            curApp.Dispatcher.Invoke(() =>
                            {
                                windowMain wnd = curApp.MainWindow as windowMain;
                                wnd.MainFrame.Content = pageCafeIPList.Instance;
                            });
                        }
                    }
                    break;

                // Uses the same layout as the login reply after the result, but changes no
                // credentials and no login flag. The page is only switched when the host reports
                // RESULT_NO_LOGIN, which sends the user back to the login page.
                case Packet.PROTOCOL_ID.PROTOCOL_IPLIST_REQUEST:
                    {
                        App curApp = Application.Current as App;

                        int result = (int)packet.ReadData(typeof(int), 0);
                        if (result < 0)
                        {
                            // Not Login
                            if(result == (int)Contexts.ErrorCode.RESULT_NO_LOGIN && curApp != null)
                            {
                                curApp.Dispatcher.Invoke(() =>
                                {
                                    windowMain wnd = curApp.MainWindow as windowMain;
                                    wnd.MainFrame.Content = pageLogin.Instance;
                                });
                            }
                            return;
                        }

                        Contexts.PCCafe cafeIPInfo = Contexts.PCCafe.GetInstance();
                        cafeIPInfo.ClearCafeList();
                        // parsing
                        int cid = (int)packet.ReadData(typeof(int), 0);
                        var cafeName = (string)packet.ReadData(typeof(string), 257);
                        PCCafe.PCCafeInfo item = new PCCafe.PCCafeInfo()
                        {
                            CID = cid,
                            Cafename = cafeName.ToString()
                        };
                        cafeIPInfo.AddCafe(item);

                        if (cid >= 0)
                        {
                            cafeIPInfo.CurrentCafeID = cid;
                            cafeIPInfo.CurrentCafe = cafeIPInfo.CafeList[0];
                        }
                        else
                        {
                            cafeIPInfo.CurrentCafeID = -1;
                            cafeIPInfo.CurrentCafe = null;
                        }
                        int iplistCount = (int)packet.ReadData(typeof(int), 0);
                        int iCurIPIdx = (int)packet.ReadData(typeof(int), 0);
                        if (iCurIPIdx >= iplistCount)
                            iCurIPIdx = -1;

                        cafeIPInfo.ClearCafeIPList();
                        for (int i = 0; i < iplistCount; ++i)
                        {
                            UInt64 ipStart = (UInt64)packet.ReadData(typeof(UInt64), 0);
                            UInt64 ipEnd = (UInt64)packet.ReadData(typeof(UInt64), 0);
                            UInt64 CIDR = (UInt64)packet.ReadData(typeof(UInt64), 0);
                            UInt64 expireTime = (UInt64)packet.ReadData(typeof(UInt64), 0);

                            PCCafe.PCCafeIPInfo cafeIPInfoItem = new PCCafe.PCCafeIPInfo
                            {
                                IPStart = ipStart,
                                IPEnd = ipEnd,
                                CIDR = CIDR,
                                ulExpireTime = expireTime
                            };
                            cafeIPInfo.AddCafeIP(cafeIPInfoItem);

                            if (iCurIPIdx == i)
                            {
                                cafeIPInfo.CurrentIPIdx = iCurIPIdx;
                                cafeIPInfo.CurrentIP = cafeIPInfoItem;
                            }
                        }

                        if (iCurIPIdx < 0)
                        {
                            cafeIPInfo.CurrentIPIdx = -1;
                            cafeIPInfo.CurrentIP = null;
                        }
                    }
                    break;

                // On failure it shows a popup and returns to the login page if not logged in. On
                // success it asks for a fresh IP list, and that reply refreshes PCCafe through the
                // IPLIST_REQUEST case.
                case Packet.PROTOCOL_ID.PROTOCOL_IP_DELETE:
                    {
                        int result = (int)packet.ReadData(typeof(int), 0);
                        if (result < 0)
                        {
                            try
                            {
                                System.Resources.ResourceManager rm = PCCafeHostUI.Properties.Resources.ResourceManager;
                                MessageBox.Show(rm.GetString("Popup_IPDeleteFail_Main") + "\n" + string.Format(rm.GetString("Popup_IPDeleteFail_Desc"),
                                    rm.GetString("ErrorCode_" + Enum.GetName(typeof(PCCafeHostUI.Contexts.ErrorCode), result)),
                                    result),
                                    rm.GetString("Popup_IPDeleteFail_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            catch (Exception ex)
                            {
                                System.Resources.ResourceManager rm = PCCafeHostUI.Properties.Resources.ResourceManager;
                                string strOut = rm.GetString("Popup_Exception_Main") + "\n";
                                string[] arrStackTrace = ex.StackTrace.Split(new char[] { '\n' });
                                string stackTrace = String.Join("\n", arrStackTrace, 0, 3);
                                strOut += string.Format(rm.GetString("Popup_Exception_Desc"), ex.Message, stackTrace);
                                MessageBox.Show(strOut, rm.GetString("Popup_Exception_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                            }

                            // Not Login
                            if (result == (int)Contexts.ErrorCode.RESULT_NO_LOGIN)
                            {
                                App curApp = Application.Current as App;
                                if (curApp != null)
                                {
                                    curApp.Dispatcher.Invoke(() =>
                                    {
                                        windowMain wnd = curApp.MainWindow as windowMain;
                                        wnd.MainFrame.Content = pageLogin.Instance;
                                    });
                                }
                            }
                            return;
                        }
                        else
                        {
                            // Send IP List Req
                            Packet packetIplist = new Packet();
                            packetIplist.SetProtocol(Packet.PROTOCOL_ID.PROTOCOL_IPLIST_REQUEST);
                            SendPacket(packetIplist);
                        }
                    }
                    break;

                // Clears the login flag and auto-login data so the next start does not log in
                // again, then shows the login page.
                case Packet.PROTOCOL_ID.PROTOCOL_LOGOUT:
                    {
                        Auth.Instance.IsLogin = false;

                        Config.Instance.AutoLogin = false;
                        Config.Instance.LoginTempKey = "";


                        App curApp = Application.Current as App;
                        curApp.Dispatcher.Invoke(() =>
                        {
                            windowMain wnd = curApp.MainWindow as windowMain;
                            wnd.MainFrame.Content = pageLogin.Instance;
                        });
                    }
                    break;

                // These protocols, and any ID not listed in the switch, are accepted with no
                // action.
                case Packet.PROTOCOL_ID.PROTOCOL_LOGIN_PCCAFE_SELECT:
                    break;

                case Packet.PROTOCOL_ID.PROTOCOL_LOGIN_EXTENDED:
                    break;

                case Packet.PROTOCOL_ID.PROTOCOL_CAFELIST_REQUEST:
                    break;
            }
        }
    }
}
