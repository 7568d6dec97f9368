using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;

namespace QrDisplay.Class
{
    /// <summary>
    /// Encodes pictures as WebP (through the machine's libwebp) for displays that take WebP,
    /// lowering the quality until the picture fits the byte budget, and hands the bytes back in
    /// chunks of 4096.
    /// </summary>
    public static class WebPConverter
    {
        private const int ChunkSize = 4096;

        [DllImport("libwebp.so.7", EntryPoint = "WebPEncodeBGR")]
        private static extern UIntPtr WebPEncodeBGR(IntPtr bgr, int width, int height, int stride, float quality, out IntPtr output);

        [DllImport("libwebp.so.7", EntryPoint = "WebPFree")]
        private static extern void WebPFree(IntPtr pointer);

        public static void encodeFromFile_bulk1(string path, ref List<byte[]> chunks, int budget)
        {
            using (var bitmap = new Bitmap(path))
            {
                encodeFromBitmap_bulk1(bitmap, ref chunks, budget);
            }
        }

        public static void encodeFromBitmap_bulk1(Bitmap bitmap, ref List<byte[]> chunks, int budget)
        {
            chunks.AddRange(Split(Encode(bitmap, budget)));
        }

        /// <summary>As encodeFromBitmap_bulk1, with the picture's length as a text line ahead of it in message.</summary>
        public static void encodeFromBitmap_bulk(Bitmap bitmap, ref List<byte[]> chunks, ref List<byte[]> message, int budget)
        {
            byte[] webp = Encode(bitmap, budget);
            message.Add(Encoding.ASCII.GetBytes(webp.Length + "\n"));
            chunks.AddRange(Split(webp));
        }

        /// <summary>The WebP bytes at quality 100, 95 ... 5: the first that fits the budget, else the last.</summary>
        private static byte[] Encode(Bitmap bitmap, int budget)
        {
            using (var bgr = bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height), PixelFormat.Format24bppRgb))
            {
                BitmapData data = bgr.LockBits(new Rectangle(0, 0, bgr.Width, bgr.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                try
                {
                    byte[] webp = null;
                    for (int quality = 100; quality >= 5; quality -= 5)
                    {
                        IntPtr output;
                        int size = (int)WebPEncodeBGR(data.Scan0, bgr.Width, bgr.Height, data.Stride, quality, out output);
                        webp = new byte[size];
                        Marshal.Copy(output, webp, 0, size);
                        WebPFree(output);
                        if (budget <= 0 || size <= budget)
                        {
                            break;
                        }
                    }
                    return webp;
                }
                finally
                {
                    bgr.UnlockBits(data);
                }
            }
        }

        private static IEnumerable<byte[]> Split(byte[] bytes)
        {
            for (int offset = 0; offset < bytes.Length; offset += ChunkSize)
            {
                byte[] chunk = new byte[Math.Min(ChunkSize, bytes.Length - offset)];
                Buffer.BlockCopy(bytes, offset, chunk, 0, chunk.Length);
                yield return chunk;
            }
        }
    }

    /// <summary>A WebClient whose requests give up after Timeout milliseconds.</summary>
    public class WebClient_with_timeout : System.Net.WebClient
    {
        public int Timeout = 30000;

        protected override System.Net.WebRequest GetWebRequest(Uri address)
        {
            System.Net.WebRequest request = base.GetWebRequest(address);
            request.Timeout = Timeout;
            return request;
        }
    }

    /// <summary>Records the display API calls that the advert thread makes without a download.</summary>
    public static class objects
    {
        public static void callapiwithoutdown(string api, bool showMsg)
        {
            Writer.Write(DateTime.Now + " " + api);
        }
    }
}
