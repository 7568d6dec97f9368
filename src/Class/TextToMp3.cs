/*
 * Turns text into MP3 bytes in one of two ways, chosen by the shared Global.f settings. In the
 * first, the Windows speech synthesizer renders the text to WAV in memory, MediaFoundation
 * resamples it to a configured format, and LAME encodes it to MP3. In the second, the text and a
 * client id are put into a configured URL and the HTTP response body is taken as the MP3. Both
 * paths can also write copies under a savedmp3 folder beside the executable, and both return null
 * instead of throwing when the conversion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Speech;
using System.Speech.Synthesis;
using System.Windows.Forms;
using NAudio.Lame;
using NAudio.MediaFoundation;
using NAudio.Utils;
using NAudio.Wave;
using QrDisplay;

namespace QrDisplay.Class
{
    public class TextToMp3
    {
        /// <summary>
        /// Sets one query parameter and returns the rebuilt URL. An existing value under the same
        /// name is replaced rather than duplicated. The whole query is re-encoded on output, so any
        /// value already in it comes back URL-encoded.
        /// </summary>
        public string AddOrUpdateQueryParam(string url, string paramName, string paramValue)
        {
            var uriBuilder = new UriBuilder(url);
            // ParseQueryString accepts the leading '?' that UriBuilder.Query carries, so the
            // existing pairs are kept.
            var query = System.Web.HttpUtility.ParseQueryString(uriBuilder.Query);
            query[paramName] = paramValue;
            uriBuilder.Query = query.ToString();
            return uriBuilder.ToString();
        }

        /// <summary>
        /// Returns the MP3 bytes, or null on failure. type and orderid are used only to name saved
        /// files, and saveWav applies only to the local synthesis path. Voice, rate, resampling
        /// format and LAME preset are all read from Global.f on each call.
        /// </summary>
        public byte[] ConvertTextToMp3(string type, string orderid, string text, bool saveWav, bool saveMp3)
        {
            // Local path: every step sits in one try, so any exception not caught inside ends in
            // the null return after the catch.
            if (Global.f.usemp3api == false)
            {
                try
                {
                    using (var stream = new MemoryStream())
                    {
                        // Stays empty unless saveWav is set, and the WAV file is written only when
                        // it is non-empty.
                        var waveSavePath = "";
                        using (var speechSynthesizer = new SpeechSynthesizer())
                        {
                            // Rate and voice hints must be set before Speak, because they apply
                            // only to speech rendered afterwards.
                            speechSynthesizer.Rate = Global.f.rateMp3;
                            speechSynthesizer.SelectVoiceByHints(Global.f.genderMp3, Global.f.ageMp3);
                            // Wave output goes to the memory stream in both branches, and saveWav
                            // only decides whether a file path is built.
                            if (saveWav)
                            {
                                waveSavePath = Application.StartupPath + "\\savedmp3\\";
                                try
                                {
                                    // The access rule is added only when the folder is created
                                    // here, not for a folder that already exists. Failures in
                                    // either step are ignored, and saving is still tried later.
                                    if (Directory.Exists(waveSavePath) == false)
                                    {
                                        Directory.CreateDirectory(waveSavePath);
                                        try
                                        {
                                            DirectoryInfo dInfo = new DirectoryInfo(waveSavePath);
                                            var security = dInfo.GetAccessControl();
                                            // Grants the well-known World (Everyone) SID full
                                            // control. The rule is inherited by files and
                                            // subfolders, but NoPropagateInherit limits it to the
                                            // folder's direct children.
                                            security.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.InheritanceFlags.ObjectInherit | System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.NoPropagateInherit, System.Security.AccessControl.AccessControlType.Allow));
                                            dInfo.SetAccessControl(security);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }

                                // Only the comparison is lower-cased and trimmed, so the name
                                // keeps type as passed. For example, type "Director" with orderid
                                // "17" gives "Director__17__" followed by a millisecond timestamp
                                // and ".wav".
                                if (type.ToLower().Trim() == "synchronizedone" || type.ToLower().Trim() == "synchronizedtwo" || type.ToLower().Trim() == "requestone" || type.ToLower().Trim() == "requesttwo" || type.ToLower().Trim() == "director")
                                {
                                    waveSavePath = waveSavePath + type + "__" + orderid + "__" + DateTime.Now.ToString("yyyy-MM-dd__HH-mm-ss-fff") + ".wav";
                                }
                                else if (type.ToLower().Trim() == "textspeak")
                                {
                                    // This name has no timestamp, so each textspeak call
                                    // overwrites the previous file.
                                    waveSavePath = waveSavePath + "textspeak.wav";
                                }
                                else
                                {
                                    waveSavePath = waveSavePath + type + "__" + DateTime.Now.ToString("yyyy-MM-dd__HH-mm-ss-fff") + ".wav";
                                }

                                speechSynthesizer.SetOutputToWaveStream(stream);
                            }
                            else
                            {
                                speechSynthesizer.SetOutputToWaveStream(stream);
                            }

                            // Speak is synchronous, so the WAV stream is complete when it returns
                            // and when the synthesizer is disposed.
                            speechSynthesizer.Speak(text);
                        }

                        stream.Seek(0, SeekOrigin.Begin);

                        // A failed WAV write is ignored, and MP3 conversion goes on.
                        if (!string.IsNullOrWhiteSpace(waveSavePath))
                        {
                            try
                            {
                                File.WriteAllBytes(waveSavePath, stream.ToArray());
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // Rewinds to the start so WaveFileReader can read the RIFF header.
                        stream.Seek(0, SeekOrigin.Begin);
                        using (var mp3Stream = new MemoryStream())
                        {
                            using (var reader = new WaveFileReader(stream))
                            {
                                // Every field of the target format comes from configuration. The
                                // reader never checks that block align and bytes per second agree
                                // with the rate, channels and bit depth.
                                var targetFormat = WaveFormat.CreateCustomFormat(
                                    Global.f.waveFormatEncodingValue,
                                    Global.f.sampleRate,
                                    Global.f.channels,
                                    Global.f.averageBytesPerSecond,
                                    Global.f.blockAlign,
                                    Global.f.bitsPerSampleResampler);

                                using (var resampler = new MediaFoundationResampler(reader, targetFormat))
                                {
                                    // Set resampler properties
                                    resampler.ResamplerQuality = Global.f.ResamplerQuality;

                                    // The writer must be disposed before mp3Stream is read,
                                    // because disposal flushes the final encoded frames, so
                                    // ToArray runs after this using block ends.
                                    using (var writer = new LameMP3FileWriter(mp3Stream, resampler.WaveFormat, Global.f.lAMEPresetValue))
                                    {
                                        // Convert resampled audio to MP3 using LAME
                                        // Read resampled data and write to MP3 file
                                        byte[] buf = new byte[4096];
                                        int bytesRead;
                                        // Reads in 4 KB chunks until the resampler returns 0,
                                        // which signals the end of the source WAV.
                                        while ((bytesRead = resampler.Read(buf, 0, buf.Length)) > 0)
                                        {
                                            writer.Write(buf, 0, bytesRead);
                                        }
                                    }
                                }
                            }

                            mp3Stream.Seek(0, SeekOrigin.Begin);

                            // Taken before the optional save, so the array is returned even if the
                            // save fails.
                            var arr = mp3Stream.ToArray();
                            try
                            {
                                // On this path, a failed MP3 save is caught just below and the
                                // encoded bytes are still returned.
                                if (saveMp3)
                                {
                                    waveSavePath = Application.StartupPath + "\\savedmp3\\";
                                    try
                                    {
                                        if (Directory.Exists(waveSavePath) == false)
                                        {
                                            Directory.CreateDirectory(waveSavePath);
                                            try
                                            {
                                                DirectoryInfo dInfo = new DirectoryInfo(waveSavePath);
                                                var security = dInfo.GetAccessControl();
                                                security.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.InheritanceFlags.ObjectInherit | System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.NoPropagateInherit, System.Security.AccessControl.AccessControlType.Allow));
                                                dInfo.SetAccessControl(security);
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    if (type.ToLower().Trim() == "synchronizedone" || type.ToLower().Trim() == "synchronizedtwo" || type.ToLower().Trim() == "requestone" || type.ToLower().Trim() == "requesttwo" || type.ToLower().Trim() == "director")
                                    {
                                        waveSavePath = waveSavePath + type + "__" + orderid + "__" + DateTime.Now.ToString("yyyy-MM-dd__HH-mm-ss-fff") + ".mp3";
                                    }
                                    else if (type.ToLower().Trim() == "textspeak")
                                    {
                                        waveSavePath = waveSavePath + "textspeak.mp3";
                                    }
                                    else
                                    {
                                        waveSavePath = waveSavePath + type + "__" + DateTime.Now.ToString("yyyy-MM-dd__HH-mm-ss-fff") + ".mp3";
                                    }

                                    File.WriteAllBytes(waveSavePath, arr);
                                }
                            }
                            catch (Exception)
                            {
                            }

                            return arr;
                        }
                    }
                }
                catch (Exception)
                {
                }

                return null;
            }

            // API path: texttomp3api is a URL template with a placeholder for the text.
            var url = Global.f.texttomp3api;

            // The check is a substring test anywhere in the URL, case-insensitive. The protocol
            // setting is process-wide, so it stays in effect for later requests of any kind.
            if (url.ToLower().Contains("https"))
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }

            // MAC address and disk serial are computed once and cached in Global.f, with every
            // non-alphanumeric character removed. An empty result is computed again on the next
            // call.
            if (string.IsNullOrWhiteSpace(Global.f.macAddress))
            {
                Global.f.macAddress = System.Text.RegularExpressions.Regex.Replace(Global.f.GetMacAddress(), "[^a-zA-Z0-9]", "");
            }

            if (string.IsNullOrWhiteSpace(Global.f.hardDiskSerialNumber))
            {
                Global.f.hardDiskSerialNumber = System.Text.RegularExpressions.Regex.Replace(Global.f.GetHardDiskSerialNumber(), "[^a-zA-Z0-9]", "");
            }

            // Both patterns are regular expressions matched case-insensitively. In this one, d{3}
            // is a quantifier, so it matches the literal {ddd}. The text is escaped with
            // EscapeDataString, so spaces become %20 and reserved characters are percent-encoded.
            url = System.Text.RegularExpressions.Regex.Replace(url, "{d{3}}", Uri.EscapeDataString(text), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Also matches {D} because of IgnoreCase.
            url = System.Text.RegularExpressions.Regex.Replace(url, "{d}", Uri.EscapeDataString(text), System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // The client id is the MAC address followed by the disk serial, each reduced to
            // letters and digits. It is added after the text is substituted, because adding it
            // re-encodes the query and would turn a placeholder into %7bd%7d.
            url = AddOrUpdateQueryParam(url, "clientId", Global.f.macAddress + Global.f.hardDiskSerialNumber);

            try
            {
                // GetResponse throws on HTTP error statuses, and the catch below turns that into
                // null. A non-OK success status, such as 204, also falls through to null.
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";

                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (var responseStream = response.GetResponseStream())
                        {
                            using (var ms = new MemoryStream())
                            {
                                // The body is buffered completely before use, and its content type
                                // is not checked.
                                responseStream.CopyTo(ms);

                                var arr = ms.ToArray();
                                // Unlike the local path, a failed save here is not caught locally.
                                // It reaches the outer catch, so the method returns null even
                                // though audio was received.
                                if (saveMp3)
                                {
                                    // Same folder creation and access rule as the local path, and
                                    // the folder and permission errors are ignored.
                                    var waveSavePath = Application.StartupPath + "\\savedmp3\\";
                                    try
                                    {
                                        if (Directory.Exists(waveSavePath) == false)
                                        {
                                            Directory.CreateDirectory(waveSavePath);
                                            try
                                            {
                                                DirectoryInfo dInfo = new DirectoryInfo(waveSavePath);
                                                var security = dInfo.GetAccessControl();
                                                security.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.InheritanceFlags.ObjectInherit | System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.NoPropagateInherit, System.Security.AccessControl.AccessControlType.Allow));
                                                dInfo.SetAccessControl(security);
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    // Same naming as the local path: order-bound types include
                                    // orderid, textspeak has a fixed overwritten name, and other
                                    // types get only the timestamp.
                                    if (type.ToLower().Trim() == "synchronizedone" ||
                                        type.ToLower().Trim() == "synchronizedtwo" ||
                                        type.ToLower().Trim() == "requestone" ||
                                        type.ToLower().Trim() == "requesttwo" ||
                                        type.ToLower().Trim() == "director")
                                    {
                                        waveSavePath = waveSavePath + type + "__" + orderid + "__" + DateTime.Now.ToString("yyyy-MM-dd__HH-mm-ss-fff") + ".mp3";
                                    }
                                    else if (type.ToLower().Trim() == "textspeak")
                                    {
                                        waveSavePath = waveSavePath + "textspeak.mp3";
                                    }
                                    else
                                    {
                                        waveSavePath = waveSavePath + type + "__" + DateTime.Now.ToString("yyyy-MM-dd__HH-mm-ss-fff") + ".mp3";
                                    }

                                    File.WriteAllBytes(waveSavePath, arr);
                                }

                                return arr;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // Reached when the status is not OK or any step above throws.
            return null;
        }
    }
}
