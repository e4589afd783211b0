/*
 * Holds an RSA key as a zero-filled 256-byte modulus and 4-byte public exponent, with version and
 * pass fields.
 */
namespace Shared
{
    public class ldRSAKey
    {
        public byte[] mod;
        public byte[] expPublic;
        public uint version;
        public uint pass = 0;

        public ldRSAKey()
        {
            pass = 0;
            mod = new byte[256];
            expPublic = new byte[4];
            version = 0;
        }
    }
}
