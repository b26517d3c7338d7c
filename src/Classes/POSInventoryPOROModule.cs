/*
 * Drives stock-adjustment documents through their life: a header is created in status 1, material
 * lines are added, changed or deleted, the lines can be checked against current stock, and the
 * document is then approved (status 2) or cancelled (99). Every write goes through ChangeDocument,
 * which binds the document id, shop and staff and then reloads the whole document into the
 * caller's Document_Data through LoadDocumentDetail. After each successful change the object
 * therefore matches the database. Most public methods report exceptions as false plus
 * errorMessage, while the search, stock-check and unit-list methods let them propagate. All
 * commands share the one connection given to the constructor.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace POSInventoryPOROModule
{
	/// <summary>
	/// เอกสารปรับเพิ่ม / ปรับลดสต๊อก และวัตถุดิบ ของคลัง inv.
	/// สถานะเอกสาร: 1 เตรียมเอกสาร, 2 อนุมัติ, 99 ยกเลิก
	/// </summary>
	public class POSInventoryPOROModule
	{
		/// <summary>
		/// Passed on to the stock query used by CheckMaterialInStockEnoughForTransferDocument;
		/// every command here runs on conn.
		/// </summary>
		private CDBUtil dbUtil;
		/// <summary>
		/// Open connection owned by the caller; each reader is disposed before the next command,
		/// because MySQL allows one open reader per connection.
		/// </summary>
		private MySqlConnection conn;
		/// <summary>
		/// Written as UpdateStaffID, ApproveStaffID or CancelStaffID by ChangeDocument, and as
		/// insert and update staff for new documents.
		/// </summary>
		private int staffId;
		/// <summary>
		/// Inventory that SearchWorkingDocumentForThisStaff searches; the other methods take the
		/// shop from a parameter or from docData.
		/// </summary>
		private int inv;

		public POSInventoryPOROModule(CDBUtil dbUtil, MySqlConnection conn, int staffId, int inv, int langId)
		{
			this.dbUtil = dbUtil;
			this.conn = conn;
			this.staffId = staffId;
			this.inv = inv;
		}

		private MySqlCommand Command(string sql, params object[] nameValues)
		{
			MySqlCommand cmd = new MySqlCommand(sql, conn);
			for (int i = 0; i < nameValues.Length; i += 2)
			{
				cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
			}
			return cmd;
		}

		/// <summary>
		/// Creates a document of typeId in inv, dated today and in status 1, then loads it into
		/// docData; it fails with a message when typeId is unknown or moves no stock.
		/// </summary>
		public bool AddReduce_NewDocument(int typeId, int inv, ref Document_Data docData, ref string errorMessage)
		{
			try
			{
				// Only types with nonzero MovementInStock (additions or reductions) qualify;
				// ExecuteScalar gives null when no row matches.
				object movement = Command("SELECT MovementInStock FROM DocumentType WHERE DocumentTypeID=@typeId AND MovementInStock<>0", "@typeId", typeId).ExecuteScalar();
				if (movement == null)
				{
					errorMessage = "ไม่พบประเภทเอกสาร " + typeId;
					return false;
				}

				// DocumentNumber is one above the highest number in this shop across every type:
				// with 1 to 7 present the new document gets 8, and an empty shop starts at 1.
				// Status 1 marks it as in preparation.
				MySqlCommand insertCmd = Command("INSERT INTO document (ShopID, DocumentTypeID, DocumentNumber, DocumentDate, DocumentStatus, InsertStaffID, UpdateStaffID)"
					+ " SELECT @inv, @typeId, COALESCE(MAX(DocumentNumber), 0) + 1, CURDATE(), 1, @staffId, @staffId FROM document WHERE ShopID=@inv",
					"@inv", inv, "@typeId", typeId, "@staffId", staffId);
				insertCmd.ExecuteNonQuery();

				// LastInsertedId is the auto-increment DocumentID of the new row, read back with
				// its type name.
				return LoadDocumentDetail((int)insertCmd.LastInsertedId, inv, false, 0, 0, ref docData, ref errorMessage);
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// หัวเอกสาร และรายการวัตถุดิบเรียงตามลำดับที่เพิ่ม.
		/// The page hands the same document in again as its reference: only documentId of shopId is read.
		/// </summary>
		public bool LoadDocumentDetail(int documentId, int shopId, bool loadReferenceDocument, int referenceDocumentId, int referenceShopId, ref Document_Data docData, ref string errorMessage)
		{
			try
			{
				// Built in a fresh object and assigned to docData only after both queries succeed,
				// so a failure leaves the caller's docData as it was.
				Document_Data loaded = new Document_Data();
				using (MySqlDataReader reader = Command("SELECT doc.*, t.DocumentTypeName FROM document doc"
					+ " INNER JOIN DocumentType t ON t.DocumentTypeID=doc.DocumentTypeID"
					+ " WHERE doc.DocumentID=@documentId AND doc.ShopID=@shopId", "@documentId", documentId, "@shopId", shopId).ExecuteReader())
				{
					// Id and shop must both match; a document id that belongs to another shop
					// counts as not found.
					if (!reader.Read())
					{
						errorMessage = "ไม่พบเอกสาร " + documentId;
						return false;
					}
					loaded.DocumentID = documentId;
					loaded.DocumentShopID = shopId;
					loaded.DocumentType = reader.GetInt32("DocumentTypeID");
					loaded.DocumentTypeName = reader.GetString("DocumentTypeName");
					loaded.DocumentNumber = reader.GetInt32("DocumentNumber");
					loaded.DocumentDate = reader.GetDateTime("DocumentDate");
					loaded.DocumentNote = reader.GetString("DocumentNote");
					loaded.DocumentStatus = reader.GetInt32("DocumentStatus");
					loaded.InsertStaffID = reader.GetInt32("InsertStaffID");
					loaded.UpdateStaffID = reader.GetInt32("UpdateStaffID");
					loaded.ApproveDocStaffID = reader.GetInt32("ApproveStaffID");
					loaded.CancelStaffID = reader.GetInt32("CancelStaffID");
				}

				// The positions of lines in DocDetailList are the indexes that
				// AddReduce_UpdateDocDetail and GetMaterialUnitNameForAddUpdateDocDetail take
				// later.
				using (MySqlDataReader reader = Command("SELECT d.DocDetailID, d.MaterialID, m.MaterialCode, m.MaterialName, d.Amount, d.UnitID, u.UnitLargeName"
					+ " FROM docdetail d INNER JOIN materials m ON m.MaterialID=d.MaterialID"
					+ " LEFT JOIN unitlarge u ON u.UnitLargeID=d.UnitID"
					+ " WHERE d.DocumentID=@documentId AND d.ShopID=@shopId ORDER BY d.DocDetailID", "@documentId", documentId, "@shopId", shopId).ExecuteReader())
				{
					while (reader.Read())
					{
						DocumentDetail_Data detail = new DocumentDetail_Data();
						detail.DocDetailID = reader.GetInt32("DocDetailID");
						detail.DocumentID = documentId;
						detail.DocumentShopID = shopId;
						detail.MaterialID = reader.GetInt32("MaterialID");
						detail.MaterialCode = reader.GetString("MaterialCode");
						detail.MaterialName = reader.GetString("MaterialName");
						detail.Amount = reader.GetDecimal("Amount");
						detail.UnitID = reader.GetInt32("UnitID");
						// A unit with no unitlarge row comes through the LEFT JOIN as NULL and
						// shows as an empty name, whereas the INNER JOIN on materials drops a line
						// whose material row is missing.
						detail.UnitName = reader.IsDBNull(reader.GetOrdinal("UnitLargeName")) ? "" : reader.GetString("UnitLargeName");
						loaded.DocDetailList.Add(detail);
					}
				}
				docData = loaded;
				return true;
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// เอกสารประเภท typeId ที่พนักงานคนนี้สร้างไว้ และยังอยู่ในสถานะเตรียมเอกสาร ในคลังนี้
		/// </summary>
		public bool SearchWorkingDocumentForThisStaff(int staffId, int typeId, ref bool foundData, ref Document_Data docData, ref string errorMessage)
		{
			// Cleared first, so the caller sees false on both the error path and the failed-load
			// path.
			foundData = false;
			try
			{
				// Takes the newest (highest DocumentID) document in this module's inventory that
				// was inserted by the staffId argument and is still in status 0 or 1.
				object documentId = Command("SELECT MAX(DocumentID) FROM document WHERE ShopID=@inv AND DocumentTypeID=@typeId"
					+ " AND DocumentStatus IN (0, 1) AND InsertStaffID=@staffId", "@inv", inv, "@typeId", typeId, "@staffId", staffId).ExecuteScalar();
				// MAX over no rows is NULL: finding no working document is a success with
				// foundData false.
				if (documentId == null || documentId == DBNull.Value)
				{
					return true;
				}
				// When loading fails, foundData and the return value are both false and
				// errorMessage is set.
				foundData = LoadDocumentDetail(Convert.ToInt32(documentId), inv, false, 0, 0, ref docData, ref errorMessage);
				return foundData;
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
				return false;
			}
		}

		public bool AddReduce_ListAddDocumentType(Document_Data docData, ref List<AddReduceDocumentType_Data> documentTypeList, ref string errorMessage)
		{
			// MovementInStock 1 picks the types that add to stock; docData is not consulted.
			return ListDocumentType(1, ref documentTypeList, ref errorMessage);
		}

		public bool AddReduce_ListReduceDocumentType(Document_Data docData, ref List<AddReduceDocumentType_Data> documentTypeList, ref string errorMessage)
		{
			// MovementInStock -1 picks the types that reduce stock.
			return ListDocumentType(-1, ref documentTypeList, ref errorMessage);
		}

		/// <summary>
		/// Appends to documentTypeList without clearing it, so entries already in the list stay
		/// ahead of the new ones.
		/// </summary>
		private bool ListDocumentType(int movementInStock, ref List<AddReduceDocumentType_Data> documentTypeList, ref string errorMessage)
		{
			try
			{
				using (MySqlDataReader reader = Command("SELECT DocumentTypeID, DocumentTypeName FROM DocumentType WHERE MovementInStock=@movement ORDER BY DocumentTypeID",
					"@movement", movementInStock).ExecuteReader())
				{
					while (reader.Read())
					{
						AddReduceDocumentType_Data documentType = new AddReduceDocumentType_Data();
						documentType.DocumentTypeID = reader.GetInt32("DocumentTypeID");
						documentType.DocumentTypeName = reader.GetString("DocumentTypeName");
						documentTypeList.Add(documentType);
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// แก้ไขเอกสาร (sql ใช้ @documentId, @shopId, @staffId ได้) แล้วโหลดเอกสารใหม่ลง docData ตามที่หน้าเว็บอ่านต่อ
		/// </summary>
		private bool ChangeDocument(ref Document_Data docData, ref string errorMessage, string sql, params object[] nameValues)
		{
			try
			{
				// The fixed parameters are added after the caller's, so sql can use @documentId,
				// @shopId and @staffId next to its own names.
				MySqlCommand cmd = Command(sql, nameValues);
				cmd.Parameters.AddWithValue("@documentId", docData.DocumentID);
				cmd.Parameters.AddWithValue("@shopId", docData.DocumentShopID);
				cmd.Parameters.AddWithValue("@staffId", staffId);
				// The affected row count is not checked: an update that matches no row still
				// reaches the reload, which then shows the unchanged state.
				cmd.ExecuteNonQuery();
				// The reload replaces docData with a new object, so any DocDetailList the caller
				// held beforehand no longer reflects the database.
				return LoadDocumentDetail(docData.DocumentID, docData.DocumentShopID, false, 0, 0, ref docData, ref errorMessage);
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// บันทึกวันที่และหมายเหตุของเอกสาร พร้อมผู้แก้ไข.
		/// toInventory, dueDate and referenceNumber belong to transfer and request documents: an adjustment document has none.
		/// </summary>
		public bool SaveTransferOrRequestDocumentDataIntoDB(ref Document_Data docData, int inv, int toInventory, DateTime documentDate, string documentNote, DateTime dueDate, string referenceNumber, ref string errorMessage)
		{
			// The time part of documentDate is dropped and a null note is stored as an empty
			// string.
			return ChangeDocument(ref docData, ref errorMessage, "UPDATE document SET DocumentDate=@documentDate, DocumentNote=@documentNote, UpdateStaffID=@staffId"
				+ " WHERE DocumentID=@documentId AND ShopID=@shopId", "@documentDate", documentDate.Date, "@documentNote", documentNote ?? "");
		}

		public bool AddReduce_AddDocDetail(ref Document_Data docData, int materialId, decimal materialAmount, int unitLargeId, ref string errorMessage)
		{
			// The amount is stored in the chosen unit; conversion to base units happens only when
			// stock is summed through the tbbarcode ratios.
			return ChangeDocument(ref docData, ref errorMessage, "INSERT INTO docdetail (DocumentID, ShopID, MaterialID, Amount, UnitID) VALUES (@documentId, @shopId, @materialId, @amount, @unitId)",
				"@materialId", materialId, "@amount", materialAmount, "@unitId", unitLargeId);
		}

		public bool AddReduce_UpdateDocDetail(ref Document_Data docData, int indexInList, int materialId, decimal materialAmount, int unitLargeId, ref string errorMessage)
		{
			// indexInList is a position in the loaded DocDetailList, mapped to its DocDetailID, so
			// docData must come from the latest reload; an index out of range fails without
			// touching the database.
			if (docData == null || indexInList < 0 || indexInList >= docData.DocDetailList.Count)
			{
				errorMessage = "ไม่พบรายการที่ " + indexInList;
				return false;
			}
			return ChangeDocument(ref docData, ref errorMessage, "UPDATE docdetail SET MaterialID=@materialId, Amount=@amount, UnitID=@unitId"
				+ " WHERE DocDetailID=@docDetailId AND DocumentID=@documentId AND ShopID=@shopId",
				"@materialId", materialId, "@amount", materialAmount, "@unitId", unitLargeId, "@docDetailId", docData.DocDetailList[indexInList].DocDetailID);
		}

		public bool DeleteDocDetail(int[] docDetailIdList, ref Document_Data docData, ref string errorMessage)
		{
			// Because && short-circuits, deletes stop after the first failure, and ids before it
			// stay deleted. Each successful delete reloads docData. An empty array returns true
			// and leaves docData unchanged.
			bool deleted = true;
			foreach (int docDetailId in docDetailIdList)
			{
				deleted = deleted && ChangeDocument(ref docData, ref errorMessage, "DELETE FROM docdetail WHERE DocDetailID=@docDetailId AND DocumentID=@documentId AND ShopID=@shopId",
					"@docDetailId", docDetailId);
			}
			return deleted;
		}

		/// <summary>
		/// true เมื่อวัตถุดิบทุกรายการในเอกสาร (หน่วยฐาน) ไม่เกินสต๊อกของคลัง ณ วันนี้;
		/// ไม่เช่นนั้น false พร้อมรายการที่ไม่พอใน materialList
		/// </summary>
		public bool CheckMaterialInStockEnoughForTransferDocument(Document_Data docData, ref List<MaterialTransferAndCurrentAmount_Data> materialList)
		{
			List<MaterialTransferAndCurrentAmount_Data> documentMaterials = new List<MaterialTransferAndCurrentAmount_Data>();
			// Lines of one material are summed in base units as Amount * UnitSmallRatio /
			// UnitLargeRatio: 2 boxes at 12/1 plus 5 pieces at 1/1 give 29. A line whose unit has
			// no tbbarcode row for its material is dropped by the INNER JOIN.
			using (MySqlDataReader reader = Command("SELECT d.MaterialID, m.MaterialCode, m.MaterialName, SUM(d.Amount * b.UnitSmallRatio / b.UnitLargeRatio) AS BaseAmount"
				+ " FROM docdetail d INNER JOIN materials m ON m.MaterialID=d.MaterialID"
				+ " INNER JOIN tbbarcode b ON b.MaterialID=d.MaterialID AND b.UnitLargeID=d.UnitID"
				+ " WHERE d.DocumentID=@documentId AND d.ShopID=@shopId GROUP BY d.MaterialID, m.MaterialCode, m.MaterialName",
				"@documentId", docData.DocumentID, "@shopId", docData.DocumentShopID).ExecuteReader())
			{
				while (reader.Read())
				{
					MaterialTransferAndCurrentAmount_Data material = new MaterialTransferAndCurrentAmount_Data();
					material.MaterialID = reader.GetInt32("MaterialID");
					material.MaterialCode = reader.GetString("MaterialCode");
					material.MaterialName = reader.GetString("MaterialName");
					material.MaterialAmount = reader.GetDecimal("BaseAmount");
					documentMaterials.Add(material);
				}
			}

			foreach (MaterialTransferAndCurrentAmount_Data material in documentMaterials)
			{
				// Stock is taken as of today in the document's own shop, whatever the document
				// date; a material with no movements reads 0 through COALESCE.
				material.CurrentAmount = Convert.ToDecimal(ClsWebInventory.Documents.CreateDummyCurrentStockByMaterial(dbUtil, conn,
					DateTime.Today, DateTime.Today, docData.DocumentShopID, material.MaterialID).Rows[0]["qty"]);
				// An amount equal to the stock passes; only a strictly larger one is listed.
				if (material.MaterialAmount > material.CurrentAmount)
				{
					materialList.Add(material);
				}
			}
			// materialList is appended to rather than cleared, so a list that already holds items
			// makes the method return false.
			return materialList.Count == 0;
		}

		/// <summary>
		/// อนุมัติเอกสารที่อยู่ในสถานะเตรียมเอกสาร: จากนี้รายการในเอกสารนับเข้าสต๊อก
		/// </summary>
		public bool AddReduce_ApproveDocumentData(ref Document_Data docData, DateTime approveDate, ref string errorMessage)
		{
			// The status filter changes only a document in status 0 or 1; a cancelled or approved
			// document is left as it is, and ChangeDocument still returns true after reloading it.
			if (!ChangeDocument(ref docData, ref errorMessage, "UPDATE document SET DocumentStatus=2, ApproveStaffID=@staffId, ApproveDate=@approveDate"
				+ " WHERE DocumentID=@documentId AND ShopID=@shopId AND DocumentStatus IN (0, 1)", "@approveDate", approveDate.Date))
			{
				return false;
			}
			// The reloaded status shows whether the update took effect: a cancelled document still
			// reads 99 and fails here, while one approved earlier reads 2 and passes again.
			if (docData.DocumentStatus != 2)
			{
				errorMessage = "เอกสาร " + docData.DocumentID + " ถูกยกเลิกแล้ว";
				return false;
			}
			return true;
		}

		public bool CancelDocument(ref Document_Data docData, ref string errorMessage)
		{
			// No status filter applies: any document, an approved one included, becomes 99 and so
			// drops out of the stock sum, which counts status 2 only.
			return ChangeDocument(ref docData, ref errorMessage, "UPDATE document SET DocumentStatus=99, CancelStaffID=@staffId, CancelDate=NOW() WHERE DocumentID=@documentId AND ShopID=@shopId");
		}

		/// <summary>
		/// เอกสารปรับสต๊อกของคลังใน inventories (คั่นด้วยจุลภาค) ลงวันที่ระหว่าง fromDate ถึง toDate;
		/// documentTypeId และ documentStatus เป็น 0 คือทั้งหมด.
		/// documentNumber, searchTransfer and searchRequest narrow transfer and request searches, not adjustment ones.
		/// </summary>
		public List<SearchDocumentResult_Data> SearchTransferOrRequestDocument(int documentTypeId, int documentStatus, DateTime fromDate, DateTime toDate, string inventories, string documentNumber, bool searchTransfer, bool searchRequest)
		{
			// With empty SQL this only gathers the fixed parameters; the text is set once the
			// inventory placeholders exist.
			MySqlCommand cmd = Command("", "@typeId", documentTypeId, "@status", documentStatus, "@fromDate", fromDate.Date, "@toDate", toDate.Date);
			List<string> inventoryParams = new List<string>();
			// Each comma-separated id gets its own parameter: "3, 5" becomes IN (@inv0,@inv1)
			// bound to 3 and 5. An empty or non-numeric entry makes int.Parse throw, and this
			// method does not catch it.
			foreach (string inventory in inventories.Split(','))
			{
				inventoryParams.Add("@inv" + inventoryParams.Count);
				cmd.Parameters.AddWithValue(inventoryParams[inventoryParams.Count - 1], int.Parse(inventory.Trim()));
			}
			// MovementInStock<>0 keeps adjustment types only; a 0 for typeId or status turns that
			// filter off, and BETWEEN includes both end dates.
			cmd.CommandText = "SELECT doc.DocumentID, doc.ShopID, doc.DocumentNumber, doc.DocumentDate, doc.DocumentNote, doc.DocumentStatus"
				+ " FROM document doc INNER JOIN DocumentType t ON t.DocumentTypeID=doc.DocumentTypeID"
				+ " WHERE t.MovementInStock<>0 AND doc.ShopID IN (" + String.Join(",", inventoryParams) + ")"
				+ " AND (@typeId=0 OR doc.DocumentTypeID=@typeId) AND (@status=0 OR doc.DocumentStatus=@status)"
				+ " AND doc.DocumentDate BETWEEN @fromDate AND @toDate ORDER BY doc.DocumentDate, doc.DocumentID";

			List<SearchDocumentResult_Data> resultList = new List<SearchDocumentResult_Data>();
			using (MySqlDataReader reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					SearchDocumentResult_Data result = new SearchDocumentResult_Data();
					result.DocumentID = reader.GetInt32("DocumentID");
					result.DocumentShopID = reader.GetInt32("ShopID");
					result.DocumentNumber = reader.GetInt32("DocumentNumber");
					result.DocumentDate = reader.GetDateTime("DocumentDate");
					result.DocumentNote = reader.GetString("DocumentNote");
					result.DocumentStatus = reader.GetInt32("DocumentStatus");
					resultList.Add(result);
				}
			}
			return resultList;
		}

		public bool Material_SearchMaterialByCode(string materialCode, Document_Data docData, ref List<ListMaterialDetail_Data> materialList, ref string errorMessage)
		{
			// Exact code match; a null code is searched as an empty string.
			return ListMaterial("MaterialCode=@materialCode", ref materialList, ref errorMessage, "@materialCode", materialCode ?? "");
		}

		/// <summary>
		/// วัตถุดิบที่ชื่อมีข้อความ materialName อยู่ ข้อความว่างคือทั้งหมด
		/// </summary>
		public bool Material_SearchMaterialByName(string materialName, Document_Data docData, ref List<ListMaterialDetail_Data> materialList, ref string errorMessage)
		{
			// Any % or _ inside materialName keeps its LIKE wildcard meaning, because the value is
			// placed into the pattern as it is.
			return ListMaterial("MaterialName LIKE CONCAT('%', @materialName, '%')", ref materialList, ref errorMessage, "@materialName", materialName ?? "");
		}

		/// <summary>
		/// วัตถุดิบในกลุ่มและแผนก 0 คือทั้งหมด
		/// </summary>
		public bool Material_ListMaterial(int materialGroupId, int materialDeptId, Document_Data docData, ref List<ListMaterialDetail_Data> materialList, ref string errorMessage)
		{
			return ListMaterial("(@groupId=0 OR MaterialGroupID=@groupId) AND (@deptId=0 OR MaterialDeptID=@deptId)", ref materialList, ref errorMessage,
				"@groupId", materialGroupId, "@deptId", materialDeptId);
		}

		private bool ListMaterial(string condition, ref List<ListMaterialDetail_Data> materialList, ref string errorMessage, params object[] nameValues)
		{
			try
			{
				// condition is joined into the SQL text; the three callers pass fixed text and
				// bind their values through nameValues.
				using (MySqlDataReader reader = Command("SELECT MaterialID, MaterialCode, MaterialName FROM materials WHERE " + condition + " ORDER BY MaterialCode", nameValues).ExecuteReader())
				{
					while (reader.Read())
					{
						ListMaterialDetail_Data material = new ListMaterialDetail_Data();
						material.MaterialID = reader.GetInt32("MaterialID");
						material.MaterialCode = reader.GetString("MaterialCode");
						material.MaterialName = reader.GetString("MaterialName");
						materialList.Add(material);
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// หน่วยของวัตถุดิบจาก tbbarcode; ว่างเมื่อวัตถุดิบนี้อยู่ในรายการอื่นของเอกสารแล้ว (นอกจากแถว currDocDetailIndex)
		/// </summary>
		public List<MaterialUnitForDocDetail_Data> GetMaterialUnitNameForAddUpdateDocDetail(Document_Data docData, int currDocDetailIndex, int materialId, bool searchFromTextBox, int inv)
		{
			List<MaterialUnitForDocDetail_Data> unitList = new List<MaterialUnitForDocDetail_Data>();
			// A null docData skips the duplicate check; a currDocDetailIndex of -1, or any value
			// outside the list, excludes no line, as when a new line is being added.
			for (int i = 0; docData != null && i < docData.DocDetailList.Count; i++)
			{
				if (i != currDocDetailIndex && docData.DocDetailList[i].MaterialID == materialId)
				{
					return unitList;
				}
			}
			// Each tbbarcode row of the material is one selectable unit, and its two ratios are
			// returned as stored for conversion to base units.
			using (MySqlDataReader reader = Command("SELECT b.UnitLargeID, u.UnitLargeName, b.UnitLargeRatio, b.UnitSmallRatio FROM tbbarcode b"
				+ " INNER JOIN unitlarge u ON u.UnitLargeID=b.UnitLargeID WHERE b.MaterialID=@materialId ORDER BY b.UnitLargeID",
				"@materialId", materialId).ExecuteReader())
			{
				while (reader.Read())
				{
					MaterialUnitForDocDetail_Data unit = new MaterialUnitForDocDetail_Data();
					unit.UnitLargeID = reader.GetInt32("UnitLargeID");
					unit.UnitLargeName = reader.GetString("UnitLargeName");
					unit.UnitLargeRatio = reader.GetDecimal("UnitLargeRatio");
					unit.UnitSmallRatio = reader.GetDecimal("UnitSmallRatio");
					unitList.Add(unit);
				}
			}
			return unitList;
		}
	}
}
