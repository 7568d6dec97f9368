// Stand-in replacement for the NAudio.Lame package, written for this project (QrDisplay) because
// that package is not available for this (Linux / Mono) build. LameMP3FileWriter hands the MP3
// encoding on to the system LAME library, libmp3lame.so.0 (Debian package "libmp3lame0"),
// through P/Invoke. Input must be PCM (8/16/24/32 bit) or 32-bit IEEE float, mono or stereo;
// it is converted to 16-bit samples before encoding.

using System;
using System.IO;
using System.Runtime.InteropServices;
using NAudio.Wave;

namespace NAudio.Lame
{
    /// <summary>
    /// LAME encoder presets. ABR_n is an average bitrate of n kbit/s; V0 (best) .. V9 (smallest)
    /// are VBR quality levels; the named presets follow LAME's "--preset" names. The numeric
    /// values are the ones libmp3lame's lame_set_preset() understands, so a number parsed with
    /// Enum.Parse/TryParse (e.g. "128") also works as an average bitrate.
    /// </summary>
    public enum LAMEPreset
    {
        ABR_8 = 8,
        ABR_16 = 16,
        ABR_24 = 24,
        ABR_32 = 32,
        ABR_40 = 40,
        ABR_48 = 48,
        ABR_56 = 56,
        ABR_64 = 64,
        ABR_80 = 80,
        ABR_96 = 96,
        ABR_112 = 112,
        ABR_128 = 128,
        ABR_160 = 160,
        ABR_192 = 192,
        ABR_224 = 224,
        ABR_256 = 256,
        ABR_320 = 320,

        V9 = 410,
        V8 = 420,
        V7 = 430,
        V6 = 440,
        V5 = 450,
        V4 = 460,
        V3 = 470,
        V2 = 480,
        V1 = 490,
        V0 = 500,

        R3MIX = 1000,
        STANDARD = 1001,
        EXTREME = 1002,
        INSANE = 1003,
        STANDARD_FAST = 1004,
        EXTREME_FAST = 1005,
        MEDIUM = 1006,
        MEDIUM_FAST = 1007,
    }

    /// <summary>
    /// Write-only stream: PCM written to it comes out as MP3 on the destination stream.
    /// Dispose (or Close) finishes the MP3; a destination Stream passed in is left open, a file
    /// opened from a path is closed.
    /// </summary>
    public class LameMP3FileWriter : Stream
    {
        private IntPtr _lame;
        private readonly Stream _output;
        private readonly bool _ownsOutput;
        private readonly WaveFormat _format;
        private readonly int _inBytesPerSample;
        private readonly bool _inFloat;
        private readonly long _outputStart;
        private readonly bool _writeVbrTag;

        private byte[] _pending = new byte[0];   // partial input frame carried between writes
        private int _pendingCount;
        private short[] _pcm = new short[0];
        private byte[] _mp3 = new byte[0];
        private long _inputBytes;
        private bool _disposed;

        public LameMP3FileWriter(Stream outStream, WaveFormat format, LAMEPreset quality)
            : this(outStream, format, false, (int)quality, 0)
        {
        }

        public LameMP3FileWriter(string outFileName, WaveFormat format, LAMEPreset quality)
            : this(new FileStream(outFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read), format, true, (int)quality, 0)
        {
        }

        /// <summary>Constant bitrate, in kbit/s (e.g. 128).</summary>
        public LameMP3FileWriter(Stream outStream, WaveFormat format, int bitRate)
            : this(outStream, format, false, 0, bitRate)
        {
        }

        /// <summary>Constant bitrate, in kbit/s (e.g. 128).</summary>
        public LameMP3FileWriter(string outFileName, WaveFormat format, int bitRate)
            : this(new FileStream(outFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read), format, true, 0, bitRate)
        {
        }

        private LameMP3FileWriter(Stream outStream, WaveFormat format, bool ownsOutput, int preset, int bitRate)
        {
            if (outStream == null) throw new ArgumentNullException(nameof(outStream));
            if (format == null) throw new ArgumentNullException(nameof(format));
            try
            {
                if (!outStream.CanWrite) throw new ArgumentException("Output stream must be writable.", nameof(outStream));
                if (format.Channels != 1 && format.Channels != 2)
                    throw new ArgumentException("LAME encodes mono or stereo audio only.", nameof(format));

                bool isFloat = format.Encoding == WaveFormatEncoding.IeeeFloat && format.BitsPerSample == 32;
                bool isPcm = format.Encoding == WaveFormatEncoding.Pcm || format.Encoding == WaveFormatEncoding.Extensible;
                if (!isFloat && !(isPcm && (format.BitsPerSample == 8 || format.BitsPerSample == 16 || format.BitsPerSample == 24 || format.BitsPerSample == 32)))
                    throw new ArgumentException("Input must be 8/16/24/32-bit PCM or 32-bit IEEE float, not " + format + ".", nameof(format));
                if (format.SampleRate <= 0) throw new ArgumentException("Invalid sample rate.", nameof(format));

                _output = outStream;
                _ownsOutput = ownsOutput;
                _inFloat = isFloat;
                _inBytesPerSample = format.BitsPerSample / 8;
                _format = format;

                _lame = Native.lame_init();
                if (_lame == IntPtr.Zero) throw new InvalidOperationException("lame_init failed.");

                Check(Native.lame_set_in_samplerate(_lame, format.SampleRate), "lame_set_in_samplerate");
                Check(Native.lame_set_num_channels(_lame, format.Channels), "lame_set_num_channels");
                if (format.Channels == 1) Native.lame_set_mode(_lame, 3 /* MONO */);

                if (bitRate > 0)
                {
                    Native.lame_set_VBR(_lame, 0 /* vbr_off */);
                    Check(Native.lame_set_brate(_lame, bitRate), "lame_set_brate");
                }
                else
                {
                    // The V0..V9 presets only set the VBR quality; VBR itself must be switched on
                    // first (otherwise LAME stays at its default constant bitrate). ABR_n and the
                    // named presets choose their own mode. Unknown values leave LAME's defaults.
                    if (preset >= (int)LAMEPreset.V9 && preset <= (int)LAMEPreset.V0)
                        Native.lame_set_VBR(_lame, 4 /* vbr_mtrh, LAME's default VBR mode */);
                    Native.lame_set_preset(_lame, preset);
                }

                // The Xing/LAME info frame can only be filled in afterwards on a seekable stream.
                _writeVbrTag = outStream.CanSeek;
                Native.lame_set_bWriteVbrTag(_lame, _writeVbrTag ? 1 : 0);
                _outputStart = outStream.CanSeek ? outStream.Position : 0;

                int rc = Native.lame_init_params(_lame);
                if (rc < 0) throw new ArgumentException("LAME rejected the settings (lame_init_params returned " + rc + ") for " + format + ".");
            }
            catch
            {
                if (_lame != IntPtr.Zero) { Native.lame_close(_lame); _lame = IntPtr.Zero; }
                if (ownsOutput) outStream.Dispose();
                throw;
            }
        }

        private static void Check(int rc, string what)
        {
            if (rc < 0) throw new ArgumentException(what + " failed (" + rc + ").");
        }

        /// <summary>Format of the PCM being written.</summary>
        public WaveFormat WaveFormat { get { return _format; } }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return !_disposed; } }

        /// <summary>Number of input (PCM) bytes written so far.</summary>
        public override long Position
        {
            get { return _inputBytes; }
            set { throw new NotSupportedException(); }
        }

        public override long Length { get { throw new NotSupportedException(); } }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_disposed) throw new ObjectDisposedException(nameof(LameMP3FileWriter));
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            if (offset < 0 || count < 0 || offset + count > buffer.Length) throw new ArgumentOutOfRangeException(nameof(count));
            if (count == 0) return;
            _inputBytes += count;

            int blockAlign = _inBytesPerSample * _format.Channels;

            // Join with any partial frame left from the previous write.
            byte[] src = buffer;
            int srcOff = offset, srcCount = count;
            if (_pendingCount > 0)
            {
                src = new byte[_pendingCount + count];
                Buffer.BlockCopy(_pending, 0, src, 0, _pendingCount);
                Buffer.BlockCopy(buffer, offset, src, _pendingCount, count);
                srcOff = 0;
                srcCount = src.Length;
                _pendingCount = 0;
            }

            int frames = srcCount / blockAlign;
            int rest = srcCount - frames * blockAlign;
            if (rest > 0)
            {
                if (_pending.Length < rest) _pending = new byte[blockAlign];
                Buffer.BlockCopy(src, srcOff + frames * blockAlign, _pending, 0, rest);
                _pendingCount = rest;
            }
            if (frames > 0) Encode(src, srcOff, frames);
        }

        private void Encode(byte[] src, int offset, int frames)
        {
            int channels = _format.Channels;
            int samples = frames * channels;
            if (_pcm.Length < samples) _pcm = new short[samples];
            ToShorts(src, offset, samples, _pcm);

            int mp3Size = (int)(1.25 * frames) + 7200;
            if (_mp3.Length < mp3Size) _mp3 = new byte[mp3Size];

            int written;
            if (channels == 2)
            {
                written = Native.lame_encode_buffer_interleaved(_lame, _pcm, frames, _mp3, _mp3.Length);
            }
            else
            {
                written = Native.lame_encode_buffer(_lame, _pcm, _pcm, frames, _mp3, _mp3.Length);
            }
            if (written < 0) throw new IOException("LAME encoding failed (" + written + ").");
            if (written > 0) _output.Write(_mp3, 0, written);
        }

        private void ToShorts(byte[] src, int offset, int samples, short[] dst)
        {
            switch (_inBytesPerSample)
            {
                case 1:
                    for (int i = 0; i < samples; i++) dst[i] = (short)((src[offset + i] - 128) << 8);
                    break;
                case 2:
                    Buffer.BlockCopy(src, offset, dst, 0, samples * 2);
                    if (!BitConverter.IsLittleEndian)
                        for (int i = 0; i < samples; i++) dst[i] = (short)((src[offset + 2 * i] | (src[offset + 2 * i + 1] << 8)));
                    break;
                case 3:
                    for (int i = 0; i < samples; i++) dst[i] = (short)(src[offset + 3 * i + 1] | (src[offset + 3 * i + 2] << 8));
                    break;
                case 4:
                    if (_inFloat)
                    {
                        for (int i = 0; i < samples; i++)
                        {
                            float f = BitConverter.ToSingle(src, offset + 4 * i);
                            if (f > 1f) f = 1f; else if (f < -1f) f = -1f;
                            dst[i] = (short)Math.Round(f * 32767f);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < samples; i++) dst[i] = (short)(BitConverter.ToInt32(src, offset + 4 * i) >> 16);
                    }
                    break;
            }
        }

        /// <summary>Flushes the destination stream. The MP3 itself is finished only by Dispose.</summary>
        public override void Flush()
        {
            if (_disposed) return;
            _output.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
                try
                {
                    if (_lame != IntPtr.Zero)
                    {
                        if (disposing)
                        {
                            var tail = new byte[7200];
                            int n = Native.lame_encode_flush(_lame, tail, tail.Length);
                            if (n > 0) _output.Write(tail, 0, n);

                            if (_writeVbrTag && _output.CanSeek)
                            {
                                var tag = new byte[4096];
                                int len = (int)Native.lame_get_lametag_frame(_lame, tag, (UIntPtr)tag.Length).ToUInt64();
                                if (len > 0 && len <= tag.Length)
                                {
                                    long end = _output.Position;
                                    _output.Position = _outputStart;
                                    _output.Write(tag, 0, len);
                                    _output.Position = end;
                                }
                            }
                            _output.Flush();
                        }
                        Native.lame_close(_lame);
                        _lame = IntPtr.Zero;
                    }
                }
                finally
                {
                    if (disposing && _ownsOutput) _output.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        ~LameMP3FileWriter()
        {
            Dispose(false);
        }

        private static class Native
        {
            private const string Lib = "libmp3lame.so.0";

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr lame_init();

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern int lame_close(IntPtr gfp);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern int lame_set_in_samplerate(IntPtr gfp, int rate);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern int lame_set_num_channels(IntPtr gfp, int channels);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern int lame_set_mode(IntPtr gfp, int mode);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern int lame_set_VBR(IntPtr gfp, int vbrMode);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern int lame_set_brate(IntPtr gfp, int kbps);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern int lame_set_preset(IntPtr gfp, int preset);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern int lame_set_bWriteVbrTag(IntPtr gfp, int write);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern int lame_init_params(IntPtr gfp);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern int lame_encode_buffer(IntPtr gfp, short[] left, short[] right, int samplesPerChannel,
                                                        [Out] byte[] mp3buf, int mp3bufSize);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern int lame_encode_buffer_interleaved(IntPtr gfp, short[] pcm, int samplesPerChannel,
                                                                    [Out] byte[] mp3buf, int mp3bufSize);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern int lame_encode_flush(IntPtr gfp, [Out] byte[] mp3buf, int size);

            [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
            public static extern UIntPtr lame_get_lametag_frame(IntPtr gfp, [Out] byte[] buffer, UIntPtr size);
        }
    }
}
