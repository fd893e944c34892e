/*
 * Walks a buffer of messages, each a 4-byte header giving kind and body length, calling
 * ParseMessage once per complete message. It stops at a partial message or one larger than
 * maxDataSize, leaving available as the count of unconsumed bytes for the caller to keep.
 */
namespace Common.Lobby
{
	public abstract class MessageParser
	{
		public const int MessageHeaderSize = 4;

		public void Parse(byte[] buffer, int offset, int maxDataSize, ref int available, object userToken)
		{
			while (available >= MessageHeaderSize)
			{
				byte kind;
				uint messageLength;
				Protocol.Utility.UnpackHeader(buffer, offset, out kind, out messageLength);

				if ((messageLength + MessageHeaderSize) > maxDataSize)
					return; // защита ддосом

				if (available < (messageLength + MessageHeaderSize)) // не прибыло целое сообщение
					return;

				ParseMessage(kind, new BitPacker(buffer, offset + MessageHeaderSize, available - MessageHeaderSize), userToken);

				var packedBytes = (int)messageLength + MessageHeaderSize;
				offset += packedBytes;
				available -= packedBytes;
			}
		}

		protected abstract void ParseMessage(byte kind, BitPacker packer, object userToken);
	}
}
