using System.Drawing;

namespace QrDisplay.Properties
{
    /// <summary>
    /// The pictures the program draws with. Their art is not here: each is a blank placeholder
    /// of its size, in its colour where the name is one.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Green { get { return Blank(16, 16, Color.Green); } }
        internal static Bitmap Red { get { return Blank(16, 16, Color.Red); } }
        internal static Bitmap waiting_picture { get { return Blank(300, 300, Color.White); } }

        private static Bitmap Blank(int width, int height, Color color)
        {
            var bitmap = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(color);
            }
            return bitmap;
        }
    }
}
