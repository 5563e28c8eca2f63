// Stand-in for the outside BlowfishNET library, which no package registry serves: only the members
// that Galvavio.Ultrascale calls (Receiver, Transform). The cipher itself is BouncyCastle's
// Blowfish engine, applied in ECB mode one 8-byte block at a time.
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace BlowfishNET
{
    public class BlowfishECB
    {
        private readonly byte[] key;

        public BlowfishECB(byte[] key, int offset, int length)
        {
            // Blowfish's key schedule cycles through the key bytes, so a key shorter than the
            // 4 bytes that BouncyCastle takes is the same key repeated whole.
            this.key = new byte[length < 4 && length > 0 ? (4 + length - 1) / length * length : length];
            for (int i = 0; i < this.key.Length; i++)
            {
                this.key[i] = key[offset + i % length];
            }
        }

        public int Encrypt(byte[] dataIn, int posIn, byte[] dataOut, int posOut, int count)
        {
            return this.run(true, dataIn, posIn, dataOut, posOut, count);
        }

        public int Decrypt(byte[] dataIn, int posIn, byte[] dataOut, int posOut, int count)
        {
            return this.run(false, dataIn, posIn, dataOut, posOut, count);
        }

        // Whole blocks only; returns the number of bytes processed.
        private int run(bool encrypt, byte[] dataIn, int posIn, byte[] dataOut, int posOut, int count)
        {
            BlowfishEngine engine = new BlowfishEngine();
            engine.Init(encrypt, new KeyParameter(this.key));
            int done = 0;
            for (; done + 8 <= count; done += 8)
            {
                engine.ProcessBlock(dataIn, posIn + done, dataOut, posOut + done);
            }
            return done;
        }
    }
}
