/*
 * Holds one key's details as parsed from a device reply, with fixed 4-byte kcv and 10-byte ksn
 * buffers.
 */
namespace Shared
{
    public class KeyInfo
    {
        public int keyID;
        public int keyVersion;
        public string usage;
        public char mode;
        public char type;
        public byte[] kcv = new byte[4];
        public byte[] ksn = new byte[10];
    }
}
