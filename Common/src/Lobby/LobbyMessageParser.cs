/*
 * Turns each framed message found by the base Parse loop into a Message through the supplied
 * unpacker, pairs it with the handler stored for its kind, and passes both to the callback that
 * LobbyClient uses to queue them.
 */
namespace Common.Lobby
{
	using System;
	using Protocol;

	public class LobbyMessageParser : MessageParser
	{
		public class IncomingMessage
		{
			public Message message;
			public Delegate handler;
		}

		private readonly object[] handlers;
		private readonly Func<byte, BitPacker, Message> unpacker;
		public Action<IncomingMessage> incomingMessageCallback;

		public LobbyMessageParser(Func<byte, BitPacker, Message> unpacker, Action<IncomingMessage> incomingMessageCallback, int maxHandlers)
		{
			this.unpacker = unpacker;
			this.incomingMessageCallback = incomingMessageCallback;

			handlers = new object[maxHandlers];
		}

		public void SetHandler<T>(byte kind, Action<T> handler) where T : Message
		{
			// kind indexes the array directly, so it must be below maxHandlers.
			handlers[kind] = handler;
		}

		public void ClearHandlers()
		{
			Array.Clear(handlers, 0, handlers.Length);
		}

		protected override void ParseMessage(byte kind, BitPacker packer, object userToken)
		{
			var message = unpacker(kind, packer);
			// Kinds outside the array get a null handler.
			var handler = kind < handlers.Length ? handlers[kind] as Delegate : null;

			incomingMessageCallback(new IncomingMessage { message = message, handler = handler });
		}
	}
}
