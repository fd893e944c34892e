/*
 * Keeps one TCP connection to a lobby server, frames outgoing messages and splits incoming bytes
 * back into messages. Socket completions arrive on pool threads: ProcessConnect starts the receive
 * loop, ProcessReceive feeds the parser, and each parsed message is queued and also passed at once
 * to incomingMessageCallback. The owner later drains the queue with ProcessIncomingMessages, which
 * runs the reply callback registered for the message id and then the handler registered for its
 * kind. Sends share one buffer, so a counter lets only one be in flight and queues the rest, while
 * Close, connect and receive processing are serialized on disposeLockObject.
 */
namespace Common.Lobby
{
	using System;
	using System.Collections.Generic;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;
	using Protocol;

	public class LobbyClient
	{
		public bool Connected { get { return socket.Connected; } }

		public bool IsClosed { get { return isClosed; } }

		public bool CallbacksIsEmpty { get { lock (callbacks) return callbacks.Count == 0; } }

		private readonly Queue<Action> outgoingSendMessageActionsQueue = new Queue<Action>();

		private readonly object disposeLockObject = new object();

		private readonly LobbyMessageParser lobbyMessageParser;
		/// <summary>
		/// Parsed messages waiting for ProcessIncomingMessages; they are added on the receive
		/// thread, so every access locks the queue.
		/// </summary>
		private readonly Queue<LobbyMessageParser.IncomingMessage> incomingMessagesQueue = new Queue<LobbyMessageParser.IncomingMessage>();
		/// <summary>
		/// Reply callbacks keyed by the messageId sent with the request; an entry is removed when a
		/// message carrying that id is processed.
		/// </summary>
		private readonly Dictionary<ulong, Callback> callbacks = new Dictionary<ulong, Callback>();

		public Action connectCallback;
		public Action<string> errorCallback;
		public Action<Message> incomingMessageCallback;

		private readonly SocketAsyncEventArgs connectArgs;
		private readonly SocketAsyncEventArgs receiveArgs;
		private readonly SocketAsyncEventArgs sendArgs;

		/// <summary>
		/// Sends started or queued but not yet completed; a value of 1 after Increment means
		/// nothing else is pending.
		/// </summary>
		private int outgoingMessageQueueSize;
		private bool isClosed;
		private long lastMessageId;

		private readonly Socket socket;
		/// <summary>
		/// Count of unparsed bytes held at the start of the receive buffer between receives.
		/// </summary>
		private int bytesAvailable;

		public LobbyClient(int maxSendMessageSize, Func<byte, BitPacker, Message> messageUnpacker, IPEndPoint remoteEndPoint, int maxHandlers, int receiverBufferCustomSize = -1)
		{
			// The parser callback runs on the receive thread: it queues the message for
			// ProcessIncomingMessages and also raises incomingMessageCallback immediately, off the
			// owner's thread.
			lobbyMessageParser = new LobbyMessageParser(messageUnpacker, incomingMessage =>
			{
				lock (incomingMessagesQueue)
				{
					incomingMessagesQueue.Enqueue(incomingMessage);
				}

				if (incomingMessageCallback != null)
					incomingMessageCallback(incomingMessage.message);
			}, maxHandlers);

			connectArgs = new SocketAsyncEventArgs();
			connectArgs.Completed += delegate { ProcessConnect(); };

			receiveArgs = new SocketAsyncEventArgs();
			receiveArgs.Completed += delegate { ProcessReceive(); };
			// A negative size picks the default 128 * 1024 = 131072 bytes; a message whose body
			// plus 4-byte header exceeds the buffer length is left unparsed.
			var receiveBufferSize = receiverBufferCustomSize < 0 ? 128 * 1024 : receiverBufferCustomSize;
			receiveArgs.SetBuffer(new byte[receiveBufferSize], 0, receiveBufferSize);

			sendArgs = new SocketAsyncEventArgs();
			sendArgs.Completed += delegate { SendComplete(); };
			// One send buffer serves every message, which is why sends are serialized; it must
			// hold the 4-byte header plus the packed body.
			sendArgs.SetBuffer(new byte[maxSendMessageSize], 0, maxSendMessageSize);

			socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			connectArgs.RemoteEndPoint = remoteEndPoint;
		}

		/// <summary>
		/// Only field initializers run here; the socket, parser and event args stay null.
		/// </summary>
		public LobbyClient()
		{
		}

		public void Connect()
		{
			bool async;
			lock (disposeLockObject)
			{
				if (isClosed)
					return;

				// Starting under the lock keeps Close from disposing connectArgs mid-call; a
				// synchronous completion is handled after the lock is released.
				async = socket.ConnectAsync(connectArgs);
			}

			if (!async)
				ProcessConnect();
		}

		public void SetHandler<T>(byte kind, Action<T> handler) where T : Message
		{
			lobbyMessageParser.SetHandler(kind, handler);
		}

		public void Close()
		{
			lock (disposeLockObject)
			{
				// Setting isClosed and dropping the callbacks first makes operations that complete
				// because of the close return early without reporting an error.
				isClosed = true;

				connectCallback = null;
				errorCallback = null;
				incomingMessageCallback = null;

				socket.Close();

				lobbyMessageParser.ClearHandlers();

				lock (callbacks)
					callbacks.Clear();

				lock (incomingMessagesQueue)
					incomingMessagesQueue.Clear();

				connectArgs.Dispose();
				receiveArgs.Dispose();
				sendArgs.Dispose();
			}
		}

		private void ProcessConnect()
		{
			lock (disposeLockObject)
			{
				if (isClosed)
					return;

				if (connectArgs.SocketError != SocketError.Success)
				{
					if (errorCallback != null)
						errorCallback("Connect error: " + connectArgs.SocketError);

					socket.Close();
					return;
				}

				// The first receive starts before connectCallback runs; a synchronous result is
				// processed here and re-enters disposeLockObject, which C# locks allow.
				var async = socket.ReceiveAsync(receiveArgs);
				if (!async)
					ProcessReceive();

				if (connectCallback != null)
					connectCallback();
			}
		}

		private void ProcessReceive()
		{
			lock (disposeLockObject)
			{
				if (isClosed)
					return;

				// Zero bytes transferred means the remote end closed the connection.
				if (receiveArgs.BytesTransferred == 0 || receiveArgs.SocketError != SocketError.Success)
				{
					if (errorCallback != null)
						errorCallback("Receive error: " + receiveArgs.SocketError);

					socket.Close();
					return;
				}

				// New bytes were written after any leftover, so the whole unparsed run starts at
				// index 0.
				bytesAvailable += receiveArgs.BytesTransferred;
				var bytesInitial = bytesAvailable;

				var buffer = receiveArgs.Buffer;
				try
				{
					lobbyMessageParser.Parse(buffer, 0, receiveArgs.Buffer.Length, ref bytesAvailable, null);
				}
				catch (Exception e)
				{
					if (errorCallback != null)
						errorCallback("Incoming lobby message parsing failed! Error: " + e);

					socket.Close();
					return;
				}

				// Example: 40 leftover plus 60 new gives 100; if Parse consumes one 64-byte
				// message, 36 remain, parsedBytes is 64, bytes 64..99 move to 0..35 and the next
				// receive writes from index 36.
				var parsedBytes = bytesInitial - bytesAvailable;

				if (bytesAvailable > 0)
				{
					Array.Copy(buffer, parsedBytes, buffer, 0, bytesAvailable);
					receiveArgs.SetBuffer(bytesAvailable, receiveArgs.Buffer.Length - bytesAvailable);
				}
				else
					receiveArgs.SetBuffer(0, receiveArgs.Buffer.Length);

				bool async;
				try
				{
					async = socket.ReceiveAsync(receiveArgs);
				}
				catch
				{
					if (errorCallback != null)
						errorCallback("Receive failed!");

					socket.Close();
					return;
				}

				// A synchronous completion is processed on a pool thread so that the stack does not
				// grow with each receive.
				if (!async)
					ThreadPool.QueueUserWorkItem(_ => ProcessReceive());
			}
		}

		public void Send<T>(T message) where T : Message
		{
			if (socket == null || !socket.Connected)
				return;

			// The first pending send goes out directly; later ones queue until SendComplete picks
			// them up.
			if (Interlocked.Increment(ref outgoingMessageQueueSize) == 1)
				ProcessSend(message);
			else
			{
				lock (outgoingSendMessageActionsQueue)
				{
					outgoingSendMessageActionsQueue.Enqueue(() => ProcessSend(message));
				}
			}
		}

		public void Send<TM, TC>(TM message, Action<TC> callback)
			where TM : Message
			where TC : Message
		{
			// Ids start at 1 and lastMessageId is carried over by RestoreCallbacks; the callback
			// is registered before sending so a reply never finds it missing.
			var messageId = (ulong)Interlocked.Increment(ref lastMessageId);

			lock (callbacks)
				callbacks.Add(messageId, new Callback { messageSendAction = lobbyClient => lobbyClient.Send(message), callback = callback });

			message.messageId = messageId;

			Send(message);
		}

		private void ProcessSend<T>(T message) where T : Message
		{
			try
			{
				const int headerSize = 4;

				// The body is packed after a 4-byte gap, then the header with kind and body length
				// fills that gap, and the send window covers both.
				var packer = new BitPacker(sendArgs.Buffer, headerSize, sendArgs.Buffer.Length - headerSize);
				Utility.Pack(message, packer);

				var packedBytes = packer.Length;

				Utility.PackHeader(message.Kind, (uint)packedBytes, sendArgs.Buffer, 0);
				sendArgs.SetBuffer(0, packedBytes + headerSize);

				if (!socket.SendAsync(sendArgs))
					SendComplete();
			}
			catch (Exception e)
			{
				if (errorCallback != null)
					errorCallback("Could not send message! Error: " + e);

				if (socket != null && socket.Connected)
					socket.Close();
			}
		}

		public void ForceError(string msg)
		{
			if (errorCallback != null)
				errorCallback(msg);

			if (socket != null && socket.Connected)
				socket.Close();
		}

		private void SendComplete()
		{
			// Reaching zero means no other send was waiting.
			if (Interlocked.Decrement(ref outgoingMessageQueueSize) == 0)
				return;

			Action sendMessageAction = null;
			// Send increments the counter before it enqueues, so the next action may not be queued
			// yet; the loop waits in 1 ms steps until it appears.
			do
			{
				lock (outgoingSendMessageActionsQueue)
				{
					if (outgoingSendMessageActionsQueue.Count > 0)
						sendMessageAction = outgoingSendMessageActionsQueue.Dequeue();
				}

				if (sendMessageAction == null)
					Thread.Sleep(1);
			} while (sendMessageAction == null);

			sendMessageAction();
		}

		/// <summary>
		/// Returns how many messages were taken; for each, the reply callback for its id is removed
		/// so it runs once, then it and the kind handler are run through DynamicInvoke.
		/// </summary>
		public int ProcessIncomingMessages()
		{
			var count = 0;

			while (true)
			{
				LobbyMessageParser.IncomingMessage incomingMessage;
				lock (incomingMessagesQueue)
				{
					if (incomingMessagesQueue.Count == 0)
						break;

					incomingMessage = incomingMessagesQueue.Dequeue();
				}

				count++;

				Callback callback;
				lock (callbacks)
				{
					if (callbacks.TryGetValue(incomingMessage.message.messageId, out callback))
						callbacks.Remove(incomingMessage.message.messageId);
				}

				if (callback != null)
					callback.callback.DynamicInvoke(incomingMessage.message);

				if (incomingMessage.handler != null)
					incomingMessage.handler.DynamicInvoke(incomingMessage.message);
			}

			return count;
		}

		private class Callback
		{
			public Action<LobbyClient> messageSendAction;
			public Delegate callback;
		}

		/// <summary>
		/// Moves pending replies onto a replacement client: its id counter continues from this one,
		/// each callback keeps its old id and its request is resent through newClient, whose Send
		/// drops it unless that socket is connected.
		/// </summary>
		public void RestoreCallbacks(LobbyClient newClient)
		{
			newClient.lastMessageId = lastMessageId;

			foreach (var callback in callbacks)
			{
				newClient.callbacks.Add(callback.Key, callback.Value);
				callback.Value.messageSendAction(newClient);
			}
		}
	}
}
