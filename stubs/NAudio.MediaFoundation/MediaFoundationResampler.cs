// Stand-in replacement for NAudio's MediaFoundationResampler, written for this project
// (QrDisplay) because Media Foundation exists only on Windows. It hands the work on to
// NAudio.Core 2.2.1: the source is decoded to float samples with ToSampleProvider() and the
// sample rate is converted with NAudio.Dsp.WdlResampler; channel mapping and the final
// float-to-PCM / float output encoding are done here.

using System;
using NAudio.Dsp;
using NAudio.Wave;

namespace NAudio.MediaFoundation
{
    /// <summary>
    /// Converts sample rate, channel count and sample format of a wave provider.
    /// Input: anything NAudio's ToSampleProvider() understands (8/16/24/32-bit PCM, IEEE float).
    /// Output: PCM 8/16/24/32 bit or 32-bit IEEE float, any channel count.
    /// WaveFormat returns a self-consistent format built from the requested rate, channels and
    /// bits (block align and byte rate are recomputed rather than copied).
    /// </summary>
    public class MediaFoundationResampler : IWaveProvider, IDisposable
    {
        private readonly IWaveProvider _source;
        private readonly ISampleProvider _sourceSamples;
        private readonly WaveFormat _outFormat;
        private readonly int _inChannels;
        private readonly int _outChannels;
        private readonly int _inRate;
        private readonly int _outRate;
        private readonly bool _outFloat;
        private readonly int _outBytesPerSample;

        private int _quality = 60;
        private WdlResampler _resampler;   // built on first Read so ResamplerQuality set after construction applies
        private float[] _readBuffer = new float[0];
        private float[] _outBuffer = new float[0];
        private long _sourceFrames;
        private long _outputFrames;
        private bool _sourceEnded;
        private bool _disposed;

        public MediaFoundationResampler(IWaveProvider sourceProvider, WaveFormat outputFormat)
        {
            if (sourceProvider == null) throw new ArgumentNullException(nameof(sourceProvider));
            if (outputFormat == null) throw new ArgumentNullException(nameof(outputFormat));

            _source = sourceProvider;
            _sourceSamples = sourceProvider.ToSampleProvider(); // throws for unsupported source encodings
            _inChannels = _sourceSamples.WaveFormat.Channels;
            _inRate = _sourceSamples.WaveFormat.SampleRate;

            if (outputFormat.SampleRate <= 0) throw new ArgumentException("Output sample rate must be positive.", nameof(outputFormat));
            if (outputFormat.Channels <= 0) throw new ArgumentException("Output channel count must be positive.", nameof(outputFormat));

            _outRate = outputFormat.SampleRate;
            _outChannels = outputFormat.Channels;
            int bits = outputFormat.BitsPerSample;
            switch (outputFormat.Encoding)
            {
                case WaveFormatEncoding.IeeeFloat:
                    if (bits != 32) throw new ArgumentException("IEEE float output must be 32 bits.", nameof(outputFormat));
                    _outFloat = true;
                    _outFormat = WaveFormat.CreateIeeeFloatWaveFormat(_outRate, _outChannels);
                    break;
                case WaveFormatEncoding.Pcm:
                case WaveFormatEncoding.Extensible:
                    if (bits != 8 && bits != 16 && bits != 24 && bits != 32)
                        throw new ArgumentException("PCM output must be 8, 16, 24 or 32 bits.", nameof(outputFormat));
                    _outFormat = new WaveFormat(_outRate, bits, _outChannels);
                    break;
                default:
                    throw new ArgumentException("Unsupported output encoding " + outputFormat.Encoding + "; use Pcm or IeeeFloat.", nameof(outputFormat));
            }
            _outBytesPerSample = bits / 8;
        }

        /// <summary>Keeps the source's channel count and sample format, changes the rate.</summary>
        public MediaFoundationResampler(IWaveProvider sourceProvider, int outputSampleRate)
            : this(sourceProvider, SameFormatAtRate(sourceProvider, outputSampleRate))
        {
        }

        private static WaveFormat SameFormatAtRate(IWaveProvider source, int rate)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            var f = source.WaveFormat;
            if (f.Encoding == WaveFormatEncoding.IeeeFloat) return WaveFormat.CreateIeeeFloatWaveFormat(rate, f.Channels);
            return new WaveFormat(rate, f.BitsPerSample, f.Channels);
        }

        /// <summary>1 (fastest, linear interpolation) to 60 (best, windowed sinc). Values outside are clamped.</summary>
        public int ResamplerQuality
        {
            get { return _quality; }
            set { _quality = Math.Max(1, Math.Min(60, value)); }
        }

        public WaveFormat WaveFormat { get { return _outFormat; } }

        /// <summary>Forgets buffered resampler state, e.g. after the source was repositioned.</summary>
        public void Reposition()
        {
            _resampler = null;
            _sourceFrames = 0;
            _outputFrames = 0;
            _sourceEnded = false;
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            if (_disposed) throw new ObjectDisposedException(nameof(MediaFoundationResampler));
            if (buffer == null) throw new ArgumentNullException(nameof(buffer));
            if (offset < 0 || count < 0 || offset + count > buffer.Length) throw new ArgumentOutOfRangeException(nameof(count));

            int frameBytes = _outBytesPerSample * _outChannels;
            int framesWanted = count / frameBytes;
            if (framesWanted == 0) return 0;
            EnsureCapacity(ref _outBuffer, framesWanted * _outChannels);

            int produced = _inRate == _outRate ? ReadMapped(_outBuffer, 0, framesWanted) : ReadResampled(framesWanted);
            Encode(_outBuffer, produced * _outChannels, buffer, offset);
            return produced * frameBytes;
        }

        private int ReadResampled(int framesWanted)
        {
            if (_resampler == null) CreateResampler();

            int produced = 0;
            while (produced < framesWanted)
            {
                int limit = framesWanted - produced;
                if (_sourceEnded)
                {
                    // After the end, only emit what the input length accounts for.
                    long expected = (long)Math.Round(_sourceFrames * (double)_outRate / _inRate);
                    long left = expected - _outputFrames;
                    if (left <= 0) break;
                    if (left < limit) limit = (int)left;
                }

                float[] inBuf;
                int inOff;
                int need = _resampler.ResamplePrepare(limit, _outChannels, out inBuf, out inOff);
                int got = _sourceEnded ? 0 : ReadMapped(inBuf, inOff, need);
                if (got < need) _sourceEnded = true;

                int n = _resampler.ResampleOut(_outBuffer, produced * _outChannels, got, limit, _outChannels);
                produced += n;
                _outputFrames += n;
                if (n == 0 && got == 0) break;
            }
            return produced;
        }

        private void CreateResampler()
        {
            var r = new WdlResampler();
            if (_quality >= 40)
                r.SetMode(true, 0, true, _quality >= 55 ? 64 : 32);   // windowed sinc
            else if (_quality >= 15)
                r.SetMode(true, 2, false);                            // interpolation + 2 IIR anti-alias filters
            else
                r.SetMode(true, 1, false);                            // interpolation + 1 filter
            r.SetFilterParms();
            r.SetFeedMode(false);                                     // we ask for output frames
            r.SetRates(_inRate, _outRate);
            _resampler = r;
        }

        /// <summary>Reads source frames, maps them to the output channel count; returns frames read.</summary>
        private int ReadMapped(float[] dest, int destOffset, int frames)
        {
            if (frames <= 0) return 0;
            EnsureCapacity(ref _readBuffer, frames * _inChannels);

            int want = frames * _inChannels;
            int filled = 0;
            while (filled < want)
            {
                int n = _sourceSamples.Read(_readBuffer, filled, want - filled);
                if (n <= 0) break;
                filled += n;
            }
            int got = filled / _inChannels;
            _sourceFrames += _inRate == _outRate ? 0 : got;

            for (int f = 0; f < got; f++)
            {
                int si = f * _inChannels;
                int di = destOffset + f * _outChannels;
                if (_outChannels == _inChannels)
                {
                    for (int c = 0; c < _outChannels; c++) dest[di + c] = _readBuffer[si + c];
                }
                else if (_outChannels == 1)
                {
                    float sum = 0;
                    for (int c = 0; c < _inChannels; c++) sum += _readBuffer[si + c];
                    dest[di] = sum / _inChannels;
                }
                else
                {
                    // More channels: repeat the source channels; fewer (but not mono): keep the first ones.
                    for (int c = 0; c < _outChannels; c++) dest[di + c] = _readBuffer[si + (c % _inChannels)];
                }
            }
            return got;
        }

        private void Encode(float[] src, int samples, byte[] dest, int offset)
        {
            int o = offset;
            for (int i = 0; i < samples; i++)
            {
                float v = src[i];
                if (_outFloat)
                {
                    var b = BitConverter.GetBytes(v);
                    dest[o] = b[0]; dest[o + 1] = b[1]; dest[o + 2] = b[2]; dest[o + 3] = b[3];
                    o += 4;
                    continue;
                }
                if (v > 1f) v = 1f; else if (v < -1f) v = -1f;
                switch (_outBytesPerSample)
                {
                    case 1:
                        dest[o++] = (byte)(int)Math.Round(v * 127f + 128f);
                        break;
                    case 2:
                    {
                        int s = (int)Math.Round(v * 32767f);
                        dest[o++] = (byte)s; dest[o++] = (byte)(s >> 8);
                        break;
                    }
                    case 3:
                    {
                        int s = (int)Math.Round(v * 8388607f);
                        dest[o++] = (byte)s; dest[o++] = (byte)(s >> 8); dest[o++] = (byte)(s >> 16);
                        break;
                    }
                    default:
                    {
                        int s = (int)Math.Round(v * 2147483647.0);
                        dest[o++] = (byte)s; dest[o++] = (byte)(s >> 8); dest[o++] = (byte)(s >> 16); dest[o++] = (byte)(s >> 24);
                        break;
                    }
                }
            }
        }

        private static void EnsureCapacity(ref float[] buf, int size)
        {
            if (buf.Length < size) buf = new float[size];
        }

        /// <summary>Releases the resampler. The source provider is not disposed.</summary>
        public void Dispose()
        {
            _disposed = true;
            _resampler = null;
        }
    }
}
