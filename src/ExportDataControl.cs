/*
 * Exports the rows returned by the querySql statement from an Oracle database to a file the user
 * picks in a save dialog. The file is either an HTML table that Excel opens as a spreadsheet, or
 * delimited or fixed-width text. Each export method opens its own connection, runs the query,
 * streams rows from a forward-only reader into a StreamWriter, and releases the writer, reader and
 * connection in its finally block. QuerySql must be set before either method is called, because
 * both run it unchanged. Errors reach the caller as the returned message, and an empty string
 * means success or a cancelled dialog.
 */
using System;
using System.Windows.Forms;
using System.Data.OracleClient;
using System.IO;
using System.Net;
using System.Text;
using System.Collections;

namespace ExportData
{
	/// <summary>
	/// 数据导出控件类
	/// </summary>
	public class ExportDataControl
	{
		//查询SQL语句
		private string querySql = "";
		/// <summary>
		/// The SQL text run by both export methods, executed unchanged as an OracleCommand.
		/// </summary>
		public string QuerySql
		{
			get
			{
				return querySql; 
			}
			set
			{
				querySql = value; 
			}
		}

		/// <summary>
		/// 导出数据到EXCEL
		/// </summary>
		/// <param name="connectionStr">连接字符串</param>
		/// <param name="defaultFileName">默认文件名</param>
		/// <returns>返回结果字符串(为空成功)</returns>
		public string ExportDataToExcel(string connectionStr,string defaultFileName)
		{
			// Stays empty when the user cancels the dialog, so a cancel returns the same value as
			// a successful export.
			string result = "";

			// These start as null so the finally block can tell which resources were actually
			// created before a failure.
			OracleConnection myConnection = null;         
			OracleDataReader reader = null;               
			StreamWriter sw = null;

			try
			{
				SaveFileDialog saveFileDialog1 = new SaveFileDialog();

				//设置SaveFileDialog的属性值
				saveFileDialog1.Filter = "Excel文件|*.xls";
				saveFileDialog1.FilterIndex = 1; 
				saveFileDialog1.RestoreDirectory = true;
				saveFileDialog1.FileName = defaultFileName;

				//弹出另存为对话框
				if(saveFileDialog1.ShowDialog() == DialogResult.OK)
				{
					//建立连接对象
					myConnection = new OracleConnection(connectionStr);
					//打开连接
					myConnection.Open();
					//建立Command对象
					OracleCommand myCommand = new OracleCommand(querySql,myConnection);
					//执行语句
					reader = myCommand.ExecuteReader();
					//判断结果集是否为空
					if(!reader.HasRows)
					{
						// Every exception thrown here is caught below, and only its message is
						// returned, so these checks act as user-facing errors.
						throw new Exception("无记录可导出。");
					}
					//判断结果集列数
					if(reader.FieldCount>256)
					{
						// A limit of 256 columns matches the .xls sheet width.
						throw new Exception("Excel最多只可导出 256 列数据。");
					}
					//建立输出StreamWriter对象
					string fileName = saveFileDialog1.FileName;
					// Encoding.Default writes in the system's ANSI code page, and the existing
					// file is overwritten rather than appended to.
					sw = new StreamWriter(fileName,false,Encoding.Default);
					//写出表格头
					sw.Write("<meta http-equiv=Content-Type content=\"text/html; charset=GB2312\">");
					sw.Write("<meta http-equiv=Content-Type content=\"text/html; charset=GB2312\">\r\n");
					// The xl30 class set up here uses the "@" number format, so Excel keeps cell
					// values as text, for example keeping leading zeros.
					sw.Write("<style> \r\n <!--table> \r\n");
					sw.Write(".style0 \r\n {mso-number-format:General; \r\n");
					sw.Write("text-align:general; \r\n");
					sw.Write("vertical-align:bottom; \r\n");
					sw.Write("white-space:nowrap; \r\n");
					sw.Write("mso-rotate:0; \r\n");
					sw.Write("mso-background-source:auto; \r\n");
					sw.Write("mso-pattern:auto; \r\n");
					sw.Write("color:windowtext; \r\n");
					sw.Write("font-size:12.0pt; \r\n");
					sw.Write("font-weight:400; \r\n");
					sw.Write("font-style:normal; \r\n");
					sw.Write("text-decoration:none; \r\n");
					sw.Write("font-family:宋体; \r\n");
					sw.Write("mso-generic-font-family:auto; \r\n");
					sw.Write("mso-font-charset:134; \r\n");
					sw.Write("border:none; \r\n");
					sw.Write("mso-protection:locked visible; \r\n");
					sw.Write("mso-style-name:常规; \r\n");
					sw.Write("mso-style-id:0;} \r\n");
					sw.Write(".xl30 {  \r\n");
					sw.Write("mso-style-parent:style0; \r\n");
					sw.Write("mso-number-format:\"\\@\"; \r\n");
					sw.Write("border-top:none; \r\n");
					sw.Write("border-right:.5pt solid black; \r\n");
					sw.Write("border-bottom:.5pt solid black; \r\n");
					sw.Write("border-left:none; \r\n");
					sw.Write("white-space:normal;}  \r\n");
					sw.Write("--> \r\n </style>");
					sw.Write("<table border=\"1\">\r\n");
					//输出第一行（列标题）
					sw.Write("<tr>\r\n");
					int i;
					for(i=0;i<reader.FieldCount;i++)
					{
						// Column names and values are HTML-encoded so that characters like "<" or
						// "&" in the data cannot break the table markup.
						sw.Write(string.Format("<td>{0}</td>",WebUtility.HtmlEncode(reader.GetName(i))));
					}
					sw.Write("</tr>\r\n");
					//输出数据行
					int j=0;  //计数器，判断是否超行
					while(reader.Read())
					{
						j++;
						// The counter covers data rows only, so 65535 data rows plus the header
						// row make up the 65536-row .xls sheet limit.
						if(j>65535)
						{
							throw new Exception("Excel最多只可导出 65535 行数据。");
						}
						sw.Write("<tr>\r\n");
						for(i=0;i<reader.FieldCount;i++)
						{
							//{0}表明文本格式化符，表明要把作为格式化对象的参数放到该位置上。
							sw.Write(string.Format("<td class=xl30 >{0}</td>",WebUtility.HtmlEncode(reader[i].ToString())));
						}
						sw.Write("</tr>\r\n");
					}   
					sw.Write("</table>");
					//关闭输出流
					sw.Close();
				}
			}
			catch(Exception e)
			{
				// Failures at the connection, the query or any file write all end up here as a
				// message.
				result = e.Message;
			}
			finally
			{
				//关闭输出流
				if(sw!=null)
				{
					// This also runs after the normal close above, so the writer is released when
					// an exception interrupts writing.
					sw.Close();
				}

				//关闭DataReader
				if (reader!=null && !reader.IsClosed)
				{
					reader.Close();
				}

				//关闭
				if(myConnection!=null && myConnection.State==System.Data.ConnectionState.Open)
				{
					// The connection is closed only if Open succeeded, because a failed Open
					// leaves it in a non-open state.
					myConnection.Close();
				}
			}

			//返回结果
			return(result);
		}

		/// <summary>
		/// 导出数据到Text
		/// </summary>
		/// <param name="connectionStr">连接字符串</param>
		/// <param name="splitChar">分隔符</param>
		/// <param name="defaultFileName">默认文件名</param>
		/// <returns>返回结果字符串(为空成功)</returns>
		public string ExportDataToText(string connectionStr,string splitChar,string defaultFileName)
		{
			string result = "";

			OracleConnection myConnection = null;         
			OracleDataReader reader = null;               
			StreamWriter sw = null;

			try
			{
				SaveFileDialog saveFileDialog1 = new SaveFileDialog();

				//设置SaveFileDialog的属性值
				saveFileDialog1.Filter = "文本文件|*.txt";
				saveFileDialog1.FilterIndex = 1; 
				saveFileDialog1.RestoreDirectory = true;
				saveFileDialog1.FileName = defaultFileName;

				//弹出另存为对话框
				if(saveFileDialog1.ShowDialog() == DialogResult.OK)
				{
					//建立连接对象
					myConnection = new OracleConnection(connectionStr);
					//打开连接
					myConnection.Open();
					//建立Command对象
					OracleCommand myCommand = new OracleCommand(querySql,myConnection);
					//执行语句
					reader = myCommand.ExecuteReader();

					// This holds one width per column, and it is filled only in the fixed-width
					// branch. In the other branches it stays empty, so the later "i <
					// alColWidth.Count" checks fall back to unpadded text.
					ArrayList alColWidth = new ArrayList();
					string splitString = "";
					// "0" gives a comma, "1" a tab and "2" a space. Any other value leaves
					// splitString empty, which selects fixed-width output.
					switch(splitChar)
					{
						case "0":
							splitString = ",";
							break;
						case "1":
							splitString = "\t";
							break;
						case "2":
							splitString = " ";
							break;
					}
					// The fixed-width branch reads the result once first: each column is as wide as
					// its longest name or value and one space. Then the query runs again to write it.
					if(splitString=="")
					{
						for(int i=0;i<reader.FieldCount;i++)
						{
							alColWidth.Add(reader.GetName(i).Length+1);
						}
						while(reader.Read())
						{
							for(int i=0;i<reader.FieldCount;i++)
							{
								// For example, a column named "ID" holding "7" and "1234" starts
								// at a width of 3, then becomes max(3,2)=3, then max(3,5)=5.
								alColWidth[i] = Math.Max((int)alColWidth[i],reader[i].ToString().Length+1);
							}
						}
						reader.Close();
						reader = myCommand.ExecuteReader();
					}
					string fileName = saveFileDialog1.FileName;
					sw = new StreamWriter(fileName,false,Encoding.Default);
					
					string strColHeader = "";
					for(int i=0;i<reader.FieldCount;i++)
					{
						// In the fixed-width branch each name is padded to its column's width.
						string colName = i < alColWidth.Count ? reader.GetName(i).PadRight((int)(alColWidth[i])) : reader.GetName(i);
						if(strColHeader=="")
						{
							strColHeader = colName;
						}
						else	
						{
							strColHeader = strColHeader + splitString + colName;
						}
					}
					// The header row is joined with the separator only between names, so no
					// trailing separator is written.
					sw.WriteLine(strColHeader);
					
					while(reader.Read())
					{
						string drs="";
						// Fixed-width rows use no separator, since the padding of each value
						// already aligns the columns.
						if(splitString=="")
						{
							for(int i=0;i<reader.FieldCount;i++)
							{
								if(i < alColWidth.Count)
								{
									drs = drs + reader[i].ToString().PadRight((int)(alColWidth[i]));
								}
								else
								{
									drs = drs + reader[i].ToString();
								}
							}
						}
						else
						{
							for(int i=0;i<reader.FieldCount;i++)
							{
								if(splitString==" ")
								{
									// Space-separated values are trimmed of their own spaces but
									// not quoted.
									drs = drs + reader[i].ToString().Trim(' ') + splitString;
								}
								else
								{
									// A value holding the separator or a quote is quoted, its quotes doubled,
									// so that it stays one field.
									string value = reader[i].ToString();
									if(value.IndexOf(splitString)>=0 || value.IndexOf('"')>=0)
									{
										value = "\"" + value.Replace("\"","\"\"") + "\"";
									}
									drs = drs + value + splitString;
								}
							}
							//去掉最后一个分隔符
							drs = drs.Substring(0,drs.Length-1);
						}
						// Each row ends with CRLF explicitly. The Substring above removes exactly
						// one character, because every separator here is a single character.
						drs = drs +"\r\n";
						sw.Write(drs);
					}
					sw.Close();
				}
			}
			catch(Exception e)
			{
				result = e.Message;
			}
			finally
			{
				//关闭输出流
				if(sw!=null)
				{
					sw.Close();
				}

				//关闭DataReader
				if (reader!=null && !reader.IsClosed)
				{
					reader.Close();
				}

				//关闭
				if(myConnection!=null && myConnection.State==System.Data.ConnectionState.Open)
				{
					myConnection.Close();
				}
			}

			//返回结果
			return(result);
		}
	}
}
