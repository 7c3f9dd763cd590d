/*
 * Runs one export from command-line arguments: "excel" in args[2] calls ExportDataToExcel, any
 * other value goes to ExportDataToText as the separator code, and an empty result prints as
 * success.
 */
using System;
using ExportData;

namespace ExportDemo
{
	/// <summary>
	/// Runs one export: ExportDemo connectionStr sql excel|0|1|2 defaultFileName
	/// </summary>
	class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			ExportDataControl control = new ExportDataControl();
			control.QuerySql = args[1];
			string result;
			if(args[2] == "excel")
			{
				result = control.ExportDataToExcel(args[0],args[3]);
			}
			else
			{
				result = control.ExportDataToText(args[0],args[2],args[3]);
			}
			Console.WriteLine(result == "" ? "The export succeeded." : result);
		}
	}
}
