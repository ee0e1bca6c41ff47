using System;
using System.IO;
using System.Windows.Forms;

namespace Desktop.WinForms;

// The base window of a file's document: it keeps the file's path and kind, and hands failures to the caller's reporter.
public abstract class SharedFileDocumentForm : Form
{
    private readonly Action<Exception, string> _exceptionReporter;
    private readonly string _kind;

    protected SharedFileDocumentForm(string path, Action<Exception, string> exceptionReporter, string kind)
    {
        FilePath = path;
        _exceptionReporter = exceptionReporter;
        _kind = kind;
        Text = Path.GetFileName(path);
    }

    public string FilePath { get; }

    protected TabControl CreateTabs() => new() { Dock = DockStyle.Fill };

    protected void AddPropertiesTab(TabControl tabs, string title)
    {
        // Read from the file now, so the tab shows it as it was opened.
        var file = new FileInfo(FilePath);
        var list = new ListView { Dock = DockStyle.Fill, View = View.Details, Columns = { { "Property", 100 }, { "Value", 400 } } };
        foreach (var (name, value) in new[] { ("Name", file.Name), ("Kind", _kind), ("Folder", file.DirectoryName), ("Size", $"{file.Length:N0} bytes"), ("Modified", file.LastWriteTime.ToString()) })
            list.Items.Add(new ListViewItem(new[] { name, value }));
        tabs.TabPages.Add(new TabPage(title) { Controls = { list } });
    }

    protected void HandleFailure(Exception exception, string action) => _exceptionReporter(exception, action);
}
