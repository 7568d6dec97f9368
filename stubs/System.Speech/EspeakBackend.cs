// Stand-in replacement helpers for System.Speech, written for this project (QrDisplay) because
// Mono ships no System.Speech. This file hands the actual speech synthesis on to the espeak-ng
// command-line program (Debian package "espeak-ng") and playback on to paplay / aplay / pw-play
// when one of them is installed. It also holds a small PCM format converter used for
// SpeechAudioFormatInfo outputs. Everything here is internal and lives in its own namespace so
// it cannot clash with names in files that import System.Speech.Synthesis.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Speech.AudioFormat;
using System.Text;

namespace System.Speech.Internal.StandIn
{
    /// <summary>16-bit little-endian interleaved PCM plus its format.</summary>
    internal sealed class PcmClip
    {
        public int SampleRate;
        public int Channels;
        public int BitsPerSample;
        public byte[] Data;

        public int BlockAlign { get { return Channels * (BitsPerSample / 8); } }

        /// <summary>Parses a RIFF/WAVE image (PCM only). Tolerates streamed headers whose sizes are bogus.</summary>
        public static PcmClip FromWav(byte[] wav)
        {
            if (wav == null || wav.Length < 12 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE")
                throw new InvalidDataException("espeak-ng did not produce a RIFF/WAVE file.");

            var clip = new PcmClip();
            bool haveFmt = false;
            int pos = 12;
            while (pos + 8 <= wav.Length)
            {
                string id = Encoding.ASCII.GetString(wav, pos, 4);
                uint size = BitConverter.ToUInt32(wav, pos + 4);
                int body = pos + 8;
                if (id == "fmt ")
                {
                    int tag = BitConverter.ToUInt16(wav, body);
                    clip.Channels = BitConverter.ToUInt16(wav, body + 2);
                    clip.SampleRate = BitConverter.ToInt32(wav, body + 4);
                    clip.BitsPerSample = BitConverter.ToUInt16(wav, body + 14);
                    if (tag != 1) throw new InvalidDataException("Unexpected WAVE encoding " + tag + " from espeak-ng.");
                    haveFmt = true;
                }
                else if (id == "data")
                {
                    long available = wav.Length - body;
                    long len = (size == 0 || size > available) ? available : size;
                    if (haveFmt && clip.BlockAlign > 0) len -= len % clip.BlockAlign;
                    clip.Data = new byte[len];
                    Buffer.BlockCopy(wav, body, clip.Data, 0, (int)len);
                    break;
                }
                long next = (long)body + size + (size & 1);
                if (next > wav.Length) break;
                pos = (int)next;
            }
            if (!haveFmt || clip.Data == null) throw new InvalidDataException("WAVE file from espeak-ng has no fmt/data chunk.");
            return clip;
        }

        public byte[] ToWav()
        {
            var ms = new MemoryStream(44 + Data.Length);
            WriteWavHeader(ms, SampleRate, BitsPerSample, Channels, Data.Length);
            ms.Write(Data, 0, Data.Length);
            return ms.ToArray();
        }

        public static void WriteWavHeader(Stream s, int rate, int bits, int channels, long dataBytes)
        {
            int blockAlign = channels * (bits / 8);
            var w = new BinaryWriter(s, Encoding.ASCII);
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            w.Write((uint)Math.Min(uint.MaxValue, 36 + dataBytes));
            w.Write(Encoding.ASCII.GetBytes("WAVE"));
            w.Write(Encoding.ASCII.GetBytes("fmt "));
            w.Write(16);
            w.Write((short)1);
            w.Write((short)channels);
            w.Write(rate);
            w.Write(rate * blockAlign);
            w.Write((short)blockAlign);
            w.Write((short)bits);
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write((uint)Math.Min(uint.MaxValue, dataBytes));
            w.Flush();
        }

        /// <summary>
        /// Plain PCM conversion to the requested rate / bit depth / channel count
        /// (linear interpolation, channel duplication or averaging). Only PCM 8/16 bit output.
        /// </summary>
        public PcmClip ConvertTo(SpeechAudioFormatInfo fmt)
        {
            if (fmt == null) return this;
            if (fmt.EncodingFormat != EncodingFormat.Pcm)
                throw new NotSupportedException("This System.Speech stand-in only produces PCM audio.");
            if (fmt.BitsPerSample != 8 && fmt.BitsPerSample != 16)
                throw new NotSupportedException("Only 8 or 16 bit PCM output is supported.");
            if (BitsPerSample != 16) throw new NotSupportedException("Source audio must be 16-bit PCM.");

            int inCh = Channels, outCh = fmt.ChannelCount;
            int inFrames = Data.Length / BlockAlign;

            // Decode to float frames with the target channel count.
            var mapped = new float[inFrames * outCh];
            for (int f = 0; f < inFrames; f++)
            {
                if (outCh < inCh && outCh == 1)
                {
                    float sum = 0;
                    for (int c = 0; c < inCh; c++) sum += BitConverter.ToInt16(Data, (f * inCh + c) * 2) / 32768f;
                    mapped[f] = sum / inCh;
                }
                else
                {
                    for (int c = 0; c < outCh; c++)
                        mapped[f * outCh + c] = BitConverter.ToInt16(Data, (f * inCh + (c % inCh)) * 2) / 32768f;
                }
            }

            // Resample with linear interpolation.
            float[] res = mapped;
            int outFrames = inFrames;
            if (fmt.SamplesPerSecond != SampleRate && inFrames > 0)
            {
                double step = (double)SampleRate / fmt.SamplesPerSecond;
                outFrames = (int)Math.Floor(inFrames / step);
                res = new float[outFrames * outCh];
                for (int o = 0; o < outFrames; o++)
                {
                    double srcPos = o * step;
                    int i0 = (int)srcPos;
                    int i1 = Math.Min(i0 + 1, inFrames - 1);
                    float frac = (float)(srcPos - i0);
                    for (int c = 0; c < outCh; c++)
                        res[o * outCh + c] = mapped[i0 * outCh + c] * (1 - frac) + mapped[i1 * outCh + c] * frac;
                }
            }

            int bytesPerSample = fmt.BitsPerSample / 8;
            var outData = new byte[outFrames * outCh * bytesPerSample];
            for (int i = 0; i < res.Length; i++)
            {
                float v = Math.Max(-1f, Math.Min(1f, res[i]));
                if (bytesPerSample == 1)
                {
                    outData[i] = (byte)Math.Max(0, Math.Min(255, (int)Math.Round(v * 127f) + 128));
                }
                else
                {
                    short s = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, (int)Math.Round(v * 32767f)));
                    outData[2 * i] = (byte)(s & 0xFF);
                    outData[2 * i + 1] = (byte)((s >> 8) & 0xFF);
                }
            }
            return new PcmClip { SampleRate = fmt.SamplesPerSecond, Channels = outCh, BitsPerSample = fmt.BitsPerSample, Data = outData };
        }
    }

    /// <summary>Settings captured at the moment a prompt is spoken or queued.</summary>
    internal sealed class VoiceSettings
    {
        public string Voice = "en";          // explicit espeak-ng voice, e.g. "en+f3"; null = pick by language/variant
        public string Variant;                // e.g. "f3" / "m3"; null = language default
        public string Language;               // explicit language from a CultureInfo hint; null = auto
        public int Pitch = 50;                // espeak-ng -p, 0..99
        public int Rate;                      // System.Speech rate, -10..10
        public int Volume = 100;              // System.Speech volume, 0..100
        public bool ExplicitVoice;            // SelectVoice(name) was used

        public VoiceSettings Clone() { return (VoiceSettings)MemberwiseClone(); }
    }

    /// <summary>Runs espeak-ng and the optional command-line audio player.</summary>
    internal static class EspeakNg
    {
        private static readonly string[] SearchDirs = { "/usr/bin", "/usr/local/bin", "/bin", "/opt/homebrew/bin" };

        public static string FindProgram(string name)
        {
            var dirs = new List<string>();
            string path = Environment.GetEnvironmentVariable("PATH");
            if (!string.IsNullOrEmpty(path)) dirs.AddRange(path.Split(Path.PathSeparator));
            dirs.AddRange(SearchDirs);
            foreach (var d in dirs)
            {
                if (string.IsNullOrEmpty(d)) continue;
                try
                {
                    string full = Path.Combine(d, name);
                    if (File.Exists(full)) return full;
                    if (File.Exists(full + ".exe")) return full + ".exe";
                }
                catch { }
            }
            return null;
        }

        /// <summary>espeak-ng words per minute from a System.Speech rate (-10..10, 0 = normal, ±10 = ×3 / ÷3).</summary>
        public static int WordsPerMinute(int rate)
        {
            double wpm = 175.0 * Math.Pow(3.0, rate / 10.0);
            return (int)Math.Max(80, Math.Min(450, Math.Round(wpm)));
        }

        /// <summary>Guesses an espeak-ng language from the script of the text (default English).</summary>
        public static string LanguageForText(string text)
        {
            if (text == null) return "en";
            foreach (char ch in text)
            {
                if (ch >= '\u0E00' && ch <= '\u0E7F') return "th";
                if (ch >= '\u0E80' && ch <= '\u0EFF') return "lo";
                if (ch >= '\u1780' && ch <= '\u17FF') return "km";
                if (ch >= '\u1000' && ch <= '\u109F') return "my";
                if (ch >= '\u3040' && ch <= '\u30FF') return "ja";
                if (ch >= '\uAC00' && ch <= '\uD7AF') return "ko";
                if (ch >= '\u4E00' && ch <= '\u9FFF') return "cmn";
                if (ch >= '\u0400' && ch <= '\u04FF') return "ru";
                if (ch >= '\u0600' && ch <= '\u06FF') return "ar";
                if (ch >= '\u0900' && ch <= '\u097F') return "hi";
            }
            return "en";
        }

        public static string VoiceFor(VoiceSettings s, string text)
        {
            if (s.ExplicitVoice && !string.IsNullOrEmpty(s.Voice)) return s.Voice;
            string lang = string.IsNullOrEmpty(s.Language) ? LanguageForText(text) : s.Language;
            return string.IsNullOrEmpty(s.Variant) ? lang : lang + "+" + s.Variant;
        }

        /// <summary>Synthesizes text to PCM. Throws InvalidOperationException when espeak-ng is missing or fails.</summary>
        public static PcmClip Synthesize(string text, VoiceSettings s, Action<Process> started)
        {
            string exe = FindProgram("espeak-ng") ?? FindProgram("espeak");
            if (exe == null)
                throw new InvalidOperationException("espeak-ng was not found (install the Debian package espeak-ng).");

            string voice = VoiceFor(s, text);
            try
            {
                return RunOnce(exe, text, voice, s, started);
            }
            catch (InvalidOperationException)
            {
                // Like System.Speech falling back to another installed voice: retry with plain English.
                if (voice == "en") throw;
                return RunOnce(exe, text, "en", s, started);
            }
        }

        private static PcmClip RunOnce(string exe, string text, string voice, VoiceSettings s, Action<Process> started)
        {
            string tmpText = Path.Combine(Path.GetTempPath(), "qrspeech-" + Guid.NewGuid().ToString("N") + ".txt");
            string tmpWav = Path.ChangeExtension(tmpText, ".wav");
            try
            {
                File.WriteAllBytes(tmpText, new UTF8Encoding(false).GetBytes(text ?? ""));
                string args = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "-b 1 -v {0} -s {1} -a {2} -p {3} -w {4} -f {5}",
                    Quote(voice), WordsPerMinute(s.Rate), Math.Max(0, Math.Min(100, s.Volume)),
                    Math.Max(0, Math.Min(99, s.Pitch)), Quote(tmpWav), Quote(tmpText));

                string err;
                int rc = Run(exe, args, TimeoutFor(text), started, out err);
                if (rc != 0 || !File.Exists(tmpWav))
                    throw new InvalidOperationException("espeak-ng failed (exit " + rc + "): " + err.Trim());
                return PcmClip.FromWav(File.ReadAllBytes(tmpWav));
            }
            finally
            {
                TryDelete(tmpText);
                TryDelete(tmpWav);
            }
        }

        /// <summary>Plays a WAV through the first available command-line player. Never throws.</summary>
        public static void Play(PcmClip clip, Action<Process> started)
        {
            string tmpWav = null;
            try
            {
                string player = null, extra = "";
                foreach (var p in new[] { "paplay", "pw-play", "aplay" })
                {
                    player = FindProgram(p);
                    if (player != null) { extra = p == "aplay" ? "-q " : ""; break; }
                }
                if (player == null || clip == null || clip.Data == null || clip.Data.Length == 0) return;

                tmpWav = Path.Combine(Path.GetTempPath(), "qrspeech-play-" + Guid.NewGuid().ToString("N") + ".wav");
                File.WriteAllBytes(tmpWav, clip.ToWav());
                int seconds = (int)(clip.Data.Length / (double)(clip.SampleRate * clip.BlockAlign)) + 15;
                string err;
                Run(player, extra + Quote(tmpWav), seconds * 1000, started, out err);
            }
            catch
            {
                // No sound device / no player: the speech is simply not heard.
            }
            finally
            {
                if (tmpWav != null) TryDelete(tmpWav);
            }
        }

        private static int TimeoutFor(string text)
        {
            return 30000 + Math.Min(600000, (text == null ? 0 : text.Length) * 200);
        }

        private static int Run(string exe, string args, int timeoutMs, Action<Process> started, out string stderr)
        {
            var psi = new ProcessStartInfo(exe, args)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                RedirectStandardInput = false,
            };
            var errText = new StringBuilder();
            using (var p = new Process { StartInfo = psi })
            {
                p.ErrorDataReceived += (o, e) => { if (e.Data != null) lock (errText) errText.AppendLine(e.Data); };
                p.OutputDataReceived += (o, e) => { };
                p.Start();
                p.BeginErrorReadLine();
                p.BeginOutputReadLine();
                if (started != null) started(p);
                try
                {
                    if (!p.WaitForExit(timeoutMs))
                    {
                        try { p.Kill(); } catch { }
                        p.WaitForExit(5000);
                        stderr = "timed out";
                        return -1;
                    }
                    p.WaitForExit(); // drain async readers
                }
                finally
                {
                    if (started != null) started(null);
                }
                lock (errText) stderr = errText.ToString();
                return p.ExitCode;
            }
        }

        private static string Quote(string s)
        {
            return "\"" + (s ?? "").Replace("\"", "") + "\"";
        }

        private static void TryDelete(string path)
        {
            try { if (File.Exists(path)) File.Delete(path); } catch { }
        }
    }
}
