using System;
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace ClsWebInventory
{
	public class Documents
	{
		/// <summary>
		/// ตารางหนึ่งแถว คอลัมน์ qty: สต๊อกของวัตถุดิบในคลัง inv ณ วันที่ end เป็นหน่วยฐาน
		/// คือผลรวมของเอกสารที่อนุมัติแล้ว (DocumentStatus 2) ลงวันที่ไม่เกิน end: MovementInStock x จำนวน x UnitSmallRatio / UnitLargeRatio.
		/// The stock at end counts every movement before it, so start takes no part in the sum.
		/// </summary>
		public static DataTable CreateDummyCurrentStockByMaterial(CDBUtil dbUtil, MySqlConnection conn, DateTime start, DateTime end, int inv, int materialId)
		{
			MySqlCommand cmd = new MySqlCommand("SELECT COALESCE(SUM(t.MovementInStock * d.Amount * b.UnitSmallRatio / b.UnitLargeRatio), 0) AS qty"
				+ " FROM document doc"
				+ " INNER JOIN DocumentType t ON t.DocumentTypeID=doc.DocumentTypeID"
				+ " INNER JOIN docdetail d ON d.DocumentID=doc.DocumentID AND d.ShopID=doc.ShopID"
				+ " INNER JOIN tbbarcode b ON b.MaterialID=d.MaterialID AND b.UnitLargeID=d.UnitID"
				+ " WHERE doc.ShopID=@inv AND doc.DocumentStatus=2 AND doc.DocumentDate<=@end AND d.MaterialID=@materialId", conn);
			cmd.Parameters.AddWithValue("@inv", inv);
			cmd.Parameters.AddWithValue("@end", end.Date);
			cmd.Parameters.AddWithValue("@materialId", materialId);

			DataTable stockTable = new DataTable("CurrentStock");
			new MySqlDataAdapter(cmd).Fill(stockTable);
			return stockTable;
		}
	}
}
