/*
 * Appends one timestamped error line to a text file per calendar day, named ErrorLog_yyyyMMdd.txt,
 * in the given folder.
 */
using System;
using System.Globalization;
using System.IO;

namespace LoggingErrorMessage
{
	public class LoggingErrorMessage
	{
		/// <summary>
		/// เขียนข้อความผิดพลาดต่อท้ายไฟล์ log ของวันนี้ ในโฟลเดอร์ folder (สร้างโฟลเดอร์ให้ถ้ายังไม่มี)
		/// </summary>
		public static void WriteErrorLog(string folder, string page, string function, string message)
		{
			// CreateDirectory does nothing when the folder already exists, so it can run on every
			// write.
			Directory.CreateDirectory(folder);
			DateTime now = DateTime.Now;
			// Invariant culture keeps the Gregorian year and ASCII digits in the file name and
			// stamp whatever the server culture is; under th-TH the year would otherwise be
			// Buddhist.
			File.AppendAllText(Path.Combine(folder, "ErrorLog_" + now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".txt"),
				now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + page + " " + function + ": " + message + Environment.NewLine);
		}
	}
}
