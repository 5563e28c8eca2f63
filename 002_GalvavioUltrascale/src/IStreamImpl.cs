/*
 * Exposes a .NET Stream to COM callers through IStream: Read, Write, Seek, SetSize and Stat
 * forward to the wrapped stream, and the remaining IStream methods throw. Results go back through
 * optional native pointers, written only when the caller passes a non-zero pointer.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Galvavio.Ultrascale
{
    /// <summary>
    /// Exposes a .NET stream as a COM IStream.
    /// </summary>
    class IStreamImpl : IStream
    {
        /// <summary>
        /// The COM STREAM_SEEK origin values, which Seek maps onto SeekOrigin Begin, Current and
        /// End.
        /// </summary>
        private const int STREAM_SEEK_SET = 0;
        private const int STREAM_SEEK_CUR = 1;
        private const int STREAM_SEEK_END = 2;

        Stream netStream;
        /// <summary>
        /// The position returned by the last Seek; Read and Write leave it unchanged.
        /// </summary>
        long pos;

        public IStreamImpl(Stream netStream)
        {
            this.netStream = netStream;
            this.pos = 0;
        }

        public void Clone(out IStream ppstm)
        {
            throw new Exception("Clone: The method or operation is not implemented.");
        }

        public void Commit(Int32 grfCommitFlags)
        {
            throw new Exception("Commit: The method or operation is not implemented.");
        }

        public void CopyTo(IStream pstm, Int64 cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            throw new Exception("CopyTo: The method or operation is not implemented.");
        }

        public void LockRegion(Int64 libOffset, Int64 cb, Int32 dwLockType)
        {
            throw new Exception("LockRegion: The method or operation is not implemented.");
        }

        public void Read(Byte[] pv, Int32 cb, IntPtr pcbRead)
        {
            // Always fills pv from index 0; the stream may return fewer than cb bytes, and pcbRead
            // receives that actual count.
            int read = this.netStream.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbRead, read);
            }
        }

        public void Revert()
        {
            throw new Exception("Revert: The method or operation is not implemented.");
        }

        public void Seek(Int64 dlibMove, Int32 dwOrigin, IntPtr plibNewPosition)
        {
            // Each origin gives back the new absolute position; for example, STREAM_SEEK_END with
            // dlibMove -10 on a 100-byte stream yields 90, which is written as a 64-bit value. Any
            // other origin throws before anything is written.
            switch (dwOrigin)
            {
                case STREAM_SEEK_SET:
                    this.pos = this.netStream.Seek(dlibMove, SeekOrigin.Begin);
                    break;
                case STREAM_SEEK_CUR:
                    this.pos = this.netStream.Seek(dlibMove, SeekOrigin.Current);
                    break;
                case STREAM_SEEK_END:
                    this.pos = this.netStream.Seek(dlibMove, SeekOrigin.End);
                    break;
                default:
                    throw new Exception("Invalid seek origin.");
            }
            if (plibNewPosition != IntPtr.Zero)
            {
                Marshal.WriteInt64(plibNewPosition, this.pos);
            }
        }

        public void SetSize(Int64 libNewSize)
        {
            this.netStream.SetLength(libNewSize);
        }

        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, Int32 grfStatFlag)
        {
            pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG();
            // Only cbSize is filled, with the stream length; grfStatFlag is not consulted and the
            // other STATSTG fields keep their defaults.
            pstatstg.cbSize = this.netStream.Length;
        }

        public void UnlockRegion(Int64 libOffset, Int64 cb, Int32 dwLockType)
        {
            throw new Exception("UnlockRegion: The method or operation is not implemented.");
        }

        public void Write(Byte[] pv, Int32 cb, IntPtr pcbWritten)
        {
            this.netStream.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero)
            {
                // Stream.Write returns no count, so cb itself is reported as the number of bytes
                // written.
                Marshal.WriteInt32(pcbWritten, cb);
            }
        }
    }
}
