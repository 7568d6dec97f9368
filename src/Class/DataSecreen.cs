/*
 * Declares three property-only classes: two identical pairs of string data and type, and one
 * holding a string array with a float time_taken.
 */
using System;

namespace QrDisplay.Class
{
    public class QRReadPOJO
    {
        public String data { get; set; }
        public String type { get; set; }
    }
    public class Class1
    {
        public String data { get; set; }
        public String type { get; set; }
    }

    public class SSPOJO
    {
        public String[] text { get; set; }
        public float time_taken { get; set; }
    }
}
