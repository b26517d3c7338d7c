/*
 * Opens MySQL connections from the InventoryDB connection string, and reads per-language number
 * and date formats and a staff member's name into objects the caller supplies. FormatParam and
 * StaffsInfo both run on a connection that is already open, such as the one EstablishConnection
 * returns. They leave the target fields unchanged when no row matches.
 */
using System;
using System.Configuration;
using MySql.Data.MySqlClient;

namespace POSMySQL.POSControl
{
	public class CDBUtil
	{
		/// <summary>
		/// เปิดการเชื่อมต่อฐานข้อมูล จาก connection string "InventoryDB" ใน Web.config
		/// </summary>
		public MySqlConnection EstablishConnection()
		{
			// ConnectionStrings returns null for a missing entry, so a missing InventoryDB throws
			// NullReferenceException here before any network attempt.
			MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["InventoryDB"].ConnectionString);
			// The open connection goes to the caller, which must close it; nothing here closes it.
			conn.Open();
			return conn;
		}
	}

	public class FormatClass
	{
		public string CultureString;
		public string MaterialQtyFormat;
		public string FullDateFormat;
	}

	public class UtilityFunction
	{
		/// <summary>
		/// รูปแบบตัวเลขและวันที่ ของภาษา langId จากตาราง formatparam
		/// </summary>
		public void FormatParam(ref FormatClass formatClass, int langId, MySqlConnection conn)
		{
			MySqlCommand cmd = new MySqlCommand("SELECT CultureString, MaterialQtyFormat, FullDateFormat FROM formatparam WHERE LangID=@langId", conn);
			cmd.Parameters.AddWithValue("@langId", langId);
			// The reader is disposed before the method returns, because a MySQL connection can
			// carry only one open reader and later commands on conn need it free.
			using (MySqlDataReader reader = cmd.ExecuteReader())
			{
				// Only the first matching row is read; with no row the three fields keep whatever
				// formatClass already held.
				if (reader.Read())
				{
					formatClass.CultureString = reader.GetString("CultureString");
					formatClass.MaterialQtyFormat = reader.GetString("MaterialQtyFormat");
					formatClass.FullDateFormat = reader.GetString("FullDateFormat");
				}
			}
		}
	}

	public class Staffs
	{
		/// <summary>
		/// These empty defaults remain when StaffsInfo finds no row for the staff id.
		/// </summary>
		public string StaffFirstName = "";
		public string StaffLastName = "";

		/// <summary>
		/// The query runs on conn, which must already be open; dbUtil takes no part in it.
		/// </summary>
		public void StaffsInfo(CDBUtil dbUtil, MySqlConnection conn, int staffId)
		{
			MySqlCommand cmd = new MySqlCommand("SELECT StaffFirstName, StaffLastName FROM staffs WHERE StaffID=@staffId", conn);
			cmd.Parameters.AddWithValue("@staffId", staffId);
			using (MySqlDataReader reader = cmd.ExecuteReader())
			{
				if (reader.Read())
				{
					StaffFirstName = reader.GetString("StaffFirstName");
					StaffLastName = reader.GetString("StaffLastName");
				}
			}
		}
	}
}
