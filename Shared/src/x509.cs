/*
 * Reads and writes DER-encoded RSA certificate material without building a full ASN.1 model.
 * ExtractTag decodes one tag-length-value element, and ExtractKeyBlock and ExtractCertificate
 * build on it. ExtractCertificate walks the whole encoding in one pass and uses the most recently
 * seen object identifier as context to decide what each INTEGER, BIT STRING, UTF8String or UTCTime
 * holds. CreatePEM, MakePEM and ExtractPEM convert between raw bytes and PEM text. The
 * MakePKCS1v15 helpers hash data and lay out a 256-byte padded block sized for a 2048-bit key.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Text;

namespace Shared {
	/// <summary>
	/// Filled in by ExtractCertificate; fields the parse never reaches stay null or zero. Where an
	/// offset field is set, it is the absolute index of that field's first byte within the array
	/// that was parsed.
	/// </summary>
	public class x509Certificate {
		public string KeyType = null;

        public byte[] PublicKey = null;
		public int PublicOffset = 0;
        public byte[] PrivateKey = null;
		public int PrivateOffset = 0;
        public byte[] Module = null;
        public int ModuleOffset = 0;
        public byte[] SignatureBlock = null;
		public string SignatureType = null;
		public int SignatureOffset = 0;
		/// <summary>
		/// Holds the complete encoding, header included, of the first element inside the outer
		/// sequence.
		/// </summary>
		public byte[] KeyBlock = null;
        public byte[] CommonName = null;
		public int CommonNameOffset = 0;
        public byte[] ValidNB = null;
		public int ValidNBOffset = 0;
        public byte[] ValidNA = null;
		public int ValidNAOffset = 0;
        public byte[] Serial = null;
		public int SerialOffset = 0;
	}

	public class x509 {
		/// <summary>
		/// These dotted strings are compared exactly against GetObjectIdentifier's output, so any
		/// change in formatting would stop matching.
		/// </summary>
		public static string IDENT_RSA2048_KEY = "1.2.840.113549.1.1.1";
		public static string IDENT_SHA256_RSA2048 = "1.2.840.113549.1.1.11";
		public static string IDENT_SHA256_RSA2048_2 = "1.2.840.113549.1.1.1";
		public static string IDENT_SHA1_RSA2048 = "1.2.840.113549.1.1.5";
		public static string IDENT_COMMON_NAME = "2.5.4.3";

		/// <summary>
		/// Tag is the single raw identifier byte; DataBlock is the whole element, header plus
		/// payload; and Length equals HeaderLength plus the payload length.
		/// </summary>
		private class _x509Tag {
			public int Tag;
			public byte[] DataBlock;
			
			public int Length;
			public int HeaderLength;
			public byte[] Payload;

			public int TagClass;
			public int TagType;
			/// <summary>
			/// Set from bit 0x20 of the identifier, but ExtractCertificate overwrites it to force a
			/// descent into a BIT STRING.
			/// </summary>
			public bool Contructed = false;
		}

		// BER tag types
		private const int TYPE_INTEGER = 2;
		private const int TYPE_BIT_STRING = 3;
		private const int TYPE_OCTET_STRING = 4;
		private const int TYPE_NULL = 5;
		private const int TYPE_OBJECT_IDENTIFIER = 6;
		private const int TYPE_UTF8String = 12;
		private const int TYPE_SEQUENCE = 16;
		private const int TYPE_SET = 17;
		private const int TYPE_PrintableString = 19;
		private const int TYPE_T61String = 20;
		private const int TYPE_IA5String = 22;
		private const int TYPE_UTCTime = 23;

		// BER tag classes
		private const int CLASS_UNIVERSAL = 0x00;
		private const int CLASS_APPLICATION = 0x01;
		private const int CLASS_CONTEXT_SPECIFIC = 0x02;
		private const int CLASS_PRIVATE = 0x03;

		// BER tag structures
		private const int TYPE_PRIMITIVE = 0x00;
		private const int TYPE_CONSTRUCTED = 0x20;


		/// <summary>
		/// Decodes the element that starts at offset, reading exactly one identifier byte followed
		/// by a BER length. It returns copies of both the payload and the full element, so later
		/// changes to data do not affect the tag.
		/// </summary>
		private static _x509Tag ExtractTag(byte[] data, int offset) {
			_x509Tag tag = new _x509Tag();
			int ptr = offset;
			tag.Tag = data[ptr++];
			// The top two bits give the class and the low five give the type; for example, 0x30 is
			// universal class, type 16 (SEQUENCE), with the constructed bit set.
			tag.TagClass = tag.Tag >> 6;
			tag.TagType = tag.Tag & 0x1F;
			tag.Contructed = (tag.Tag & TYPE_CONSTRUCTED) != 0;

			int dataLength = 0;
			// Long form: the low seven bits count the length bytes that follow. For example, 0x82
			// 0x01 0x0A means two bytes and a length of 0x010A = 266. More than four length bytes,
			// or more than remain in data, throws ArgumentException.
			if ((data[ptr] & 0x80) != 0) {
				int lengthBytes = data[ptr++] & 0x7F;
				if (lengthBytes > 4 || lengthBytes > data.Length - ptr)
					throw new ArgumentException("Invalid BER length encoding");
				for (int i = 0; i < lengthBytes; ptr++, i++) {
					dataLength <<= 8;
					dataLength |= data[ptr];
				}
			} else {
				// Short form: a single byte from 0 to 127 is the length itself.
				dataLength = data[ptr++] & 0x7F;
			}

			// Counts the identifier and length bytes together; for 30 82 01 0A this is 4.
			tag.HeaderLength = ptr - offset;
			// Rejects a payload that would run past the end of data, including the negative length
			// that four length bytes with the top bit set produce.
			if (dataLength < 0 || dataLength > data.Length - ptr)
				throw new ArgumentException("BER length exceeds available data");
			tag.Payload = new byte[dataLength];
			Array.Copy(data, ptr, tag.Payload, 0, tag.Payload.Length);
			tag.Length = tag.HeaderLength + dataLength;
            tag.DataBlock = new byte[tag.Length];
            Array.Copy(data, offset, tag.DataBlock, 0, tag.Length);
			return tag;
		}

        // removes the outer tag
        public static byte[] ExtractKeyBlock(byte[] data) {
            _x509Tag tag = ExtractTag(data, 0);
            if (!tag.Contructed || tag.Length > 8192) return null; // not a block we can work with
            tag = ExtractTag(tag.Payload, 0);
            return tag.DataBlock; // this tag DataBlock is the inner content
        }

		public static string CreatePEM(byte[] data) { return CreatePEM(data, false); }
		/// <summary>
		/// Wraps the base64 text in lines of 67 characters, each ended with "\n". For example, 256
		/// bytes become 344 characters, giving five 67-character lines and one of 9.
		/// </summary>
		public static string CreatePEM(byte[] data, bool request) {
			string pem = request ? "-----BEGIN CERTIFICATE REQUEST-----\n" : "-----BEGIN CERTIFICATE-----\n";
			string b64 = System.Convert.ToBase64String(data);
            for (int i = 0; i < b64.Length; i += 67) {
                int blockSize = Math.Min(67, b64.Length - i);
                pem += b64.Substring(i, blockSize) + "\n";
            }
			pem += request ? "-----END CERTIFICATE REQUEST-----\n" : "-----END CERTIFICATE-----\n";
			return pem;
		}
		/// <summary>
		/// Strips PEM armour without checking the labels. For example, "-----BEGIN
		/// CERTIFICATE-----AAAA-----END CERTIFICATE-----" becomes "-BEGIN CERTIFICATE-AAAA-END
		/// CERTIFICATE-" and then "AAAA" before decoding.
		/// </summary>
		public static byte[] ExtractPEM(string pem) {
            pem = pem.Replace("\r", "").Replace("\n", "").Trim();
            while (true) {
                // Repeating until no "--" is left turns every run of dashes into one dash, which
                // is what the pairing loop below relies on.
                if (pem.IndexOf("--") == -1) break;
                pem = pem.Replace("--", "-");
            }
            while (true) {
                // Each pass removes the text from one dash through the next, taking a label with
                // its delimiters. The standard base64 alphabet has no dash, so the body survives,
                // and the loop ends once fewer than two dashes remain.
                int index1 = pem.IndexOf('-');
                int index2 = pem.IndexOf('-', index1 + 1);
                if (index1 == -1 || index2 == -1) break;
                pem = pem.Remove(index1, index2 - index1 + 1);
            }
            // Throws FormatException if what is left is not valid base64.
            return Convert.FromBase64String(pem);
		}

		/// <summary>
		/// Cuts the string into pieces of chunkSize characters, where only the last piece may be
		/// shorter; an empty string gives an empty list.
		/// </summary>
		private static List<string> Split(string str, int chunkSize) {
			List<string> list = new List<string>();

			for (int i = 0; i < str.Length; i += chunkSize) {
				int len = Math.Min(chunkSize, str.Length - i);
				list.Add(str.Substring(i, len));
			}

			return list;
		}

		public static string MakePEM(byte[] data) { return MakePEM(data, false); }
		/// <summary>
		/// Uses 64-character lines, and AppendLine ends each line with Environment.NewLine rather
		/// than CreatePEM's "\n". The same 256-byte input gives five 64-character lines and one of
		/// 24.
		/// </summary>
		public static string MakePEM(byte[] data, bool request) {
			StringBuilder pem = new StringBuilder();
			pem.AppendLine(request ? "-----BEGIN CERTIFICATE REQUEST-----" : "-----BEGIN CERTIFICATE-----");

			string b64 = System.Convert.ToBase64String(data);
			List<string> lines = Split(b64, 64);
			foreach (string line in lines) {
				pem.AppendLine(line);
			}

			pem.AppendLine(request ? "-----END CERTIFICATE REQUEST-----" : "-----END CERTIFICATE-----");
			return pem.ToString();
		}

		/// <summary>
		/// The first byte holds the first two arcs as byte / 40 and byte % 40, so 42 gives "1.2".
		/// Each later arc is base-128 with the high bit marking that more bytes follow, so 0x86
		/// 0x48 gives 6 × 128 + 72 = 840.
		/// </summary>
		private static string GetObjectIdentifier(_x509Tag tag) {
			string ident = "";

            //http://msdn.microsoft.com/en-us/library/bb540809.aspx
            int ptr = 0;
            ident += (tag.Payload[ptr] / 40).ToString("D") + "." + (tag.Payload[ptr] % 40).ToString("D");
            
			// The outer and inner loops share i: the inner loop gathers bytes until one has a
			// clear high bit, appends the arc and breaks, and the outer i++ then moves to the
			// first byte of the next arc.
			for (int i = 1; i < tag.Payload.Length; i++) {
				int value = 0;
				for (; i < tag.Payload.Length; i++) {
					value <<= 7;
					value |= tag.Payload[ptr + i] & 0x7F;
					if ((tag.Payload[ptr + i] & 0x80) == 0) {
						ident += "." + value.ToString("D");
						break;
					}

				}

			}

			return ident;
		}

		public static x509Certificate ExtractCertificate(byte[] data) {
			x509Certificate certificate = new x509Certificate();
			string object_identifier = "";

			int tagCount = 0;
			_x509Tag tag;
			// Constructed elements are entered by skipping only their header, while primitive ones
			// are skipped whole. As a result, every nested element is visited once, in encoding
			// order.
			for (int ptr = 0; ptr < data.Length; ) {
				System.Diagnostics.Debug.WriteLine("Tag " + (tagCount++) + ", positoon: " + ptr);
                tag = ExtractTag(data, ptr);

                // extract object identifier 

                if (tag.TagClass == CLASS_UNIVERSAL && tag.TagType == TYPE_OBJECT_IDENTIFIER) {
                    object_identifier = GetObjectIdentifier(tag);
                    System.Diagnostics.Debug.WriteLine("Ident found: " + object_identifier);
                }

                // extract public key - we look for tag 1.2.840.113549.1.1.1

				if (tag.TagClass == CLASS_UNIVERSAL && tag.TagType == TYPE_INTEGER && 
					object_identifier.Equals(IDENT_RSA2048_KEY)
					) {

					// A 257-byte INTEGER is a 256-byte modulus carrying DER's leading zero byte.
					// The zero is dropped and the offset moved one past it; any other length, such
					// as a short exponent, is kept whole as PublicKey.
					if (tag.Payload.Length == 257) { // this is a module
						certificate.ModuleOffset = ptr + tag.HeaderLength + 1; // offset to module data block in the certificate DataBlock
						certificate.Module = new byte[tag.Payload.Length - 1];
						Array.Copy(tag.Payload, 1, certificate.Module, 0, certificate.Module.Length);
					} else { // maybe public key
						certificate.PublicOffset = ptr + tag.HeaderLength;
						certificate.PublicKey = new byte[tag.Payload.Length];
						Array.Copy(tag.Payload, 0, certificate.PublicKey, 0, certificate.PublicKey.Length);
					}
				}
				
				// otherwise we may have a key block?
					

				if (tag.TagClass == CLASS_UNIVERSAL && tag.TagType == TYPE_BIT_STRING && 
						object_identifier.Equals(IDENT_RSA2048_KEY) && tag.Payload[0] == 0) {
					// After the RSA key identifier, a BIT STRING whose unused-bits byte is 0 wraps
					// the key sequence. Marking it constructed and adding one to ptr steps over
					// the header and that byte, so the walk enters the inner SEQUENCE and meets
					// the modulus and exponent INTEGERs.
					tag.Contructed = true;
                    ptr++;
                }
				
				// common name
				if (tag.TagClass == CLASS_UNIVERSAL &&
					tag.TagType == TYPE_UTF8String &&
					object_identifier.Equals(IDENT_COMMON_NAME)
					) {
					// Only a UTF8String following the common-name identifier is taken; a name
					// encoded as a PrintableString is not stored.
					certificate.CommonNameOffset = ptr + tag.HeaderLength;
					certificate.CommonName = new byte[tag.Payload.Length];
					Array.Copy(tag.Payload, 0, certificate.CommonName, 0, certificate.CommonName.Length);
				}

                // signature
               
				if (tag.TagClass == CLASS_UNIVERSAL &&
					tag.TagType == TYPE_BIT_STRING &&
					(object_identifier.Equals(IDENT_SHA1_RSA2048) || object_identifier.Equals(IDENT_SHA256_RSA2048) ) 
					) {
				    // signature was found
					if (tag.Payload.Length == 257) {
						// A 257-byte payload is the unused-bits byte followed by a 256-byte
						// signature; that first byte is dropped and the offset moved past it.
						certificate.SignatureType = object_identifier;
						certificate.SignatureOffset = ptr + tag.HeaderLength + 1; // offset to signature data block in the tag DataBlock
						certificate.SignatureBlock = new byte[tag.Payload.Length - 1];
						Array.Copy(tag.Payload, 1, certificate.SignatureBlock, 0, certificate.SignatureBlock.Length);
					}
				}

                // validity data (not specific, since found to be a UTC time)

				if (tag.TagClass == CLASS_UNIVERSAL &&
					tag.TagType == TYPE_UTCTime) {
				    int tagOffset = ptr + tag.HeaderLength;
				    byte[] tagData = new byte[tag.Payload.Length];
				    Array.Copy(tag.Payload, 0, tagData, 0, tagData.Length);
					
				    // The first UTCTime goes to ValidNB, and every later one overwrites ValidNA,
				    // so with exactly two the second becomes ValidNA. The bytes are kept raw and
				    // not parsed as times.
				    if (certificate.ValidNB == null) {
				        certificate.ValidNB = tagData;
				        certificate.ValidNBOffset = tagOffset;
				    } else {
				        certificate.ValidNA = tagData;
				        certificate.ValidNAOffset = tagOffset;
				    }
				}

                // look for serial number - not specific, since we take the first integer before any object identifier

				if (tag.TagClass == CLASS_UNIVERSAL &&
					tag.TagType == TYPE_INTEGER && certificate.Serial == null && string.IsNullOrEmpty(object_identifier) && tag.Length > 4 ) {
				    // Takes the first INTEGER, seen before any identifier, whose whole element is
				    // longer than 4 bytes; a three-byte element such as 02 01 02 is passed over.
				    certificate.SerialOffset = ptr + tag.HeaderLength;
				    certificate.Serial = new byte[tag.Payload.Length];
				    Array.Copy(tag.Payload, 0, certificate.Serial, 0, certificate.Serial.Length);
				}

                // are we in a constructed tag? 

				if (tag.Contructed) ptr += tag.HeaderLength;
				else ptr += tag.Length;
			}


            // In commercial mode, where we do much less extracting, may get to here without any object identifier.
			// Replacement from
			// https://social.msdn.microsoft.com/Forums/vstudio/en-US/3e371b76-90c0-4218-8fc1-e1f469683295/rsa-privatepublic-key-x509-encoding-and-opensslec2048-keys-extraction?forum=csharpgeneral

            if (!string.IsNullOrEmpty(object_identifier)) {
                // we got an object identifier, so must have a full certificate

                tag = ExtractTag(data, 0); // inside outer layer is the certificate
                // For an X.509 certificate, this first element is the to-be-signed part that the
                // signature covers.
                tag = ExtractTag(tag.Payload, 0); // inside that is the Block content
                certificate.KeyBlock = tag.DataBlock;
            } else {
                // no object identifier, so may be a TRR
                int ptr = 0;
                // With no identifier seen, the data is treated as one sequence of INTEGERs: the
                // walk steps inside the first element and then moves across its children.
                tag = ExtractTag(data, ptr);
                ptr += tag.HeaderLength; // points now inside the first sequence
                while (ptr < data.Length - 1) {
                    tag = ExtractTag(data, ptr);
                    // Compares the raw identifier byte with 2, so only universal primitive
                    // INTEGERs are considered.
                    if (tag.Tag == TYPE_INTEGER) {
                        // A 3-byte payload is taken as the public exponent, and each later 3-byte
                        // INTEGER replaces it.
                        if (tag.Payload.Length == 3) { // assume public key, because data is (0x00 01 00)
                            certificate.PublicKey = tag.Payload;
                        }
                        if (tag.Payload.Length == 256) // assume private key, public key or module
                        {
                            // The first 256-byte INTEGER becomes Module, and every later one
                            // overwrites PrivateKey, so the last one wins.
                            if (certificate.Module == null) certificate.Module = tag.Payload; else certificate.PrivateKey = tag.Payload;
                        }
                        // A 257-byte INTEGER is handled the same way after its leading byte is
                        // dropped, leaving 256 bytes.
                        if (tag.Payload.Length == 257) { // assume private key, public key or module
                            if (certificate.Module == null) {
                                certificate.Module = new byte[tag.Payload.Length - 1];
                                Array.Copy(tag.Payload, 1, certificate.Module, 0, certificate.Module.Length);
                            }
                            else {
                                certificate.PrivateKey = new byte[tag.Payload.Length - 1];
                                Array.Copy(tag.Payload, 1, certificate.PrivateKey, 0, certificate.PrivateKey.Length);
                            }
                        }
                    }
                    ptr += tag.Length;
                }
                // This path returns without setting KeyBlock or any offsets.
                return certificate;
            }
			return certificate;

		}

		/// <summary>
		/// A fixed 15-byte prefix that MakePKCS1v15 places in front of a 20-byte SHA-1 hash.
		/// </summary>
		public static readonly byte[] IDENT_SHA1 = {
			0x30, 0x21, 0x30, 0x09, 0x06, 0x05,	0x2b, 0x0e, 0x03, 0x02,	0x1a, 0x05, 0x00, 0x04, 0x14
		};

		/// <summary>
		/// A fixed 19-byte prefix placed in front of a 32-byte SHA-256 hash.
		/// </summary>
		public static readonly byte[] IDENT_SHA256 = {
			0x30, 0x31, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00,
			0x04, 0x20
		};
		/// <summary>
		/// Hashes the data with SHA-1, disposes the hasher, and pads the 20-byte result.
		/// </summary>
		public static byte[] MakePKCS1v15_SHA1(byte[] data) {
			using (SHA1Managed sha = new SHA1Managed()) {		
				var hash = sha.ComputeHash(data);
				return MakePKCS1v15(hash, x509.IDENT_SHA1);
			}
		}
		public static byte[] MakePKCS1v15_SHA256(byte[] data) {
			using (SHA256Managed sha = new SHA256Managed()) {
				var hash = sha.ComputeHash(data);
				return MakePKCS1v15(hash, x509.IDENT_SHA256);
			}
		}
		/// <summary>
		/// Builds a 256-byte block laid out as 00 01, then FF filler, then 00, the ident prefix,
		/// and the hash at the very end. With SHA-256 (a 19-byte ident and a 32-byte hash), filler
		/// fills indexes 2 to 203, the zero sits at 204, the ident at 205–223 and the hash at
		/// 224–255.
		/// </summary>
		public static byte[] MakePKCS1v15(byte[] data, byte[] ident) {
			byte[] signature = new byte[256];
			int ptr = 0;
			signature[ptr++] = 0x00;
			signature[ptr++] = 0x01;
			// Filler runs until exactly enough room remains for the zero separator, the ident and
			// the data, which makes the data end on the last byte.
			for (; ptr < signature.Length - data.Length - ident.Length - 1; ptr++) signature[ptr] = 0xFF;
			signature[ptr++] = 0x00;
			Array.Copy(ident, 0, signature, ptr, ident.Length);
			ptr += ident.Length;
			Array.Copy(data, 0, signature, ptr, data.Length);
			ptr += data.Length;

			return signature;
		}


	}
}
