// Stand-in replacement for the System.Speech.AudioFormat types, written for this project
// (QrDisplay) because Mono ships no System.Speech. It only describes the audio format that
// System.Speech.Synthesis.SpeechSynthesizer (also a stand-in, see Synthesis.cs) hands on to
// its PCM converter when a SpeechAudioFormatInfo is passed to SetOutputToWaveFile or
// SetOutputToAudioStream. Only PCM is actually produced.

using System;

namespace System.Speech.AudioFormat
{
    /// <summary>Bit depth of PCM samples.</summary>
    public enum AudioBitsPerSample
    {
        Eight = 8,
        Sixteen = 16,
    }

    /// <summary>Number of channels.</summary>
    public enum AudioChannel
    {
        Mono = 1,
        Stereo = 2,
    }

    /// <summary>Sample encoding; values are the WAVE format tags.</summary>
    public enum EncodingFormat
    {
        Pcm = 1,
        ALaw = 6,
        ULaw = 7,
    }

    /// <summary>Describes the audio format the synthesizer should produce.</summary>
    [Serializable]
    public class SpeechAudioFormatInfo
    {
        private readonly byte[] _formatSpecificData;

        public SpeechAudioFormatInfo(int samplesPerSecond, AudioBitsPerSample bitsPerSample, AudioChannel channel)
            : this(EncodingFormat.Pcm, samplesPerSecond, (int)bitsPerSample, (int)channel,
                   samplesPerSecond * ((int)bitsPerSample / 8) * (int)channel,
                   ((int)bitsPerSample / 8) * (int)channel, null)
        {
        }

        public SpeechAudioFormatInfo(EncodingFormat encodingFormat, int samplesPerSecond, int bitsPerSample,
                                     int channelCount, int averageBytesPerSecond, int blockAlign, byte[] formatSpecificData)
        {
            if (samplesPerSecond <= 0) throw new ArgumentOutOfRangeException(nameof(samplesPerSecond));
            if (bitsPerSample <= 0) throw new ArgumentOutOfRangeException(nameof(bitsPerSample));
            if (channelCount <= 0) throw new ArgumentOutOfRangeException(nameof(channelCount));
            if (averageBytesPerSecond <= 0) throw new ArgumentOutOfRangeException(nameof(averageBytesPerSecond));
            if (blockAlign <= 0) throw new ArgumentOutOfRangeException(nameof(blockAlign));

            EncodingFormat = encodingFormat;
            SamplesPerSecond = samplesPerSecond;
            BitsPerSample = bitsPerSample;
            ChannelCount = channelCount;
            AverageBytesPerSecond = averageBytesPerSecond;
            BlockAlign = blockAlign;
            _formatSpecificData = formatSpecificData == null ? new byte[0] : (byte[])formatSpecificData.Clone();
        }

        public EncodingFormat EncodingFormat { get; }
        public int SamplesPerSecond { get; }
        public int BitsPerSample { get; }
        public int ChannelCount { get; }
        public int AverageBytesPerSecond { get; }
        public int BlockAlign { get; }

        public byte[] FormatSpecificData()
        {
            return (byte[])_formatSpecificData.Clone();
        }

        public override bool Equals(object obj)
        {
            var o = obj as SpeechAudioFormatInfo;
            return o != null && o.EncodingFormat == EncodingFormat && o.SamplesPerSecond == SamplesPerSecond
                && o.BitsPerSample == BitsPerSample && o.ChannelCount == ChannelCount
                && o.AverageBytesPerSecond == AverageBytesPerSecond && o.BlockAlign == BlockAlign;
        }

        public override int GetHashCode()
        {
            return ((int)EncodingFormat * 31 + SamplesPerSecond) * 31 + BitsPerSample * 7 + ChannelCount;
        }
    }
}
