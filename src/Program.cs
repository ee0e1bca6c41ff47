using System;
using System.Windows.Forms;

namespace Desktop.WinForms;

internal static class Program
{
    // The database file's path is the only argument; failures show in an error box titled with the action.
    [STAThread]
    private static void Main(string[] args) =>
        Application.Run(new DatabaseDocumentForm(args[0], (exception, action) => MessageBox.Show(exception.Message, action, MessageBoxButtons.OK, MessageBoxIcon.Error)));
}
