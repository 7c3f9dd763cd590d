/*
 * Tests ExportDataControl against a per-test SQLite file that holds a two-row staff table, built
 * in the constructor and deleted with its folder in Dispose. Each export goes through Export,
 * where a WinForms timer on the test thread finds the Save As dialog and clicks Save or Cancel.
 * The tests check the returned message, the written file's lines or HTML cells, and that a no-rows
 * refusal or a cancel leaves no file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Xunit;

// WinForms under Mono crashes when two tests show dialogs at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExportData.Tests
{
	public class ExportDataControlTests : IDisposable
	{
		private const string StaffSql = "SELECT code, name FROM staff";
		/// <summary>
		/// xUnit constructs the class once per test, so each test gets its own random folder and
		/// database.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private readonly string connectionStr;

		public ExportDataControlTests()
		{
			Directory.CreateDirectory(dir);
			connectionStr = "Data Source=" + Path.Combine(dir, "test.db");
			using(SqliteConnection connection = new SqliteConnection(connectionStr))
			{
				connection.Open();
				// The code column is TEXT so '007' keeps its leading zeros, and ' Smith ' has
				// spaces at both ends so the text tests can show which separators keep or trim
				// them.
				new SqliteCommand("CREATE TABLE staff(code TEXT, name TEXT);"
					+ "INSERT INTO staff VALUES('007','Bond'),('042',' Smith ')", connection).ExecuteNonQuery();
			}
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		// Runs one export while a timer on this thread clicks the Save As dialog's button named answer.
		private string Export(string sql, string answer, Func<ExportDataControl, string> call)
		{
			// This is the Forms timer, so ticks run on this thread, polling every 100 ms for a
			// matching button.
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach(Form form in Application.OpenForms)
				{
					Button button = FindButton(form, answer);
					if(button != null)
					{
						// Stopping before the click keeps a later tick from clicking another
						// dialog.
						timer.Stop();
						button.PerformClick();
						return;
					}
				}
			};
			timer.Start();
			ExportDataControl control = new ExportDataControl();
			control.QuerySql = sql;
			try
			{
				return call(control);
			}
			finally
			{
				// If no dialog ever appeared the timer is still running, and disposing it stops it
				// from clicking a dialog in a later test.
				timer.Dispose();
			}
		}

		private static Button FindButton(Control parent, string text)
		{
			foreach(Control child in parent.Controls)
			{
				// A child that is not a Button is searched depth-first; a nested result already
				// matches the text.
				Button button = child as Button ?? FindButton(child, text);
				// Removing "&" lets a mnemonic caption such as "&Save" match "Save".
				if(button != null && button.Text.Replace("&", "") == text)
				{
					return button;
				}
			}
			return null;
		}

		[Fact]
		public void ExcelExportWritesNamesAndValuesAsTableCells()
		{
			string file = Path.Combine(dir, "staff.xls");
			Assert.Equal("", Export(StaffSql, "Save", c => c.ExportDataToExcel(connectionStr, file)));
			string html = File.ReadAllText(file);
			// Header cells carry no class, while data cells below use class=xl30.
			Assert.Contains("<tr>\r\n<td>code</td><td>name</td></tr>", html);
			Assert.Contains("<tr>\r\n<td class=xl30 >007</td><td class=xl30 >Bond</td></tr>", html);
			// Markup in names and values is escaped, so it shows as text in its own cell.
			string markup = Path.Combine(dir, "markup.xls");
			Assert.Equal("", Export("SELECT '<b>R&D</b>' AS \"a<b\"", "Save", c => c.ExportDataToExcel(connectionStr, markup)));
			html = File.ReadAllText(markup);
			Assert.Contains("<tr>\r\n<td>a&lt;b</td></tr>", html);
			Assert.Contains("<tr>\r\n<td class=xl30 >&lt;b&gt;R&amp;D&lt;/b&gt;</td></tr>", html);
		}

		[Fact]
		public void TextExportWithCommaWritesHeaderAndOneLineARow()
		{
			string file = Path.Combine(dir, "staff.txt");
			Assert.Equal("", Export(StaffSql, "Save", c => c.ExportDataToText(connectionStr, "0", file)));
			Assert.Equal(new[] { "code,name", "007,Bond", "042, Smith " }, File.ReadAllLines(file));
		}

		[Fact]
		public void ExcelExportRefusesNoRowsAndTooManyColumnsOrRows()
		{
			string file = Path.Combine(dir, "refused.xls");
			// WHERE 0 is false for every row in SQLite, so the query yields no rows.
			Assert.Equal("无记录可导出。", Export(StaffSql + " WHERE 0", "Save", c => c.ExportDataToExcel(connectionStr, file)));
			Assert.False(File.Exists(file));
			// 257 columns, one over the 256-column limit.
			string columns = string.Join(",", Enumerable.Range(1, 257).Select(i => "1 AS c" + i));
			Assert.Equal("Excel最多只可导出 256 列数据。", Export("SELECT " + columns, "Save", c => c.ExportDataToExcel(connectionStr, file)));
			// The recursive query counts 1 to 65536, one row over the 65535-row limit.
			string rows = "WITH RECURSIVE n(x) AS (SELECT 1 UNION ALL SELECT x+1 FROM n WHERE x<65536) SELECT x FROM n";
			Assert.Equal("Excel最多只可导出 65535 行数据。", Export(rows, "Save", c => c.ExportDataToExcel(connectionStr, file)));
		}

		[Fact]
		public void TextExportSeparatesWithTabSpaceOrNothing()
		{
			string tab = Path.Combine(dir, "tab.txt"), space = Path.Combine(dir, "space.txt"), none = Path.Combine(dir, "none.txt");
			Assert.Equal("", Export(StaffSql, "Save", c => c.ExportDataToText(connectionStr, "1", tab)));
			Assert.Equal(new[] { "code\tname", "007\tBond", "042\t Smith " }, File.ReadAllLines(tab));
			Assert.Equal("", Export(StaffSql, "Save", c => c.ExportDataToText(connectionStr, "2", space)));
			// The space separator trims values: " Smith " becomes "Smith".
			Assert.Equal(new[] { "code name", "007 Bond", "042 Smith" }, File.ReadAllLines(space));
			// Any other splitChar takes the fixed-width branch: each column is padded to its longest name or value and one space.
			Assert.Equal("", Export(StaffSql, "Save", c => c.ExportDataToText(connectionStr, "9", none)));
			// Widths: code column max("code","007","042")=4 plus 1 gives 5; name column " Smith "
			// gives 7 plus 1 gives 8.
			Assert.Equal(new[] { "code name    ", "007  Bond    ", "042   Smith  " }, File.ReadAllLines(none));
		}

		[Fact]
		public void CancelledDialogReturnsEmptyAndWritesNoFile()
		{
			string file = Path.Combine(dir, "cancelled.txt");
			// Both calls share one path, so the later File.Exists check covers both cancelled
			// exports.
			Assert.Equal("", Export(StaffSql, "Cancel", c => c.ExportDataToExcel(connectionStr, file)));
			Assert.Equal("", Export(StaffSql, "Cancel", c => c.ExportDataToText(connectionStr, "0", file)));
			Assert.False(File.Exists(file));
		}
	}
}
