// Stand-in for the program's hidden string tables (StringStore, kgbOBx7BanbFa22Hp9, Translate).
// Their text is not recovered here: each call returns an opaque key made of its number alone
// ("/" and n), so a file named by one is still written and read back under the same name.
namespace QrDisplay
{
    public static class StringStore
    {
        public static string Get(int n) { return "/" + n; }
    }

    public static class Translate
    {
        public static string ToOpposite(int n) { return StringStore.Get(n); }
    }
}

namespace btFy13pd5uf4WC4h18
{
    public static class kgbOBx7BanbFa22Hp9
    {
        public static string ol99ukmDA(int n) { return QrDisplay.StringStore.Get(n); }
    }
}
