// Stand-in for the S101 framing of Lawo's EmberLib.net (EmberLib.Framing), which carries Ember+
// messages over TCP: BOF/EOF bytes, escaping, CRC-CCITT, multi-packet messages and keep-alive.
using System;
using System.Collections.Generic;
using System.IO;

namespace EmberLib.Framing
{
    public static class S101
    {
        public const byte Bof = 0xFE, Eof = 0xFF, Ce = 0xFD, Invalid = 0xF8;
        public const byte Slot = 0x00, MessageType = 0x0E, Version = 0x01;
        public const byte EmberCommand = 0x00, KeepAliveRequest = 0x01, KeepAliveResponse = 0x02;
        public const byte FirstPacket = 0x80, LastPacket = 0x40, EmptyPacket = 0x20, GlowDtd = 0x01;

        /// <summary>
        /// One frame holding the whole Ember+ message (first and last packet).
        /// </summary>
        public static byte[] EncodeMessage(byte[] payload)
        {
            var body = new List<byte> { Slot, MessageType, EmberCommand, Version, FirstPacket | LastPacket, GlowDtd, 2, 0x1F, 0x02 };
            body.AddRange(payload);
            return Frame(body);
        }

        public static byte[] EncodeKeepAlive(byte command)
        {
            return Frame(new List<byte> { Slot, MessageType, command, Version });
        }

        private static byte[] Frame(List<byte> body)
        {
            ushort crc = (ushort)~Crc(body, body.Count);
            body.Add((byte)crc);
            body.Add((byte)(crc >> 8));
            var frame = new MemoryStream();
            frame.WriteByte(Bof);
            foreach (var b in body)
            {
                if (b >= Invalid)
                {
                    frame.WriteByte(Ce);
                    frame.WriteByte((byte)(b ^ 0x20));
                }
                else
                {
                    frame.WriteByte(b);
                }
            }
            frame.WriteByte(Eof);
            return frame.ToArray();
        }

        internal static ushort Crc(IList<byte> data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
                }
            }
            return crc;
        }
    }

    /// <summary>
    /// Turns received bytes back into Ember+ messages; frames with a bad CRC are dropped.
    /// </summary>
    public class S101Decoder
    {
        private readonly List<byte> _frame = new List<byte>();
        private readonly MemoryStream _message = new MemoryStream();
        private bool _inFrame, _escape;

        public event Action<byte[]> MessageReceived;

        public event Action<byte> KeepAliveReceived;

        public void Feed(byte[] buffer, int count)
        {
            for (int i = 0; i < count; i++)
            {
                byte b = buffer[i];
                if (b == S101.Bof)
                {
                    _frame.Clear();
                    _inFrame = true;
                    _escape = false;
                }
                else if (!_inFrame)
                {
                }
                else if (b == S101.Eof)
                {
                    _inFrame = false;
                    OnFrame();
                }
                else if (b == S101.Ce)
                {
                    _escape = true;
                }
                else
                {
                    _frame.Add(_escape ? (byte)(b ^ 0x20) : b);
                    _escape = false;
                }
            }
        }

        private void OnFrame()
        {
            int count = _frame.Count - 2;
            if (count < 4 || (ushort)~S101.Crc(_frame, count) != (ushort)(_frame[count] | (_frame[count + 1] << 8)))
            {
                return;
            }
            byte command = _frame[2];
            if (command != S101.EmberCommand)
            {
                if (KeepAliveReceived != null) KeepAliveReceived(command);
                return;
            }
            if (count < 7) return;
            byte flags = _frame[4];
            int start = 7 + _frame[6];
            if ((flags & S101.FirstPacket) != 0) _message.SetLength(0);
            if ((flags & S101.EmptyPacket) == 0 && start < count)
            {
                _message.Write(_frame.GetRange(start, count - start).ToArray(), 0, count - start);
            }
            if ((flags & S101.LastPacket) != 0 && MessageReceived != null)
            {
                MessageReceived(_message.ToArray());
            }
        }
    }
}
