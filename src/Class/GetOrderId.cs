using System;

namespace QrDisplay.Class
{
    public static class GetOrderId
    {
        private static long last;

        /// <summary>A new order id from the clock (yyyyMMddHHmmssfff), never the same twice.</summary>
        public static string getOrderID()
        {
            lock (typeof(GetOrderId))
            {
                long id = Math.Max(long.Parse(DateTime.Now.ToString("yyyyMMddHHmmssfff")), last + 1);
                last = id;
                return id.ToString();
            }
        }
    }

    /// <summary>The QR API's answer to /getinvoiceid.</summary>
    public class QrCodePojo
    {
        public bool status;
        public string id;
        public string statusMsg;
    }
}
