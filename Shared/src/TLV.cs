/*
 * Models BER-style tag-length-value items as a numeric tag plus raw value bytes, and converts them
 * to and from byte streams. Factory methods build values from hex text, ASCII, big-endian integers
 * or packed BCD, and all of them copy the bytes through tlvWithData. decodeTags walks a buffer
 * into a flat array of items, skipping zero padding bytes and treating a few tag values specially.
 * encodeTag and encodeTags do the reverse, and makeTagList writes tag ids only. decodeTagsFromXML
 * builds encoded bytes from an XML description, nesting child tag elements inside their parent's
 * value. Lookups and decodeTags return null instead of an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace Shared {
	public class TLV {
		/// <summary>
		/// Tag bytes are packed big-endian with the first tag byte highest, so 9F 02 is 0x9F02.
		/// Only the low four bytes are ever encoded.
		/// </summary>
		public ulong	tag;	// tag id
		public byte[]	data;	// value

        public TLV ( ) {
        }

        public TLV ( ulong tag, byte[ ] data ) {
            this.tag = tag;
            this.data = data;
        }

        /// <summary>
        /// Reads data as a big-endian unsigned number, so {0x01, 0x02} gives 0x0102 = 258. With
        /// more than eight bytes, the leading ones are shifted out.
        /// </summary>
        public ulong IntValue {
            get {
                ulong j = 0;
                foreach ( byte b in data ) {
                    j <<= 8;
                    j |= b;
                }
                return j;
            }
        }

        public string StringValue {
            get {
                // Bytes above 0x7F are not ASCII and decode as '?'.
                return Encoding.ASCII.GetString ( data );
            }
        }

        /// <summary>
        /// Tests bit 0x20 of the highest non-zero byte, which is the first tag byte. For example,
        /// 0xE1 has it set and gives true, while 0x9F02 checks 0x9F, where the bit is clear, and
        /// gives false.
        /// </summary>
        public bool IsConstructed {
            get {
                if ( ( tag & 0xff000000 ) != 0 )
                    return ( tag & 0x20000000 ) != 0;
                else if ( ( tag & 0xff0000 ) != 0 )
                    return ( tag & 0x200000 ) != 0;
                else if ( ( tag & 0xff00 ) != 0 )
                    return ( tag & 0x2000 ) != 0;
                else
                    return ( tag & 0x20 ) != 0;
            }
        }

        public string HexStringValue {
            get {
                return decodeHexString ( data );
            }
        }

        /// <summary>
        /// Produces two uppercase digits per byte, so {0x0A, 0xFF} gives "0AFF"; null gives "".
        /// </summary>
        private string decodeHexString ( byte[ ] value ) {
            if ( value == null )
                return "";

            string decodeStr = "0123456789ABCDEF";
            StringBuilder sb = new StringBuilder ( );
            for ( int i = 0; i < value.Length; i++ ) {
                sb.Append ( decodeStr[ ( value[ i ] & 0xff ) >> 4 ] );
                sb.Append ( decodeStr[ value[ i ] & 0x0f ] );
            }
            return sb.ToString ( );
        }

        public override string ToString ( ) {
            string s = "";

            // Values of these listed tags are shown as ASCII text, and all other values as hex.
            if ( tag >= 0xd1 && tag <= 0xd4 || tag == 0x56 || tag == 0xDF812A || tag == 0xDF812B )
                s = string.Format ( "{0:X}: {1}", tag, Encoding.ASCII.GetString ( data ) );
            else
                s = string.Format ( "{0:X}: {1}", tag, decodeHexString ( data ) );

            // Every call also prints the line to the console.
            Console.Out.WriteLine ( "Tag: " + s );

            return s;
        }
        /// <summary>
        /// The bytes are cloned, so later changes to the caller's array do not reach the TLV. Null
        /// data stays null and is encoded as a zero-length value.
        /// </summary>
        public static TLV tlvWithData ( uint _tag, byte[ ] data ) {
            TLV tlv = new TLV ( );
            tlv.tag = _tag;
            if ( data != null )
                tlv.data = ( byte[ ] )data.Clone ( );

            return tlv;
        }

        /// <summary>
        /// Pairs hex digits case-insensitively, so "1a2B" gives {0x1A, 0x2B}. Any other character
        /// discards a half-built byte and restarts pairing, so "1 2a" gives {0x2A}. A trailing odd
        /// digit is dropped, so "abc" gives {0xAB}.
        /// </summary>
        public static byte[ ] stringToHex ( string str ) {
            str = str.Trim ( ).ToLower ( );
            List<byte> values = new List<byte> ( );
            int i = 0;
            byte v = 0;
            for ( int j = 0; j < str.Length; j++ ) {
                v <<= 4;
                char ch = str[ j ];
                if ( ch < '0' || ch > '9' &&
                    ch < 'a' || ch > 'f' ) {
                    v = 0;
                    i = 0;
                } else {
                    if ( ch >= '0' && ch <= '9' )
                        v |= ( byte )( ch - '0' );
                    else
                        v |= ( byte )( ch - 'a' + 10 );

                    i++;
                    if ( i == 2 ) {
                        values.Add ( v );
                        v = 0;
                        i = 0;
                    }
                }
            }

            return values.ToArray ( );
        }

        public static TLV tlvWithHexString ( uint _tag, string value ) {
            return tlvWithData ( _tag, stringToHex ( value ) );
        }

        public static TLV tlvWithString ( uint _tag, string value ) {
            return tlvWithData ( _tag, Encoding.ASCII.GetBytes ( value ) );
        }

        /// <summary>
        /// Writes the low nBytes bytes big-endian. For example, 0x1234 with 3 gives 00 12 34, and
        /// with 1 gives only 34.
        /// </summary>
        public static TLV tlvWithInt ( uint _tag, ulong value, int nBytes ) {
            byte[ ] bytes = new byte[ nBytes ];

            for ( int i = 0; i < nBytes; i++, value >>= 8 )
                bytes[ nBytes - i - 1 ] = ( byte )value;

            return tlvWithData ( _tag, bytes );
        }

        /// <summary>
        /// A negative value is sign-extended by the cast, so -1 with nBytes 2 gives FF FF.
        /// </summary>
        public static TLV tlvWithInt ( uint _tag, int value, int nBytes ) {
            return tlvWithInt ( _tag, ( ulong )value, nBytes );
        }

        /// <summary>
        /// encodes decimal values to BCD format
        /// </summary>
        /// <param name="value">integer value to encode in BCD format</param>
        /// <param name="nBytes">number of bytes to encode into, should be 1/2 value lenght</param>
        private static byte[ ] encodeToBCD ( ulong value, int nBytes ) {
            byte[ ] bytes = new byte[ nBytes ];

            for ( int i = 0; i < nBytes; i++ ) {
                bytes[ nBytes - i - 1 ] = ( byte )( value % 10 );
                value /= 10;
                bytes[ nBytes - i - 1 ] |= ( byte )( ( value % 10 ) << 4 );
                value /= 10;
            }
            return bytes;

        }
        /// <summary>
        /// A null or empty string gives a TLV with no data. Text that is not an unsigned integer
        /// makes ulong.Parse throw.
        /// </summary>
        public static TLV tlvWithBCD ( uint _tag, string value, int nBytes ) {
            if ( string.IsNullOrEmpty ( value ) )
                return tlvWithData ( _tag, null );
            return tlvWithData ( _tag, encodeToBCD ( ulong.Parse ( value ), nBytes ) );
        }

        public static TLV tlvWithBCD ( uint _tag, ulong value, int nBytes ) {
            return tlvWithData ( _tag, encodeToBCD ( value, nBytes ) );
        }

        public static TLV tlvWithBCD ( uint _tag, int value, int nBytes ) {
            return tlvWithData ( _tag, encodeToBCD ( ( ulong )value, nBytes ) );
        }

        /// <summary>
        /// Searches for all tags in a tag list with given value
        /// </summary>
        /// <param name="_tag">tag to search for</param>
        /// <param name="tags">tag list to be searched in</param>
        /// <returns>array of matching tags</returns>
        public static TLV[ ] findTag ( uint _tag, TLV[ ] tags ) {
            List<TLV> foundTags = new List<TLV> ( );

            foreach ( TLV tlv in tags ) {
                if ( tlv.tag == _tag ) {
                    foundTags.Add ( tlv );
                }
            }

            if ( foundTags.Count > 0 )
                return foundTags.ToArray ( );
            return null;
        }

        /// <summary>
        /// Searches for first tag in a tag list with given value
        /// </summary>
        /// <param name="_tag">tag to search for</param>
        /// <param name="tags">tag list to be searched in</param>
        /// <returns>the first matching TLV</returns>
        public static TLV findFirstTag ( uint _tag, TLV[ ] tags ) {
            TLV[ ] tlvs = findTag ( _tag, tags );
            if ( tlvs != null )
                return tlvs[ 0 ];
            return null;
        }

        /// <summary>
        /// Searches for last tag in a tag list with given value
        /// </summary>
        /// <param name="_tag">tag to search for</param>
        /// <param name="tags">tag list to be searched in</param>
        /// <returns>the last matching TLV</returns>
        public static TLV findLastTag ( uint _tag, TLV[ ] tags ) {
            TLV[ ] tlvs = findTag ( _tag, tags );
            if ( tlvs != null )
                return tlvs[ tlvs.Length - 1 ];
            return null;
        }

        /// <summary>
        /// Takes a given buffer, assumes it contains a TLV list,
        /// and decodes it into an array of TLV objects
        /// </summary>
        /// <param name="data"></param>
        /// <returns>array of TLV objects</returns>
        public static TLV[ ] decodeTags ( byte[ ] data ) {
            // Any exception, such as reading past the end of a truncated buffer, returns null, so
            // callers never get a partial list.
            try {
                if ( data == null || data.Length == 0 )
                    return null;

                List<TLV> tags = new List<TLV> ( );
                int offset = 0;

                while ( offset < data.Length ) {
                    byte b = data[ offset++ ];

                    // A zero byte where a tag should start is treated as padding and skipped.
                    if ( b == 0 )
                        continue;

                    TLV tlv = new TLV ( );

                    // decode tag id
                    tlv.tag = b;
                    // A first byte whose low five bits are all set (0x1F) means a second tag byte
                    // follows, so 9F 02 gives 0x9F02. 0xCF is treated the same way.
                    if ( ( tlv.tag & 0x1F ) == 0x1F || tlv.tag == 0xCF ) {
                        // there is another byte to read
                        tlv.tag <<= 8;
                        tlv.tag |= data[ offset++ ];

                        // is there another byte?
                        if ( tlv.tag != 0xDFDC && data[ offset - 1 ] >= 128 ) {
                            // another?!?
                            tlv.tag <<= 8;
                            tlv.tag |= data[ offset++ ];

                            if ( data[ offset - 1 ] >= 128 ) {
                                tlv.tag <<= 8;
                                tlv.tag |= data[ offset++ ];
                            }
                        }
                    } else {
                        // A one-byte E0 followed by 30 is read as tag E3, and the 30 is consumed
                        // as part of the tag.
                        if ( tlv.tag == 0xE0 && data[ offset ] == 0x30 ) {
                            tlv.tag = 0xE3;
                            offset++;
                        }
                    }

                    // decode length
                    int length = 0;

                    // When the high bit is set, the low seven bits count the big-endian length
                    // bytes that follow, so 82 01 00 gives 256. Otherwise the byte itself is the
                    // length, from 0 to 127.
                    if ( ( data[ offset ] & 0x80 ) != 0 ) {
                        int nBytes = data[ offset++ ] & 0x7f;

                        for ( int j = 0; j < nBytes; offset++, j++ ) {
                            length <<= 8;
                            length |= data[ offset ];
                        }
                    } else {
                        length = data[ offset++ ] & 0x7f;
                    }

                    // A single length over 4096 rejects the whole buffer.
                    if ( length > 4096 )
                        return null;

                    // decode value
                    tlv.data = new byte[ length ];
                    Array.Copy ( data, offset, tlv.data, 0, length );
                    tags.Add ( tlv );

                    offset += length;
                }
                return tags.ToArray ( );
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// Writes the three upper bytes only when each is non-zero and always writes the lowest
        /// byte, so 0x9F02 gives 9F 02 and 0 gives 00.
        /// </summary>
        public static byte[ ] getTagBytes ( ulong tag ) {
            List<byte> b = new List<byte> ( );
            if ( ( tag & 0xff000000 ) != 0 )
                b.Add ( ( byte )( tag >> 24 ) );

            if ( ( tag & 0xff0000 ) != 0 )
                b.Add ( ( byte )( tag >> 16 ) );

            if ( ( tag & 0xff00 ) != 0 )
                b.Add ( ( byte )( tag >> 8 ) );

            b.Add ( ( byte )tag );
            return b.ToArray ( );
        }

        /// <summary>
        /// The tag bytes follow the getTagBytes rule. A length up to 127 takes one byte; a longer
        /// one becomes 82 followed by two bytes, so 300 gives 82 01 2C. Null data is written as
        /// length 0 with no value.
        /// </summary>
        public static byte[ ] encodeTag ( TLV tag ) {
            List<byte> b = new List<byte> ( );

            // This rewrites the tag on the caller's object, not on a copy.
            if ( tag.tag == 0xC8 )
                tag.tag = 0xE012;

            if ( ( tag.tag & 0xff000000 ) != 0 )
                b.Add ( ( byte )( tag.tag >> 24 ) );

            if ( ( tag.tag & 0xff0000 ) != 0 )
                b.Add ( ( byte )( tag.tag >> 16 ) );

            if ( ( tag.tag & 0xff00 ) != 0 )
                b.Add ( ( byte )( tag.tag >> 8 ) );

            b.Add ( ( byte )tag.tag );

            int dataLength = tag.data != null ? tag.data.Length : 0;
            if ( dataLength > 127 ) {
                b.Add ( ( byte )0x82 );
                b.Add ( ( byte )( dataLength >> 8 ) );
            }
            b.Add ( ( byte )dataLength );

            if ( dataLength > 0 )
                b.AddRange ( tag.data );

            return b.ToArray ( );
        }

        /// <summary>
        /// Null entries are skipped, and the rest are concatenated in order.
        /// </summary>
        public static byte[ ] encodeTags ( TLV[] tags ) {
            List<byte> b = new List<byte> ();

            foreach ( TLV tag in tags ) {
                if ( tag == null )
                    continue;

                b.AddRange ( encodeTag ( tag ) );
            }

            return b.ToArray ();
        }

        /// <summary>
        /// Writes tag ids only, with no lengths or values, using the same byte rule as getTagBytes.
        /// </summary>
        public static byte[ ] makeTagList ( TLV[ ] tags ) {
            List<byte> b = new List<byte> ( );

            foreach ( TLV tag in tags ) {
                if ( ( tag.tag & 0xff000000 ) != 0 )
                    b.Add ( ( byte )( tag.tag >> 24 ) );

                if ( ( tag.tag & 0xff0000 ) != 0 )
                    b.Add ( ( byte )( tag.tag >> 16 ) );

                if ( ( tag.tag & 0xff00 ) != 0 )
                    b.Add ( ( byte )( tag.tag >> 8 ) );

                b.Add ( ( byte )tag.tag );
            }

            return b.ToArray ( );
        }

        public static byte[ ] makeTagList ( ulong[ ] tags ) {
            List<byte> b = new List<byte> ( );

            foreach ( ulong tag in tags ) {
                if ( ( tag & 0xff000000 ) != 0 )
                    b.Add ( ( byte )( tag >> 24 ) );

                if ( ( tag & 0xff0000 ) != 0 )
                    b.Add ( ( byte )( tag >> 16 ) );

                if ( ( tag & 0xff00 ) != 0 )
                    b.Add ( ( byte )( tag >> 8 ) );

                b.Add ( ( byte )tag );
            }

            return b.ToArray ( );
        }

        /// <summary>
        /// The element name is compared without regard to case.
        /// </summary>
        private static bool hasChildren ( XmlNode node ) {
            foreach ( XmlNode child in node.ChildNodes ) {
                if ( child.Name.Equals ( "tag", StringComparison.InvariantCultureIgnoreCase ) )
                    return true;
            }

            return false;
        }

        /// <summary>
        /// An element with tag children is encoded as a constructed item: its children are encoded
        /// recursively, and the concatenated bytes become its value, ignoring its own text. A
        /// leaf's text is hex by default or ASCII when type="string". Any other type leaves data
        /// null, which is written as a zero-length value.
        /// </summary>
        private static byte[ ] decodeXMLNode ( XmlNode node ) {
            List<byte> b = new List<byte> ( );

            if ( hasChildren ( node ) == true ) {
                List<byte> childBytes = new List<byte> ( );

                foreach ( XmlNode child in node.ChildNodes ) {
                    if ( child.Name.Equals ( "tag", StringComparison.InvariantCultureIgnoreCase ) )
                        childBytes.AddRange ( decodeXMLNode ( child ) );
                }

                TLV tag = new TLV ( );
                // The id attribute is parsed as hexadecimal, so "9F02" gives 0x9F02.
                tag.tag = Convert.ToUInt64 ( node.Attributes[ "id" ].Value, 16 );
                tag.data = childBytes.ToArray ( );

                b.AddRange ( encodeTag ( tag ) );
            } else {
                TLV tag = new TLV ( );
                tag.tag = Convert.ToUInt64 ( node.Attributes[ "id" ].Value, 16 );
                string type = "hex";
                if ( node.Attributes[ "type" ] != null )
                    type = node.Attributes[ "type" ].Value.ToLower ( );

                if ( type.Equals ( "hex" ) )
                    tag.data = stringToHex ( node.InnerText );
                if ( type.Equals ( "string" ) )
                    tag.data = Encoding.ASCII.GetBytes ( node.InnerText );

                b.AddRange ( encodeTag ( tag ) );
            }

            return b.ToArray ( );
        }

        /// <summary>
        /// Returns encoded TLV bytes, not TLV objects. Only direct children of the root named tag
        /// are read. A null XmlResolver stops external DTDs and entities from being fetched.
        /// </summary>
        public static byte[ ] decodeTagsFromXML ( string xmlfile ) {
            List<byte> b = new List<byte> ( );

            XmlDocument doc = new XmlDocument ( );
            doc.XmlResolver = null;
            doc.Load ( xmlfile );

            XmlElement rootNode = doc.DocumentElement;
            foreach ( XmlNode node in rootNode.ChildNodes ) {
                if ( node.Name.Equals ( "tag", StringComparison.InvariantCultureIgnoreCase ) )
                    b.AddRange ( decodeXMLNode ( node ) );
            }

            return b.ToArray ( );
        }
    }
}
