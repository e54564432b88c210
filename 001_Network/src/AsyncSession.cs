/*
 * Drives one TCP client connection through the socket's Begin/End calls. Init must run before
 * Connect. A successful ConnectCallBack sets the connected flag and starts a chain: each
 * RecvCallBack cuts whole packets from the buffer into a queue, passes each to the PacketParser
 * delegate and then posts the next receive. Send queues a packet and starts a BeginSend whose
 * callback removes the bytes sent. Failures end in DisConnect, which clears the flag and calls the
 * ClosedSession delegate.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace Network
{
    /// <summary>
    /// Called after DisConnect, and when a connect fails with any socket error other than
    /// NotConnected.
    /// </summary>
    public delegate void ClosedSession(AsyncSession kSession);

    /// <summary>
    /// Gets each queued packet in turn; returning false makes the session disconnect at once.
    /// </summary>
    public delegate bool PacketParser(PacketRecv kRecv, AsyncSession kSession);


    public class AsyncSession
    { 
        //member variables
        private Socket m_Sock;
        private string m_strIP;
        private int m_iPort;
        private int m_iSessionIndex = -1;

        private IDescrypt    m_kDescrypt;
        //데이터를 받을때 사용하는 버퍼
        private CBuffer      m_kBuffer;
        ////복사한 패킷 헤더를 복호화하고 패킷버퍼에서 해당 패킷 사이즈만 디큐하여 큐에 넣어줍니다. (디큐, 인큐의 근원지)
        private Queue        m_kQueue;
        ////보내는 큐
        private SendQueue    m_kSendQueue;

        private PacketParser m_kPacketParserFuncPtr;
        private ClosedSession m_kClosedSessionFuncPtr;

        private PacketRecv   m_kPacketRecv;

        /// <summary>
        /// Set only after EndConnect succeeds and cleared first thing in DisConnect; every callback
        /// checks it before touching the socket.
        /// </summary>
        private Boolean       m_bConnected = false;

        public AsyncSession(int iSessionIndex)
        {
            m_iSessionIndex = iSessionIndex;
        }

        public Boolean IsConnected()
        {
            return m_bConnected;
        }

        void Init()
        {
            if(m_Sock.Connected)
                m_Sock.Close();
        }

        public int GetSessionIndex()
        {
            return m_iSessionIndex;
        }

        /// <summary>
        /// Always makes a new socket and a 65535-byte buffer. The decryptor, queues, packet object
        /// and delegates are set only on the first call, while m_kDescrypt is still null. A closed
        /// socket cannot connect again, so after DisConnect this must run again before Connect.
        /// </summary>
        public void Init(int iQueuesize, PacketParser parserFuncPtr, ClosedSession closedsessionFuncPtr)
        {
            m_Sock = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, ProtocolType.Tcp);
            m_Sock.NoDelay = true;
            m_kBuffer = new CBuffer(65535);

            if(m_kDescrypt == null)
            {
                m_kDescrypt = new CNotuse_Descrypt();
                m_kQueue = new Queue();
                m_kSendQueue = new SendQueue();

                m_kQueue.Initialize(iQueuesize);
                m_kSendQueue.Initialize(iQueuesize);

                m_kPacketRecv = new PacketRecv();

                m_kPacketParserFuncPtr = parserFuncPtr;
                m_kClosedSessionFuncPtr = closedsessionFuncPtr;
            }


        }

        public void Connect(string strIP, int iPort)
        {
            m_strIP = strIP;
            m_iPort = iPort;
            Connect();
        }

        void Connect()
        {
            try
            {
                m_Sock.BeginConnect(m_strIP, m_iPort, new AsyncCallback(ConnectCallBack), m_Sock);
            }
            catch (Exception)
            {
                Init();
            }
        }

        public void DisConnect()
        {
            if(!IsConnected())
                return;

            // Cleared before the socket closes so that pending receive and send callbacks see the
            // session as closed and return without another DisConnect.
            m_bConnected = false;
           
            try
            {
                m_Sock.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException)
            {
            }
            m_Sock.Close();

            m_kQueue.Clear();
            m_kSendQueue.Clear();

            if(m_kClosedSessionFuncPtr != null)
                m_kClosedSessionFuncPtr(this);
        }

        void ConnectCallBack(IAsyncResult result)
        {
            try
            {
                Socket sock = (Socket)result.AsyncState;

                if (sock == null)
                {
                    Connect();
                    return;
                }

                // EndConnect throws on failure, so the flag is set and the receive chain started
                // only on success.
                sock.EndConnect(result);
                m_bConnected = true;

                Receive();
            }
            catch (SocketException e)
            {
                // A NotConnected error retries the connect to the stored endpoint; other socket
                // errors report the session closed without it ever being marked connected.
                if (e.SocketErrorCode == SocketError.NotConnected)
                    Connect();
                else if (m_kClosedSessionFuncPtr != null)
                    m_kClosedSessionFuncPtr(this);
            }
        }

        void Receive()
        {
            if(!IsConnected())
                return;

            try
            {
                m_Sock.BeginReceive(m_kBuffer.get_buffer(), m_kBuffer.get_write_pos(), m_kBuffer.get_emtpy_size(), 0, new AsyncCallback(RecvCallBack), m_Sock);
            }
            catch (SocketException)
            {
                DisConnect();
            }
        }

        unsafe void RecvCallBack(IAsyncResult result)
        {
            if(!IsConnected())
                return;

            int _recv_size = 0;
            Socket sock = (Socket)result.AsyncState;
            try
            {
                _recv_size = sock.EndReceive(result);

                if(_recv_size > 0)
                {
                    // set_write_pos adds to the position, so this moves it past the bytes just
                    // received.
                    m_kBuffer.set_write_pos(_recv_size);

                    Boolean bHeaderCheck = true;

                    // Cuts out as many whole packets as the buffer holds. With 30 unread bytes and
                    // a header giving size 20, the first 20 bytes are queued and the read position
                    // moves 20, leaving 10. If the next header gives a size over 10, the loop
                    // stops and those bytes wait for the next receive.
                    while( Constants.PacketheaderSize <= m_kBuffer.get_used_size())
                    {
                        byte[] low_buffer = m_kBuffer.get_buffer();

                        if(bHeaderCheck == true)  
                        {
                            // Header_decrypt throws rather than returning false, so a bad header
                            // reaches the catch and disconnects.
                            if(false == Header_decrypt(low_buffer))
                                break;
                        }	
                        
                        //패킷 cast
                        fixed(byte* _packet = &(low_buffer[m_kBuffer.get_read_pos()]))
                        {
                            Packet_HEADER* cast_packet = (Packet_HEADER*)_packet;

                            // A size below the header size would never move the read position past
                            // this header, so it is treated as a broken stream.
                            if(cast_packet->_Header.size < Constants.PacketheaderSize)
                            {
                                DisConnect();
                                return;
                            }

                            bHeaderCheck = (m_kBuffer.get_used_size() >= cast_packet->_Header.size);

                            if(bHeaderCheck == false)
                                break;
                            
                            m_kQueue.Enqueue(low_buffer, m_kBuffer.get_read_pos(), cast_packet->_Header.size);

                            //패킷 dequeue
                            m_kBuffer.set_read_pos(cast_packet->_Header.size);
                        }
                    }

                    // Moves any partial packet to the front of the buffer so the next receive has
                    // the most room.
                    m_kBuffer.arrange();

                    //parser를 호출 할 부분 (이벤트 서버에 패킷이 뿌려질 부분)

                    while(Recv(m_kPacketRecv))
                    {
                        ////parser에서 disconnect가 실패하면 session이 연결을 끊지 못하는 경우가 됨...
                        ////그런부분에 대한 unique한 예외 처리는 해주지 않음...
                        if(m_kPacketParserFuncPtr(m_kPacketRecv, this) == false)
                        {
                            DisConnect();
                            return;
                        }
                    }

                    // The next receive is posted only after the parser has taken every queued
                    // packet.
                    Receive();
                }
                else
                {
                    // Zero bytes from EndReceive means the peer closed the connection.
                    DisConnect();
                }

            }
            catch (Exception)
            {
                 if(!IsConnected())
                    return;

                DisConnect();
            }
        }

        public void Send(PacketSend packetsend)
        {
            if(!IsConnected())
                return;

            // A BeginSend is started only when Enqueue returns a positive value.
            if(0 < m_kSendQueue.Enqueue(packetsend))
                Send();
        }

        void Send()
        {
            if(!IsConnected())
                return;

            try
            {
                byte[] buffer = null; 
                int buffer_pos;
                int buffer_size;
                // FrontData gives the buffer, offset and length of the data at the front of the
                // send queue; nothing is sent when it returns false.
                if(!m_kSendQueue.FrontData(ref buffer, out buffer_pos, out buffer_size))
                    return;

                m_Sock.BeginSend(buffer, buffer_pos, buffer_size, 0, new AsyncCallback(SendCallBack), m_Sock);
            }
            catch (SocketException)
            {
                DisConnect();
            }
        }

        void SendCallBack(IAsyncResult result)
        {
            if(!IsConnected())
                return;

            Socket sock = (Socket)result.AsyncState;
            try
            {
                int send_size = sock.EndSend(result);
                if(send_size == 0)
                {
                    DisConnect();
                }

               m_kSendQueue.Dequeue(send_size);
            }
            catch (SocketException)
            {
                DisConnect();
            }
        }

        Boolean Recv(PacketRecv packetrecv)
        {
            return m_kQueue.Dequeue(packetrecv);
        }

        /// <summary>
        /// Never returns false: a failed decrypt, or a size other than the header size, throws, and
        /// RecvCallBack's catch turns that into DisConnect.
        /// </summary>
        Boolean Header_decrypt(Byte[] low_buffer)
        {
            Int32 data_size;
            if( false == m_kDescrypt.decrypt(low_buffer, m_kBuffer.get_read_pos(), Constants.PacketheaderSize, low_buffer, m_kBuffer.get_read_pos(), out data_size))
                throw new System.Exception("decrypt fail");

            if(data_size != Constants.PacketheaderSize)
                throw new System.Exception("decrypt fail");

            return true;
        }
    }
}
