/*
 * Builds throwaway SQLite files, opens each in a DatabaseDocumentForm and checks the tabs it
 * produces. Open pumps the message loop until the window either shows its properties tab or hands
 * a failure to the reporter, which records the action in _action. The tests then read the tabs'
 * titles and controls, or the recorded action when loading failed.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Desktop.WinForms.Tests;

public class DatabaseDocumentFormTests
{
    /// <summary>
    /// Left null unless the reporter is called; xUnit makes a new instance for each test, so every
    /// test starts with null.
    /// </summary>
    private string _action;

    // Shows the window as the program does and pumps events until it has loaded or failed.
    private TabControl Open(string path)
    {
        var form = new DatabaseDocumentForm(path, (_, action) => _action = action);
        form.Show();
        var tabs = form.Controls.OfType<TabControl>().Single();
        // At most 500 passes, so a load that never ends or fails still returns.
        for (var i = 0; i < 500 && _action == null && !Titles(tabs).Contains("File properties"); i++) Application.DoEvents();
        return tabs;
    }

    private static string[] Titles(TabControl tabs) => tabs.TabPages.Cast<TabPage>().Select(tab => tab.Text).ToArray();

    private static string Database(string sql)
    {
        var path = Path.GetTempFileName();
        using var connection = new SqliteConnection($"Data Source={path}");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
        return path;
    }

    [Fact]
    public void ShowsEachTableWithItsRows()
    {
        // The doubled quote escapes one quote, so the second table is named a"b; each title adds
        // its row count in parentheses.
        var tabs = Open(Database("CREATE TABLE Orders(id, note); INSERT INTO Orders VALUES (1, NULL), (2, 'x'); CREATE TABLE \"a\"\"b\"(v); INSERT INTO \"a\"\"b\" VALUES (3);"));
        Assert.Equal(new[] { "Orders (2)", "a\"b (1)", "File properties" }, Titles(tabs));
        var grid = (DataGridView)tabs.TabPages[0].Controls[0];
        Assert.Equal(new[] { "id", "note" }, grid.Columns.Cast<DataGridViewColumn>().Select(column => column.HeaderText));
        // A NULL cell keeps a null value but displays as an empty string.
        Assert.Null(grid.Rows[0].Cells[1].Value);
        Assert.Equal("", grid.Rows[0].Cells[1].FormattedValue);
    }

    [Fact]
    public void SaysWhenThereAreNoTables()
    {
        var tabs = Open(Database("PRAGMA user_version = 1"));
        Assert.Equal(new[] { "Database", "File properties" }, Titles(tabs));
        Assert.Equal("This database has no user tables.", tabs.TabPages[0].Controls[0].Text);
    }

    [Fact]
    public void PropertiesNameTheFileAndItsKind()
    {
        var path = Database("PRAGMA user_version = 1");
        // The properties tab comes second, after the "Database" notice tab.
        var list = (ListView)Open(path).TabPages[1].Controls[0];
        var values = list.Items.Cast<ListViewItem>().Select(item => item.SubItems[1].Text).ToArray();
        Assert.Contains(Path.GetFileName(path), values);
        Assert.Contains("SQLite database", values);
    }

    [Fact]
    public void ReportsAFileThatIsNotADatabase()
    {
        var path = Path.GetTempFileName();
        // Plain text is not a SQLite file, so loading fails and the reporter gets the action name.
        File.WriteAllText(path, "plain text");
        Open(path);
        Assert.Equal("Open SQLite database", _action);
    }
}
