// Stand-in for BerLib, the BER (ASN.1 Basic Encoding Rules) part of Lawo's EmberLib.net: tags,
// the value encodings Glow uses (INTEGER, UTF8String, RELATIVE-OID) and a reader for
// definite and indefinite lengths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BerLib
{
    public static class BerClass
    {
        public const byte Universal = 0x00;
        public const byte Application = 0x40;
        public const byte ContextSpecific = 0x80;
    }

    public struct BerTag
    {
        public BerTag(byte tagClass, int number)
        {
            Class = tagClass;
            Number = number;
        }

        public byte Class { get; private set; }

        public int Number { get; private set; }

        public bool Is(byte tagClass, int number)
        {
            return Class == tagClass && Number == number;
        }
    }

    /// <summary>
    /// One decoded TLV: Value for a primitive, Children for a constructed one.
    /// </summary>
    public sealed class BerNode
    {
        public BerTag Tag;
        public byte[] Value;
        public List<BerNode> Children = new List<BerNode>();
    }

    public static class BerEncoding
    {
        public const int UniversalInteger = 2, UniversalUtf8String = 12, UniversalRelativeOid = 13, UniversalSet = 17;

        public static byte[] Tlv(BerTag tag, bool constructed, byte[] content)
        {
            var output = new MemoryStream();
            byte first = (byte)(tag.Class | (constructed ? 0x20 : 0));
            if (tag.Number < 31)
            {
                output.WriteByte((byte)(first | tag.Number));
            }
            else
            {
                output.WriteByte((byte)(first | 0x1F));
                WriteBase128(output, tag.Number);
            }
            if (content.Length < 0x80)
            {
                output.WriteByte((byte)content.Length);
            }
            else
            {
                var length = new List<byte>();
                for (int n = content.Length; n > 0; n >>= 8)
                {
                    length.Insert(0, (byte)n);
                }
                output.WriteByte((byte)(0x80 | length.Count));
                output.Write(length.ToArray(), 0, length.Count);
            }
            output.Write(content, 0, content.Length);
            return output.ToArray();
        }

        public static byte[] Constructed(BerTag tag, params byte[][] parts)
        {
            var content = new MemoryStream();
            foreach (var part in parts)
            {
                content.Write(part, 0, part.Length);
            }
            return Tlv(tag, true, content.ToArray());
        }

        /// <summary>
        /// An explicit context tag around a universal value, as Glow's fields are encoded.
        /// </summary>
        public static byte[] Context(int number, byte[] inner)
        {
            return Constructed(new BerTag(BerClass.ContextSpecific, number), inner);
        }

        public static byte[] Integer(long value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            } while (!((value == 0 && (bytes[0] & 0x80) == 0) || (value == -1 && (bytes[0] & 0x80) != 0)));
            return Tlv(new BerTag(BerClass.Universal, UniversalInteger), false, bytes.ToArray());
        }

        public static byte[] Utf8String(string value)
        {
            return Tlv(new BerTag(BerClass.Universal, UniversalUtf8String), false, Encoding.UTF8.GetBytes(value));
        }

        public static byte[] RelativeOid(int[] path)
        {
            var content = new MemoryStream();
            foreach (var number in path)
            {
                WriteBase128(content, number);
            }
            return Tlv(new BerTag(BerClass.Universal, UniversalRelativeOid), false, content.ToArray());
        }

        public static long ToInteger(byte[] value)
        {
            long result = (value.Length > 0 && (value[0] & 0x80) != 0) ? -1 : 0;
            foreach (var b in value)
            {
                result = (result << 8) | b;
            }
            return result;
        }

        public static string ToUtf8String(byte[] value)
        {
            return Encoding.UTF8.GetString(value);
        }

        public static int[] ToRelativeOid(byte[] value)
        {
            var path = new List<int>();
            int number = 0;
            foreach (var b in value)
            {
                number = (number << 7) | (b & 0x7F);
                if ((b & 0x80) == 0)
                {
                    path.Add(number);
                    number = 0;
                }
            }
            return path.ToArray();
        }

        /// <summary>
        /// Reads every TLV in the data; throws InvalidDataException on a truncated or bad encoding.
        /// </summary>
        public static List<BerNode> Decode(byte[] data)
        {
            int position = 0;
            var nodes = new List<BerNode>();
            while (position < data.Length)
            {
                nodes.Add(ReadNode(data, ref position, data.Length));
            }
            return nodes;
        }

        private static BerNode ReadNode(byte[] data, ref int position, int end)
        {
            byte first = Next(data, ref position, end);
            int number = first & 0x1F;
            if (number == 0x1F)
            {
                number = 0;
                byte b;
                do
                {
                    b = Next(data, ref position, end);
                    number = (number << 7) | (b & 0x7F);
                } while ((b & 0x80) != 0);
            }
            var node = new BerNode { Tag = new BerTag((byte)(first & 0xC0), number) };
            bool constructed = (first & 0x20) != 0;

            byte lengthByte = Next(data, ref position, end);
            if (lengthByte == 0x80)
            {
                // Indefinite length: children up to the end-of-contents octets 00 00.
                if (!constructed) throw new InvalidDataException("Indefinite length on a primitive");
                while (!(position + 1 < end && data[position] == 0 && data[position + 1] == 0))
                {
                    node.Children.Add(ReadNode(data, ref position, end));
                }
                position += 2;
                return node;
            }
            int length = lengthByte;
            if ((lengthByte & 0x80) != 0)
            {
                length = 0;
                for (int i = lengthByte & 0x7F; i > 0; i--)
                {
                    length = (length << 8) | Next(data, ref position, end);
                }
            }
            if (length < 0 || position + length > end) throw new InvalidDataException("BER length past the end of the data");
            if (constructed)
            {
                int contentEnd = position + length;
                while (position < contentEnd)
                {
                    node.Children.Add(ReadNode(data, ref position, contentEnd));
                }
            }
            else
            {
                node.Value = new byte[length];
                Array.Copy(data, position, node.Value, 0, length);
                position += length;
            }
            return node;
        }

        private static byte Next(byte[] data, ref int position, int end)
        {
            if (position >= end) throw new InvalidDataException("Truncated BER data");
            return data[position++];
        }

        private static void WriteBase128(Stream output, int number)
        {
            var bytes = new List<byte> { (byte)(number & 0x7F) };
            for (number >>= 7; number > 0; number >>= 7)
            {
                bytes.Insert(0, (byte)(0x80 | (number & 0x7F)));
            }
            output.Write(bytes.ToArray(), 0, bytes.Count);
        }
    }
}
