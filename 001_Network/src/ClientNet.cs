/*
 * Runs a blocking TCP client on BackgroundWorker threads. Initialize resolves the host and sizes
 * the queues. Connect then starts a one-shot worker that connects and starts a receive worker and
 * a send worker. The receive worker reads the stream into the CBuffer and cuts whole packets into
 * _queue, which the caller drains with Recv. Send puts packets into _send_queue and signals
 * _send_event so the send worker writes them. Disconnect, which both workers call on failure,
 * closes the socket, clears both queues and wakes the send worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using System.Net;
using System.Net.Sockets;

namespace Network
{
	public class ClientNet
	{
		//데이터를 보낼때 패킷을 몇개까지 모아서 보낼것인가.
		//받을때는 패킷의 사이즈를 모르니 일정한 buffer로 받아야하지만,
		//보내는 입장에서는 내가 과도하게 보내지 않는한 사이즈를 알기에 가변적으로 보냅니다.
		private const int SEND_QUEUE_SIZE_FACTOR = 4;
		
		//innerproperty
		private System.Net.Sockets.Socket clientSocket;
		private System.Net.Sockets.NetworkStream networkStream;

		private BackgroundWorker bwReceiver = null;
		private BackgroundWorker bwSender = null;

		/// <summary>
		/// Manual-reset signal the send worker waits on; Send and Disconnect set it.
		/// </summary>
		private ManualResetEvent _send_event    = new ManualResetEvent(false);

		private System.Net.IPEndPoint remoteEP;

		//주어진 버퍼를 풀어는 함수와 버퍼
		private IDescrypt _descrypt;
		////데이터를 받을때 사용하는 버퍼
		private CBuffer _buffer;
		////복사한 패킷 헤더를 복호화하고 패킷버퍼에서 해당 패킷 사이즈만 디큐하여 큐에 넣어줍니다. (디큐, 인큐의 근원지)
		private Queue _queue;

		////보내는 큐
		private SendQueue _send_queue;

		//lock
		private Object lockobj = new System.Object();

		/// <summary>
		/// Lets onDisconnected fire only once after each Initialize, since Disconnect clears it and
		/// can be reached from the caller and both workers.
		/// </summary>
		private bool bConnect = true;

		#region Event

		public delegate void ConnectingFailedEventHandler( Object sender, NetWorkEvent e);
		public delegate void ConnectingSuccessedEventHandler( Object sender, NetWorkEvent e);
		public delegate void DisconnectedEventHandler( Object sender, NetWorkEvent e);
		public delegate void SystemErrorHandler(String msg);

		private ConnectingSuccessedEventHandler onConnectingSuccessed = null;
		private ConnectingFailedEventHandler   onConnectingFailed = null;
		private DisconnectedEventHandler       onDisconnected = null;
		private SystemErrorHandler             onError = null;

		private event ConnectingSuccessedEventHandler eConnectingSuccessed
		{
			// Lock-free add: the combined delegate is stored only if the field still holds the
			// value that was read. If another thread changed it meanwhile, the loop retries with
			// the new value. Every accessor below follows the same pattern.
			add
			{
				ConnectingSuccessedEventHandler current = this.onConnectingSuccessed;
				ConnectingSuccessedEventHandler expected;

				do
				{
					expected = current;
					ConnectingSuccessedEventHandler updated = (ConnectingSuccessedEventHandler)Delegate.Combine(expected, value);
					current = System.Threading.Interlocked.CompareExchange( ref this.onConnectingSuccessed, updated, expected);
				}while(current != expected);
			}
			remove
			{
				ConnectingSuccessedEventHandler current = this.onConnectingSuccessed;
				ConnectingSuccessedEventHandler expected;
				do
				{
					expected = current;
					ConnectingSuccessedEventHandler updated = (ConnectingSuccessedEventHandler)Delegate.Remove(expected, value);
					current = System.Threading.Interlocked.CompareExchange( ref this.onConnectingSuccessed, updated, expected);
				}while(current != expected);
			}
		}

		private event ConnectingFailedEventHandler eConnectingFailed
		{

			add
			{
				ConnectingFailedEventHandler current = this.onConnectingFailed;
				ConnectingFailedEventHandler expected;

				do
				{
					expected = current;
					ConnectingFailedEventHandler updated = (ConnectingFailedEventHandler)Delegate.Combine(expected, value);
					current = System.Threading.Interlocked.CompareExchange( ref this.onConnectingFailed, updated, expected);
				}while(current != expected);
			}
			remove
			{
				ConnectingFailedEventHandler current = this.onConnectingFailed;
				ConnectingFailedEventHandler expected;
				do
				{
					expected = current;
					ConnectingFailedEventHandler updated = (ConnectingFailedEventHandler)Delegate.Remove(expected, value);
					current = System.Threading.Interlocked.CompareExchange( ref this.onConnectingFailed, updated, expected);
				}while(current != expected);
			}
		}
		private event DisconnectedEventHandler eDisconnected
		{
			add
			{
				DisconnectedEventHandler current = this.onDisconnected;
				DisconnectedEventHandler expected;

				do
				{
					expected = current;
					DisconnectedEventHandler updated = (DisconnectedEventHandler)Delegate.Combine(expected, value);
					current = System.Threading.Interlocked.CompareExchange( ref this.onDisconnected, updated, expected);
				}while(current != expected);
			}
			remove
			{
				DisconnectedEventHandler current = this.onDisconnected;
				DisconnectedEventHandler expected;
				do
				{
					expected = current;
					DisconnectedEventHandler updated = (DisconnectedEventHandler)Delegate.Remove(expected, value);
					current = System.Threading.Interlocked.CompareExchange( ref this.onDisconnected, updated, expected);
				}while(current != expected);
			}
		}

		private event SystemErrorHandler eError
		{
			add
			{
				SystemErrorHandler current = this.onError;
				SystemErrorHandler expected;

				do
				{
					expected = current;
					SystemErrorHandler updated = (SystemErrorHandler)Delegate.Combine(expected, value);
					current = System.Threading.Interlocked.CompareExchange( ref this.onError, updated, expected);
				}while(current != expected);
			}
			remove
			{
				SystemErrorHandler current = this.onError;
				SystemErrorHandler expected;
				do
				{
					expected = current;
					SystemErrorHandler updated = (SystemErrorHandler)Delegate.Remove(expected, value);
					current = System.Threading.Interlocked.CompareExchange( ref this.onError, updated, expected);
				}while(current != expected);
			}
		}

		#endregion
		////환경 설정
		//External Property 
		public bool Connected
		{
			get { return clientSocket != null && clientSocket.Connected; }
		}

		public bool Nagle
		{
			// Reads and writes the socket's NoDelay option; before Connect the socket is null and
			// this throws.
			get { return clientSocket.NoDelay; }
			set { clientSocket.NoDelay = value; }
		}


		///////////////////////////////////////////////////////
		// Constructor
		public ClientNet()
		{
			//CONSTRUCTOR
			_descrypt = new CNotuse_Descrypt();
			_buffer = new CBuffer(262140);
			_queue		= new Queue();
			_send_queue = new SendQueue();
			
			onError     = new SystemErrorHandler(this.Default_Error_Handler);
		}

		public bool replace_descrypt(IDescrypt replace_des)
		{
			// Swapping is refused while connected because the receive worker uses these objects.
			if(Connected)
				return false;

			_descrypt = replace_des;
			return true;
		}

		public bool replace_buffer(CBuffer replace_buff)
		{
			if(Connected)
				return false;

			_buffer = replace_buff;
			return true;
		}

		public void relpace_error_handler(SystemErrorHandler eErrorHandler)
		{
			// Replaces the whole handler chain. It must not be null, because onError is invoked
			// without a null check throughout.
			onError = eErrorHandler;
		}


		///////////////////////////////////////////////////////
		// External Method
		public bool Initialize(String remoteIP, int port, int queuesize, ConnectingSuccessedEventHandler ehConnectingSuccessed,  ConnectingFailedEventHandler ehConnectingFailed, DisconnectedEventHandler ehDisconnected)
		{
			//Local Class 변수
			IPHostEntry hostInfo = Dns.GetHostEntry(remoteIP);
			// Picks the first IPv4 address in the lookup; if none is found, remoteEP keeps
			// whatever value it had before.
			for(int i = 0 ; i < hostInfo.AddressList.Length ; i++)
			{
				if(hostInfo.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
				{
					remoteEP = new IPEndPoint(IPAddress.Parse(hostInfo.AddressList[i].ToString()), port);
					break;
				}
			}


			onConnectingSuccessed = ehConnectingSuccessed;
			onConnectingFailed = ehConnectingFailed;
			onDisconnected = ehDisconnected;

			// Re-arms the one-time disconnect notification for the next connection.
			bConnect = true;

			// The send queue gets SEND_QUEUE_SIZE_FACTOR times the receive size, so a queuesize of
			// 100 gives 400. The && skips the send queue when the receive queue fails to
			// initialize.
			return _queue.Initialize(queuesize) && _send_queue.Initialize(queuesize * SEND_QUEUE_SIZE_FACTOR);
		}

		public IntPtr Connect()
		{
			// Each call makes a new socket, but onDisconnected fires for the new connection only
			// if Initialize ran again, since only Initialize resets bConnect.
			clientSocket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, ProtocolType.Tcp);
			clientSocket.NoDelay = true;
			BackgroundWorker bwConnector = new BackgroundWorker();
			bwConnector.DoWork             += new DoWorkEventHandler(bwConnectorDoWork);
			bwConnector.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwConnectorRunWorkerCompleted);
			bwConnector.RunWorkerAsync();

			// Returns the new socket's handle at once, before the connect completes; the outcome
			// arrives through the connecting handlers.
			return clientSocket.Handle;
		}

		public bool Disconnect(bool bSelf)
		{
			// The lock keeps calls from the caller and both workers from running the notify and
			// close steps at the same time.
			Monitor.Enter(lockobj);

			//자기 스스로 disconnect 한경우는 event 처리 하지 않는다.
			
			if(bConnect && ! bSelf && onDisconnected != null)
				onDisconnected(clientSocket.Handle, new NetWorkEvent());

			bConnect = false;
		
			if (clientSocket != null)
			{
				try
				{
					// Closing the socket makes a blocked Read or Write fail, and that is what ends
					// the worker loops; they test clientSocket.Connected, not the cancellation
					// flag set next.
					clientSocket.Close();

					bwReceiver.CancelAsync();
					bwSender.CancelAsync();
				}
				catch (System.Exception e)
				{
					// On an error the lock is released before reporting, and the queues are left
					// as they are.
					Monitor.Exit(lockobj);
					onError(e.Message);
					return false;
				}
			}
			Monitor.Exit(lockobj);

			_queue.Clear();
			_send_queue.Clear();
			// Wakes the send worker so it sees the closed socket and leaves its loop.
			_send_event.Set();

			return true;
		}

		public bool Send(PacketSend packetsend)
		{
			try
			{
				////false일때 일정 Sleep후 Disconnect하는 방식은 좋지 않다.
				////Giveup 정책을 사용함. 
				if(! Connected)
					return false;

				// The send worker is woken only when Enqueue returns a positive value, yet Send
				// still returns true otherwise.
				if(0 < _send_queue.Enqueue(packetsend))
					_send_event.Set();

				return true;
			}
			catch(System.Exception e)
			{
				onError(e.Message);
				Disconnect(false);
				return false;
			}
		}

		public bool Recv(PacketRecv packetrecv)
		{
			return _queue.Dequeue(packetrecv);
		}


		///////////////////////////////////////////////////////
		// Internal Event
		private void bwConnectorDoWork(object sender, DoWorkEventArgs e)
		{
			try {
				clientSocket.Connect(remoteEP);
				NetWorkEvent nw = new NetWorkEvent();
				nw.Result       = true;
				e.Result        = nw;
				networkStream	= new NetworkStream(clientSocket);
				
				bwReceiver					= new BackgroundWorker();
				bwReceiver.WorkerSupportsCancellation = true;
				bwReceiver.DoWork			+= new DoWorkEventHandler(OnReceive);
				bwReceiver.RunWorkerAsync();

				bwSender					= new BackgroundWorker();
				bwSender.WorkerSupportsCancellation   = true;
				bwSender.DoWork				+= new DoWorkEventHandler(OnSend);
				bwSender.RunWorkerAsync();
			}
			catch(System.Exception ex)
			{
				clientSocket.Close();
				onError(ex.Message);
				NetWorkEvent nw = new NetWorkEvent();
				nw.Result		= false;
				e.Result		= nw;
				return;
			}
		}

		private void bwConnectorRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			NetWorkEvent nw = (e.Result as NetWorkEvent);
			if((bool)nw.Result)
			{
				// The bool in Result is replaced by the socket handle before either handler sees
				// it.
				nw.Result = clientSocket.Handle;
				if(onConnectingSuccessed != null) 
					onConnectingSuccessed(this,nw);
			}
			else
			{
				nw.Result = clientSocket.Handle;
				if(onConnectingFailed != null) 
					onConnectingFailed(this,nw);
			}

			//Event 제거
			((BackgroundWorker)sender).DoWork             -= bwConnectorDoWork;
			((BackgroundWorker)sender).RunWorkerCompleted -= bwConnectorRunWorkerCompleted;
		}

		private void OnSend(Object sender, DoWorkEventArgs e)
		{
			while(clientSocket.Connected)
			{
				// Waits for a signal, then checks the socket again, because Disconnect also sets
				// the event to wake this loop.
				_send_event.WaitOne();

				if(clientSocket.Connected)
				{
					try
					{
						Byte[] buffer = null;
						int buffer_pos = 0;
						int buffer_size = 0;
						
						// Reset comes before FrontData, so a Send that arrives while this pass
						// writes sets the event again and is not missed.
						_send_event.Reset();
						if(false == _send_queue.FrontData(ref buffer, out buffer_pos, out buffer_size))
						{
							continue;
						}

						networkStream.Write(buffer, buffer_pos, buffer_size);
						networkStream.Flush();
						

						// Data leaves the queue only after the blocking write and flush have
						// completed.
						_send_queue.Dequeue(buffer_size);
					}
					catch(System.Exception ex)
					{
						onError(ex.Message);
						Disconnect(false);
						break;
					}
                }
			}
		}

		private void OnReceive(Object sender, DoWorkEventArgs e)
		{
			while(clientSocket.Connected)
			{
				try
				{
					// A zero-byte read means the peer closed; the loop ends and the final
					// Disconnect sends the notification.
					if(false == _buffer.recv_data_copy(networkStream))
						break;
					//데이터를 받음.
					Boolean bHeaderCheck = true;

					//전체 _queue의 용량이 넘쳐도 recv를 멈출 수 없으니 여기서 에러 판단을 해서는 안된다.
					//flush를 하면 오류가 발생하는 부분이고 넘어왔다는건 전체 패킷 사이즈는 넘지만 하나의 packet은 문제가 없다는것 
					while(Constants.PacketheaderSize <= _buffer.get_used_size())
					{
						byte[] low_buffer = _buffer.get_buffer();
						if(bHeaderCheck)  
						{
							// Each header is decrypted in place before its size is trusted;
							// Header_decrypt throws rather than returning false.
							if(false == Header_decrypt(low_buffer))
								break;
						}	
						
						unsafe
						{
							//패킷 cast
							fixed(byte* _packet = &(low_buffer[_buffer.get_read_pos()]))
							{
								Packet_HEADER* cast_packet = (Packet_HEADER*)_packet;

								// A size below the header size would never move the read position,
								// so it is thrown as an error.
								if(cast_packet->_Header.size < Constants.PacketheaderSize)
									throw new System.Exception("invalid packet size");
								
								// With 30 unread bytes and a header size of 20, 20 bytes go to
								// _queue and 10 remain; a next header asking for more than 10
								// stops the loop until more data arrives.
								bHeaderCheck = (_buffer.get_used_size() >= cast_packet->_Header.size);
								if(bHeaderCheck == false)
									break;
								
								_queue.Enqueue(low_buffer, _buffer.get_read_pos(), cast_packet->_Header.size);

								//패킷 dequeue
								_buffer.set_read_pos(cast_packet->_Header.size);
							}
						}

					}

					_buffer.arrange();
				}
				catch(System.Exception ex)
				{
					onError(ex.Message);
					if(clientSocket != null && clientSocket.Connected)
					    clientSocket.Disconnect(true);
					break;
				}
			}

			Disconnect(false);
		}

		private Boolean Header_decrypt(byte[] low_buffer)
		{
			Int32 data_size;

			// Decrypts only the header bytes at the read position, in place; a failure, or a size
			// other than the header size, throws.
			if(false == _descrypt.decrypt(low_buffer, _buffer.get_read_pos(), Constants.PacketheaderSize, low_buffer, _buffer.get_read_pos(), out data_size))
				throw new System.Exception("decrypt fail");

			if(data_size != Constants.PacketheaderSize)
				throw new System.Exception("decrypt fail");

			return true;
		}

		private void Default_Error_Handler(String msg)
		{
			Console.WriteLine(msg);
		}
	}
}
