// Stand-in for NAudio's Windows-only MediaFoundationResampler, written for this project with only
// the members the program uses. It hands the work on to NAudio.Core: WDL resampling to the output
// rate, mono/stereo mapping, and 16-bit PCM or 32-bit float output.
using System;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace NAudio.MediaFoundation
{
    public class MediaFoundationResampler : IWaveProvider, IDisposable
    {
        private readonly IWaveProvider output;

        public MediaFoundationResampler(IWaveProvider sourceProvider, WaveFormat outputFormat)
        {
            ISampleProvider samples = new WdlResamplingSampleProvider(sourceProvider.ToSampleProvider(), outputFormat.SampleRate);
            if (samples.WaveFormat.Channels == 2 && outputFormat.Channels == 1)
            {
                samples = samples.ToMono();
            }
            else if (samples.WaveFormat.Channels == 1 && outputFormat.Channels == 2)
            {
                samples = samples.ToStereo();
            }
            if (outputFormat.Encoding == WaveFormatEncoding.Pcm && outputFormat.BitsPerSample == 16)
            {
                output = samples.ToWaveProvider16();
            }
            else if (outputFormat.Encoding == WaveFormatEncoding.IeeeFloat)
            {
                output = samples.ToWaveProvider();
            }
            else
            {
                throw new ArgumentException("No resampling to " + outputFormat);
            }
        }

        // 1 (fastest) to 60 (best); the WDL resampler keeps its own filter.
        public int ResamplerQuality { get; set; }

        public WaveFormat WaveFormat { get { return output.WaveFormat; } }

        public int Read(byte[] buffer, int offset, int count)
        {
            return output.Read(buffer, offset, count);
        }

        public void Dispose()
        {
        }
    }
}
