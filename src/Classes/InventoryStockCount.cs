/*
 * Looks up the date of the latest approved transfer document (type 1, status 2) of one inventory,
 * and returns DateTime.MinValue when there is none.
 */
using System;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace InventoryStockCount
{
	public class Document
	{
		public const int TransferDocumentTypeID = 1;

		/// <summary>
		/// วันที่ของเอกสารโอนย้ายที่อนุมัติแล้วล่าสุดของคลัง inv, DateTime.MinValue เมื่อไม่มี
		/// </summary>
		public DateTime GetLastTransferDocument(CDBUtil dbUtil, MySqlConnection conn, int inv)
		{
			MySqlCommand cmd = new MySqlCommand("SELECT MAX(DocumentDate) FROM document"
				+ " WHERE ShopID=@inv AND DocumentTypeID=@typeId AND DocumentStatus=2", conn);
			cmd.Parameters.AddWithValue("@inv", inv);
			cmd.Parameters.AddWithValue("@typeId", TransferDocumentTypeID);
			object lastDate = cmd.ExecuteScalar();
			// MAX over no matching rows returns a single NULL, which arrives as DBNull; null is
			// checked as well in case the scalar comes back with no row.
			return lastDate == null || lastDate == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(lastDate);
		}
	}
}
