/*
 * Pushes the idle welcome image, and optionally a welcome sound, to whichever customer display
 * Global.f.displayType names, and mirrors that image in a picture box on one of the application's
 * forms. The single method runs entirely inside a lock on Global.f.lockscreen. It clears
 * Global.f.checkqrload on entry, sets it back on exit, and first waits for Global.f.checkadflag1
 * to drop. It then branches on the display type into serial handshakes through SendByte and
 * Global.f.readserialdata, HTTP calls with RestSharp, an MQTT publish, or an external console
 * tool. For some display types it finally re-arms the advertisement cycle through
 * Global.f.checkadflag and Global.f.waitad.
 */
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Protocol;
using QrDisplayFree.Forms;
using RestSharp;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace QrDisplay.Class
{
	public partial class DisPlayQR
	{
		/// <summary>
		/// Declared async but contains no await, so the whole body runs synchronously on the
		/// caller's thread before the returned task completes, including every Thread.Sleep and
		/// blocking network call. An await could not appear inside the lock anyway. from picks the
		/// form whose pictureBox1 shows the preview: "21", "21cash", one further named form, or the
		/// main form for the default "qr" and any other value. showMsg decides whether errors and
		/// missing settings pop up a MessageBox, and is passed on to Open and checkPort.
		/// </summary>
		public async Task DisPlayAdvertisementImage(string from = "qr", bool showMsg = true)
		{
			// Every step below happens while this lock is held. A second call, or any other code
			// locking the same object, waits until the whole display update finishes. With a
			// serial display that can include several polling waits of about 5 seconds each, plus
			// network timeouts of 10 to 30 seconds.
			lock (Global.f.lockscreen)
			{
				// Cleared for the duration of the update and set back to true at the very end.
				// That reset sits after the main try, whose catches take every exception, so
				// readers of checkqrload see false only while an update is in progress.
				Global.f.checkqrload = false;
				try
				{
					// The welcome voice is started before any display work. Any failure from it is
					// swallowed, so a speech problem never stops the image from being sent.
					if (Transaction.allowVoiceWelcome)
					{
						new VoiceService().speechAsyncWelcome();
					}
				}
				catch (ObjectDisposedException)
				{
				}
				catch
				{
				}
				try
				{
					// Clears checkadflag, then waits while checkadflag1 is still set, polling
					// every 50 ms. Traced: num reaches 200 after 200 sleeps, about 10 seconds. On
					// the next pass it becomes 201, the inner test fails, checkadflag1 is forced
					// to false and the loop ends. The wait is therefore bounded even if the flag
					// stays set.
					int num = 0;
					Global.f.checkadflag = false;
					while (Global.f.checkadflag1 && num <= 200)
					{
						num++;
						if (num <= 200)
						{
							Thread.Sleep(50);
							continue;
						}
						Global.f.checkadflag1 = false;
						break;
					}
				}
				catch (ObjectDisposedException)
				{
				}
				catch (ThreadAbortException)
				{
				}
				catch
				{
				}
				try
				{
					// An empty or blank display type means no display has been chosen. Language()
					// runs, the text in this.to is shown, and the SetDisplay dialog opens modally,
					// blocking here while the lock is held until the user closes it. No image is
					// sent on this path. A null displayType throws at Trim and ends in the outer
					// catch.
					if (Global.f.displayType.Trim().ToLower() == "")
					{
						this.Language();
						MessageBox.Show(this.to);
						SetDisplay setDisplay = new SetDisplay();
						setDisplay.ShowDialog();
						Global.f.checkqrload = true;
					}
					else if (Global.f.displayType.Trim().ToLower() != "wifi tft lcd 7-inch" && Global.f.displayType.Trim().ToLower() != "wifi tft lcd 7-inch portrait" && Global.f.displayType.Trim().ToLower() != "tft lcd 7-inch")
					{
						// This branch covers every type except the three 7-inch types, which have
						// their own branches below. label35 is blanked first; on the JPEG paths it
						// is later set to the byte count actually sent.
						try
						{
							Global.mainform.label35.Invoke(new Action(() => Global.mainform.label35.Text = ""));
						}
						catch
						{
						}
						// The caller's from value, trimmed and lower-cased, picks which form's
						// pictureBox1 is cleared, so "21CASH " still matches "21cash". The same
						// four-way choice is repeated wherever the new image is shown. Each Invoke
						// is wrapped so that a missing or disposed form only skips the preview.
						if (from.ToString().Trim().ToLower() == "21")
						{
							try
							{
								Global.busy21.pictureBox1.Invoke(new Action(() => Global.busy21.pictureBox1.Image = null));
							}
							catch
							{
							}
						}
						else if (from.ToString().Trim().ToLower() == "21cash")
						{
							try
							{
								Global.busy21Cash.pictureBox1.Invoke(new Action(() => Global.busy21Cash.pictureBox1.Image = null));
							}
							catch
							{
							}
						}
						else if (from.ToString().Trim().ToLower() == "petpooja")
						{
							try
							{
								Global.petPooja.pictureBox1.Invoke(new Action(() => Global.petPooja.pictureBox1.Image = null));
							}
							catch
							{
							}
						}
						else
						{
							try
							{
								Global.mainform.pictureBox1.Invoke(new Action(() => Global.mainform.pictureBox1.Image = null));
							}
							catch
							{
							}
						}
						// Every type reaching here except "oled display" gets nqr.jpg from the
						// resource folder scaled to 320x480. "oled display" takes the else branch
						// further down, with 240x320 and RGB565 output.
						if (Global.f.displayType.Trim().ToLower() != "oled display")
						{
							Image original = Image.FromFile(Path.GetFullPath(Transaction.resource_folder + "\\nqr.jpg"));
							// Two separately allocated bitmaps of the same size come from the one
							// source image. resized goes to the picture box and to preImage.
							// bitmap is the copy most device paths below encode; the LED matrix
							// path also encodes resized once, at default quality, to measure it.
							Bitmap resized = new Bitmap(original, new Size(320, 480));
							Bitmap bitmap = new Bitmap(original, new Size(320, 480));
							try
							{
								if (from.ToString().Trim().ToLower() == "21")
								{
									Global.busy21.pictureBox1.Invoke(new Action(() => Global.busy21.pictureBox1.Image = resized));
								}
								else if (from.ToString().Trim().ToLower() == "21cash")
								{
									Global.busy21Cash.pictureBox1.Invoke(new Action(() => Global.busy21Cash.pictureBox1.Image = resized));
								}
								else if (from.ToString().Trim().ToLower() == "petpooja")
								{
									Global.petPooja.pictureBox1.Invoke(new Action(() => Global.petPooja.pictureBox1.Image = resized));
								}
								else
								{
									Global.mainform.pictureBox1.Invoke(new Action(() => Global.mainform.pictureBox1.Image = resized));
								}
								try
								{
									// preImage is a static field, so the welcome image just shown
									// stays reachable from the rest of DisPlayQR after this call
									// returns.
									DisPlayQR.preImage = resized;
								}
								catch
								{
								}
							}
							catch
							{
							}
							// "280x128 lcd" gets only the on-screen preview: none of the device
							// branches below run for it. It is still listed in the advertisement
							// re-arm check at the end.
							if (!(Global.f.displayType.Trim().ToLower() == "280x128 lcd"))
							{
								if (Global.f.displayType.Trim().ToLower() == "wifi led matrix")
								{
									// Wifi LED matrix: the shown image is JPEG-encoded at default
									// quality to measure it. When imagesize is above zero it is a
									// limit in KB, and an oversized result is re-encoded from
									// bitmap at quality 100, 95, 90 and so on, stopping at the
									// first that fits. Example: imagesize 40 gives a 40960-byte
									// limit, so a 52,000-byte first encode is retried until some
									// quality yields at most 40960 bytes. If even quality 5 is too
									// big, that quality-5 result is sent anyway. An imagesize of
									// zero or less skips the limit.
									byte[] compressedImageBytes = null;
									byte[] array;
									using (MemoryStream memoryStream = new MemoryStream())
									{
										resized.Save(memoryStream, ImageFormat.Jpeg);
										array = memoryStream.ToArray();
									}
									if (Global.f.imagesize > 0)
									{
										int num2 = Global.f.imagesize * 1024;
										int num3 = 100;
										if (array.Length > num2)
										{
											do
											{
												using (MemoryStream memoryStream2 = new MemoryStream())
												{
													// The JPEG codec is found by matching its format
													// GUID. It is given a single Quality parameter
													// holding the current step value.
													ImageCodecInfo imageCodecInfo = ImageCodecInfo.GetImageDecoders().FirstOrDefault((ImageCodecInfo codec) => codec.FormatID == ImageFormat.Jpeg.Guid);
													EncoderParameters encoderParameters = new EncoderParameters(1);
													encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)num3);
													bitmap.Save(memoryStream2, imageCodecInfo, encoderParameters);
													compressedImageBytes = memoryStream2.ToArray();
												}
												num3 -= 5;
												if (compressedImageBytes.Length <= num2)
												{
													break;
												}
											}
											while (num3 > 0);
										}
										else
										{
											compressedImageBytes = array;
										}
									}
									else
									{
										compressedImageBytes = array;
									}
									try
									{
										// Shows the final upload size in bytes on the main form,
										// measured after any quality reduction.
										Global.mainform.label35.Invoke(new Action(() => Global.mainform.label35.Text = compressedImageBytes.Length.ToString()));
									}
									catch
									{
									}
									// The image is posted as multipart form data to wifijpgApi
									// plus "postNQR", in the field "fileformfield". Its tick-count
									// file name differs on each upload. The 10-second timeout
									// bounds the wait, and the response is not examined.
									RestClient restClient = new RestClient(Global.f.wifijpgApi + "postNQR");
									restClient.Timeout = 10000;
									RestRequest restRequest = new RestRequest(Method.POST);
									restRequest.AlwaysMultipartFormData = true;
									restRequest.AddFile("fileformfield", compressedImageBytes, DateTime.Now.Ticks.ToString() + ".jpg", "multipart/form-data");
									restClient.Execute(restRequest);
									try
									{
										// Two flags choose the audio for Wi-Fi devices. With
										// neither texttomp3 nor mp3astext, the device plays its
										// own stored clip via playwav. With mp3astext, the device
										// is asked to voice welcomeVoice via playwavtext in
										// voicelang. Otherwise texttomp3 is on, and the sound is
										// generated here and uploaded. Any failure in this block
										// is swallowed, after the image has already been posted.
										if (Global.f.playaudio)
										{
											if (!Global.f.texttomp3 && !Global.f.mp3astext)
											{
												RestClient restClient2 = new RestClient(Global.f.wifijpgApi + "playwav?filename=QR");
												restClient2.Timeout = 10000;
												RestRequest restRequest2 = new RestRequest(Method.GET);
												restClient2.Execute(restRequest2);
											}
											else if (Global.f.mp3astext)
											{
												if (!string.IsNullOrWhiteSpace(Global.f.welcomeVoice))
												{
													// Only ASCII letters and digits survive in the file
													// name, so a welcomeVoice of "Welcome, Sir!" becomes
													// "WelcomeSir". This also keeps spaces and symbols
													// out of the query string.
													string filename = Regex.Replace(Global.f.welcomeVoice, "[^a-zA-Z0-9]", "", RegexOptions.IgnoreCase);
													RestClient restClient3 = new RestClient(string.Concat(new string[]
													{
														Global.f.wifijpgApi,
														"playwavtext?filename=",
														filename,
														"&lang=",
														Global.f.voicelang
													}));
													restClient3.Timeout = 10000;
													RestRequest restRequest3 = new RestRequest(Method.GET);
													restClient3.Execute(restRequest3);
												}
											}
											else if (!string.IsNullOrWhiteSpace(Global.f.welcomeVoice))
											{
												string filename2 = Regex.Replace(Global.f.welcomeVoice, "[^a-zA-Z0-9]", "", RegexOptions.IgnoreCase);
												// TextToMp3 turns the sanitised welcome text into
												// audio bytes. EnsureSizeLimit is applied with a
												// limit of mp3size times 1024 bytes, so mp3size 8
												// gives 8192. The result is posted as a .wav file in
												// the field "postNQRWav". Nothing is sent if the
												// conversion returns null or an empty array.
												byte[] array2 = new TextToMp3().ConvertTextToMp3("", "", filename2, Global.f.savewav, Global.f.savemp3);
												if (array2 != null && array2.Length != 0)
												{
													array2 = DisPlayQR.EnsureSizeLimit(array2, Global.f.mp3size * 1024);
													RestClient restClient4 = new RestClient(Global.f.wifijpgApi + "postNQRWav");
													restClient4.Timeout = 10000;
													RestRequest restRequest4 = new RestRequest(Method.POST);
													restRequest4.AlwaysMultipartFormData = true;
													restRequest4.AddFile("postNQRWav", array2, DateTime.Now.Ticks.ToString() + ".wav", "postNQRWav");
													restClient4.Execute(restRequest4);
												}
											}
										}
									}
									catch
									{
									}
								}
								else if (Global.f.displayType.Trim().ToLower() == "smd 7 segment display")
								{
									// SMD 7-segment display: bitmap is JPEG-encoded and the serial
									// port is opened through Open. The same quality-stepping loop
									// as the LED matrix path then keeps the size within imagesize
									// KB. Here the first, unlimited encode is also taken from
									// bitmap.
									byte[] compressedImageBytes = null;
									byte[] array3;
									using (MemoryStream memoryStream3 = new MemoryStream())
									{
										bitmap.Save(memoryStream3, ImageFormat.Jpeg);
										array3 = memoryStream3.ToArray();
									}
									this.Open(showMsg);
									if (Global.f.imagesize > 0)
									{
										int num4 = Global.f.imagesize * 1024;
										int num5 = 100;
										if (array3.Length > num4)
										{
											do
											{
												using (MemoryStream memoryStream4 = new MemoryStream())
												{
													ImageCodecInfo imageCodecInfo2 = ImageCodecInfo.GetImageDecoders().FirstOrDefault((ImageCodecInfo codec) => codec.FormatID == ImageFormat.Jpeg.Guid);
													EncoderParameters encoderParameters2 = new EncoderParameters(1);
													encoderParameters2.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)num5);
													bitmap.Save(memoryStream4, imageCodecInfo2, encoderParameters2);
													compressedImageBytes = memoryStream4.ToArray();
												}
												num5 -= 5;
												if (compressedImageBytes.Length <= num4)
												{
													break;
												}
											}
											while (num5 > 0);
										}
										else
										{
											compressedImageBytes = array3;
										}
									}
									else
									{
										compressedImageBytes = array3;
									}
									try
									{
										Global.mainform.label35.Invoke(new Action(() => Global.mainform.label35.Text = compressedImageBytes.Length.ToString()));
									}
									catch
									{
									}
									// The transfer is a handshake over the shared readserialdata
									// string. It is emptied first, so a reply left from an earlier
									// exchange cannot be taken as this one's answer. Then "imgsize
									// <ticks>#<length>" plus seriallineend announces the size; for
									// an 18432-byte image the part after # is "18432".
									Global.f.readserialdata = "";
									string text = string.Concat(new string[]
									{
										"imgsize ",
										DateTime.Now.Ticks.ToString(),
										"#",
										compressedImageBytes.Length.ToString(),
										Global.seriallineend
									});
									if (Global.f.serialType != 1)
									{
										SendByte.WriteWithoutNewLine(text);
									}
									else
									{
										SendByte.WriteWithoutNewLine(text);
									}
									// Polls readserialdata every 10 ms for up to 500 tries, about
									// 5 seconds. Nothing in this method fills the field, so the
									// wait depends on the serial receive side updating it while
									// this thread sleeps. A reply containing "start", which
									// includes "ok start", ends the wait and is recorded as "ok
									// start"; otherwise the last non-blank reply is kept.
									bool flag = true;
									int num6 = 0;
									string text2 = "";
									while (flag)
									{
										if (num6 >= 500)
										{
											break;
										}
										try
										{
											string readserialdata = Global.f.readserialdata;
											if (!string.IsNullOrWhiteSpace(readserialdata))
											{
												text2 = readserialdata;
												if (readserialdata.ToLower().ToString().Trim()
													.Contains("start") || readserialdata.ToLower().ToString().Trim()
													.Contains("ok start"))
												{
													text2 = "ok start";
													break;
												}
											}
										}
										catch (ObjectDisposedException)
										{
										}
										catch
										{
										}
										Thread.Sleep(10);
										num6++;
									}
									// Only a start reply lets the image go out. After a timeout or
									// any other reply nothing more is sent, and no error is
									// raised. sendCheckjpeg stays true through the chunked
									// transfer and audio, and is cleared afterwards whatever
									// happens inside, since each inner failure is caught.
									if (text2.ToLower().ToString().Trim() == "start" || text2.ToLower().ToString().Trim() == "ok start")
									{
										Global.f.sendCheckjpeg = true;
										try
										{
											Global.f.readserialdata = "";
											// SendByte.WriteWithChunk writes the JPEG in chunks.
											// The code then waits up to about 5 seconds for a
											// reply containing "//jpegbuffend//" or "ok
											// jpegbuffend". Reaching the limit is not treated as
											// failure: the audio step runs either way.
											SendByte.WriteWithChunk(compressedImageBytes);
											try
											{
												bool flag2 = true;
												int num7 = 0;
												while (flag2)
												{
													if (num7 >= 500)
													{
														break;
													}
													try
													{
														string readserialdata2 = Global.f.readserialdata;
														if (!string.IsNullOrWhiteSpace(readserialdata2))
														{
															if (readserialdata2.ToLower().ToString().Trim()
																.Contains("//jpegbuffend//") || readserialdata2.ToLower().ToString().Trim()
																.Contains("ok jpegbuffend"))
															{
																break;
															}
														}
													}
													catch (ObjectDisposedException)
													{
													}
													catch
													{
													}
													Thread.Sleep(10);
													num7++;
												}
											}
											catch
											{
											}
											try
											{
												// Without texttomp3, the device is told to play its
												// own audio with "playaudio " plus qrscantime. With
												// texttomp3 and a welcomeVoice, audio is generated
												// here and sent only when mp3size is above zero. It
												// follows the image pattern: clear readserialdata,
												// announce "mp3size <ticks>#<length>", wait about 5
												// seconds for start, send chunks, then wait about 5
												// seconds for "//audio done//".
												if (Global.f.playaudio)
												{
													if (!Global.f.texttomp3)
													{
														SendByte.WriteWithoutNewLine("playaudio " + Global.f.qrscantime);
													}
													else if (!string.IsNullOrWhiteSpace(Global.f.welcomeVoice))
													{
														string filename3 = Regex.Replace(Global.f.welcomeVoice, "[^a-zA-Z0-9]", "", RegexOptions.IgnoreCase);
														byte[] array4 = new TextToMp3().ConvertTextToMp3("", "", filename3, Global.f.savewav, Global.f.savemp3);
														if (array4 != null && Global.f.mp3size > 0)
														{
															array4 = DisPlayQR.EnsureSizeLimit(array4, Global.f.mp3size * 1024);
															Global.f.readserialdata = "";
															string text3 = string.Concat(new string[]
															{
																"mp3size ",
																DateTime.Now.Ticks.ToString(),
																"#",
																array4.Length.ToString(),
																Global.seriallineend
															});
															if (Global.f.serialType != 1)
															{
																SendByte.WriteWithoutNewLine(text3);
															}
															else
															{
																SendByte.WriteWithoutNewLine(text3);
															}
															bool flag3 = true;
															int num8 = 0;
															string text4 = "";
															while (flag3)
															{
																if (num8 >= 500)
																{
																	break;
																}
																try
																{
																	string readserialdata3 = Global.f.readserialdata;
																	if (!string.IsNullOrWhiteSpace(readserialdata3))
																	{
																		text4 = readserialdata3;
																		if (readserialdata3.ToLower().ToString().Trim()
																			.Contains("start") || readserialdata3.ToLower().ToString().Trim()
																			.Contains("ok start"))
																		{
																			text4 = "ok start";
																			break;
																		}
																	}
																}
																catch (ObjectDisposedException)
																{
																}
																catch
																{
																}
																Thread.Sleep(10);
																num8++;
															}
															if (text4.ToLower().ToString().Trim() == "start" || text4.ToLower().ToString().Trim() == "ok start")
															{
																Global.f.readserialdata = "";
																SendByte.WriteWithChunk(array4);
																bool flag4 = true;
																int num9 = 0;
																while (flag4)
																{
																	if (num9 >= 500)
																	{
																		break;
																	}
																	try
																	{
																		string readserialdata4 = Global.f.readserialdata;
																		if (!string.IsNullOrWhiteSpace(readserialdata4))
																		{
																			if (readserialdata4.ToLower().ToString().Trim()
																				.Contains("//audio done//") || readserialdata4.ToLower().ToString().Trim()
																				.Contains("ok //audio done//"))
																			{
																				break;
																			}
																		}
																	}
																	catch (ObjectDisposedException)
																	{
																	}
																	catch
																	{
																	}
																	Thread.Sleep(10);
																	num9++;
																}
															}
														}
													}
												}
											}
											catch
											{
											}
										}
										catch
										{
										}
										Global.f.sendCheckjpeg = false;
									}
								}
								else if (Global.f.displayType.Trim().ToLower() == "digit 7 line display" || Global.f.displayType.Trim().ToLower() == "7 line display")
								{
									// 7-line displays: no image is sent; the welcome text goes to
									// androidApi as a GET query. A blank androidApi only shows a
									// message, and only when showMsg is true.
									try
									{
										string androidApi = Global.f.androidApi;
										if (androidApi.ToString().Trim().ToLower() != "")
										{
											if (androidApi.ToString().ToLower().Contains("https"))
											{
												// For an https address, TLS 1.0, 1.1 and 1.2 are
												// enabled on ServicePointManager. This is a
												// process-wide setting that stays in force for every
												// later connection the application makes.
												ServicePointManager.SecurityProtocol = (SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12);
											}
											// The query is built by substituting the trimmed
											// welcomeText into a template. If welcomeText is null,
											// Trim throws and the catch removes the placeholder,
											// so the request goes out with an empty "userdata=".
											string text6 = "devicecode=2000&userdata=welcome message";
											text6 = Regex.Replace(text6, "pos_data=", "", RegexOptions.IgnoreCase);
											try
											{
												text6 = Regex.Replace(text6, "welcome message", Global.f.welcomeText.Trim(), RegexOptions.IgnoreCase);
											}
											catch
											{
												text6 = Regex.Replace(text6, "welcome message", "", RegexOptions.IgnoreCase);
											}
											// androidApi and the query are joined with no
											// separator, so any "?" must already end the
											// configured address. The request may take up to 30
											// seconds.
											RestClient restClient5 = new RestClient(androidApi + text6);
											restClient5.Timeout = 30000;
											RestRequest restRequest5 = new RestRequest(Method.GET);
											IRestResponse restResponse = restClient5.Execute(restRequest5);
											// The response body is written through Writer with a
											// timestamp, together with the response's ErrorMessage
											// and ErrorException, which carry any transport
											// failure. Nothing is shown to the user on this path.
											string text7 = restResponse.Content;
											try
											{
												text7 = string.Concat(new object[]
												{
													text7,
													Environment.NewLine,
													restResponse.ErrorMessage,
													Environment.NewLine,
													restResponse.ErrorException
												});
											}
											catch
											{
											}
											try
											{
												Writer.Write(Environment.NewLine + DateTime.Now.ToString() + Environment.NewLine + text7);
											}
											catch
											{
											}
										}
										else if (showMsg)
										{
											MessageBox.Show("You do not have welcome message configured !");
										}
									}
									catch (Exception ex)
									{
										if (showMsg)
										{
											MessageBox.Show(ex.Message);
										}
										try
										{
											Writer.Log(string.Concat(new object[]
											{
												Environment.NewLine,
												DateTime.Now,
												Environment.NewLine,
												"Update to device fails",
												ex.Message.ToString(),
												Environment.NewLine,
												ex.GetType(),
												Environment.NewLine,
												ex.StackTrace.ToString()
											}));
										}
										catch
										{
										}
									}
								}
								else if (Global.f.displayType.Trim().ToLower() == "realtime fx16m oled display" || Global.f.displayType.Trim().ToLower() == "16m oled display")
								{
									// 16M OLED: the welcome text is published over MQTT rather
									// than drawn. The options use a fresh GUID client id,
									// mqttdomain with mqttport converted to int, a clean session
									// and the stored credentials. A non-numeric port throws here,
									// outside the inner try, and ends in the outer catch.
									MqttClientOptions options = new MqttClientOptionsBuilder().WithClientId(Guid.NewGuid().ToString()).WithTcpServer(Global.f.mqttdomain, new int?(Convert.ToInt32(Global.f.mqttport))).WithCleanSession().WithCredentials(Global.f.mqttusername, Global.f.mqttpassword).Build();
									try
									{
										// Global.f.client1 is reused while it is connected. If it
										// is null or disconnected, a new factory and client
										// replace it and connect, blocking on the task. Connection
										// failures are swallowed here, so a failed connect
										// surfaces only when the publish below throws, and the
										// outer catch reports it.
										if (Global.f.client1 != null)
										{
											if (!Global.f.client1.IsConnected)
											{
												Global.f.mqttFactory1 = new MqttFactory();
												Global.f.client1 = Global.f.mqttFactory1.CreateMqttClient();
												Global.f.client1.ConnectAsync(options, CancellationToken.None).GetAwaiter().GetResult();
											}
										}
										else
										{
											Global.f.mqttFactory1 = new MqttFactory();
											Global.f.client1 = Global.f.mqttFactory1.CreateMqttClient();
											Global.f.client1.ConnectAsync(options, CancellationToken.None).GetAwaiter().GetResult();
										}
									}
									catch
									{
									}
									// The payload is the JSON text
									// {"TransactionID":"<welcomeText>"}, built by plain
									// concatenation. It is published to mqtttopic with
									// at-least-once delivery, so the broker may deliver it more
									// than once.
									string text8 = string.Concat(new string[]
									{
										"{\"TransactionID\":\"",
										Global.f.welcomeText,
										"\"}"
									});
									MqttApplicationMessage message = new MqttApplicationMessageBuilder().WithTopic(Global.f.mqtttopic).WithPayload(text8).WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce).Build();
									Global.f.client1.PublishAsync(message, default(CancellationToken)).GetAwaiter().GetResult();
								}
								else if (Global.f.displayType.Trim().ToLower() == "2x16 lcd".ToLower())
								{
									// 2x16 LCD: once checkPort passes, the port is opened and the
									// welcome text is sent as a "write 1,;" command. A null
									// welcome text is sent as empty.
									if (this.checkPort(showMsg))
									{
										this.Open(showMsg);
										string text9 = "";
										try
										{
											text9 = Global.f.welcomeText;
										}
										catch
										{
										}
										if (text9 == null)
										{
											text9 = "";
										}
										SendByte.Write("write 1,;" + text9);
									}
								}
								else if (Global.f.displayType.Trim().ToLower() == "2560x140 lcd".ToLower())
								{
									// 2560x140 LCD: bitmap becomes BMP16 bytes, which
									// ImageCompressor compresses. The application's own serial
									// port is closed and disposed first: MySerial or MySerialCore,
									// depending on serialType. That frees the port before
									// ConsoleCall is given its name and baud rate.
									if (this.checkPort(showMsg))
									{
										byte[] array5 = Global.f.ToBmp16(bitmap);
										byte[] bytes = new ImageCompressor().CompressAndSaveImage(array5);
										try
										{
											if (Global.f.serialType != 1)
											{
												if (MySerial.comSerial != null && MySerial.comSerial.IsOpen)
												{
													try
													{
														MySerial.comSerial.Close();
													}
													catch
													{
													}
													try
													{
														MySerial.comSerial.Dispose();
													}
													catch
													{
													}
												}
											}
											else if (MySerialCore.comSerial != null && MySerialCore.comSerial.IsOpen)
											{
												try
												{
													MySerialCore.comSerial.Close();
												}
												catch
												{
												}
												try
												{
													MySerialCore.comSerial.Dispose();
												}
												catch
												{
												}
											}
										}
										catch
										{
										}
										// num13 and num14 default to 2 and 1000 and are passed to
										// ConsoleCall. Only when callconsoletype is
										// "query_screen_query_screen" are they looked up in
										// Global.f.chunk, whose entries read "low-high,x,y". The
										// first entry whose range contains the compressed length
										// wins, with x multiplied by 1000. Example:
										// "0-40000,1.5,2048" and a 30000-byte image give num13 =
										// 1500 and num14 = 2048. An unparsable entry throws, the
										// catch ends the scan, and the defaults stay.
										int num13 = 2;
										int num14 = 1000;
										if (Global.f.callconsoletype == "query_screen_query_screen" && Global.f.chunk != null && Global.f.chunk.Length != 0)
										{
											try
											{
												for (int i = 0; i < Global.f.chunk.Length; i++)
												{
													string[] array6 = Global.f.chunk[i].Split(',');
													if (array6.Length >= 3)
													{
														string[] array7 = array6[0].ToString().Split('-');
														if (array7.Length >= 2 && bytes.Length >= Convert.ToInt32(array7[0]) && bytes.Length <= Convert.ToInt32(array7[1]))
														{
															num13 = Convert.ToInt32(Convert.ToDouble(array6[1].ToString()) * 1000.0);
															num14 = Convert.ToInt32(array6[2].ToString());
															break;
														}
													}
												}
											}
											catch
											{
											}
										}
										// The compressed bytes are written to console\tosend.bmp
										// under the startup folder, replacing any earlier file.
										// That path goes to ConsoleCall.start with the port
										// settings of whichever serial class serialType selects.
										File.WriteAllBytes(Application.StartupPath + "\\console\\tosend.bmp", bytes);
										ConsoleCall consoleCall = new ConsoleCall();
										if (Global.f.serialType != 1)
										{
											consoleCall.start(MySerial.portName, MySerial.baudRate.ToString(), Application.StartupPath + "\\console\\tosend.bmp", Global.f.callconsoletype, num13, num14);
										}
										else
										{
											consoleCall.start(MySerialCore.portName, MySerialCore.baudRate.ToString(), Application.StartupPath + "\\console\\tosend.bmp", Global.f.callconsoletype, num13, num14);
										}
										Thread.Sleep(100);
									}
								}
								else if (Global.f.displayType.Trim().ToLower() == "280x128 oled".ToLower())
								{
									// 280x128 OLED: the BMP16 image is written first. When
									// atwelcome is set, it follows 500 ms later as a separate
									// line-terminated command.
									if (this.checkPort(showMsg))
									{
										this.Open(showMsg);
										SendByte.Write(Global.f.ToBmp16(bitmap));
										if (!string.IsNullOrWhiteSpace(Global.f.atwelcome))
										{
											Thread.Sleep(500);
											SendByte.Write(Global.f.atwelcome + Environment.NewLine);
										}
									}
								}
								else if (this.checkPort(showMsg))
								{
									this.Open(showMsg);
									SendByte.Write(Global.f.ToBmp16(bitmap));
								}
							}
						}
						else
						{
							// "oled display" uses a 240x320 copy of nqr.jpg, shown in the chosen
							// picture box and recorded in preImage. The device receives RGB565
							// pixel bytes rather than BMP16 or JPEG.
							Image original2 = Image.FromFile(Path.GetFullPath(Transaction.resource_folder + "\\nqr.jpg"));
							Bitmap resized = new Bitmap(original2, new Size(240, 320));
							Bitmap bitmap2 = new Bitmap(original2, new Size(240, 320));
							try
							{
								if (from.ToString().Trim().ToLower() == "21")
								{
									Global.busy21.pictureBox1.Invoke(new Action(() => Global.busy21.pictureBox1.Image = resized));
								}
								else if (from.ToString().Trim().ToLower() == "21cash")
								{
									Global.busy21Cash.pictureBox1.Invoke(new Action(() => Global.busy21Cash.pictureBox1.Image = resized));
								}
								else if (from.ToString().Trim().ToLower() == "petpooja")
								{
									Global.petPooja.pictureBox1.Invoke(new Action(() => Global.petPooja.pictureBox1.Image = resized));
								}
								else
								{
									Global.mainform.pictureBox1.Invoke(new Action(() => Global.mainform.pictureBox1.Image = resized));
								}
								try
								{
									DisPlayQR.preImage = resized;
								}
								catch
								{
								}
							}
							catch
							{
							}
							if (this.checkPort(showMsg))
							{
								this.Open(showMsg);
								SendByte.Write(Global.f.RGB565(bitmap2));
							}
						}
					}
					else if (Global.f.displayType.Trim().ToLower() == "wifi tft lcd 7-inch")
					{
						// Wi-Fi 7-inch landscape display: the image is picked at random from the
						// nqr_landscape folder and scaled to 800x480. It is shown, size-limited as
						// JPEG and posted to wifijpgApi1, not wifijpgApi. The same three-way audio
						// choice as the LED matrix path follows.
						if (from.ToString().Trim().ToLower() == "21")
						{
							try
							{
								Global.busy21.pictureBox1.Invoke(new Action(() => Global.busy21.pictureBox1.Image = null));
							}
							catch
							{
							}
						}
						else if (from.ToString().Trim().ToLower() == "21cash")
						{
							try
							{
								Global.busy21Cash.pictureBox1.Invoke(new Action(() => Global.busy21Cash.pictureBox1.Image = null));
							}
							catch
							{
							}
						}
						else if (from.ToString().Trim().ToLower() == "petpooja")
						{
							try
							{
								Global.petPooja.pictureBox1.Invoke(new Action(() => Global.petPooja.pictureBox1.Image = null));
							}
							catch
							{
							}
						}
						else
						{
							try
							{
								Global.mainform.pictureBox1.Invoke(new Action(() => Global.mainform.pictureBox1.Image = null));
							}
							catch
							{
							}
						}
						string text14 = "";
						string text15 = Transaction.resource_folder + "\\nqr_landscape";
						string imageExtensions = string.Join(",", Global.f.imageExtensions);
						// A file is kept when its name ends, ignoring case, with any entry of
						// imageExtensions. With ".jpg" and ".png", "Promo.PNG" is kept and
						// "notes.txt" is not. An empty list keeps nothing, which falls back to
						// nqr.jpg. A missing folder makes Directory.GetFiles throw, ending in the
						// outer catch.
						string[] collection3 = Directory.GetFiles(text15, "*").Where(delegate(string file)
						{
							if (imageExtensions.Trim() != "")
							{
								if (!imageExtensions.Contains(","))
								{
									return file.ToLower().EndsWith(imageExtensions.ToLower().Trim());
								}
								string[] extensions = imageExtensions.Split(',');
								foreach (string extension in extensions)
								{
									if (file.ToLower().EndsWith(extension.ToLower().Trim()))
									{
										return true;
									}
								}
							}
							return false;
						}).ToArray<string>();
						// One match is chosen uniformly at random, so successive calls can show
						// different images. With no match, the default nqr.jpg is used.
						if (collection3.Length != 0)
						{
							Random random3 = new Random();
							text14 = collection3[random3.Next(collection3.Length)];
						}
						else
						{
							text14 = Transaction.resource_folder + "\\nqr.jpg";
						}
						if (string.IsNullOrWhiteSpace(text14))
						{
							text14 = Transaction.resource_folder + "\\nqr.jpg";
						}
						Image original6 = Image.FromFile(Path.GetFullPath(text14));
						// Only one bitmap is made here: the same object is shown in the picture
						// box and JPEG-encoded below.
						Bitmap resized = new Bitmap(original6, new Size(800, 480));
						if (from.ToString().Trim().ToLower() == "21")
						{
							try
							{
								Global.busy21.pictureBox1.Invoke(new Action(() => Global.busy21.pictureBox1.Image = resized));
							}
							catch
							{
							}
						}
						else if (from.ToString().Trim().ToLower() == "21cash")
						{
							try
							{
								Global.busy21Cash.pictureBox1.Invoke(new Action(() => Global.busy21Cash.pictureBox1.Image = resized));
							}
							catch
							{
							}
						}
						else if (from.ToString().Trim().ToLower() == "petpooja")
						{
							try
							{
								Global.petPooja.pictureBox1.Invoke(new Action(() => Global.petPooja.pictureBox1.Image = resized));
							}
							catch
							{
							}
						}
						else
						{
							try
							{
								Global.mainform.pictureBox1.Invoke(new Action(() => Global.mainform.pictureBox1.Image = resized));
							}
							catch
							{
							}
						}
						byte[] compressedImageBytes = null;
						byte[] array12;
						using (MemoryStream memoryStream9 = new MemoryStream())
						{
							resized.Save(memoryStream9, ImageFormat.Jpeg);
							array12 = memoryStream9.ToArray();
						}
						// Same quality-stepping loop as the LED matrix path, except the retries
						// re-encode resized, the 800x480 image.
						if (Global.f.imagesize > 0)
						{
							int num19 = Global.f.imagesize * 1024;
							int num20 = 100;
							if (array12.Length > num19)
							{
								do
								{
									using (MemoryStream memoryStream10 = new MemoryStream())
									{
										ImageCodecInfo imageCodecInfo5 = ImageCodecInfo.GetImageDecoders().FirstOrDefault((ImageCodecInfo codec) => codec.FormatID == ImageFormat.Jpeg.Guid);
										EncoderParameters encoderParameters5 = new EncoderParameters(1);
										encoderParameters5.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)num20);
										resized.Save(memoryStream10, imageCodecInfo5, encoderParameters5);
										compressedImageBytes = memoryStream10.ToArray();
									}
									num20 -= 5;
									if (compressedImageBytes.Length <= num19)
									{
										break;
									}
								}
								while (num20 > 0);
							}
							else
							{
								compressedImageBytes = array12;
							}
						}
						else
						{
							compressedImageBytes = array12;
						}
						try
						{
							Global.mainform.label35.Invoke(new Action(() => Global.mainform.label35.Text = compressedImageBytes.Length.ToString()));
						}
						catch
						{
						}
						// Upload and audio go to wifijpgApi1, the address both Wi-Fi 7-inch types
						// use. Field names, timeouts and silent failure handling match the LED
						// matrix path.
						RestClient restClient14 = new RestClient(Global.f.wifijpgApi1 + "postNQR");
						restClient14.Timeout = 10000;
						RestRequest restRequest16 = new RestRequest(Method.POST);
						restRequest16.AlwaysMultipartFormData = true;
						restRequest16.AddFile("fileformfield", compressedImageBytes, DateTime.Now.Ticks.ToString() + ".jpg", "multipart/form-data");
						restClient14.Execute(restRequest16);
						try
						{
							if (Global.f.playaudio)
							{
								if (!Global.f.texttomp3 && !Global.f.mp3astext)
								{
									RestClient restClient15 = new RestClient(Global.f.wifijpgApi1 + "playwav?filename=QR");
									restClient15.Timeout = 10000;
									RestRequest restRequest18 = new RestRequest(Method.GET);
									restClient15.Execute(restRequest18);
								}
								else if (Global.f.mp3astext)
								{
									if (!string.IsNullOrWhiteSpace(Global.f.welcomeVoice))
									{
										string filename = Regex.Replace(Global.f.welcomeVoice, "[^a-zA-Z0-9]", "", RegexOptions.IgnoreCase);
										RestClient restClient16 = new RestClient(string.Concat(new string[]
										{
											Global.f.wifijpgApi1,
											"playwavtext?filename=",
											filename,
											"&lang=",
											Global.f.voicelang
										}));
										restClient16.Timeout = 10000;
										RestRequest restRequest19 = new RestRequest(Method.GET);
										restClient16.Execute(restRequest19);
									}
								}
								else if (!string.IsNullOrWhiteSpace(Global.f.welcomeVoice))
								{
									string filename6 = Regex.Replace(Global.f.welcomeVoice, "[^a-zA-Z0-9]", "", RegexOptions.IgnoreCase);
									byte[] array13 = new TextToMp3().ConvertTextToMp3("", "", filename6, Global.f.savewav, Global.f.savemp3);
									if (array13 != null && array13.Length != 0)
									{
										array13 = DisPlayQR.EnsureSizeLimit(array13, Global.f.mp3size * 1024);
										RestClient restClient17 = new RestClient(Global.f.wifijpgApi1 + "postNQRWav");
										restClient17.Timeout = 10000;
										RestRequest restRequest20 = new RestRequest(Method.POST);
										restRequest20.AlwaysMultipartFormData = true;
										restRequest20.AddFile("postNQRWav", array13, DateTime.Now.Ticks.ToString() + ".wav", "postNQRWav");
										restClient17.Execute(restRequest20);
									}
								}
							}
						}
						catch
						{
						}
					}
					else if (Global.f.displayType.Trim().ToLower() == "wifi tft lcd 7-inch portrait")
					{
						// Portrait variant of the Wi-Fi 7-inch path: label35 is blanked first, and
						// the image comes from nqr_portrait scaled to 480x800. The remaining steps
						// match the landscape branch.
						try
						{
							Global.mainform.label35.Invoke(new Action(() => Global.mainform.label35.Text = ""));
						}
						catch
						{
						}
						if (from.ToString().Trim().ToLower() == "21")
						{
							try
							{
								Global.busy21.pictureBox1.Invoke(new Action(() => Global.busy21.pictureBox1.Image = null));
							}
							catch
							{
							}
						}
						else if (from.ToString().Trim().ToLower() == "21cash")
						{
							try
							{
								Global.busy21Cash.pictureBox1.Invoke(new Action(() => Global.busy21Cash.pictureBox1.Image = null));
							}
							catch
							{
							}
						}
						else if (from.ToString().Trim().ToLower() == "petpooja")
						{
							try
							{
								Global.petPooja.pictureBox1.Invoke(new Action(() => Global.petPooja.pictureBox1.Image = null));
							}
							catch
							{
							}
						}
						else
						{
							try
							{
								Global.mainform.pictureBox1.Invoke(new Action(() => Global.mainform.pictureBox1.Image = null));
							}
							catch
							{
							}
						}
						string text12 = "";
						string text13 = Transaction.resource_folder + "\\nqr_portrait";
						string imageExtensions = string.Join(",", Global.f.imageExtensions);
						string[] collection2 = Directory.GetFiles(text13, "*").Where(delegate(string file)
						{
							if (imageExtensions.Trim() != "")
							{
								if (!imageExtensions.Contains(","))
								{
									return file.ToLower().EndsWith(imageExtensions.ToLower().Trim());
								}
								string[] extensions = imageExtensions.Split(',');
								foreach (string extension in extensions)
								{
									if (file.ToLower().EndsWith(extension.ToLower().Trim()))
									{
										return true;
									}
								}
							}
							return false;
						}).ToArray<string>();
						if (collection2.Length != 0)
						{
							Random random2 = new Random();
							text12 = collection2[random2.Next(collection2.Length)];
						}
						else
						{
							text12 = Transaction.resource_folder + "\\nqr.jpg";
						}
						if (string.IsNullOrWhiteSpace(text12))
						{
							text12 = Transaction.resource_folder + "\\nqr.jpg";
						}
						Image original5 = Image.FromFile(Path.GetFullPath(text12));
						Bitmap resized = new Bitmap(original5, new Size(480, 800));
						if (from.ToString().Trim().ToLower() == "21")
						{
							try
							{
								Global.busy21.pictureBox1.Invoke(new Action(() => Global.busy21.pictureBox1.Image = resized));
							}
							catch
							{
							}
						}
						else if (from.ToString().Trim().ToLower() == "21cash")
						{
							try
							{
								Global.busy21Cash.pictureBox1.Invoke(new Action(() => Global.busy21Cash.pictureBox1.Image = resized));
							}
							catch
							{
							}
						}
						else if (from.ToString().Trim().ToLower() == "petpooja")
						{
							try
							{
								Global.petPooja.pictureBox1.Invoke(new Action(() => Global.petPooja.pictureBox1.Image = resized));
							}
							catch
							{
							}
						}
						else
						{
							try
							{
								Global.mainform.pictureBox1.Invoke(new Action(() => Global.mainform.pictureBox1.Image = resized));
							}
							catch
							{
							}
						}
						byte[] compressedImageBytes = null;
						byte[] array10;
						using (MemoryStream memoryStream7 = new MemoryStream())
						{
							resized.Save(memoryStream7, ImageFormat.Jpeg);
							array10 = memoryStream7.ToArray();
						}
						if (Global.f.imagesize > 0)
						{
							int num17 = Global.f.imagesize * 1024;
							int num18 = 100;
							if (array10.Length > num17)
							{
								do
								{
									using (MemoryStream memoryStream8 = new MemoryStream())
									{
										ImageCodecInfo imageCodecInfo4 = ImageCodecInfo.GetImageDecoders().FirstOrDefault((ImageCodecInfo codec) => codec.FormatID == ImageFormat.Jpeg.Guid);
										EncoderParameters encoderParameters4 = new EncoderParameters(1);
										encoderParameters4.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)num18);
										resized.Save(memoryStream8, imageCodecInfo4, encoderParameters4);
										compressedImageBytes = memoryStream8.ToArray();
									}
									num18 -= 5;
									if (compressedImageBytes.Length <= num17)
									{
										break;
									}
								}
								while (num18 > 0);
							}
							else
							{
								compressedImageBytes = array10;
							}
						}
						else
						{
							compressedImageBytes = array10;
						}
						try
						{
							Global.mainform.label35.Invoke(new Action(() => Global.mainform.label35.Text = compressedImageBytes.Length.ToString()));
						}
						catch
						{
						}
						RestClient restClient10 = new RestClient(Global.f.wifijpgApi1 + "postNQR");
						restClient10.Timeout = 10000;
						RestRequest restRequest11 = new RestRequest(Method.POST);
						restRequest11.AlwaysMultipartFormData = true;
						restRequest11.AddFile("fileformfield", compressedImageBytes, DateTime.Now.Ticks.ToString() + ".jpg", "multipart/form-data");
						restClient10.Execute(restRequest11);
						try
						{
							if (Global.f.playaudio)
							{
								if (!Global.f.texttomp3 && !Global.f.mp3astext)
								{
									RestClient restClient11 = new RestClient(Global.f.wifijpgApi1 + "playwav?filename=QR");
									restClient11.Timeout = 10000;
									RestRequest restRequest13 = new RestRequest(Method.GET);
									restClient11.Execute(restRequest13);
								}
								else if (Global.f.mp3astext)
								{
									if (!string.IsNullOrWhiteSpace(Global.f.welcomeVoice))
									{
										string filename = Regex.Replace(Global.f.welcomeVoice, "[^a-zA-Z0-9]", "", RegexOptions.IgnoreCase);
										RestClient restClient12 = new RestClient(string.Concat(new string[]
										{
											Global.f.wifijpgApi1,
											"playwavtext?filename=",
											filename,
											"&lang=",
											Global.f.voicelang
										}));
										restClient12.Timeout = 10000;
										RestRequest restRequest14 = new RestRequest(Method.GET);
										restClient12.Execute(restRequest14);
									}
								}
								else if (!string.IsNullOrWhiteSpace(Global.f.welcomeVoice))
								{
									string filename5 = Regex.Replace(Global.f.welcomeVoice, "[^a-zA-Z0-9]", "", RegexOptions.IgnoreCase);
									byte[] array11 = new TextToMp3().ConvertTextToMp3("", "", filename5, Global.f.savewav, Global.f.savemp3);
									if (array11 != null && array11.Length != 0)
									{
										array11 = DisPlayQR.EnsureSizeLimit(array11, Global.f.mp3size * 1024);
										RestClient restClient13 = new RestClient(Global.f.wifijpgApi1 + "postNQRWav");
										restClient13.Timeout = 10000;
										RestRequest restRequest15 = new RestRequest(Method.POST);
										restRequest15.AlwaysMultipartFormData = true;
										restRequest15.AddFile("postNQRWav", array11, DateTime.Now.Ticks.ToString() + ".wav", "postNQRWav");
										restClient13.Execute(restRequest15);
									}
								}
							}
						}
						catch
						{
						}
					}
					else
					{
						// Only "tft lcd 7-inch" reaches here, since every other type was taken by
						// an earlier branch. Global.f.portrait chooses the landscape image
						// (800x480, nqr_landscape) or the portrait one (480x800, nqr_portrait).
						// Either way compressedImageBytes ends up holding a size-limited JPEG,
						// which is then sent over serial.
						byte[] compressedImageBytes = null;
						if (!Global.f.portrait)
						{
							if (from.ToString().Trim().ToLower() == "21")
							{
								try
								{
									Global.busy21.pictureBox1.Invoke(new Action(() => Global.busy21.pictureBox1.Image = null));
								}
								catch
								{
								}
							}
							else if (from.ToString().Trim().ToLower() == "21cash")
							{
								try
								{
									Global.busy21Cash.pictureBox1.Invoke(new Action(() => Global.busy21Cash.pictureBox1.Image = null));
								}
								catch
								{
								}
							}
							else if (from.ToString().Trim().ToLower() == "petpooja")
							{
								try
								{
									Global.petPooja.pictureBox1.Invoke(new Action(() => Global.petPooja.pictureBox1.Image = null));
								}
								catch
								{
								}
							}
							else
							{
								try
								{
									Global.mainform.pictureBox1.Invoke(new Action(() => Global.mainform.pictureBox1.Image = null));
								}
								catch
								{
								}
							}
							// Image choice and size limiting repeat the Wi-Fi landscape branch;
							// the result is sent over serial instead of HTTP.
							string text16 = "";
							string text17 = Transaction.resource_folder + "\\nqr_landscape";
							string imageExtensions = string.Join(",", Global.f.imageExtensions);
							string[] collection4 = Directory.GetFiles(text17, "*").Where(delegate(string file)
							{
								if (imageExtensions.Trim() != "")
								{
									if (!imageExtensions.Contains(","))
									{
										return file.ToLower().EndsWith(imageExtensions.ToLower().Trim());
									}
									string[] extensions = imageExtensions.Split(',');
									foreach (string extension in extensions)
									{
										if (file.ToLower().EndsWith(extension.ToLower().Trim()))
										{
											return true;
										}
									}
								}
								return false;
							}).ToArray<string>();
							if (collection4.Length != 0)
							{
								Random random4 = new Random();
								text16 = collection4[random4.Next(collection4.Length)];
							}
							else
							{
								text16 = Transaction.resource_folder + "\\nqr.jpg";
							}
							if (string.IsNullOrWhiteSpace(text16))
							{
								text16 = Transaction.resource_folder + "\\nqr.jpg";
							}
							Image original7 = Image.FromFile(Path.GetFullPath(text16));
							Bitmap resized = new Bitmap(original7, new Size(800, 480));
							if (from.ToString().Trim().ToLower() == "21")
							{
								try
								{
									Global.busy21.pictureBox1.Invoke(new Action(() => Global.busy21.pictureBox1.Image = resized));
								}
								catch
								{
								}
							}
							else if (from.ToString().Trim().ToLower() == "21cash")
							{
								try
								{
									Global.busy21Cash.pictureBox1.Invoke(new Action(() => Global.busy21Cash.pictureBox1.Image = resized));
								}
								catch
								{
								}
							}
							else if (from.ToString().Trim().ToLower() == "petpooja")
							{
								try
								{
									Global.petPooja.pictureBox1.Invoke(new Action(() => Global.petPooja.pictureBox1.Image = resized));
								}
								catch
								{
								}
							}
							else
							{
								try
								{
									Global.mainform.pictureBox1.Invoke(new Action(() => Global.mainform.pictureBox1.Image = resized));
								}
								catch
								{
								}
							}
							byte[] array14;
							using (MemoryStream memoryStream11 = new MemoryStream())
							{
								resized.Save(memoryStream11, ImageFormat.Jpeg);
								array14 = memoryStream11.ToArray();
							}
							if (Global.f.imagesize > 0)
							{
								int num21 = Global.f.imagesize * 1024;
								int num22 = 100;
								if (array14.Length > num21)
								{
									do
									{
										using (MemoryStream memoryStream12 = new MemoryStream())
										{
											ImageCodecInfo imageCodecInfo6 = ImageCodecInfo.GetImageDecoders().FirstOrDefault((ImageCodecInfo codec) => codec.FormatID == ImageFormat.Jpeg.Guid);
											EncoderParameters encoderParameters6 = new EncoderParameters(1);
											encoderParameters6.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)num22);
											resized.Save(memoryStream12, imageCodecInfo6, encoderParameters6);
											compressedImageBytes = memoryStream12.ToArray();
										}
										num22 -= 5;
										if (compressedImageBytes.Length <= num21)
										{
											break;
										}
									}
									while (num22 > 0);
								}
								else
								{
									compressedImageBytes = array14;
								}
							}
							else
							{
								compressedImageBytes = array14;
							}
							try
							{
								Global.mainform.label35.Invoke(new Action(() => Global.mainform.label35.Text = compressedImageBytes.Length.ToString()));
							}
							catch
							{
							}
						}
						else
						{
							// Portrait half: the same steps with nqr_portrait and 480x800.
							try
							{
								Global.mainform.label35.Invoke(new Action(() => Global.mainform.label35.Text = ""));
							}
							catch
							{
							}
							if (from.ToString().Trim().ToLower() == "21")
							{
								try
								{
									Global.busy21.pictureBox1.Invoke(new Action(() => Global.busy21.pictureBox1.Image = null));
								}
								catch
								{
								}
							}
							else if (from.ToString().Trim().ToLower() == "21cash")
							{
								try
								{
									Global.busy21Cash.pictureBox1.Invoke(new Action(() => Global.busy21Cash.pictureBox1.Image = null));
								}
								catch
								{
								}
							}
							else if (from.ToString().Trim().ToLower() == "petpooja")
							{
								try
								{
									Global.petPooja.pictureBox1.Invoke(new Action(() => Global.petPooja.pictureBox1.Image = null));
								}
								catch
								{
								}
							}
							else
							{
								try
								{
									Global.mainform.pictureBox1.Invoke(new Action(() => Global.mainform.pictureBox1.Image = null));
								}
								catch
								{
								}
							}
							string text18 = "";
							string text19 = Transaction.resource_folder + "\\nqr_portrait";
							string imageExtensions = string.Join(",", Global.f.imageExtensions);
							string[] collection5 = Directory.GetFiles(text19, "*").Where(delegate(string file)
							{
								if (imageExtensions.Trim() != "")
								{
									if (!imageExtensions.Contains(","))
									{
										return file.ToLower().EndsWith(imageExtensions.ToLower().Trim());
									}
									string[] extensions = imageExtensions.Split(',');
									foreach (string extension in extensions)
									{
										if (file.ToLower().EndsWith(extension.ToLower().Trim()))
										{
											return true;
										}
									}
								}
								return false;
							}).ToArray<string>();
							if (collection5.Length != 0)
							{
								Random random5 = new Random();
								text18 = collection5[random5.Next(collection5.Length)];
							}
							else
							{
								text18 = Transaction.resource_folder + "\\nqr.jpg";
							}
							if (string.IsNullOrWhiteSpace(text18))
							{
								text18 = Transaction.resource_folder + "\\nqr.jpg";
							}
							Image original8 = Image.FromFile(Path.GetFullPath(text18));
							Bitmap resized = new Bitmap(original8, new Size(480, 800));
							if (from.ToString().Trim().ToLower() == "21")
							{
								try
								{
									Global.busy21.pictureBox1.Invoke(new Action(() => Global.busy21.pictureBox1.Image = resized));
								}
								catch
								{
								}
							}
							else if (from.ToString().Trim().ToLower() == "21cash")
							{
								try
								{
									Global.busy21Cash.pictureBox1.Invoke(new Action(() => Global.busy21Cash.pictureBox1.Image = resized));
								}
								catch
								{
								}
							}
							else if (from.ToString().Trim().ToLower() == "petpooja")
							{
								try
								{
									Global.petPooja.pictureBox1.Invoke(new Action(() => Global.petPooja.pictureBox1.Image = resized));
								}
								catch
								{
								}
							}
							else
							{
								try
								{
									Global.mainform.pictureBox1.Invoke(new Action(() => Global.mainform.pictureBox1.Image = resized));
								}
								catch
								{
								}
							}
							byte[] array15;
							using (MemoryStream memoryStream13 = new MemoryStream())
							{
								resized.Save(memoryStream13, ImageFormat.Jpeg);
								array15 = memoryStream13.ToArray();
							}
							if (Global.f.imagesize > 0)
							{
								int num23 = Global.f.imagesize * 1024;
								int num24 = 100;
								if (array15.Length > num23)
								{
									do
									{
										using (MemoryStream memoryStream14 = new MemoryStream())
										{
											ImageCodecInfo imageCodecInfo7 = ImageCodecInfo.GetImageDecoders().FirstOrDefault((ImageCodecInfo codec) => codec.FormatID == ImageFormat.Jpeg.Guid);
											EncoderParameters encoderParameters7 = new EncoderParameters(1);
											encoderParameters7.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)num24);
											resized.Save(memoryStream14, imageCodecInfo7, encoderParameters7);
											compressedImageBytes = memoryStream14.ToArray();
										}
										num24 -= 5;
										if (compressedImageBytes.Length <= num23)
										{
											break;
										}
									}
									while (num24 > 0);
								}
								else
								{
									compressedImageBytes = array15;
								}
							}
							else
							{
								compressedImageBytes = array15;
							}
							try
							{
								Global.mainform.label35.Invoke(new Action(() => Global.mainform.label35.Text = compressedImageBytes.Length.ToString()));
							}
							catch
							{
							}
						}
						if (compressedImageBytes != null)
						{
							// The serial port is opened through Open, and the same imgsize, start,
							// chunks and jpegbuffend handshake as the 7-segment path follows.
							this.Open(showMsg);
							try
							{
								Global.mainform.label35.Invoke(new Action(() => Global.mainform.label35.Text = compressedImageBytes.Length.ToString()));
							}
							catch
							{
							}
							// Clearing readserialdata before the announcement means only replies
							// arriving after it count. The command carries the tick count and,
							// after #, the byte length.
							Global.f.readserialdata = "";
							string text20 = string.Concat(new string[]
							{
								"imgsize ",
								DateTime.Now.Ticks.ToString(),
								"#",
								compressedImageBytes.Length.ToString(),
								Global.seriallineend
							});
							if (Global.f.serialType != 1)
							{
								SendByte.WriteWithoutNewLine(text20);
							}
							else
							{
								SendByte.WriteWithoutNewLine(text20);
							}
							bool flag5 = true;
							int num25 = 0;
							string text21 = "";
							while (flag5)
							{
								if (num25 >= 500)
								{
									break;
								}
								try
								{
									string readserialdata5 = Global.f.readserialdata;
									if (!string.IsNullOrWhiteSpace(readserialdata5))
									{
										text21 = readserialdata5;
										if (readserialdata5.ToLower().ToString().Trim()
											.Contains("start") || readserialdata5.ToLower().ToString().Trim()
											.Contains("ok start"))
										{
											text21 = "ok start";
											break;
										}
									}
								}
								catch (ObjectDisposedException)
								{
								}
								catch
								{
								}
								Thread.Sleep(10);
								num25++;
							}
							// With no start reply within about 5 seconds, nothing further is sent.
							// Otherwise the JPEG goes out in chunks, and the code waits up to
							// about 5 seconds for the buffer-end reply before moving on to audio
							// either way.
							if (text21.ToLower().ToString().Trim() == "start" || text21.ToLower().ToString().Trim() == "ok start")
							{
								Global.f.readserialdata = "";
								SendByte.WriteWithChunk(compressedImageBytes);
								try
								{
									bool flag6 = true;
									int num26 = 0;
									while (flag6)
									{
										if (num26 >= 500)
										{
											break;
										}
										try
										{
											string readserialdata6 = Global.f.readserialdata;
											if (!string.IsNullOrWhiteSpace(readserialdata6))
											{
												if (readserialdata6.ToLower().ToString().Trim()
													.Contains("//jpegbuffend//") || readserialdata6.ToLower().ToString().Trim()
													.Contains("ok jpegbuffend"))
												{
													break;
												}
											}
										}
										catch (ObjectDisposedException)
										{
										}
										catch
										{
										}
										Thread.Sleep(10);
										num26++;
									}
								}
								catch
								{
								}
								try
								{
									// Audio follows the 7-segment rules. Either a playaudio
									// command with qrscantime is sent, or generated audio goes out
									// through an mp3size handshake when texttomp3, welcomeVoice
									// and a positive mp3size are all present.
									if (Global.f.playaudio)
									{
										if (!Global.f.texttomp3)
										{
											SendByte.WriteWithoutNewLine("playaudio " + Global.f.qrscantime);
										}
										else if (!string.IsNullOrWhiteSpace(Global.f.welcomeVoice))
										{
											string filename7 = Regex.Replace(Global.f.welcomeVoice, "[^a-zA-Z0-9]", "", RegexOptions.IgnoreCase);
											byte[] array16 = new TextToMp3().ConvertTextToMp3("", "", filename7, Global.f.savewav, Global.f.savemp3);
											if (array16 != null && Global.f.mp3size > 0)
											{
												array16 = DisPlayQR.EnsureSizeLimit(array16, Global.f.mp3size * 1024);
												Global.f.readserialdata = "";
												string text22 = string.Concat(new string[]
												{
													"mp3size ",
													DateTime.Now.Ticks.ToString(),
													"#",
													array16.Length.ToString(),
													Global.seriallineend
												});
												if (Global.f.serialType != 1)
												{
													SendByte.WriteWithoutNewLine(text22);
												}
												else
												{
													SendByte.WriteWithoutNewLine(text22);
												}
												bool flag7 = true;
												int num27 = 0;
												string text23 = "";
												while (flag7)
												{
													if (num27 >= 500)
													{
														break;
													}
													try
													{
														string readserialdata7 = Global.f.readserialdata;
														if (!string.IsNullOrWhiteSpace(readserialdata7))
														{
															text23 = readserialdata7;
															if (readserialdata7.ToLower().ToString().Trim()
																.Contains("start") || readserialdata7.ToLower().ToString().Trim()
																.Contains("ok start"))
															{
																text23 = "ok start";
																break;
															}
														}
													}
													catch (ObjectDisposedException)
													{
													}
													catch
													{
													}
													Thread.Sleep(10);
													num27++;
												}
												if (text23.ToLower().ToString().Trim() == "start" || text23.ToLower().ToString().Trim() == "ok start")
												{
													Global.f.readserialdata = "";
													SendByte.WriteWithChunk(array16);
													bool flag8 = true;
													int num28 = 0;
													while (flag8)
													{
														if (num28 >= 500)
														{
															break;
														}
														try
														{
															string readserialdata8 = Global.f.readserialdata;
															if (!string.IsNullOrWhiteSpace(readserialdata8))
															{
																if (readserialdata8.ToLower().ToString().Trim()
																	.Contains("//audio done//") || readserialdata8.ToLower().ToString().Trim()
																	.Contains("ok //audio done//"))
																{
																	break;
																}
															}
														}
														catch (ObjectDisposedException)
														{
														}
														catch
														{
														}
														Thread.Sleep(10);
														num28++;
													}
												}
											}
										}
									}
								}
								catch
								{
								}
							}
						}
					}
					// Only the listed types re-arm the advertisement cycle. The 7-line, 16M OLED
					// and 2x16 LCD types, among others, leave checkadflag as cleared at the start.
					// Re-arming also needs advertisementTime above zero and onWelcome1 equal to
					// "on", ignoring case and surrounding spaces.
					if (Global.f.displayType.Trim().ToLower() == "280x128 lcd" || Global.f.displayType.Trim().ToLower() == "wifi tft lcd 7-inch" || Global.f.displayType.Trim().ToLower() == "tft lcd 7-inch" || Global.f.displayType.Trim().ToLower() == "wifi tft lcd 7-inch portrait" || Global.f.displayType.Trim().ToLower() == "wifi led matrix" || Global.f.displayType.Trim().ToLower() == "smd 7 segment display" || Global.f.displayType.Trim().ToLower() == "oled display".Trim().ToLower() || Global.f.displayType.Trim().ToLower() == "1602 lcd".Trim().ToLower() || Global.f.displayType.Trim().ToLower() == "280x128 oled".Trim().ToLower() || Global.f.displayType.Trim().ToLower() == "2560x140 lcd".ToLower())
					{
						if (Global.f.advertisementTime > 0 && Global.f.onWelcome1.ToLower().Trim() == "on")
						{
							try
							{
								try
								{
									// Raises checkadflag and restarts waitad from zero. This
									// method does not read either field again.
									Global.f.checkadflag = true;
									Global.f.waitad = 0;
								}
								catch (ThreadAbortException)
								{
								}
								catch
								{
								}
							}
							catch
							{
							}
						}
					}
				}
				catch (ObjectDisposedException)
				{
				}
				catch (Exception ex2)
				{
					// ObjectDisposedException, for example from a form disposed mid-update, is
					// ignored silently. Any other failure, such as a missing image file, a failed
					// MQTT publish or a bad mqttport, shows its message when showMsg is true. It
					// is logged with its type and stack trace.
					if (showMsg)
					{
						MessageBox.Show(ex2.Message);
					}
					try
					{
						Writer.Log(string.Concat(new object[]
						{
							Environment.NewLine,
							DateTime.Now,
							Environment.NewLine,
							"Update to device fails",
							ex2.Message.ToString(),
							Environment.NewLine,
							ex2.GetType(),
							Environment.NewLine,
							ex2.StackTrace.ToString()
						}));
					}
					catch
					{
					}
				}
				// Reached after every outcome the catches above absorb, so checkqrload is restored
				// once the lock-held update ends.
				Global.f.checkqrload = true;
			}
		}
	}
}
