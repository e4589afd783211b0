/*
 * Holds a key's type, ID, exponent bytes and module bytes as parsed by exportPublicKey.
 */
namespace Shared
{
    public class PublicKeyInfo
    {
        public int keyType;
        public int keyID;
        public byte[] publicExponent;
        public byte[] module;
    }
}
