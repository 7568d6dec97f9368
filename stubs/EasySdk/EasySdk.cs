// Stands in for the card terminal's payment SDK (easysdk, EasyHelper), which is not to be had: the pay function the terminal is set to, and a payment handed to it, logged.
namespace QrDisplay
{
    public class easysdk
    {
        // The terminal's pay function (EasyHelper.FuncAliPay or FuncWxPay); B30FuncType on B30 models.
        public static int FuncType;
        public static int B30FuncType;

        /// <summary>Starts a payment on the terminal; here it is only written to the log (Writer.Write).</summary>
        public void tradePayment(string orderid, int isonline, string payType, string amount)
        {
            Class.Writer.Write("tradePayment " + orderid + " " + isonline + " " + payType + " " + amount);
        }
    }

    public static class EasyHelper
    {
        public const int FuncAliPay = 1;
        public const int FuncWxPay = 2;
    }
}
