/*
 * UI delegate types; both Thread2ThreadCall forms take a params object array, and the R form
 * returns an object.
 */
using System.Windows.Forms;

namespace melvania.lib.Winc
{
    public delegate void ColorSelected(ToolStripItemClickedEventArgs e);

    public delegate void SetOwner(Form _f);

    public delegate void SetStatus(string _s);

    public delegate void Thread2ThreadCall(params object[] list);

    public delegate object Thread2ThreadCallR(params object[] list);
}
