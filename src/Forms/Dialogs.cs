using System.Windows.Forms;

namespace QrDisplay
{
    // The message dialogs that MainModule keeps a reference to (Dia, Dia1, Dia2).
    public class Dialog : Form
    {
    }

    public class Dialog1 : Form
    {
    }

    public class Dialog2 : Form
    {
    }
}
