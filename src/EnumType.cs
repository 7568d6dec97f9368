namespace QrDisplay.EnumType
{
    /// <summary>
    /// Global.f.serialType: SerialPortStream (1) drives the display through Class.MySerialCore
    /// (System.IO.Ports); any other value through MySerial.
    /// </summary>
    public enum SerialType
    {
        SerialPortStream = 1
    }
}

namespace QrDisplay.Class
{
    /// <summary>Messages shown when a display setting is missing.</summary>
    public static class DataListMsg
    {
        public const string Port = "The display's serial port is not set.";
    }

    /// <summary>Display types named in code.</summary>
    public static class MySerialName
    {
        // A QR display on USB that needs no serial port of its own.
        public const string USBQR = "usbqr";
    }
}
