using Galvavio.Ultrascale;
using System;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace Galvavio.Ultrascale
{
    /// <summary>
    /// A class used to receive data from the server.
    /// </summary>
    internal class Receiver
    {
        /// <summary>
        /// Set by the receiver thread when ReceiveData ends with an error. Engine reads it after
        /// joining that thread.
        /// </summary>
        public Exception ReceiveError;

        /// <summary>
        /// The socket for data transfer.
        /// </summary>
        private Socket s;
        /// <summary>
        /// The output stream to store output data to.
        /// </summary>
        private Stream outputStm = null;
        /// <summary>
        /// Challenge received from the server.
        /// </summary>
        private byte[] challenge = null;
        /// <summary>
        /// -1 until a DocumentStatistics message arrives.
        /// </summary>
        private int pageCount;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="s">
        /// The socket for data transfer.
        /// </param>
        /// <param name="outputStm">
        /// The output stream to store output data to.
        /// </param>
        public Receiver(Socket s, Stream outputStm)
        {
            this.ReceiveError = null;
            this.s = s;
            this.outputStm = outputStm;
            this.pageCount = -1;
        }

        /// <summary>
        /// One Set releases one waiter. The Set in ReceiveData's finally block makes sure
        /// WaitForChallenge returns even when no challenge ever comes.
        /// </summary>
        private AutoResetEvent challengeReceivedEvent = new AutoResetEvent(false);

        /// <summary>
        /// Wait till the challenge is arrived back from the server.
        /// </summary>
        public void WaitForChallenge()
        {
            this.challengeReceivedEvent.WaitOne();
            // Still null after waking means the receiver ended without a SetChallenge message.
            if (this.challenge == null)
            {
                throw new Exception("The server failed to return the authentication challenge.");
            }
        }

        /// <summary>
        /// Receives the data from the remote server.
        /// </summary>
        public void ReceiveData()
        {
            try
            {
                byte[] buff = new byte[1024];

                while (true)
                {
                    // Receive the next message.
                    if (this.receive(buff, Marshal.SizeOf(typeof(Int32))) != Marshal.SizeOf(typeof(Int32)))
                    {
                        throw new Exception();
                    }
                    SocketMessageId smid = (SocketMessageId)BitConverter.ToInt32(buff, 0);
                    // Check whether the received message is data statistics.
                    // If the message is a data statistics message, read the descriptor.
                    if (smid == SocketMessageId.SMID_DocumentStatistics)
                    {
                        // Read the descriptor `page count` and store it into a corresponding variable.

                        // Read the page count.
                        if (this.receive(buff, Marshal.SizeOf(typeof(Int32))) != Marshal.SizeOf(typeof(Int32)))
                        {
                            throw new Exception();
                        }
                        // Statistics carry the page count followed by another message id, which is
                        // handled in the same pass. Two statistics messages in a row therefore
                        // reach the final else and fail.
                        this.pageCount = BitConverter.ToInt32(buff, 0);

                        // Read the next message.
                        if (this.receive(buff, Marshal.SizeOf(typeof(Int32))) != Marshal.SizeOf(typeof(Int32)))
                        {
                            throw new Exception();
                        }
                        smid = (SocketMessageId)BitConverter.ToInt32(buff, 0);
                    }
                    

                    if (smid == SocketMessageId.SMID_DataEnd)
                    {
                        Log.Trace("SMID_DataEnd received.");
                        // This is the only normal way out of the loop.
                        return;
                    }
                    else if (smid == SocketMessageId.SMID_SetChallenge)
                    {
                        Log.Trace("SMID_SetChallenge received.");
                        // Read the fixed-length challenge (32 bytes)
                        if (this.receive(buff, 32) != 32)
                        {
                            throw new Exception();
                        }

                        // Copied out because buff is reused for later messages.
                        this.challenge = new byte[32];
                        for (int i = 0; i < 32; i++)
                        {
                            this.challenge[i] = buff[i];
                        }

                        this.challengeReceivedEvent.Set();	// Notify process we got the challenge.
                    }
                    else if (smid == SocketMessageId.SMID_Seek)
                    {
                        Log.Trace("SMID_Seek received.");

                        // Read the 'offset' integer
                        if (this.receive(buff, Marshal.SizeOf(typeof(Int32))) != Marshal.SizeOf(typeof(Int32)))
                        {
                            throw new Exception();
                        }
                        int offset = BitConverter.ToInt32(buff, 0);

                        // Read the 'origin' integer
                        if (this.receive(buff, Marshal.SizeOf(typeof(Int32))) != Marshal.SizeOf(typeof(Int32)))
                        {
                            throw new Exception();
                        }
                        int origin = BitConverter.ToInt32(buff, 0);

                        // Call the 'Seek' method on the stream.
                        switch (origin)
                        {
                            // The origin must be 0, 1 or 2, matching SeekOrigin, and the output
                            // stream must be seekable. The offset is a 32-bit int.
                            case (int)SeekOrigin.Begin:
                                this.outputStm.Seek(offset, SeekOrigin.Begin);
                                break;
                            case (int)SeekOrigin.Current:
                                this.outputStm.Seek(offset, SeekOrigin.Current);
                                break;
                            case (int)SeekOrigin.End:
                                this.outputStm.Seek(offset, SeekOrigin.End);
                                break;
                            default:
                                throw new InvalidOperationException();
                        }
                    }
                    else if (smid == SocketMessageId.SMID_Data)
                    {
                        Log.Trace("SMID_Data received.");

                        // Receive a number of bytes as the size of this data packet
                        if (this.receive(buff, Marshal.SizeOf(typeof(Int32))) != Marshal.SizeOf(typeof(Int32)))
                        {
                            throw new Exception();
                        }
                        // The length prefix counts bytes. They are read in chunks no larger than
                        // the buffer, so 2500 bytes take at least three reads of up to 1024, 1024
                        // and 452.
                        int dataLength = BitConverter.ToInt32(buff, 0);
                        while (dataLength > 0)
                        {
                            int chunkSize = buff.Length;
                            if (chunkSize > dataLength)
                            {
                                chunkSize = dataLength;
                            }
                            // May return fewer bytes than asked, and the loop carries on. A return
                            // of 0 means the peer closed the connection.
                            int numReceived = this.s.Receive(buff, chunkSize, SocketFlags.None);
                            if (numReceived == 0)
                            {
                                throw new Exception();
                            }
                            this.outputStm.Write(buff, 0, numReceived);
                            dataLength -= numReceived;
                        }
                    }
                    else if (smid == SocketMessageId.SMID_ErrorOccured)
                    {
                        Log.Trace("SMID_ErrorOccured received.");
                        // Read the number of characters in the error
                        if (this.receive(buff, Marshal.SizeOf(typeof(Int32))) != Marshal.SizeOf(typeof(Int32)))
                        {
                            throw new Exception();
                        }
                        // The length is in UTF-16 characters, so 10 characters means 20 bytes. The
                        // buffer grows to fit and stays that size.
                        int toDo = BitConverter.ToInt32(buff, 0) * 2;

                        // Receive the error message
                        buff = new byte[Math.Max(toDo, buff.Length)];
                        int numRecv = this.receive(buff, toDo);
                        if (numRecv != toDo)
                        {
                            throw new Exception();
                        }
                        string error = Encoding.Unicode.GetString(buff, 0, numRecv);
                        throw new Exception(string.Format("Server exception occurred: {0}", error));
                    }
                    else if (smid == SocketMessageId.SMID_NOP)
                    {
                        Log.Trace("SMID_NOP received.");
                        if (this.receive(buff, Marshal.SizeOf(typeof(Int32))) != Marshal.SizeOf(typeof(Int32)))
                        {
                            throw new Exception();
                        }
                        // The NOP payload is read and discarded. A short read breaks out to the
                        // throw after the loop.
                        int toDo = BitConverter.ToInt32(buff, 0) * 2;
                        buff = new byte[Math.Max(toDo, buff.Length)];
                        int numRecv = this.receive(buff, toDo);
                        if (numRecv != toDo)
                        {
                            break;
                        }
                    }
                    else
                    {
                        throw new System.InvalidOperationException();
                    }
                }

                // Reached only after a break, so a dropped connection during a NOP still ends as
                // an error.
                throw new Exception();
            }
            catch (Exception ex)
            {
                // Closing the socket makes the sending thread's next Send fail instead of writing
                // to a server nobody reads.
                this.ReceiveError = ex;
                this.s.Close();
            }
            finally
            {
                // Also runs after DataEnd and after errors.
                this.challengeReceivedEvent.Set();		// Release all threads waiting for challenge arrival if any.
            }
        }

        /// <summary>
        /// Receives size bytes into buff; fewer only when the connection ends first.
        /// </summary>
        /// <returns>
        /// The number of bytes received.
        /// </returns>
        private int receive(byte[] buff, int size)
        {
            int received = 0, n;
            // Loops until size bytes arrive or Receive returns 0 because the peer closed. In that
            // case the partial count is returned.
            while (received < size && (n = this.s.Receive(buff, received, size - received, SocketFlags.None)) > 0)
            {
                received += n;
            }
            return received;
        }

        /// <summary>
        /// Encrypt the server challenge to send it back.
        /// </summary>
        /// <param name="key">
        /// Additional key for encryption (eg PIN or password).
        /// </param>
        /// <returns>
        /// Encrypted data.
        /// </returns>
        public byte[] EncryptChallenge(byte[] key)
        {
            // Requires a received challenge, so it is called only after WaitForChallenge. ECB
            // encrypts the 32 bytes as four independent 8-byte Blowfish blocks, keyed with the
            // password's UTF-8 bytes.
            byte[] encrypted = new byte[this.challenge.Length];
            BlowfishNET.BlowfishECB blowfish = new BlowfishNET.BlowfishECB(key, 0, key.Length);
            blowfish.Encrypt(this.challenge, 0, encrypted, 0, this.challenge.Length);
            return encrypted;
        }

        /// <summary>
        /// Returns the page count of the document.
        /// </summary>
        /// <returns>
        /// The page count of the document.
        /// </returns>
        public int getPageCount()
        {
            return this.pageCount;
        }
    }
}
