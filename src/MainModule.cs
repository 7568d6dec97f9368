/*
 * Holds the program's settings as public fields and fills many of them from small text files
 * beside the executable. Each Read method checks for its file, reads and trims it (or parses it),
 * and otherwise writes a default into a new file and uses that default. Any exception falls back
 * to the same default, so the field is set on every path. ReadMp3Config parses an eleven-line
 * file, falling back line by line, and maps the text onto speech and NAudio enums through
 * SetWaveFormatEncoding and SetLAMEPreset. GetHardDiskSerialNumber and GetMacAddress query WMI and
 * the network adapters, and return "Unknown" when nothing usable turns up.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Management;    
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using NAudio.Lame;
using NAudio.Wave;
using Newtonsoft.Json;
using System.Speech.Synthesis;
using System.Speech.AudioFormat;
using QrDisplay.Properties;
using RestSharp;
using System.Web;
using RJCP.IO.Ports;
using MQTTnet;
using MQTTnet.Extensions.ManagedClient;

namespace QrDisplay
{
    public partial class MainModule
    {
        /// <summary>
        /// The at fields hold the spoken or displayed texts that Readatwelcome, Readatpending,
        /// Readatsuccess, Readatfail, Readatcancel and Readatqr load from the text files of the
        /// same names.
        /// </summary>
        public string atwelcome;
        public string atpending;
        public string atsuccess;
        public string atfail;
        public string atcancel;
        public string atqr;
        /// <summary>
        /// Set by Readmp3astext, Readmp3size and Readvoicelang; rounduptype is set by
        /// Readrounduptype and is never left blank.
        /// </summary>
        public bool mp3astext;
        public string rounduptype;
        public string voicelang;
        public int mp3size;
        /// <summary>
        /// These read-only properties return the at fields as they currently stand. They stay null
        /// until the matching Read method has run.
        /// </summary>
        public string successVoice => atsuccess;
        public string failVoice => atfail;
        public string pendingVoice => atpending;
        public string welcomeVoice => atwelcome;
        public string qrVoice => atqr;
        /// <summary>
        /// The string fields below keep the text read from mp3config.txt after lower-casing, for
        /// example "sixteen" or "mono". The enum fields further down are what ReadMp3Config maps
        /// that text to.
        /// </summary>
        public bool texttomp3;
        public int samplesPerSecond;
        public string bitsPerSample;
        public string channel;
        public string waveFormatEncoding;
        public int sampleRate;
        public int channels;
        public int averageBytesPerSecond;
        public int blockAlign;
        public int bitsPerSampleResampler;
        public int ResamplerQuality;
        public string LAMEPreset;
        public int rateMp3;
        public VoiceAge ageMp3;
        public VoiceGender genderMp3;
        public NAudio.Lame.LAMEPreset lAMEPresetValue;
        public System.Speech.AudioFormat.AudioBitsPerSample audioBitsPerSample;
        public AudioChannel audioChannel;
        public WaveFormatEncoding waveFormatEncodingValue;
        /// <summary>
        /// GetMacAddress and GetHardDiskSerialNumber return their values rather than storing them;
        /// these fields are not assigned by any method shown here.
        /// </summary>
        public string macAddress;
        public string hardDiskSerialNumber;
        public string texttomp3api;
        public bool savewav;
        public bool savemp3;
        public bool usemp3api;
        public int r;
        public int g;
        public int imagesize;
        public int b;
        public bool portrait;
        public bool checkqrload;
        public int waitad;
        public bool checkadflag;
        public bool checkadflag1;


        public object lockscreen = new object();

        public bool sendCheckjpeg;

        public string readserialdata;

        public object _llock = new object();

        public string[] chunk;

        public string callconsoletype;

        /// <summary>
        /// Each extension appears once in all-caps and once capitalised. An exact, case-sensitive
        /// lookup therefore matches those two spellings only; all-lowercase forms such as ".jpg"
        /// are not in the array.
        /// </summary>
        public string[] imageExtensions = { ".WMF", ".JPG", ".JPEG", ".JPE", ".JFIF", ".GIF", ".TIFF", ".PNG", ".BMP", ".DIB", ".RLE", ".Jpg", ".Jpeg", ".Jpe", ".Jfif", ".Gif", ".Tiff", ".Png", ".Bmp", ".Dib", ".Rle" };

        /// <summary>
        /// Each of these lock objects is readonly, so the reference cannot be replaced while a
        /// thread holds a lock on it.
        /// </summary>
        public readonly object _GenerateTransactionAsyncLock = new object();
        public readonly object _GenerateTransactionAsyncLock1 = new object();
        public readonly object _ConsoleLock = new object();
        public readonly object _ShowSuccessLock = new object();
        public readonly object _ShowSuccessLock1 = new object();
        public readonly object _ShowSuccess1Lock = new object();
        public readonly object _ShowFailLock = new object();

        public MQTTnet.MqttFactory mqttFactory1;
        public MQTTnet.Client.IMqttClient client1;

        public string[] adArray;

        public int autosetwelcometime;
        public int autosetwelcometime1;

        public int advertisementTime;
        public int advertisementTime1;

        public int sleepTime;

        public string welcomestringseperator;
        public string welcomestring;
        public string amountstringseperator;
        public string amountstring;
        public string amountcashstringseperator;
        public string amountcashstring;
        public string successstringseperator;
        public string successstring;

        /// <summary>
        /// Starts as an empty string rather than null, so string members can be called on it before
        /// anything assigns it.
        /// </summary>
        public string displayType = "";

        public string wifijpgApi;
        public string wifijpgApi1;

        public bool playaudio;

        public string androidApi;
        public string welcomeText;
        public string companyName;
        public string shopName;

        public string mqttdomain;
        public string mqttport;
        public string mqttusername;
        public string mqttpassword;
        public string mqtttopic;
        public string qrreadisamount;
        public int chunkSize;
        public int delayinmillisecond;
        public int usbdisplaysenddelaytimeafterconnect;
        public int minwidthignoressimage;
        public int minheightignoressimage;
        public int serialType;
        public int serialThirdType;

        public string findAndSelectVpaInSS;

        // Seconds before the welcome screen comes back after a screen: the advertisementtime.txt
        // value that gates that return.
        public int defaultScreenMSg { get { return autosetwelcometime1; } }
        public bool welcomescreen;
        public string systemid;
        // Headers written before an advert picture on the ttl_new and ttl_auto_restart displays.
        public string ttlhead3 = "";
        public string ttlhead4 = "";
        public string qrscantime;
        public string PostRequestBody;

        public string onSuccess;
        public string aftergenerateqr;
        public string onFail;
        public string onPending;
        public string onSuccess1;
        public string onFail1;
        public string onPending1;
        public string onWelcome1;

        public string readqrasraw;

        public int x1;
        public int x2;
        public int x3;
        public int x4;
        public int x5;
        public int x6;
        public int x7;
        public int x8;
        public int x11;
        public int x21;
        public int x31;
        public int x41;
        public int x51;
        public int x61;
        public int x71;
        public int x81;

        public int apiCount;
        public int CloudCount;

        public bool sendDisplay;
        public bool sendApi;
        public bool sendCloud;

        public string ocrUrl;
        public string qrreadapi;
        public string ocrGrammer;
        public string successgrammar;
        public string failgrammar;
        public string pendinggrammar;

        public object lockLog = new object();
        public object lockCloud = new object();

        public object lockSpeech = new object();

        public MQTTnet.MqttFactory mqttFactory;
        public IManagedMqttClient client;
        // The socket of a prt410 display, which the advert thread sends to.
        public Socket printerclient;

        public string txidTagCall;
        public string susTagCall;
        public string msgTagCall;
        public string simTagCall;
        public string statusTagCall;
        public string failTagCall;
        public string urlCall;
        public string responseTypeCall;

        public object lockReq = new object();

        public object TeleUser = new object();
        public object insertlock = new object();
        public object usedlock = new object();

        public long pagecounnter1 = 0;
        public long pagecounnter2 = 0;
        /// <summary>
        /// Win32 window-message codes (WM_GETTEXT, WM_GETTEXTLENGTH, BM_CLICK) and GetWindow
        /// relation values (GW_CHILD, GW_HWNDNEXT, GW_ENABLEDPOPUP), declared as long.
        /// </summary>
        public const long WM_GETTEXT = 0x0D;
        public const long WM_GETTEXTLENGTH = 0x0E;
        public const long GW_ENABLEDPOPUP = 6;
        public const long BM_CLICK = 0x00F5;
        public const long GW_CHILD = 5;
        public const long GW_HWNDNEXT = 2;

        public bool isRegisteredUser;

        public string GNo;

        public string SNo;

        public string ConStr;

        public string AppPath;

        public string ObjPortNumber;

        public Dialog Dia;
        public Dialog1 Dia1;
        public Dialog2 Dia2;


        public WebRequest WebReq;

        public HttpWebResponse Response;

        public Stream st;
        public StreamReader sr;

        public string respmsg;

        public int reqcounter;
        public string reqlog;

        public int TimerCnt;

        public int AttemptCnt;

        public string PORT_FILE;

        public string GRAMMER_FILE;
        public string FAILGRAMMER_FILE;
        public string IP_FILE;
        public string StrGrammarSuc;
        public string StrGrammarFail;


        public bool FlagTataRechOnGoing;

        public bool FlagVideoconRechOnGoing;

        public bool FlagTATADocomoRechOnGoing;

        public bool FlagTataRefOnGoing;

        public bool FlagVideoconRefOnGoing;

        public bool FlagTATADocomoRefOnGoing;
        public bool FlagElementFound;

        public byte[] KEY_128;

        public byte[] IV_128;

        public RijndaelManaged symmetricKey;

        public UTF8Encoding enc;

        public ICryptoTransform encryptor;
        public ICryptoTransform decryptor;

        public string TATADocomoUser;

        public string TATADocomoPassword;

        public bool TATADocomoRetryLogin;

        public string ObjLoginUrl;

        public bool isMobileDomain;

        public bool TATADocomoRetriedLogin;
        public bool ObjIpSecurity;

        public bool ObjTokenSecurity;

        public List<string> ipList;

        public string objToken;

        private string SuccessGrammar_FILE;
        private string FailGrammar_FILE;
        private string BlockGrammar_FILE;
        private string UsedGrammar_FILE;


        // The grammars of checkRegexSuccess and checkRegexFail are those of successgrammar.txt and
        // failgrammar.txt; blockgrammar.txt and usedgrammar.txt give the other two (ReadGrammar).
        private string SuccessGrammar { get { return successgrammar; } }
        private string FailGrammar { get { return failgrammar; } }
        private string BlockGrammar;
        private string UsedGrammar;


        /// <summary>
        /// Reads rounduptype.txt, creating it with "disable" when it is missing. Unlike the at
        /// readers, this one also replaces empty or whitespace-only content with "disable". In that
        /// case the file keeps its blank content; only the field changes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Readrounduptype()
        {
            try
            {
                if (File.Exists(Application.StartupPath + "\\rounduptype.txt"))
                {
                    string xrounduptypes = File.ReadAllText(Application.StartupPath + "\\rounduptype.txt");

                    rounduptype = xrounduptypes.Trim();
                }
                else
                {
                    rounduptype = "disable";
                    File.WriteAllText(Application.StartupPath + "\\rounduptype.txt", "disable");
                }
            }
            catch
            {
                rounduptype = "disable";
            }

            // Catches a file that exists but trims to nothing. For example, a file holding just a
            // line break gives "" after Trim and ends up as "disable".
            if (string.IsNullOrWhiteSpace(rounduptype))
            {
                rounduptype = "disable";
            }
        }

        /// <summary>
        /// Reads atfail.txt, creating it with "Fail." when absent. An existing but empty file
        /// yields "" rather than the default, because there is no blank check here. If WriteAllText
        /// throws, the catch sets the same default, so the field does not depend on whether the
        /// file could be created.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Readatfail()
        {
            try
            {
                if (File.Exists(Application.StartupPath + @"\atfail.txt"))
                {
                    string xatfails = File.ReadAllText(Application.StartupPath + "\\atfail.txt");

                    atfail = xatfails.Trim();
                }
                else
                {
                    atfail = "Fail.";
                    File.WriteAllText(Application.StartupPath + @"\atfail.txt", "Fail.");
                }
            }
            catch
            {
                atfail = "Fail.";
            }
        }

        /// <summary>
        /// Same pattern as Readatfail for atcancel.txt, with the default "Scan QR Code".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Readatcancel()
        {
            try
            {
                if (File.Exists(Application.StartupPath + @"\atcancel.txt"))
                {
                    string xatcancels = File.ReadAllText(Application.StartupPath + "\\atcancel.txt");

                    atcancel = xatcancels.Trim();
                }
                else
                {
                    atcancel = "Scan QR Code";
                    File.WriteAllText(Application.StartupPath + @"\atcancel.txt", "Scan QR Code");
                }
            }
            catch
            {
                atcancel = "Scan QR Code";
            }
        }

        /// <summary>
        /// Same pattern for atqr.txt. Its default is the same "Scan QR Code" text used for
        /// atcancel.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Readatqr()
        {
            try
            {
                if (File.Exists(Application.StartupPath + @"\atqr.txt"))
                {
                    string xatqrs = File.ReadAllText(Application.StartupPath + "\\atqr.txt");

                    atqr = xatqrs.Trim();
                }
                else
                {
                    atqr = "Scan QR Code";
                    File.WriteAllText(Application.StartupPath + @"\atqr.txt", "Scan QR Code");
                }
            }
            catch
            {
                atqr = "Scan QR Code";
            }
        }

        /// <summary>
        /// Same pattern for atsuccess.txt, with the default "Received".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Readatsuccess()
        {
            try
            {
                if (File.Exists(Application.StartupPath + @"\atsuccess.txt"))
                {
                    string xatsuccesss = File.ReadAllText(Application.StartupPath + "\\atsuccess.txt");

                    atsuccess = xatsuccesss.Trim();
                }
                else
                {
                    atsuccess = "Received";
                    File.WriteAllText(Application.StartupPath + @"\atsuccess.txt", "Received");
                }
            }
            catch
            {
                atsuccess = "Received";
            }
        }

        /// <summary>
        /// Same pattern for atpending.txt, with the default "Generating Payment Request".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Readatpending()
        {
            try
            {
                if (File.Exists(Application.StartupPath + @"\atpending.txt"))
                {
                    string xatpendings = File.ReadAllText(Application.StartupPath + "\\atpending.txt");

                    atpending = xatpendings.Trim();
                }
                else
                {
                    atpending = "Generating Payment Request";
                    File.WriteAllText(Application.StartupPath + @"\atpending.txt", "Generating Payment Request");
                }
            }
            catch
            {
                atpending = "Generating Payment Request";
            }
        }

        /// <summary>
        /// Same pattern for atwelcome.txt. The verbatim string's doubled quotes put literal quote
        /// marks around the # in the default text. The double space before "Code" is written to the
        /// file exactly as it stands.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Readatwelcome()
        {
            try
            {
                if (File.Exists(Application.StartupPath + @"\atwelcome.txt"))
                {
                    string xatwelcomes = File.ReadAllText(Application.StartupPath + "\\atwelcome.txt");

                    atwelcome = xatwelcomes.Trim();
                }
                else
                {
                    atwelcome = @"Welcome to the store. Press ""#"" key to generate QR  Code";
                    File.WriteAllText(Application.StartupPath + @"\atwelcome.txt", @"Welcome to the store. Press ""#"" key to generate QR  Code");
                }
            }
            catch
            {
                atwelcome = @"Welcome to the store. Press ""#"" key to generate QR  Code";
            }
        }

        /// <summary>
        /// Reads mp3astext.txt as a boolean. Convert.ToBoolean accepts "True" or "False" in any
        /// letter case with surrounding whitespace, so "false\r\n" works. Anything else, such as
        /// "1" or "yes", throws and is caught, giving false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Readmp3astext()
        {
            try
            {
                if (File.Exists(Application.StartupPath + @"\mp3astext.txt"))
                {
                    string xmp3astext = File.ReadAllText(Application.StartupPath + "\\mp3astext.txt");
                    mp3astext = Convert.ToBoolean(xmp3astext);
                }
                else
                {
                    mp3astext = false;
                    File.WriteAllText(Application.StartupPath + @"\mp3astext.txt", "False");
                }

            }
            catch
            {
                mp3astext = false;
            }
        }

        /// <summary>
        /// Reads voicelang.txt untrimmed into voicelang, then parses a trimmed copy into genderMp3
        /// on every path, including after a failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Readvoicelang()
        {
            try
            {
                if (File.Exists(Application.StartupPath + @"\voicelang.txt"))
                {
                    string xvoicelang = File.ReadAllText(Application.StartupPath + "\\voicelang.txt");
                    voicelang = xvoicelang;
                }
                else
                {
                    voicelang = "Male";
                    File.WriteAllText(Application.StartupPath + @"\voicelang.txt", "Male");
                }
            }
            catch
            {
                voicelang = "Male";
            }
            // Parsing ignores case, so "male" gives VoiceGender.Male. A name VoiceGender lacks,
            // such as "Male1" from voicelanglist.txt, fails, and TryParse then leaves genderMp3 at
            // its default member, NotSet. A numeric string parses to that number's enum value.
            Enum.TryParse(voicelang.Trim(), true, out genderMp3);
        }

        /// <summary>
        /// Only creates voicelanglist.txt with four entries when it is missing; it never reads the
        /// file. Write errors are swallowed, and no field changes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadvoicelangList()
        {
            try
            {
                if (!File.Exists(Application.StartupPath + @"\voicelanglist.txt"))
                {
                    string[] lines = { "Male"
                    ,"Male1"
                    ,"Male2"
                    ,"Male3"};
                    File.WriteAllLines(Application.StartupPath + @"\voicelanglist.txt", lines);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads mp3size.txt as an integer. Convert.ToInt32 tolerates surrounding whitespace, so
        /// "150\r\n" gives 150. Non-numeric or out-of-range text throws and falls back to 120. Any
        /// integer, including zero or a negative number, is accepted as is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Readmp3size()
        {
            try
            {
                if (File.Exists(Application.StartupPath + @"\mp3size.txt"))
                {
                    string xmp3size = File.ReadAllText(Application.StartupPath + "\\mp3size.txt");
                    mp3size = Convert.ToInt32(xmp3size);
                }
                else
                {
                    mp3size = 120;
                    File.WriteAllText(Application.StartupPath + @"\mp3size.txt", "120");
                }

            }
            catch
            {
                mp3size = 120;
            }
        }

        /// <summary>
        /// Maps text onto NAudio's WaveFormatEncoding and falls back to Pcm when the text names no
        /// member. Case is ignored, so the lower-cased "pcm" produced by ReadMp3Config still
        /// parses. A numeric string is accepted even when no member has that value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetWaveFormatEncoding(string value)
        {
            try
            {
                WaveFormatEncoding parsedValue;
                if (Enum.TryParse(value, true, out parsedValue))
                {
                    waveFormatEncodingValue = parsedValue;
                }
                else
                {
                    waveFormatEncodingValue = WaveFormatEncoding.Pcm;
                }
            }
            catch
            {
                waveFormatEncodingValue = WaveFormatEncoding.Pcm;
            }
        }

        /// <summary>
        /// Maps text onto NAudio.Lame.LAMEPreset, ignoring case, so ReadMp3Config's lower-cased
        /// value can match a member name. Text that matches no member sets V0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLAMEPreset(string value)
        {
            try
            {
                NAudio.Lame.LAMEPreset parsedValue;
                if (Enum.TryParse(value, true, out parsedValue))
                {
                    lAMEPresetValue = parsedValue;
                }
                else
                {
                    lAMEPresetValue = NAudio.Lame.LAMEPreset.V0;
                }
            }
            catch
            {
                lAMEPresetValue = NAudio.Lame.LAMEPreset.V0;
            }
        }

        /// <summary>
        /// Reads mp3config.txt line by line by position: index 0 is samples per second through
        /// index 10 for the LAME preset. Each line is lower-cased and trimmed, and its label prefix
        /// is removed before parsing. Every line has its own try, so a missing or malformed line
        /// only resets that one setting. For example, a file with just three lines keeps those
        /// three values and takes the defaults for indexes 3 to 10.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadMp3Config()
        {
            try
            {
                if (File.Exists(Application.StartupPath + @"\mp3config.txt"))
                {
                    string[] lines = System.IO.File.ReadAllLines(Application.StartupPath + @"\mp3config.txt");

                    try
                    {
                        // Example: "# Samples Per Second 22050" becomes "# samples per second
                        // 22050", the prefix is removed, and 22050 remains. A line whose label
                        // differs, such as "rate 22050", keeps its text, Convert throws, and the
                        // value becomes 16000.
                        samplesPerSecond = Convert.ToInt32(lines[0].ToLower().Trim().Replace("# samples per second ", "").Trim());
                    }
                    catch
                    {
                        samplesPerSecond = 16000;
                    }

                    try
                    {
                        bitsPerSample = lines[1].ToLower().Trim().Replace("# bits per sample ", "").Trim();
                    }
                    catch
                    {
                        bitsPerSample = "Sixteen";
                    }

                    // bitsPerSample is lower-case here, so only "eight" selects Eight. Any other
                    // text, including a typo, selects Sixteen.
                    if (bitsPerSample.ToLower().Trim() == "Eight".ToLower().Trim())
                    {
                        audioBitsPerSample = System.Speech.AudioFormat.AudioBitsPerSample.Eight;
                    }
                    else
                    {
                        audioBitsPerSample = System.Speech.AudioFormat.AudioBitsPerSample.Sixteen;
                    }

                    try
                    {
                        channel = lines[2].ToLower().Trim().Replace("# channel ", "").Trim();
                    }
                    catch
                    {
                        channel = "Mono";
                    }

                    // As with bits per sample, only "stereo" selects Stereo; everything else
                    // selects Mono.
                    if (channel.ToLower().Trim() == "Stereo".ToLower().Trim())
                    {
                        audioChannel = AudioChannel.Stereo;
                    }
                    else
                    {
                        audioChannel = AudioChannel.Mono;
                    }

                    try
                    {
                        waveFormatEncoding = lines[3].ToLower().Trim().Replace("# waveformat encoding ", "").Trim();
                    }
                    catch
                    {
                        waveFormatEncoding = "Pcm";
                    }

                    // Must run after waveFormatEncoding is set, including the fallback, because it
                    // parses that string into waveFormatEncodingValue.
                    SetWaveFormatEncoding(waveFormatEncoding);

                    try
                    {
                        // The integers below are taken as written, with no range check or
                        // consistency check against one another. For example, channels 2 with
                        // blockAlign 2 is accepted as it stands.
                        sampleRate = Convert.ToInt32(lines[4].ToLower().Trim().Replace("# samplerate ", "").Trim());
                    }
                    catch
                    {
                        sampleRate = 16000;
                    }

                    try
                    {
                        channels = Convert.ToInt32(lines[5].ToLower().Trim().Replace("# channels ", "").Trim());
                    }
                    catch
                    {
                        channels = 1;
                    }

                    try
                    {
                        averageBytesPerSecond = Convert.ToInt32(lines[6].ToLower().Trim().Replace("# averagebytespersecond ", "").Trim());

                    }
                    catch
                    {
                        averageBytesPerSecond = 32000;
                    }

                    try
                    {
                        blockAlign = Convert.ToInt32(lines[7].ToLower().Trim().Replace("# blockalign ", "").Trim());
                    }
                    catch
                    {
                        blockAlign = 2;
                    }

                    try
                    {
                        bitsPerSampleResampler = Convert.ToInt32(lines[8].ToLower().Trim().Replace("# bitspersample ", "").Trim());
                    }
                    catch
                    {
                        bitsPerSampleResampler = 16;
                    }

                    try
                    {
                        ResamplerQuality = Convert.ToInt32(lines[9].ToLower().Trim().Replace("# resamplerquality ", "").Trim());
                    }
                    catch
                    {
                        ResamplerQuality = 60;
                    }

                    try
                    {
                        LAMEPreset = lines[10].ToLower().Trim().Replace("# lamepreset ", "").Trim();
                    }
                    catch
                    {
                        LAMEPreset = "standard";
                    }

                    // Same ordering need as for the wave format: the preset string must be settled
                    // before it is parsed.
                    SetLAMEPreset(LAMEPreset);
                }
                else
                {
                    // The file is created with the defaults and then read back like an edited one.
                    string[] lines = { "# samples per second 16000"
                    ,"# bits per sample Sixteen"
                    ,"# channel Mono"
                    ,"# waveformat encoding Pcm"
                    ,"# samplerate 16000"
                    ,"# channels 1"
                    ,"# averagebytespersecond 32000"
                    ,"# blockalign 2"
                    ,"# bitspersample 16"
                    ,"# resamplerquality 60"
                    ,"# lamepreset standard"};
                    // If writing fails, control jumps to the outer catch and the recursive read
                    // below never runs. When the write succeeds, the second call finds the file
                    // and takes the parsing branch, so the recursion goes only one level deep.
                    System.IO.File.WriteAllLines(Application.StartupPath + @"\mp3config.txt", lines);
                    ReadMp3Config();
                }
            }
            catch
            {
                // Only reached when reading, writing or recursing throws outside the per-line
                // tries. It resets the string and integer settings to the defaults but leaves
                // audioBitsPerSample, audioChannel, waveFormatEncodingValue and lAMEPresetValue as
                // they were before the call.
                samplesPerSecond = 16000;
                bitsPerSample = "Sixteen";
                channel = "Mono";
                waveFormatEncoding = "Pcm";
                sampleRate = 16000;
                channels = 1;
                averageBytesPerSecond = 32000;
                blockAlign = 2;
                bitsPerSampleResampler = 16;
                ResamplerQuality = 60;
                LAMEPreset = "standard";

            }
        }
        
        /// <summary>
        /// Same boolean parsing and fallback to false as Readmp3astext, for texttomp3.txt.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Readtexttomp3()
        {
            try
            {
                if (File.Exists(Application.StartupPath + @"\texttomp3.txt"))
                {
                    string xtexttomp3 = File.ReadAllText(Application.StartupPath + "\\texttomp3.txt");
                    texttomp3 = Convert.ToBoolean(xtexttomp3);
                }
                else
                {
                    texttomp3 = false;
                    File.WriteAllText(Application.StartupPath + @"\texttomp3.txt", "False");
                }

            }
            catch
            {
                texttomp3 = false;
            }
        }

        /// <summary>
        /// Queries WMI's Win32_DiskDrive and keeps the serial of whichever drive the searcher
        /// returns first, then stops. A null SerialNumber makes ToString throw. That is caught,
        /// leaving "", which becomes "Unknown", as does a whitespace-only serial. Padding around a
        /// non-blank serial is returned untouched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetHardDiskSerialNumber()
        {
            string serialNumber = "";

            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_DiskDrive");
                foreach (ManagementObject drive in searcher.Get())
                {
                    serialNumber = drive["SerialNumber"].ToString();
                    break;
                }
            }
            catch (Exception)
            {

            }
            if (string.IsNullOrWhiteSpace(serialNumber))
            {
                serialNumber = "Unknown";
            }
            return serialNumber;
        }

        /// <summary>
        /// Picks the adapter with the highest reported Speed among those whose physical address
        /// prints as at least 12 characters. PhysicalAddress.ToString writes two hex digits per
        /// byte with no separators, so a 6-byte address gives 12. Adapters with an empty address,
        /// such as loopback, are skipped. Adapter status is not checked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetMacAddress()
        {
            string address = string.Empty;
            try
            {
                // Starting at -1 lets an adapter that reports a Speed of 0 still be chosen.
                long maxSpeed = -1;

                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    string physicalAddress = adapter.GetPhysicalAddress().ToString();

                    // The comparison is strict, so on equal speeds the first adapter enumerated
                    // wins. For example, with a 300,000,000 Wi-Fi adapter and a 1,000,000,000
                    // Ethernet adapter, Ethernet is chosen whichever comes first.
                    if (adapter.Speed > maxSpeed &&
                        !string.IsNullOrEmpty(physicalAddress) &&
                        physicalAddress.Length >= 12)
                    {
                        maxSpeed = adapter.Speed;
                        address = physicalAddress;
                    }
                }
            }
            catch (Exception)
            {

            }
            // Covers both no qualifying adapter and an exception during enumeration, so callers
            // always get a non-empty string.
            if (string.IsNullOrWhiteSpace(address))
            {
                address = "Unknown";
            }
            return address;
        }



    }
}
