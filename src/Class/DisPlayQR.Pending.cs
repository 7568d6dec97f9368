/*
 * Shows a pending-payment screen for one transaction on the configured customer display, all
 * inside a lock on Global.f.lockscreen so only one such render runs at a time. It first may start
 * pending voice playback, stops any running welcome-screen thread and waits for the advertisement
 * loop to let go. Then it branches on Global.f.displayType. Most types draw the amount and bank
 * reference onto the resource image.png, preview it in the main form and send it over serial, HTTP
 * upload, MQTT, an Android endpoint or an external console process. The imagehttp, imagehttpv and
 * imagecom types instead pick a random landscape or portrait picture and upload or stream it as
 * JPEG. Afterwards it may restart the welcome thread and re-arm the advertisement timer, and
 * Global.f.checkqrload is false for the whole run so other code can see a render is in progress.
 */
using System;
using System.IO;
using System.Drawing;
using System.Net;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing.Imaging;
using QrDisplay.Class;
using QrDisplay.Forms;
using RestSharp;
using MQTTnet;
using MQTTnet.Client;
using QrDisplay.Properties;

using QrDisplayFree;

namespace QrDisplay.Class
{
	public partial class DisPlayQR
	{
		/// <summary>
		/// The method contains no await, so the whole body runs on the caller's thread and the
		/// returned Task has already completed when it returns. All six string arguments must be
		/// non-null, because they are trimmed outside any try block and a null would throw straight
		/// out of the method. showMsg decides whether errors and missing settings are reported in a
		/// MessageBox.
		/// </summary>
		public async Task lockqrProcess(string orderid, string invoiceid, string mnoid, string qrcode_id, string amount, string bankrrn, bool showMsg)
		{
			// Every wait below runs while this lock is held, so a second call blocks until the
			// first finishes. On the serial paths that can take several seconds, since each wait
			// loop allows up to 500 × 10 ms.
			lock (Global.f.lockscreen)
			{
				// Cleared here and set back to true only after the try/finally has completed. The
				// early return for a missing display type sets it itself, because that return
				// skips the final assignment.
				Global.f.checkqrload = false;
				try
				{
					// The pending voice is started before any image work. Every exception is
					// swallowed, so an audio failure never stops the screen from being sent.
					if (Transaction.allowVoicePending)
					{
						VoiceService vs = new VoiceService();
						vs.speechAsyncPending(amount,true);
					}
				}
				catch (ObjectDisposedException)
				{
				}
				catch { }

				try
				{
					// The existing welcome-screen thread is aborted so it cannot overwrite the
					// pending screen. Taking _ConsoleLock first means the abort waits until no
					// other holder of that lock is inside it.
					if (showWelcomeScreen!=null)
					{
						if (showWelcomeScreen.IsAlive)
						{
							lock (Global.f._ConsoleLock)
							{
								showWelcomeScreen.Abort();
							}
						}
					}
				}
				catch (ObjectDisposedException)
				{ }
				catch (ThreadAbortException)
				{ }
				catch { }
				try
				{
					// Clearing checkadflag asks the advertisement loop to stop, and this loop then
					// waits for checkadflag1 to drop. It waits at most 200 × 50 ms, about 10
					// seconds, and then clears the flag itself so the render can go on.
					int waitCount = 0;
					Global.f.checkadflag = false;
					while (Global.f.checkadflag1 == true)
					{
						waitCount++;
						if (waitCount <= 200)
						{
							Thread.Sleep(50);
						}
						else
						{
							Global.f.checkadflag1 = false;
							break;
						}
					}
				}
				catch (ObjectDisposedException)
				{ }
				catch (ThreadAbortException)
				{ }
				catch { }
				// Trimmed here so that the drawing, the payloads and the voice text below all use
				// values without surrounding whitespace.
				orderid = orderid.Trim();
				invoiceid = invoiceid.Trim();
				mnoid = mnoid.Trim();
				qrcode_id = qrcode_id.Trim();
				amount = amount.Trim();
				bankrrn = bankrrn.Trim();
				// These are declared outside the try so the finally block can dispose whichever
				// ones were created, whatever path the method takes.
				Image mergedImage = null;
				Image coin = null;
				Image poweredby = null;
				Graphics graphics = null;
				// Because am starts empty, the check below always replaces it with
				// Language.MGS_PAYMENT, which is the prefix used when no coin image is drawn.
				string am = "";
				try
				{
					// An empty display type means nothing is configured. The user is asked to
					// choose one in a modal dialog (still inside the lock), and the method returns
					// without sending anything.
					if (Global.f.displayType.Trim().ToLower() == "")
					{
						MessageBox.Show(Language.MGS_NODISPLAY);
						QrDisplayFree.Forms.SetDisplay setDisplay = new QrDisplayFree.Forms.SetDisplay();
						setDisplay.ShowDialog();
						Global.f.checkqrload = true;
						return;
					}

					// Three branches handle the image-file display types: imagehttp, imagehttpv
					// and imagecom. This first branch handles every other type by drawing the
					// amount onto image.png.
					if (Global.f.displayType.Trim().ToLower() != "imagehttp" && Global.f.displayType.Trim().ToLower() != "imagehttpv" && Global.f.displayType.Trim().ToLower() != "imagecom")
					{
						try
						{
							// Invoke runs the change on the control's own thread. Any failure, for
							// example a closed form, is ignored so the send still goes ahead.
							Global.mainform.label35.Invoke(new Action(delegate ()
							{
								Global.mainform.label35.Visible = false;
							}));
						}
						catch { }
						try
						{
							Global.mainform.pictureBox1.Invoke(new Action(delegate ()
							{
								Global.mainform.pictureBox1.Image = null;
							}));

						}
						catch { }

						if (string.IsNullOrEmpty(am))
						{
							am = Language.MGS_PAYMENT;
						}

						// image.png in the resource folder is the canvas for this path. If it is
						// missing, FromFile throws and the outer catch logs the error, and shows
						// it when showMsg is true.
						mergedImage = Image.FromFile(Path.GetFullPath(Transaction.resource_folder+@"\image.png"));
						graphics = Graphics.FromImage(mergedImage);

						// The coin is loaded only when coin.png exists and the amount is neither
						// empty nor exactly "0". A value like "0.00" still passes the text
						// comparison.
						if (File.Exists(Transaction.resource_folder + @"\coin.png") && amount != "0" && amount.ToString().Trim()!="")
						{
							coin = Image.FromFile(Path.GetFullPath(Transaction.resource_folder + @"\coin.png"));
						}

						// This replaces the shared Transaction.font on every call with a 36-pixel
						// bold Tahoma, which is used both for measuring and for drawing the
						// amount.
						Transaction.font = new Font("Tahoma", 36, FontStyle.Bold, GraphicsUnit.Pixel);
						if (coin != null)
						{
							// Only the first run of digits, dots and commas is kept, so "THB
							// 1,250.00" becomes "฿1,250.00". If the input has no digits,
							// Match.Value is empty and the text is just "฿".
							amount = "฿" + Regex.Match(amount, @"[0-9.,]+").Value;
							Size size = TextRenderer.MeasureText(amount, Transaction.font);
							// The coin and the text are centred together as one block. For
							// example, with a 480-pixel canvas, 200-pixel text and a 40-pixel
							// coin, the coin goes at (480−200−40)/2+4 = 124 and the text at
							// (480−200+40)/2 = 160, both at y 230.
							graphics.DrawImage(coin, (mergedImage.Size.Width - size.Width - coin.Width) / 2 + 4, 230, coin.Width, coin.Height);
							graphics.DrawString(amount, Transaction.font, Brushes.Black, ((mergedImage.Size.Width - size.Width + coin.Width) / 2), 230);
							Font fz = new System.Drawing.Font("Tahoma", 5f);
							// The bank reference is drawn in a very small font at the lower left
							// (10, 280) beneath the amount.
							graphics.DrawString(bankrrn, fz, Brushes.Black, 10f, 280f);
						}
						else
						{
							// Without a coin, the amount is prefixed with am, the payment label,
							// instead of the currency sign.
							amount = am + Regex.Match(amount, @"[0-9.,]+").Value;
							Size size = TextRenderer.MeasureText(amount, Transaction.font);
							// The text is centred on its own. For example, a 480-pixel canvas and
							// 200-pixel text give x = 140.
							graphics.DrawString(amount, Transaction.font, Brushes.Black, ((mergedImage.Size.Width - size.Width) / 2), 230);
							Font fz = new System.Drawing.Font("Tahoma", 5f);
							graphics.DrawString(bankrrn, fz, Brushes.Black, 10f, 280f);
						}

						// Every type except "http" gets a 320×480 image here. The "http" type
						// takes the else branch below, which makes a 240×320 image and sends it as
						// RGB565.
						if (Global.f.displayType.Trim().ToLower() != "http")
						{
							// There are two copies of the image. resized stays with the picture
							// box and preImage, while resized1 is the one encoded for the device
							// and is disposed once the send is done.
							Bitmap resized = new Bitmap(mergedImage, new Size(320, 480));
							Bitmap resized1 = new Bitmap(mergedImage, new Size(320, 480));

							try
							{
								Global.mainform.pictureBox1.Invoke(new Action(delegate ()
								{
									Global.mainform.pictureBox1.Image = resized;

								}));
							}
							catch { }
							try
							{
								// preImage keeps the last shown screen for other code in this
								// class; it shares the same bitmap as the picture box.
								preImage = resized;
							}
							catch { }

							// These values are already trimmed; only amount has changed since,
							// having been rebuilt as the display text above.
							orderid = orderid.Trim();
							invoiceid = invoiceid.Trim();
							mnoid = mnoid.Trim();
							qrcode_id = qrcode_id.Trim();
							amount = amount.Trim();
							bankrrn = bankrrn.Trim();

							// For "wifi" nothing is sent from here. The preview is updated, and
							// later only the advertisement timer is re-armed.
							if (Global.f.displayType.Trim().ToLower() == "wifi")
							{
							}
							else if (Global.f.displayType.Trim().ToLower() == "wifiap")
							{
								// wifiap encodes the screen as JPEG at default quality and uploads
								// it over HTTP to Global.f.wifijpgApi.
								byte[] compressedImageBytes = null;
								byte[] imageBytes;
								using (var imageStream = new MemoryStream())
								{
									resized1.Save(imageStream, ImageFormat.Jpeg);
									imageBytes = imageStream.ToArray();
								}

								// imagesize is a limit in KB, and 0 or less means no limit. The
								// loop re-encodes at quality 100, 95, 90 and so on down to 5,
								// stopping at the first result that fits. For example, imagesize
								// 30 allows 30720 bytes. After 20 attempts the last result is used
								// even if it is still too large.
								if (Global.f.imagesize > 0)
								{
									int maxImageSize = Global.f.imagesize * 1024;
									if (imageBytes.Length > maxImageSize)
									{
										int quality = 100;
										do
										{
											using (var compressedStream = new MemoryStream())
											{
												var jpgEncoder = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
												var encoderParameters = new EncoderParameters(1);
												encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
												resized1.Save(compressedStream, jpgEncoder, encoderParameters);
												compressedImageBytes = compressedStream.ToArray();
											}
											quality -= 5;
										} while (compressedImageBytes.Length > maxImageSize && quality > 0);
									}
									else
									{
										compressedImageBytes = imageBytes;
									}
								}
								else
								{
									compressedImageBytes = imageBytes;
								}
								// This label is made visible just before the upload starts.
								try
								{
									Global.mainform.label35.Invoke(new Action(delegate ()
									{
										Global.mainform.label35.Visible = true;
									}));
								}
								catch { }
								// The image is posted as multipart field "file" with a ticks-based
								// file name and a 10-second timeout. The response is not
								// inspected.
								var client = new RestClient(Global.f.wifijpgApi + @"upload_image.php");
								client.Timeout = 10000;
								var request = new RestRequest(Method.POST);
								request.AlwaysMultipartFormData = true;
								request.AddFile("file", compressedImageBytes, DateTime.Now.Ticks + @".jpeg", @"image/jpeg");
								IRestResponse response = client.Execute(request);
								try
								{
									// There are three audio modes. With neither texttomp3 nor
									// mp3astext set, upload_audio.php is called with a GET and no
									// data. With mp3astext set, the text goes in the query string.
									// Otherwise an MP3 is made locally and uploaded.
									if (Global.f.playaudio)
									{

										if (!Global.f.texttomp3 && !Global.f.mp3astext)
										{
											var client1 = new RestClient(Global.f.wifijpgApi + @"upload_audio.php");
											client1.Timeout = 10000;
											var request1 = new RestRequest(Method.GET);
											IRestResponse response1 = client1.Execute(request1);
										}
										else if (Global.f.mp3astext == true)
										{
											if (!string.IsNullOrWhiteSpace(Global.f.pendingVoice))
											{
												// Each match of Transaction.pattam in the
												// pendingVoice template is replaced by amount. At
												// this point amount already holds the display text,
												// such as "฿1,250.00".
												var vamt = Regex.Replace(Global.f.pendingVoice, Transaction.pattam, amount, RegexOptions.IgnoreCase);

												// vamt and Global.f.voicelang are added to the query
												// string exactly as they are.
												var client1 = new RestClient(Global.f.wifijpgApi + @"upload_audiotxt.php?text="+ vamt+"&lang="+ Global.f.voicelang);

												client1.Timeout = 10000;
												var request1 = new RestRequest(Method.GET);
												IRestResponse response1 = client1.Execute(request1);
											}
										}
										else
										{
											if (!string.IsNullOrWhiteSpace(Global.f.pendingVoice))
											{
												var vamt = Regex.Replace(Global.f.pendingVoice, Transaction.pattam, amount, RegexOptions.IgnoreCase);

												TextToMp3 textToMp3 = new TextToMp3();
												// orderid and the savewav and savemp3 flags are
												// passed through to TextToMp3. A null or empty
												// result means nothing is uploaded.
												byte[] amtbyte = textToMp3.ConvertTextToMp3(Transaction.langMp3, orderid, vamt, Global.f.savewav, Global.f.savemp3);
												if (amtbyte != null && amtbyte.Length != 0)
												{
													// The MP3 is limited to mp3size × 1024 bytes before
													// it is posted.
													amtbyte = EnsureSizeLimit(amtbyte, Global.f.mp3size * 1024);
													var client1 = new RestClient(Global.f.wifijpgApi + @"upload_audioamt.php");
													client1.Timeout = 10000;
													var request1 = new RestRequest(Method.POST);
													request1.AlwaysMultipartFormData = true;
													// The multipart field name here is
													// "upload_audioamt.php" and the file is named with
													// ticks and the .mp3 extension.
													request1.AddFile(@"upload_audioamt.php", amtbyte, DateTime.Now.Ticks + @".mp3", @"audio/mp3");
													IRestResponse response1 = client1.Execute(request1);
												}
											}
										}
									}
								}
								catch { }
							}
							else if (Global.f.displayType.Trim().ToLower() == "comjpeg")
							{
								// comjpeg sends the same JPEG over serial using a handshake: a
								// text header, a wait for a ready reply, the data in chunks, then
								// a wait for done.
								byte[] compressedImageBytes = null;
								byte[] imageBytes;
								using (var imageStream = new MemoryStream())
								{
									resized1.Save(imageStream, ImageFormat.Jpeg);
									imageBytes = imageStream.ToArray();
								}

								// The port is opened before the header is written, and it is
								// opened whatever the compression step later yields.
								Open(showMsg);

								if (Global.f.imagesize > 0)
								{
									int maxImageSize = Global.f.imagesize * 1024;
									if (imageBytes.Length > maxImageSize)
									{
										int quality = 100;
										do
										{
											using (var compressedStream = new MemoryStream())
											{
												var jpgEncoder = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
												var encoderParameters = new EncoderParameters(1);
												encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
												resized1.Save(compressedStream, jpgEncoder, encoderParameters);
												compressedImageBytes = compressedStream.ToArray();
											}
											quality -= 5;
										} while (compressedImageBytes.Length > maxImageSize && quality > 0);
									}
									else
									{
										compressedImageBytes = imageBytes;
									}
								}
								else
								{
									compressedImageBytes = imageBytes;
								}
								try
								{
									Global.mainform.label35.Invoke(new Action(delegate ()
									{
										Global.mainform.label35.Visible = true;
									}));
								}
								catch { }

								// The loops below poll Global.f.readserialdata. Clearing it before
								// the header means an older reply cannot be taken as the answer to
								// this header.
								Global.f.readserialdata = "";
								// The header looks like "IMG:<ticks>:SIZE:24576#END", and it tells
								// the device how many image bytes to expect.
								string imageHeader = "IMG:" + DateTime.Now.Ticks.ToString() + ":SIZE:" + compressedImageBytes.Length.ToString() + "#END";
								SendByte.WriteWithoutNewLine(imageHeader);

								// This waits up to 500 × 10 ms, about 5 seconds. Any reply
								// containing "ready" or "ok" is turned into "ok". Only a reply
								// that broke out of the loop can pass the check below, because
								// text equal to "ready" or "ok" would already have matched
								// Contains.
								int waitReady = 0;
								string readyReply = "";
								while (waitReady < 500)
								{
									try
									{
										string serialData = Global.f.readserialdata;
										if (!string.IsNullOrWhiteSpace(serialData))
										{
											readyReply = serialData;
											if (serialData.ToLower().Trim().Contains("ready") || serialData.ToLower().Trim().Contains("ok"))
											{
												readyReply = "ok";
												break;
											}
										}
									}
									catch (ObjectDisposedException)
									{ }
									catch { }
									Thread.Sleep(10);
									waitReady++;
								}

								if (readyReply.ToLower().Trim() == "ready" || readyReply.ToLower().Trim() == "ok")
								{
									// sendCheckjpeg stays true for the whole data and audio
									// transfer and is reset after it. It is only set when the
									// device answered ready.
									Global.f.sendCheckjpeg = true;
									try
									{
										Global.f.readserialdata = "";
										// After the chunks are sent, this waits up to about 5
										// seconds for "done" or "saved". If that times out, the
										// code goes on anyway.
										SendByte.WriteWithChunk(compressedImageBytes);
										try
										{
											int waitDone = 0;
											while (waitDone < 500)
											{
												try
												{
													string serialData = Global.f.readserialdata;
													if (!string.IsNullOrWhiteSpace(serialData))
													{
														if (serialData.ToLower().Trim().Contains("done") || serialData.ToLower().Trim().Contains("saved"))
														{
															break;
														}
													}
												}
												catch (ObjectDisposedException)
												{ }
												catch { }
												Thread.Sleep(10);
												waitDone++;
											}
										}
										catch { }
										try
										{
											// If texttomp3 is off, the device is just told "PLAY".
											// Otherwise the generated MP3 goes through the same
											// header, ready, chunks and done handshake. mp3astext
											// is not checked on this serial path.
											if (Global.f.playaudio)
											{
												if (!Global.f.texttomp3)
												{
													SendByte.WriteWithoutNewLine("PLAY");
												}
												else if (!string.IsNullOrWhiteSpace(Global.f.pendingVoice))
												{
													var vamt = Regex.Replace(Global.f.pendingVoice, Transaction.pattam, amount, RegexOptions.IgnoreCase);
													TextToMp3 textToMp3 = new TextToMp3();
													byte[] amtbyte = textToMp3.ConvertTextToMp3(Transaction.langMp3, orderid, vamt, Global.f.savewav, Global.f.savemp3);
													// On serial, the audio is sent only when mp3size is
													// positive, so the size limit is never zero here.
													if (amtbyte != null && Global.f.mp3size > 0)
													{
														amtbyte = EnsureSizeLimit(amtbyte, Global.f.mp3size * 1024);
														Global.f.readserialdata = "";
														// The header looks like
														// "MP3:<ticks>:MP3SIZE:8192#END". The final reply
														// must contain "mp3done" or "mp3saved".
														string audioHeader = "MP3:" + DateTime.Now.Ticks.ToString() + ":MP3SIZE:" + amtbyte.Length.ToString() + "#END";
														SendByte.WriteWithoutNewLine(audioHeader);

														int waitAudioReady = 0;
														string audioReply = "";
														while (waitAudioReady < 500)
														{
															try
															{
																string serialData = Global.f.readserialdata;
																if (!string.IsNullOrWhiteSpace(serialData))
																{
																	audioReply = serialData;
																	if (serialData.ToLower().Trim().Contains("ready") || serialData.ToLower().Trim().Contains("ok"))
																	{
																		audioReply = "ok";
																		break;
																	}
																}
															}
															catch (ObjectDisposedException)
															{ }
															catch { }
															Thread.Sleep(10);
															waitAudioReady++;
														}

														if (audioReply.ToLower().Trim() == "ready" || audioReply.ToLower().Trim() == "ok")
														{
															Global.f.readserialdata = "";
															SendByte.WriteWithChunk(amtbyte);
															int waitAudioDone = 0;
															while (waitAudioDone < 500)
															{
																try
																{
																	string serialData = Global.f.readserialdata;
																	if (!string.IsNullOrWhiteSpace(serialData))
																	{
																		if (serialData.ToLower().Trim().Contains("mp3done") || serialData.ToLower().Trim().Contains("mp3saved"))
																		{
																			break;
																		}
																	}
																}
																catch (ObjectDisposedException)
																{ }
																catch { }
																Thread.Sleep(10);
																waitAudioDone++;
															}
														}
													}
												}
											}
										}
										catch { }
									}
									catch { }
									// This is reached whether or not the transfer inside
									// succeeded, because every step in it swallows its own
									// exceptions.
									Global.f.sendCheckjpeg = false;
								}
							}
							else if (Global.f.displayType.Trim().ToLower() == "android" || Global.f.displayType.Trim().ToLower() == "androidly")
							{
								// The android and androidly types send one GET request, built from
								// Global.f.androidApi and the AppResources.android query template.
								// An empty API address only shows Language.MGS_NODTA, and only
								// when showMsg is true.
								try
								{

									var url = Global.f.androidApi;
									if (url.ToString().Trim().ToLower() != "")
									{
										// If the address contains "https", TLS 1.1 and 1.2 are
										// enabled. ServicePointManager settings apply to the whole
										// process, not just this request.
										if (url.ToString().ToLower().Contains("https"))
											ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

										string query = AppResources.android;
										// The placeholders are replaced regardless of letter case.
										// AmT is filled with orderid, DaTe with the current time
										// and RrN with bankrrn.
										query = Regex.Replace(query, "AmT", orderid.Trim(), RegexOptions.IgnoreCase);
										// In this format, hh is a 12-hour clock and each '/'
										// becomes the current culture's date separator.
										query = Regex.Replace(query, "DaTe", DateTime.Now.ToString("E_dd/MM/yyyy/hh:mm:ss"), RegexOptions.IgnoreCase);
										query = Regex.Replace(query, "RrN", bankrrn.Trim(), RegexOptions.IgnoreCase);

										var client = new RestClient(url + query);
										client.Timeout = 30000;
										var request = new RestRequest(Method.GET);

										// The call waits up to 30 seconds. The body, error message
										// and exception are joined and written to the log with a
										// timestamp.
										IRestResponse response = client.Execute(request);
										var responseLog = response.Content;
										try
										{
											responseLog += Environment.NewLine + response.ErrorMessage + @":" + response.ErrorException;
										}
										catch { }
										try
										{
											Writer.Write(Environment.NewLine + DateTime.Now + Environment.NewLine + responseLog);
										}
										catch { }

									}
									else
									{
										if (showMsg) { MessageBox.Show(Language.MGS_NODTA); }
									}

								}
								catch (Exception ex)
								{
									// An exception on this path is reported and logged here, so it
									// never reaches the outer catch.
									if (showMsg) { MessageBox.Show(ex.Message); }
									try
									{
										Writer.Log(Environment.NewLine + DateTime.Now + Environment.NewLine + "调试错误" + ex.Message.ToString() + Environment.NewLine + ex.GetType() + Environment.NewLine + ex.StackTrace.ToString());
									}
									catch { }
								}
							}
							else if (Global.f.displayType.Trim().ToLower() == "mqtt" || Global.f.displayType.Trim().ToLower() == "mqttly")
							{


								// The options are built on every call with a new random client id.
								// Convert.ToInt32 throws for a port that is not numeric, and that
								// exception goes to the outer catch.
								var mqttClientOptions = new MqttClientOptionsBuilder()
								   .WithClientId(Guid.NewGuid().ToString())
								   .WithTcpServer(Global.f.mqttdomain, Convert.ToInt32(Global.f.mqttport))
								   .WithCleanSession()
								   .WithCredentials(Global.f.mqttusername, Global.f.mqttpassword)
								   .Build();

								try
								{
									// An existing connected client is reused. A missing or
									// disconnected client is replaced by a new factory and client,
									// which connect synchronously. Connection errors are swallowed
									// here.
									if (Global.f.client1 != null)
									{
										if (Global.f.client1.IsConnected == false)
										{
											Global.f.mqttFactory1 = new MqttFactory();
											Global.f.client1 = Global.f.mqttFactory1.CreateMqttClient();
											Global.f.client1.ConnectAsync(mqttClientOptions, CancellationToken.None).GetAwaiter().GetResult();
										}
									}
									else
									{
										Global.f.mqttFactory1 = new MqttFactory();
										Global.f.client1 = Global.f.mqttFactory1.CreateMqttClient();
										Global.f.client1.ConnectAsync(mqttClientOptions, CancellationToken.None).GetAwaiter().GetResult();
									}

								}
								catch { }

								// seconds is the count of whole seconds since the Unix epoch in
								// UTC. The cast truncates, so 90.7 seconds becomes 90.
								DateTime startdate = new DateTime(1970, 01, 01, 00, 00, 00, DateTimeKind.Utc);

								TimeSpan difference = DateTime.UtcNow - startdate;
								long seconds = (long)difference.TotalSeconds;


								// Despite its name, this string is the message payload, and the
								// real topic is Global.f.mqtttopic. It is a JSON object with
								// orderid, bankrrn, amount and a numeric dateTime1, framed by
								// fixed leading and trailing marker text.
								string topic = @"AUTHID_PLACEHOLDERdisp776000echo" + @"{""orderid"":""" + orderid + @""",""bankrrn"":""" + bankrrn + @""",""amount"":""" + amount + @""",""dateTime1"":" + seconds + @"}" + @"dispendAUTHID_PLACEHOLDER";


								// At-least-once delivery means the broker may hand the same
								// message to a subscriber more than once.
								var message = new MqttApplicationMessageBuilder()
								.WithTopic(Global.f.mqtttopic)
								.WithPayload(topic)
								.WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.AtLeastOnce)
								.Build();

								// If the connect above failed, this publish still runs, and
								// whatever it throws is handled by the outer catch.
								Global.f.client1.PublishAsync(message, CancellationToken.None).GetAwaiter().GetResult();



							}
							else if (Global.f.displayType.Trim().ToLower() == "com".ToLower())
							{
								// com sends no image. It sends a single text line made of
								// AppResources.mesageText, bankrrn, orderid and the time, joined
								// with dashes.
								if (checkPort(showMsg))
								{
									Open(showMsg);
									SendByte.Write(AppResources.mesageText + bankrrn + "-" + orderid + "-" + DateTime.Now.ToString("E_dd/MM/yyyy/hh:mm:ss"));
								}
							}
							else if (Global.f.displayType.Trim().ToLower() == "consolesub".ToLower())
							{
								// consolesub hands the image to an external console process
								// through a file. The app's own serial port is closed first so
								// that the other process can open it.
								if (checkPort(showMsg))
								{

									// The 320×480 copy is converted to 16-bit bitmap bytes and
									// then compressed. The size of the compressed result is what
									// the chunk rules below are matched against.
									byte[] imagebyte = Global.f.ToBmp16(resized1);

									var imagebyte1 = new ImageCompressor().CompressAndSaveImage(imagebyte);

									try
									{
										// serialType chooses which serial wrapper the app is
										// using, so only that wrapper's port is closed. Close and
										// Dispose each swallow their own errors.
										if (Global.f.serialType != (int)QrDisplay.EnumType.SerialType.SerialPortStream)
										{
											if (MySerial.comSerial != null)
											{
												if (MySerial.comSerial.IsOpen)
												{
													try { MySerial.comSerial.Close(); } catch { }
													try { MySerial.comSerial.Dispose(); } catch { }
												}
											}
										}
										else
										{
											if (MySerialCore.comSerial != null)
											{
												if (MySerialCore.comSerial.IsOpen)
												{
													try { MySerialCore.comSerial.Close(); } catch { }
													try { MySerialCore.comSerial.Dispose(); } catch { }
												}
											}
										}
									}
									catch { }

									// These defaults are used unless an "amp" rule matches: chunks
									// of 2 and a delay of 1000.
									int chunksize = 2, delayms = 1000;

									if (Global.f.callconsoletype == "amp")
									{
										if (Global.f.chunk != null && Global.f.chunk.Length > 0)
										{
											try
											{
												// Each rule has the form "min-max,sizeK,delay", and
												// the first rule whose byte range covers the image
												// wins. For example, "0-50000,1.5,800" with a
												// 30000-byte image gives chunksize 1500 and delay
												// 800. A rule that cannot be parsed ends the search
												// and keeps whatever was already set.
												for (int i = 0; i < Global.f.chunk.Length; i++)
												{
													var chunks = Global.f.chunk[i].Split(',');
													if (chunks.Length >= 3)
													{
														var mb = chunks[0].ToString().Split('-');
														if (mb.Length >= 2)
														{
															if (imagebyte1.Length >= Convert.ToInt32(mb[0]) && imagebyte1.Length <= Convert.ToInt32(mb[1]))
															{
																chunksize = Convert.ToInt32(Convert.ToDouble(chunks[1].ToString()) * 1000);
																delayms = Convert.ToInt32(chunks[2].ToString());
																break;
															}
														}
													}
												}
											}
											catch (ObjectDisposedException)
											{ }
											catch { }

										}
									}


									// The compressed bytes are written to image.bin in the startup
									// folder. The console process gets that path along with the
									// port name and baud rate of the active serial wrapper.
									File.WriteAllBytes(Application.StartupPath + @"\image.bin", imagebyte1);
									ConsoleCall consoleCall = new ConsoleCall();

									if (Global.f.serialType != (int)QrDisplay.EnumType.SerialType.SerialPortStream)
										consoleCall.start(MySerial.portName, MySerial.baudRate.ToString(), Application.StartupPath + @"\image.bin", Global.f.callconsoletype, chunksize, delayms);
									else
										consoleCall.start(MySerialCore.portName, MySerialCore.baudRate.ToString(), Application.StartupPath + @"\image.bin", Global.f.callconsoletype, chunksize, delayms);
									Thread.Sleep(100);
								}
							}
							else if (Global.f.displayType.Trim().ToLower() == "console".ToLower())
							{
								// console writes the 16-bit bitmap bytes directly. If atpending is
								// set, that text and a newline are sent 500 ms later.
								if (checkPort(showMsg))
								{
									Open(showMsg);
									SendByte.Write(Global.f.ToBmp16(resized1));

									if (!string.IsNullOrWhiteSpace(Global.f.atpending))
									{
										Thread.Sleep(500);
										SendByte.Write(Global.f.atpending + Environment.NewLine);
									}

								}
							}
							else
							{
								// Any other display type falls back to writing the 16-bit bitmap
								// over serial, but only when checkPort succeeds.
								if (checkPort(showMsg))
								{
									Open(showMsg);
									SendByte.Write(Global.f.ToBmp16(resized1));
								}
							}

							// Only the encoder's copy is disposed. resized is still shown in the
							// picture box.
							resized1.Dispose();
						}
						else
						{
							// The "http" type gets a smaller 240×320 image, which is sent as
							// RGB565 bytes over serial.
							Bitmap resized = new Bitmap(mergedImage, new Size(240, 320));

							Bitmap resized1 = new Bitmap(mergedImage, new Size(240, 320));

							try
							{
								Global.mainform.pictureBox1.Invoke(new Action(delegate ()
								{
									Global.mainform.pictureBox1.Image = resized;
								}));
							}
							catch { }

							try
							{
								preImage = resized;
							}
							catch { }

							if (checkPort(showMsg))
							{
								Open(showMsg);
								SendByte.Write(Global.f.RGB565(resized1));
							}
							resized1.Dispose();
						}
					}
					else if (Global.f.displayType.Trim().ToLower() == "imagehttp")
					{
						// imagehttp shows a random picture from the Landscape folder, sized
						// 800×480. It draws no amount or reference, and it uploads to
						// Global.f.wifijpgApi1.
						try
						{
							Global.mainform.pictureBox1.Invoke(new Action(delegate ()
							{
								Global.mainform.pictureBox1.Image = null;
							}));
						}
						catch { }

						string imagePath = "";
						string imageFolder = Transaction.resource_folder + @"\Landscape";
						var imageExtensions = Global.f.imageExtensions;
						// Each file's lower-cased extension, including its dot (".JPG" becomes
						// ".jpg"), is looked up in Global.f.imageExtensions. Directory.GetFiles
						// throws if the folder is missing, and the outer catch handles that.
						string[] imageFiles = Directory.GetFiles(imageFolder, "*.*").Where(file => imageExtensions.Contains(Path.GetExtension(file).ToLower())).ToArray();
						if (imageFiles.Length != 0)
						{
							Random random = new Random();
							// One of the matching files is picked at random. If the folder holds
							// no matching file, landscape.png in the resource folder is used
							// instead.
							imagePath = imageFiles[random.Next(imageFiles.Length)];
						}
						else
						{
							imagePath = Transaction.resource_folder + @"\landscape.png";
						}
						if (string.IsNullOrWhiteSpace(imagePath))
						{
							imagePath = Transaction.resource_folder + @"\landscape.png";
						}

						Image displayImage = Image.FromFile(Path.GetFullPath(imagePath));
						Bitmap resized = new Bitmap(displayImage, new Size(800, 480));

						try
						{
							Global.mainform.pictureBox1.Invoke(new Action(delegate ()
							{
								Global.mainform.pictureBox1.Image = resized;
							}));
						}
						catch { }

						byte[] compressedImageBytes = null;
						byte[] imageBytes;
						using (var imageStream = new MemoryStream())
						{
							resized.Save(imageStream, ImageFormat.Jpeg);
							imageBytes = imageStream.ToArray();
						}

						// The same KB limit applies, with quality stepping down by 5 from 100
						// until the image fits, for at most 20 encodes.
						if (Global.f.imagesize > 0)
						{
							int maxImageSize = Global.f.imagesize * 1024;
							if (imageBytes.Length > maxImageSize)
							{
								int quality = 100;
								do
								{
									using (var compressedStream = new MemoryStream())
									{
										var jpgEncoder = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
										var encoderParameters = new EncoderParameters(1);
										encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
										resized.Save(compressedStream, jpgEncoder, encoderParameters);
										compressedImageBytes = compressedStream.ToArray();
									}
									quality -= 5;
								} while (compressedImageBytes.Length > maxImageSize && quality > 0);
							}
							else
							{
								compressedImageBytes = imageBytes;
							}
						}
						else
						{
							compressedImageBytes = imageBytes;
						}
						try
						{
							Global.mainform.label35.Invoke(new Action(delegate ()
							{
								Global.mainform.label35.Visible = true;
							}));
						}
						catch { }

						// This upload and the audio calls below go to wifijpgApi1, not wifijpgApi,
						// but follow the same three audio modes as wifiap.
						var client = new RestClient(Global.f.wifijpgApi1 + @"upload_image.php");
						client.Timeout = 10000;
						var request = new RestRequest(Method.POST);
						request.AlwaysMultipartFormData = true;
						request.AddFile("file", compressedImageBytes, DateTime.Now.Ticks + @".jpeg", @"image/jpeg");
						IRestResponse response = client.Execute(request);
						try
						{
							if (Global.f.playaudio)
							{
								if (!Global.f.texttomp3 && !Global.f.mp3astext)
								{
									var client1 = new RestClient(Global.f.wifijpgApi1 + @"upload_audio.php");
									client1.Timeout = 10000;
									var request1 = new RestRequest(Method.GET);
									IRestResponse response1 = client1.Execute(request1);
								}
								else if (Global.f.mp3astext == true)
								{
									if (!string.IsNullOrWhiteSpace(Global.f.pendingVoice))
									{
										var vamt = Regex.Replace(Global.f.pendingVoice, Transaction.pattam, amount, RegexOptions.IgnoreCase);
										var client1 = new RestClient(Global.f.wifijpgApi1 + @"upload_audiotxt.php?text=" + vamt + "&lang=" + Global.f.voicelang);
										client1.Timeout = 10000;
										var request1 = new RestRequest(Method.GET);
										IRestResponse response1 = client1.Execute(request1);
									}
								}
								else
								{
									if (!string.IsNullOrWhiteSpace(Global.f.pendingVoice))
									{
										var vamt = Regex.Replace(Global.f.pendingVoice, Transaction.pattam, amount, RegexOptions.IgnoreCase);
										TextToMp3 textToMp3 = new TextToMp3();
										byte[] amtbyte = textToMp3.ConvertTextToMp3(Transaction.langMp3, orderid, vamt, Global.f.savewav, Global.f.savemp3);
										if (amtbyte != null && amtbyte.Length != 0)
										{
											amtbyte = EnsureSizeLimit(amtbyte, Global.f.mp3size * 1024);
											var client1 = new RestClient(Global.f.wifijpgApi1 + @"upload_audioamt.php");
											client1.Timeout = 10000;
											var request1 = new RestRequest(Method.POST);
											request1.AlwaysMultipartFormData = true;
											request1.AddFile(@"upload_audioamt.php", amtbyte, DateTime.Now.Ticks + @".mp3", @"audio/mp3");
											IRestResponse response1 = client1.Execute(request1);
										}
									}
								}
							}
						}
						catch { }
					}
					else if (Global.f.displayType.Trim().ToLower() == "imagehttpv")
					{
						// imagehttpv is the portrait version of imagehttp. It uses the Portrait
						// folder, falls back to portrait.png and uses an 800-pixel-tall 480×800
						// image.
						try
						{
							Global.mainform.pictureBox1.Invoke(new Action(delegate ()
							{
								Global.mainform.pictureBox1.Image = null;
							}));
						}
						catch { }

						string imagePath = "";
						string imageFolder = Transaction.resource_folder + @"\Portrait";
						var imageExtensions = Global.f.imageExtensions;
						string[] imageFiles = Directory.GetFiles(imageFolder, "*.*").Where(file => imageExtensions.Contains(Path.GetExtension(file).ToLower())).ToArray();
						if (imageFiles.Length != 0)
						{
							Random random = new Random();
							imagePath = imageFiles[random.Next(imageFiles.Length)];
						}
						else
						{
							imagePath = Transaction.resource_folder + @"\portrait.png";
						}
						if (string.IsNullOrWhiteSpace(imagePath))
						{
							imagePath = Transaction.resource_folder + @"\portrait.png";
						}

						Image displayImage = Image.FromFile(Path.GetFullPath(imagePath));
						Bitmap resized = new Bitmap(displayImage, new Size(480, 800));

						try
						{
							Global.mainform.pictureBox1.Invoke(new Action(delegate ()
							{
								Global.mainform.pictureBox1.Image = resized;
							}));
						}
						catch { }

						byte[] compressedImageBytes = null;
						byte[] imageBytes;
						using (var imageStream = new MemoryStream())
						{
							resized.Save(imageStream, ImageFormat.Jpeg);
							imageBytes = imageStream.ToArray();
						}

						if (Global.f.imagesize > 0)
						{
							int maxImageSize = Global.f.imagesize * 1024;
							if (imageBytes.Length > maxImageSize)
							{
								int quality = 100;
								do
								{
									using (var compressedStream = new MemoryStream())
									{
										var jpgEncoder = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
										var encoderParameters = new EncoderParameters(1);
										encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
										resized.Save(compressedStream, jpgEncoder, encoderParameters);
										compressedImageBytes = compressedStream.ToArray();
									}
									quality -= 5;
								} while (compressedImageBytes.Length > maxImageSize && quality > 0);
							}
							else
							{
								compressedImageBytes = imageBytes;
							}
						}
						else
						{
							compressedImageBytes = imageBytes;
						}
						try
						{
							Global.mainform.label35.Invoke(new Action(delegate ()
							{
								Global.mainform.label35.Visible = true;
							}));
						}
						catch { }

						var client = new RestClient(Global.f.wifijpgApi1 + @"upload_image.php");
						client.Timeout = 10000;
						var request = new RestRequest(Method.POST);
						request.AlwaysMultipartFormData = true;
						request.AddFile("file", compressedImageBytes, DateTime.Now.Ticks + @".jpeg", @"image/jpeg");
						IRestResponse response = client.Execute(request);
						try
						{
							if (Global.f.playaudio)
							{
								if (!Global.f.texttomp3 && !Global.f.mp3astext)
								{
									var client1 = new RestClient(Global.f.wifijpgApi1 + @"upload_audio.php");
									client1.Timeout = 10000;
									var request1 = new RestRequest(Method.GET);
									IRestResponse response1 = client1.Execute(request1);
								}
								else if (Global.f.mp3astext == true)
								{
									if (!string.IsNullOrWhiteSpace(Global.f.pendingVoice))
									{
										var vamt = Regex.Replace(Global.f.pendingVoice, Transaction.pattam, amount, RegexOptions.IgnoreCase);
										var client1 = new RestClient(Global.f.wifijpgApi1 + @"upload_audiotxt.php?text=" + vamt + "&lang=" + Global.f.voicelang);
										client1.Timeout = 10000;
										var request1 = new RestRequest(Method.GET);
										IRestResponse response1 = client1.Execute(request1);
									}
								}
								else
								{
									if (!string.IsNullOrWhiteSpace(Global.f.pendingVoice))
									{
										var vamt = Regex.Replace(Global.f.pendingVoice, Transaction.pattam, amount, RegexOptions.IgnoreCase);
										TextToMp3 textToMp3 = new TextToMp3();
										byte[] amtbyte = textToMp3.ConvertTextToMp3(Transaction.langMp3, orderid, vamt, Global.f.savewav, Global.f.savemp3);
										if (amtbyte != null && amtbyte.Length != 0)
										{
											amtbyte = EnsureSizeLimit(amtbyte, Global.f.mp3size * 1024);
											var client1 = new RestClient(Global.f.wifijpgApi1 + @"upload_audioamt.php");
											client1.Timeout = 10000;
											var request1 = new RestRequest(Method.POST);
											request1.AlwaysMultipartFormData = true;
											request1.AddFile(@"upload_audioamt.php", amtbyte, DateTime.Now.Ticks + @".mp3", @"audio/mp3");
											IRestResponse response1 = client1.Execute(request1);
										}
									}
								}
							}
						}
						catch { }
					}
					else
					{
						// Only the imagecom type reaches this branch. Global.f.portrait chooses
						// between a landscape picture at 800×480 and a portrait one at 480×800.
						// The JPEG is then streamed over serial with the same handshake as
						// comjpeg.
						byte[] compressedImageBytes = null;
						if (!Global.f.portrait)
						{
							try
							{
								Global.mainform.pictureBox1.Invoke(new Action(delegate ()
								{
									Global.mainform.pictureBox1.Image = null;
								}));
							}
							catch { }

							string imagePath = "";
							string imageFolder = Transaction.resource_folder + @"\Landscape";
							var imageExtensions = Global.f.imageExtensions;
							string[] imageFiles = Directory.GetFiles(imageFolder, "*.*").Where(file => imageExtensions.Contains(Path.GetExtension(file).ToLower())).ToArray();
							if (imageFiles.Length != 0)
							{
								Random random = new Random();
								imagePath = imageFiles[random.Next(imageFiles.Length)];
							}
							else
							{
								imagePath = Transaction.resource_folder + @"\landscape.png";
							}
							if (string.IsNullOrWhiteSpace(imagePath))
							{
								imagePath = Transaction.resource_folder + @"\landscape.png";
							}

							Image displayImage = Image.FromFile(Path.GetFullPath(imagePath));
							Bitmap resized = new Bitmap(displayImage, new Size(800, 480));

							try
							{
								Global.mainform.pictureBox1.Invoke(new Action(delegate ()
								{
									Global.mainform.pictureBox1.Image = resized;
								}));
							}
							catch { }

							byte[] imageBytes;
							using (var imageStream = new MemoryStream())
							{
								resized.Save(imageStream, ImageFormat.Jpeg);
								imageBytes = imageStream.ToArray();
							}

							if (Global.f.imagesize > 0)
							{
								int maxImageSize = Global.f.imagesize * 1024;
								if (imageBytes.Length > maxImageSize)
								{
									int quality = 100;
									do
									{
										using (var compressedStream = new MemoryStream())
										{
											var jpgEncoder = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
											var encoderParameters = new EncoderParameters(1);
											encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
											resized.Save(compressedStream, jpgEncoder, encoderParameters);
											compressedImageBytes = compressedStream.ToArray();
										}
										quality -= 5;
									} while (compressedImageBytes.Length > maxImageSize && quality > 0);
								}
								else
								{
									compressedImageBytes = imageBytes;
								}
							}
							else
							{
								compressedImageBytes = imageBytes;
							}
							try
							{
								Global.mainform.label35.Invoke(new Action(delegate ()
								{
									Global.mainform.label35.Visible = true;
								}));
							}
							catch { }
						}
						else
						{
							try
							{
								Global.mainform.pictureBox1.Invoke(new Action(delegate ()
								{
									Global.mainform.pictureBox1.Image = null;
								}));
							}
							catch { }

							string imagePath = "";
							string imageFolder = Transaction.resource_folder + @"\Portrait";
							var imageExtensions = Global.f.imageExtensions;
							string[] imageFiles = Directory.GetFiles(imageFolder, "*.*").Where(file => imageExtensions.Contains(Path.GetExtension(file).ToLower())).ToArray();
							if (imageFiles.Length != 0)
							{
								Random random = new Random();
								imagePath = imageFiles[random.Next(imageFiles.Length)];
							}
							else
							{
								imagePath = Transaction.resource_folder + @"\portrait.png";
							}
							if (string.IsNullOrWhiteSpace(imagePath))
							{
								imagePath = Transaction.resource_folder + @"\portrait.png";
							}

							Image displayImage = Image.FromFile(Path.GetFullPath(imagePath));
							Bitmap resized = new Bitmap(displayImage, new Size(480, 800));

							try
							{
								Global.mainform.pictureBox1.Invoke(new Action(delegate ()
								{
									Global.mainform.pictureBox1.Image = resized;
								}));
							}
							catch { }

							byte[] imageBytes;
							using (var imageStream = new MemoryStream())
							{
								resized.Save(imageStream, ImageFormat.Jpeg);
								imageBytes = imageStream.ToArray();
							}

							if (Global.f.imagesize > 0)
							{
								int maxImageSize = Global.f.imagesize * 1024;
								if (imageBytes.Length > maxImageSize)
								{
									int quality = 100;
									do
									{
										using (var compressedStream = new MemoryStream())
										{
											var jpgEncoder = ImageCodecInfo.GetImageDecoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
											var encoderParameters = new EncoderParameters(1);
											encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
											resized.Save(compressedStream, jpgEncoder, encoderParameters);
											compressedImageBytes = compressedStream.ToArray();
										}
										quality -= 5;
									} while (compressedImageBytes.Length > maxImageSize && quality > 0);
								}
								else
								{
									compressedImageBytes = imageBytes;
								}
							}
							else
							{
								compressedImageBytes = imageBytes;
							}
							try
							{
								Global.mainform.label35.Invoke(new Action(delegate ()
								{
									Global.mainform.label35.Visible = true;
								}));
							}
							catch { }
						}

						// The serial transfer runs only when an image was encoded. Unlike comjpeg,
						// it does not set sendCheckjpeg.
						if (compressedImageBytes != null)
						{
							Open(showMsg);
							try
							{
								Global.mainform.label35.Invoke(new Action(delegate ()
								{
									Global.mainform.label35.Visible = true;
								}));
							}
							catch { }

							Global.f.readserialdata = "";
							// The header format and the 5-second ready wait are the same as for
							// comjpeg.
							string imageHeader = "IMG:" + DateTime.Now.Ticks.ToString() + ":SIZE:" + compressedImageBytes.Length.ToString() + "#END";
							SendByte.WriteWithoutNewLine(imageHeader);

							int waitReady = 0;
							string readyReply = "";
							while (waitReady < 500)
							{
								try
								{
									string serialData = Global.f.readserialdata;
									if (!string.IsNullOrWhiteSpace(serialData))
									{
										readyReply = serialData;
										if (serialData.ToLower().Trim().Contains("ready") || serialData.ToLower().Trim().Contains("ok"))
										{
											readyReply = "ok";
											break;
										}
									}
								}
								catch (ObjectDisposedException)
								{ }
								catch { }
								Thread.Sleep(10);
								waitReady++;
							}

							// Only a reply that broke out of the ready loop passes, so a silent or
							// unexpected device means nothing more is sent.
							if (readyReply.ToLower().Trim() == "ready" || readyReply.ToLower().Trim() == "ok")
							{
								Global.f.readserialdata = "";
								SendByte.WriteWithChunk(compressedImageBytes);
								try
								{
									int waitDone = 0;
									while (waitDone < 500)
									{
										try
										{
											string serialData = Global.f.readserialdata;
											if (!string.IsNullOrWhiteSpace(serialData))
											{
												if (serialData.ToLower().Trim().Contains("done") || serialData.ToLower().Trim().Contains("saved"))
												{
													break;
												}
											}
										}
										catch (ObjectDisposedException)
										{ }
										catch { }
										Thread.Sleep(10);
										waitDone++;
									}
								}
								catch { }
								try
								{
									// The audio follows the same rules as the comjpeg path: the
									// PLAY command when texttomp3 is off, otherwise an MP3
									// handshake that needs mp3size above zero.
									if (Global.f.playaudio)
									{
										if (!Global.f.texttomp3)
										{
											SendByte.WriteWithoutNewLine("PLAY");
										}
										else if (!string.IsNullOrWhiteSpace(Global.f.pendingVoice))
										{
											var vamt = Regex.Replace(Global.f.pendingVoice, Transaction.pattam, amount, RegexOptions.IgnoreCase);
											TextToMp3 textToMp3 = new TextToMp3();
											byte[] amtbyte = textToMp3.ConvertTextToMp3(Transaction.langMp3, orderid, vamt, Global.f.savewav, Global.f.savemp3);
											if (amtbyte != null && Global.f.mp3size > 0)
											{
												amtbyte = EnsureSizeLimit(amtbyte, Global.f.mp3size * 1024);
												Global.f.readserialdata = "";
												string audioHeader = "MP3:" + DateTime.Now.Ticks.ToString() + ":MP3SIZE:" + amtbyte.Length.ToString() + "#END";
												SendByte.WriteWithoutNewLine(audioHeader);

												int waitAudioReady = 0;
												string audioReply = "";
												while (waitAudioReady < 500)
												{
													try
													{
														string serialData = Global.f.readserialdata;
														if (!string.IsNullOrWhiteSpace(serialData))
														{
															audioReply = serialData;
															if (serialData.ToLower().Trim().Contains("ready") || serialData.ToLower().Trim().Contains("ok"))
															{
																audioReply = "ok";
																break;
															}
														}
													}
													catch (ObjectDisposedException)
													{ }
													catch { }
													Thread.Sleep(10);
													waitAudioReady++;
												}

												if (audioReply.ToLower().Trim() == "ready" || audioReply.ToLower().Trim() == "ok")
												{
													Global.f.readserialdata = "";
													SendByte.WriteWithChunk(amtbyte);
													int waitAudioDone = 0;
													while (waitAudioDone < 500)
													{
														try
														{
															string serialData = Global.f.readserialdata;
															if (!string.IsNullOrWhiteSpace(serialData))
															{
																if (serialData.ToLower().Trim().Contains("mp3done") || serialData.ToLower().Trim().Contains("mp3saved"))
																{
																	break;
																}
															}
														}
														catch (ObjectDisposedException)
														{ }
														catch { }
														Thread.Sleep(10);
														waitAudioDone++;
													}
												}
											}
										}
									}
								}
								catch { }
							}
						}
					}

					// The welcome screen is scheduled again only when autosetwelcometime1 is
					// positive and onPending, trimmed and lower-cased, equals Language.Y. Any
					// thread still running is aborted first so there are never two at once.
					if (Global.f.autosetwelcometime1 > 0 && Global.f.onPending.ToLower().Trim() == Language.Y)
					{
						try
						{
							try
							{
								if (showWelcomeScreen != null)
								{
									if (showWelcomeScreen.IsAlive)
									{
										lock (Global.f._ConsoleLock)
										{
											showWelcomeScreen.Abort();
										}
									}
								}
							}
							catch (ThreadAbortException)
							{ }
							catch { }

							try
							{
								// start and showWelcomeScreen are shared fields. The next call to
								// this method uses them to find and abort this thread.
								start = new ParameterizedThreadStart(this.ShowWelcomeMethod1);
								showWelcomeScreen = new System.Threading.Thread(start);
								showWelcomeScreen.Start("");
							}
							catch { }
						}
						catch { }
					}

					// The advertisement timer is re-armed only for these types. android, mqtt, com
					// and the fallback serial types leave checkadflag cleared after the wait at
					// the top.
					if (Global.f.displayType.Trim().ToLower() == "wifi" || Global.f.displayType.Trim().ToLower() == "imagehttp" || Global.f.displayType.Trim().ToLower() == "imagecom" || Global.f.displayType.Trim().ToLower() == "imagehttpv" || Global.f.displayType.Trim().ToLower() == "wifiap" || Global.f.displayType.Trim().ToLower() == "comjpeg" || Global.f.displayType.Trim().ToLower() == "http".Trim().ToLower() || Global.f.displayType.Trim().ToLower() == "wifily".Trim().ToLower() || Global.f.displayType.Trim().ToLower() == "console".Trim().ToLower() || Global.f.displayType.Trim().ToLower() == "consolesub".ToLower())
					{
						if (Global.f.advertisementTime > 0 && Global.f.onPending1.ToLower().Trim() == Language.Y)
						{
							try
							{
								try
								{
									// Setting checkadflag back to true and resetting waitad to 0
									// lets the advertisement loop start counting again from zero.
									Global.f.checkadflag = true;
									Global.f.waitad = 0;

								}
								catch (ThreadAbortException)
								{ }
								catch { }

							}
							catch { }
						}
					}
				}
				catch (ObjectDisposedException)
				{
				}
				catch (Exception ex)
				{
					// ObjectDisposedException, handled just above, is ignored without a trace. Any
					// other failure is shown when showMsg is true and is always logged with its
					// type and stack trace.
					if (showMsg) { MessageBox.Show(ex.Message); }
					try
					{
						Writer.Log(Environment.NewLine + DateTime.Now + Environment.NewLine + "调试错误" + ex.Message.ToString() + Environment.NewLine + ex.GetType() + Environment.NewLine + ex.StackTrace.ToString());
					}
					catch { }
				}
				finally
				{
					// The disposals run in finally so the source image and the GDI handles are
					// freed on every path. The shown bitmaps are not released here because the
					// picture box and preImage keep them; the encoder's copy is released once sent.
					try
					{
						if (mergedImage != null) mergedImage.Dispose();

						if (graphics != null) graphics.Dispose();

						if (coin != null) coin.Dispose();

						if (poweredby != null) poweredby.Dispose();
					}
					catch (ObjectDisposedException)
					{ }
					catch { }
				}

				// The flag is restored here, after the finally block has run. An exception thrown
				// before the main try, such as a null argument, leaves it false.
				Global.f.checkqrload = true;
			}
			return;

		}
	}
}
