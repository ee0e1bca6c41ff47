/*
 * Shows a SQLite database file, opened read-only, as one grid tab per user table followed by a
 * file properties tab. Loading starts when the form is first shown. It opens a single connection,
 * lists the table names, then reads each table in full into its own grid on that same connection.
 * A database with no user tables gets a placeholder tab instead, and any loading failure goes to
 * HandleFailure.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using System.Windows.Forms;

namespace Desktop.WinForms;

public sealed class DatabaseDocumentForm : SharedFileDocumentForm
{
    private readonly TabControl _tabs;

    public DatabaseDocumentForm(string path, Action<Exception, string> exceptionReporter) : base(path, exceptionReporter, "SQLite database")
    {
        _tabs = CreateTabs();
        Controls.Add(_tabs);
        // Exceptions cannot escape this async handler because LoadDatabaseAsync catches everything
        // itself.
        Shown += async (_, _) => await LoadDatabaseAsync();
    }

    private async Task LoadDatabaseAsync()
    {
        try
        {
            var builder = new SqliteConnectionStringBuilder { DataSource = FilePath, Mode = SqliteOpenMode.ReadOnly };
            await using var connection = new SqliteConnection(builder.ToString());
            await connection.OpenAsync();
            await using var command = connection.CreateCommand();
            // Leaves out internal tables named sqlite_…; the underscore is escaped because LIKE
            // treats a bare _ as any single character.
            command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\' ORDER BY name";
            await using var tables = await command.ExecuteReaderAsync();
            var names = new List<string>();
            while (await tables.ReadAsync()) names.Add(tables.GetString(0));
            // Closes the name reader before the per-table queries run on the same connection.
            await tables.DisposeAsync();
            if (names.Count == 0) _tabs.TabPages.Add(new TabPage("Database") { Controls = { new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter, Text = "This database has no user tables." } } });
            foreach (var name in names) await AddTableAsync(connection, name);
            AddPropertiesTab(_tabs, "File properties");
        }
        catch (Exception ex) { HandleFailure(ex, "Open SQLite database"); }
    }

    private async Task AddTableAsync(SqliteConnection connection, string tableName)
    {
        await using var command = connection.CreateCommand();
        // Doubling embedded quotes keeps the identifier intact, so a table named a"b is queried as
        // "a""b".
        command.CommandText = "SELECT * FROM \"" + tableName.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
        await using var reader = await command.ExecuteReaderAsync();
        var grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, AutoGenerateColumns = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells, RowHeadersVisible = false };
        // Columns are named by position, so duplicate result names cannot clash; the object value
        // type allows mixed types in one column.
        for (var i = 0; i < reader.FieldCount; i++) grid.Columns.Add(new DataGridViewTextBoxColumn { Name = $"Column{i}", HeaderText = reader.GetName(i), ValueType = typeof(object), SortMode = DataGridViewColumnSortMode.Automatic });
        while (await reader.ReadAsync())
        {
            var values = new object[reader.FieldCount];
            reader.GetValues(values);
            // Nulls become null: the cell shows blank text, and sorting can compare null with any value,
            // where DBNull or an empty string beside numbers throws.
            grid.Rows.Add(values.Select(value => value is DBNull ? null : value).ToArray());
        }
        // The tab title carries the row count with group separators, for example orders (1,234).
        _tabs.TabPages.Add(new TabPage($"{tableName} ({grid.Rows.Count:N0})") { Controls = { grid } });
    }
}
