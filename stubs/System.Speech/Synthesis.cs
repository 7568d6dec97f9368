// Stand-in replacement for System.Speech.Synthesis, written for this project (QrDisplay) because
// Mono ships no System.Speech. SpeechSynthesizer hands the real speech synthesis on to the
// espeak-ng command-line program (see EspeakBackend.cs) and, for the default audio device, on to
// paplay / pw-play / aplay when one is installed (otherwise the audio is synthesized and dropped,
// without an error). Only the members QrDisplay uses plus a few close relatives are provided.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Speech.AudioFormat;
using System.Speech.Internal.StandIn;
using System.Threading;

namespace System.Speech.Synthesis
{
    public enum VoiceGender
    {
        NotSet = 0,
        Male = 1,
        Female = 2,
        Neutral = 3,
    }

    public enum VoiceAge
    {
        NotSet = 0,
        Child = 10,
        Teen = 15,
        Adult = 30,
        Senior = 65,
    }

    public enum SynthesizerState
    {
        Ready = 0,
        Speaking = 1,
        Paused = 2,
    }

    /// <summary>A piece of text queued for speaking.</summary>
    public class Prompt
    {
        private volatile bool _completed;

        public Prompt(string textToSpeak)
        {
            Text = textToSpeak ?? throw new ArgumentNullException(nameof(textToSpeak));
        }

        public bool IsCompleted
        {
            get { return _completed; }
            internal set { _completed = value; }
        }

        internal string Text { get; }
        internal volatile bool Cancelled;
        internal VoiceSettings Settings;
        internal SynchronizationContext Context;
    }

    public abstract class PromptEventArgs : AsyncCompletedEventArgs
    {
        internal PromptEventArgs(Prompt prompt, Exception error, bool cancelled)
            : base(error, cancelled, prompt)
        {
            Prompt = prompt;
        }

        public Prompt Prompt { get; }
    }

    public class SpeakStartedEventArgs : PromptEventArgs
    {
        internal SpeakStartedEventArgs(Prompt prompt) : base(prompt, null, false) { }
    }

    public class SpeakCompletedEventArgs : PromptEventArgs
    {
        internal SpeakCompletedEventArgs(Prompt prompt, Exception error, bool cancelled)
            : base(prompt, error, cancelled) { }
    }

    public class StateChangedEventArgs : EventArgs
    {
        internal StateChangedEventArgs(SynthesizerState state, SynthesizerState previousState)
        {
            State = state;
            PreviousState = previousState;
        }

        public SynthesizerState State { get; }
        public SynthesizerState PreviousState { get; }
    }

    /// <summary>
    /// Text-to-speech through espeak-ng. Rate (-10..10) and Volume (0..100) throw
    /// ArgumentOutOfRangeException outside their ranges, like the original. SelectVoiceByHints
    /// picks an espeak-ng voice variant (male m3.., female f3..) and a pitch from the age; the
    /// language comes from the culture hint or, without one, from the script of the text
    /// (Thai text uses the "th" voice, everything else "en"). Async prompts are spoken one at a
    /// time, in order, on a thread-pool thread.
    /// </summary>
    public sealed class SpeechSynthesizer : IDisposable
    {
        private enum OutputKind { DefaultDevice, Null, WaveStream, WaveFile, AudioStream }

        private readonly object _settingsLock = new object();
        private readonly object _queueLock = new object();
        private readonly object _outputLock = new object();
        private readonly SemaphoreSlim _renderLock = new SemaphoreSlim(1, 1);
        private readonly Queue<Prompt> _queue = new Queue<Prompt>();
        private readonly VoiceSettings _settings = new VoiceSettings { Voice = null };

        private bool _workerActive;
        private volatile bool _disposed;
        private Prompt _current;
        private Process _currentProcess;
        private SynthesizerState _state = SynthesizerState.Ready;

        // Output target.
        private OutputKind _kind = OutputKind.DefaultDevice;
        private Stream _outStream;
        private bool _ownsStream;
        private SpeechAudioFormatInfo _outFormat;
        private bool _wavHeaderWritten;
        private long _wavStart = -1;
        private long _wavDataBytes;

        public event EventHandler<SpeakStartedEventArgs> SpeakStarted;
        public event EventHandler<SpeakCompletedEventArgs> SpeakCompleted;
        public event EventHandler<StateChangedEventArgs> StateChanged;

        public SpeechSynthesizer()
        {
        }

        /// <summary>Speaking rate, -10 (slowest) to 10 (fastest); 0 is normal.</summary>
        public int Rate
        {
            get { lock (_settingsLock) return _settings.Rate; }
            set
            {
                if (value < -10 || value > 10)
                    throw new ArgumentOutOfRangeException(nameof(value), value, "Rate must be between -10 and 10.");
                lock (_settingsLock) _settings.Rate = value;
            }
        }

        /// <summary>Output volume, 0 to 100.</summary>
        public int Volume
        {
            get { lock (_settingsLock) return _settings.Volume; }
            set
            {
                if (value < 0 || value > 100)
                    throw new ArgumentOutOfRangeException(nameof(value), value, "Volume must be between 0 and 100.");
                lock (_settingsLock) _settings.Volume = value;
            }
        }

        public SynthesizerState State
        {
            get { lock (_queueLock) return _state; }
        }

        // ----- voice selection -------------------------------------------------------------

        public void SelectVoiceByHints(VoiceGender gender)
        {
            SelectVoiceByHints(gender, VoiceAge.NotSet, 0, null);
        }

        public void SelectVoiceByHints(VoiceGender gender, VoiceAge age)
        {
            SelectVoiceByHints(gender, age, 0, null);
        }

        public void SelectVoiceByHints(VoiceGender gender, VoiceAge age, int voiceAlternate)
        {
            SelectVoiceByHints(gender, age, voiceAlternate, null);
        }

        public void SelectVoiceByHints(VoiceGender gender, VoiceAge age, int voiceAlternate, CultureInfo culture)
        {
            CheckDisposed();
            if (voiceAlternate < 0) throw new ArgumentOutOfRangeException(nameof(voiceAlternate));

            string[] variants = null;
            if (gender == VoiceGender.Male) variants = new[] { "m3", "m1", "m2", "m4", "m5", "m6", "m7" };
            else if (gender == VoiceGender.Female) variants = new[] { "f3", "f1", "f2", "f4", "f5" };

            int pitch;
            switch (age)
            {
                case VoiceAge.Child: pitch = 80; break;
                case VoiceAge.Teen: pitch = 65; break;
                case VoiceAge.Senior: pitch = 38; break;
                default: pitch = 50; break;
            }

            string language = null;
            if (culture != null && !string.IsNullOrEmpty(culture.Name))
            {
                language = culture.TwoLetterISOLanguageName.ToLowerInvariant();
                if (language == "zh") language = "cmn";
            }

            lock (_settingsLock)
            {
                _settings.ExplicitVoice = false;
                _settings.Voice = null;
                _settings.Variant = variants == null ? null : variants[voiceAlternate % variants.Length];
                _settings.Pitch = pitch;
                _settings.Language = language;
            }
        }

        /// <summary>Selects an espeak-ng voice by its espeak-ng name, e.g. "en+f3", "th", "en-us".</summary>
        public void SelectVoice(string name)
        {
            CheckDisposed();
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (name.Trim().Length == 0) throw new ArgumentException("Voice name is empty.", nameof(name));
            lock (_settingsLock)
            {
                _settings.ExplicitVoice = true;
                _settings.Voice = name.Trim();
            }
        }

        // ----- output selection ------------------------------------------------------------

        public void SetOutputToDefaultAudioDevice()
        {
            SetOutput(OutputKind.DefaultDevice, null, false, null);
        }

        public void SetOutputToNull()
        {
            SetOutput(OutputKind.Null, null, false, null);
        }

        /// <summary>Each Speak writes a RIFF/WAVE (16-bit mono, espeak-ng's native rate) to the stream.
        /// Later Speak calls append and, if the stream can seek, fix the header sizes.</summary>
        public void SetOutputToWaveStream(Stream audioDestination)
        {
            if (audioDestination == null) throw new ArgumentNullException(nameof(audioDestination));
            SetOutput(OutputKind.WaveStream, audioDestination, false, null);
        }

        public void SetOutputToWaveFile(string path)
        {
            SetOutputToWaveFile(path, null);
        }

        public void SetOutputToWaveFile(string path, SpeechAudioFormatInfo formatInfo)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            CheckFormat(formatInfo);
            var fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            SetOutput(OutputKind.WaveFile, fs, true, formatInfo);
        }

        /// <summary>Writes raw samples (no header) in the given format.</summary>
        public void SetOutputToAudioStream(Stream audioDestination, SpeechAudioFormatInfo formatInfo)
        {
            if (audioDestination == null) throw new ArgumentNullException(nameof(audioDestination));
            if (formatInfo == null) throw new ArgumentNullException(nameof(formatInfo));
            CheckFormat(formatInfo);
            SetOutput(OutputKind.AudioStream, audioDestination, false, formatInfo);
        }

        private static void CheckFormat(SpeechAudioFormatInfo f)
        {
            if (f == null) return;
            if (f.EncodingFormat != EncodingFormat.Pcm || (f.BitsPerSample != 8 && f.BitsPerSample != 16))
                throw new NotSupportedException("This System.Speech stand-in only produces 8 or 16 bit PCM.");
        }

        private void SetOutput(OutputKind kind, Stream stream, bool owns, SpeechAudioFormatInfo fmt)
        {
            CheckDisposed();
            lock (_outputLock)
            {
                CloseOwnedOutput();
                _kind = kind;
                _outStream = stream;
                _ownsStream = owns;
                _outFormat = fmt;
                _wavHeaderWritten = false;
                _wavStart = -1;
                _wavDataBytes = 0;
            }
        }

        private void CloseOwnedOutput()
        {
            if (_ownsStream && _outStream != null)
            {
                try { _outStream.Dispose(); } catch { }
            }
            _outStream = null;
            _ownsStream = false;
        }

        // ----- speaking --------------------------------------------------------------------

        public void Speak(string textToSpeak)
        {
            if (textToSpeak == null) throw new ArgumentNullException(nameof(textToSpeak));
            Speak(new Prompt(textToSpeak));
        }

        /// <summary>Speaks synchronously. Errors synthesizing into a stream or file are thrown;
        /// with the default audio device (or null output) nothing is thrown.</summary>
        public void Speak(Prompt prompt)
        {
            if (prompt == null) throw new ArgumentNullException(nameof(prompt));
            CheckDisposed();
            prompt.Settings = SnapshotSettings();
            Exception error = Render(prompt, false);
            RaiseCompleted(prompt, error, false, null);
            if (error != null) throw error;
        }

        public Prompt SpeakAsync(string textToSpeak)
        {
            if (textToSpeak == null) throw new ArgumentNullException(nameof(textToSpeak));
            return SpeakAsync(new Prompt(textToSpeak));
        }

        /// <summary>Queues the prompt and returns at once; SpeakCompleted reports the end (with any error).</summary>
        public Prompt SpeakAsync(Prompt prompt)
        {
            if (prompt == null) throw new ArgumentNullException(nameof(prompt));
            CheckDisposed();
            prompt.Settings = SnapshotSettings();
            prompt.Context = SynchronizationContext.Current;
            bool start = false;
            lock (_queueLock)
            {
                _queue.Enqueue(prompt);
                if (!_workerActive) { _workerActive = true; start = true; }
            }
            if (start) ThreadPool.QueueUserWorkItem(_ => WorkerLoop());
            return prompt;
        }

        public void SpeakAsyncCancel(Prompt prompt)
        {
            if (prompt == null) throw new ArgumentNullException(nameof(prompt));
            Process toKill = null;
            lock (_queueLock)
            {
                prompt.Cancelled = true;
                if (ReferenceEquals(_current, prompt)) toKill = _currentProcess;
            }
            KillQuietly(toKill);
        }

        public void SpeakAsyncCancelAll()
        {
            Process toKill;
            lock (_queueLock)
            {
                foreach (var p in _queue) p.Cancelled = true;
                if (_current != null) _current.Cancelled = true;
                toKill = _currentProcess;
            }
            KillQuietly(toKill);
        }

        private void WorkerLoop()
        {
            while (true)
            {
                Prompt p;
                lock (_queueLock)
                {
                    if (_queue.Count == 0) { _workerActive = false; return; }
                    p = _queue.Dequeue();
                }

                if (p.Cancelled || _disposed)
                {
                    RaiseCompleted(p, null, true, p.Context);
                    continue;
                }

                Exception error = Render(p, true);
                RaiseCompleted(p, error, p.Cancelled, p.Context);
            }
        }

        /// <summary>Synthesizes and delivers one prompt; returns the error instead of throwing.</summary>
        private Exception Render(Prompt p, bool isAsync)
        {
            _renderLock.Wait();
            try
            {
                lock (_queueLock) _current = p;
                SetState(SynthesizerState.Speaking, p.Context);
                RaiseStarted(p, isAsync ? p.Context : null);

                OutputKind kind;
                lock (_outputLock) kind = _kind;
                bool quiet = kind == OutputKind.DefaultDevice || kind == OutputKind.Null;

                PcmClip clip;
                try
                {
                    clip = EspeakNg.Synthesize(p.Text, p.Settings, TrackProcess);
                }
                catch (Exception ex)
                {
                    if (p.Cancelled) return null;
                    if (quiet)
                    {
                        Trace.WriteLine("SpeechSynthesizer (espeak-ng stand-in): " + ex.Message);
                        return isAsync ? ex : null;
                    }
                    return ex;
                }

                if (p.Cancelled) return null;
                try
                {
                    Deliver(clip);
                }
                catch (Exception ex)
                {
                    return ex;
                }
                return null;
            }
            finally
            {
                lock (_queueLock) { _current = null; _currentProcess = null; }
                SetState(SynthesizerState.Ready, p.Context);
                _renderLock.Release();
            }
        }

        private void TrackProcess(Process p)
        {
            bool kill = false;
            lock (_queueLock)
            {
                _currentProcess = p;
                if (p != null && _current != null && _current.Cancelled) kill = true;
            }
            if (kill) KillQuietly(p);
        }

        private void Deliver(PcmClip clip)
        {
            OutputKind kind;
            lock (_outputLock) kind = _kind;

            if (kind == OutputKind.Null) return;
            if (kind == OutputKind.DefaultDevice)
            {
                EspeakNg.Play(clip, TrackProcess);
                return;
            }

            lock (_outputLock)
            {
                var s = _outStream;
                if (s == null) return;
                var data = clip.ConvertTo(_outFormat);
                if (_kind == OutputKind.AudioStream)
                {
                    s.Write(data.Data, 0, data.Data.Length);
                    s.Flush();
                    return;
                }

                if (!_wavHeaderWritten)
                {
                    _wavStart = s.CanSeek ? s.Position : -1;
                    PcmClip.WriteWavHeader(s, data.SampleRate, data.BitsPerSample, data.Channels, data.Data.Length);
                    s.Write(data.Data, 0, data.Data.Length);
                    _wavHeaderWritten = true;
                    _wavDataBytes = data.Data.Length;
                }
                else
                {
                    s.Write(data.Data, 0, data.Data.Length);
                    _wavDataBytes += data.Data.Length;
                    if (s.CanSeek && _wavStart >= 0)
                    {
                        long end = s.Position;
                        s.Position = _wavStart + 4;
                        WriteUInt32(s, (uint)Math.Min(uint.MaxValue, 36 + _wavDataBytes));
                        s.Position = _wavStart + 40;
                        WriteUInt32(s, (uint)Math.Min(uint.MaxValue, _wavDataBytes));
                        s.Position = end;
                    }
                }
                s.Flush();
            }
        }

        private static void WriteUInt32(Stream s, uint v)
        {
            s.Write(BitConverter.GetBytes(v), 0, 4);
        }

        private VoiceSettings SnapshotSettings()
        {
            lock (_settingsLock) return _settings.Clone();
        }

        private static void KillQuietly(Process p)
        {
            if (p == null) return;
            try { if (!p.HasExited) p.Kill(); } catch { }
        }

        // ----- events ----------------------------------------------------------------------

        private void SetState(SynthesizerState state, SynchronizationContext ctx)
        {
            SynthesizerState previous;
            lock (_queueLock)
            {
                previous = _state;
                if (previous == state) return;
                _state = state;
            }
            var h = StateChanged;
            if (h != null) Post(ctx, () => h(this, new StateChangedEventArgs(state, previous)));
        }

        private void RaiseStarted(Prompt p, SynchronizationContext ctx)
        {
            var h = SpeakStarted;
            if (h != null) Post(ctx, () => h(this, new SpeakStartedEventArgs(p)));
        }

        private void RaiseCompleted(Prompt p, Exception error, bool cancelled, SynchronizationContext ctx)
        {
            p.IsCompleted = true;
            var h = SpeakCompleted;
            if (h != null) Post(ctx, () => h(this, new SpeakCompletedEventArgs(p, error, cancelled)));
        }

        private static void Post(SynchronizationContext ctx, Action a)
        {
            Action safe = () =>
            {
                try { a(); }
                catch (Exception ex) { Trace.WriteLine("SpeechSynthesizer event handler failed: " + ex); }
            };
            if (ctx != null) ctx.Post(_ => safe(), null);
            else safe();
        }

        // ----- lifetime --------------------------------------------------------------------

        private void CheckDisposed()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(SpeechSynthesizer));
        }

        public void Dispose()
        {
            if (_disposed) return;
            SpeakAsyncCancelAll();
            _disposed = true;
            lock (_outputLock) CloseOwnedOutput();
        }
    }
}
