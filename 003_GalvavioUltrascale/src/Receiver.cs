/*
 * Runs a receive loop on a socket, reading 4-byte message ids with their payloads until an end
 * marker or a failure. Data payloads are written to the output stream, and seek messages
 * reposition that stream. A 32-byte challenge message is stored, and it wakes a thread blocked in
 * WaitForChallenge. Any failure is kept in ReceiveError and closes the socket.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using BlowfishNET;
using System.Text;
using Galvavio.Ultrascale;

namespace Galvavio.Ultrascale
{
	internal class Receiver
	{
		/// <summary>
		/// Holds the exception that ended ReceiveData; it stays null after a clean SMID_DataEnd.
		/// </summary>
		public Exception ReceiveError;

		Socket s;
		Stream outputStm;
		byte[] challenge;
		AutoResetEvent challengeReceivedEvent = new AutoResetEvent(false);

		public Receiver(Socket s, Stream outputStm)
		{
			this.ReceiveError = null;
			this.s = s;
			this.outputStm = outputStm;
		}

		public void WaitForChallenge()
		{
			// The event is also set when ReceiveData exits, so a null challenge here means the
			// loop ended before one arrived.
			challengeReceivedEvent.WaitOne();
			if (challenge == null)
			{
				throw new Exception("The server failed to return the authentication challenge.");
			}
		}

		public void ReceiveData()
		{
			try
			{
				byte[] b = new byte[1024];
				while (true)
				{
					// Each message starts with a 4-byte id in machine byte order, as BitConverter
					// reads it.
					if (receive(b, Marshal.SizeOf(typeof(Int32))) != Marshal.SizeOf(typeof(Int32)))
					{
						throw new Exception();
					}
					SocketMessageId id = (SocketMessageId)BitConverter.ToInt32(b, 0);
					if (id == SocketMessageId.SMID_DataEnd)
					{
						Log.Trace("SMID_DataEnd received.");
						break;
					}
					if (id == SocketMessageId.SMID_SetChallenge)
					{
						Log.Trace("SMID_SetChallenge received.");
						if (receive(b, 32) != 32)
						{
							throw new Exception();
						}
						this.challenge = new byte[32];
						for (int i = 0; i < 32; i++)
						{
							this.challenge[i] = b[i];
						}
						this.challengeReceivedEvent.Set();
						continue;
					}
					if (id == SocketMessageId.SMID_Seek)
					{
						Log.Trace("SMID_Seek received.");
						if (receive(b, Marshal.SizeOf(typeof(Int32))) != Marshal.SizeOf(typeof(Int32)))
						{
							throw new Exception();
						}
						int offset = BitConverter.ToInt32(b, 0);
						if (receive(b, Marshal.SizeOf(typeof(Int32))) != Marshal.SizeOf(typeof(Int32)))
						{
							throw new Exception();
						}
						int origin = BitConverter.ToInt32(b, 0);
						// Origin is matched against SeekOrigin's integer values, and any other
						// value throws.
						switch (origin)
						{
							case (int)SeekOrigin.Begin:
								{
									outputStm.Seek(offset, SeekOrigin.Begin);
									continue;
								}
							case (int)SeekOrigin.Current:
								{
									outputStm.Seek(offset, SeekOrigin.Current);
									continue;
								}
							case (int)SeekOrigin.End:
								{
									outputStm.Seek(offset, SeekOrigin.End);
									continue;
								}
							default:
								{
									throw new InvalidOperationException();
								}

						}
					}

					if (id == SocketMessageId.SMID_Data)
					{
						Log.Trace("SMID_Data received.");
						if (receive(b, Marshal.SizeOf(typeof(Int32))) != Marshal.SizeOf(typeof(Int32)))
						{
							throw new Exception();
						}
						Int32 numBytes = BitConverter.ToInt32(b, 0);
						// The payload is copied in pieces no larger than the buffer, which is 1024
						// bytes unless an earlier NOP grew it. For example, 2500 bytes take at
						// least three reads: 1024, 1024 and 452.
						while (numBytes > 0)
						{
							int bufSize = b.Length;
							if (bufSize > numBytes)
								bufSize = numBytes;
							int n = s.Receive(b, bufSize, SocketFlags.None);
							if (n == 0)
							{
								throw new Exception();
							}
							numBytes -= n;
							outputStm.Write(b, 0, n);
						}
					}
					else if (id == SocketMessageId.SMID_ErrorOccured)
					{
						Log.Trace("SMID_ErrorOccured received.");
						if (receive(b, Marshal.SizeOf(typeof(Int32))) != Marshal.SizeOf(typeof(Int32)))
						{
							throw new Exception();
						}
						// The length counts UTF-16 characters, so it is doubled into bytes: a
						// count of 5 reads 10 bytes.
						Int32 numBytes = BitConverter.ToInt32(b, 0) * 2;
						b = new byte[Math.Max(numBytes, b.Length)];
						int n = receive(b, numBytes);
						if (n != numBytes)
						{
							throw new Exception();
						}
						String msg = Encoding.Unicode.GetString(b, 0, n);
						throw new Exception(String.Format("Server exception occurred: {0}", msg));
					}
					else if (id == SocketMessageId.SMID_NOP)
					{
						Log.Trace("SMID_NOP received.");
						if (receive(b, Marshal.SizeOf(typeof(Int32))) != Marshal.SizeOf(typeof(Int32)))
						{
							throw new Exception();
						}
						Int32 numBytes = BitConverter.ToInt32(b, 0) * 2;
						// The NOP payload is length-prefixed like an error message, then read and
						// discarded. The buffer grows to fit and stays that size for later
						// messages.
						b = new byte[Math.Max(numBytes, b.Length)];
						int n = receive(b, numBytes);
						if (n != numBytes)
						{
							throw new Exception();
						}
					}
					else
					{
						throw new InvalidOperationException();
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are stored instead of rethrown, so callers must check ReceiveError
				// after the loop ends.
				ReceiveError = ex;
				s.Close();
			}
			finally
			{
				challengeReceivedEvent.Set();
			}
		}

		// Receives size bytes into buff; fewer only when the connection ends first.
		int receive(byte[] buff, int size)
		{
			int received = 0, n;
			while (received < size && (n = s.Receive(buff, received, size - received, SocketFlags.None)) > 0)
			{
				received += n;
			}
			return received;
		}

		/// <summary>
		/// Encrypts the 32-byte challenge with Blowfish in ECB mode, which fits four 8-byte blocks.
		/// Call this only after WaitForChallenge has returned, because the challenge is null until
		/// one is received.
		/// </summary>
		public byte[] EncryptChallenge(byte[] key)
		{
			byte[] encrypted = new byte[this.challenge.Length];

			BlowfishECB bf = new BlowfishECB(key, 0, key.Length);
			bf.Encrypt(this.challenge, 0, encrypted, 0, this.challenge.Length);

			return encrypted;
		}
	}
}
