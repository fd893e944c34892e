/*
 * Thread-safe pool of 1400-byte buffers with a per-owner stack that hands buffers back to the
 * pool.
 */
using System;
using System.Collections.Generic;

namespace Common.Game
{		
	public class NetBufferPool
	{
		const int InitialSize = 256;
		const int MaxChunks = 1024;
		Stack<byte[]> chunks = new Stack<byte[]>(MaxChunks);

		public NetBufferPool()
		{
			// Preallocates 256 buffers.
			for (int i = 0; i < InitialSize; i++)
				chunks.Push(new byte[1400]);
		}

		object LockObject = new object();
		/// <summary>
		/// When the pool is empty, Take allocates a fresh buffer, so it never blocks or fails.
		/// </summary>
		public byte[] Take()
		{
			lock (LockObject)
			{
				if (chunks.Count > 0)
					return chunks.Pop();
				return new byte[1400];
			}
		}

		public void Put(byte[] buffer)
		{
			lock (LockObject)
			{
				// Once 1024 buffers are held, further returned buffers are dropped for the garbage
				// collector.
				if (chunks.Count < MaxChunks){
					chunks.Push(buffer);
				}
			}
		}
	}

	public class NetBufferPoolStack
	{
		private NetBufferPool bufferPool;

		private Stack<byte[]> chunks = new Stack<byte[]>(128);

		private object LockObject = new object();
		public int Count
		{
			get
			{
				return chunks.Count;
			}

		}
		public NetBufferPoolStack(NetBufferPool pool)
		{
			bufferPool = pool;
		}


		public void Push(byte[] buffer)
		{
			lock (LockObject)
			{
				chunks.Push(buffer);
			}
		}

		/// <summary>
		/// Peek leaves the buffer on the stack. Like Pop, it throws when the stack is empty.
		/// </summary>
		public byte[] Peek()
		{
			byte[] buffer;
			lock (LockObject)
			{
				buffer= chunks.Peek();
			}
			return buffer;
		}

		public void Pop()
		{
			lock (LockObject)
			{
				// The popped buffer goes straight back to the shared pool, so callers must stop
				// using any buffer they peeked before calling Pop.
				this.bufferPool.Put(chunks.Pop());
			}
		}

		public void Clear(){//Read removes buffers from original class, and the rest goes here.
			lock (LockObject)
			{
				while (chunks.Count > 0){
					this.bufferPool.Put(chunks.Pop());
				}
			}
		}

	}
}
