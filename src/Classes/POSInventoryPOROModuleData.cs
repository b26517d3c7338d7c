/*
 * Plain data holders that the adjustment module fills from query rows and hands to the page: a
 * document header with its lines, document types, material and unit lists, search results and
 * stock-shortage rows. String fields start empty and Document_Data starts with an empty line list,
 * so a new object can be read without null checks.
 */
using System;
using System.Collections.Generic;

namespace POSInventoryPOROModule
{
	public class Document_Data
	{
		public int DocumentID;
		public int DocumentShopID;
		public int DocumentType;
		public string DocumentTypeName = "";
		public int DocumentNumber;
		public DateTime DocumentDate = DateTime.MinValue;
		public string DocumentNote = "";
		/// <summary>
		/// Holds the status code read from the document row, such as 1, 2 or 99.
		/// </summary>
		public int DocumentStatus;
		public int InsertStaffID;
		public int UpdateStaffID;
		/// <summary>
		/// Filled from the ApproveStaffID column.
		/// </summary>
		public int ApproveDocStaffID;
		public int CancelStaffID;
		/// <summary>
		/// Replaced as a whole on each reload; positions in it are the indexes
		/// AddReduce_UpdateDocDetail expects.
		/// </summary>
		public List<DocumentDetail_Data> DocDetailList = new List<DocumentDetail_Data>();
	}

	public class DocumentDetail_Data
	{
		public int DocDetailID;
		public int DocumentID;
		public int DocumentShopID;
		public int MaterialID;
		public string MaterialCode = "";
		public string MaterialName = "";
		/// <summary>
		/// In the line's own unit UnitID, not in base units.
		/// </summary>
		public decimal Amount;
		public int UnitID;
		/// <summary>
		/// Empty when the unit has no unitlarge row.
		/// </summary>
		public string UnitName = "";
	}

	public class AddReduceDocumentType_Data
	{
		public int DocumentTypeID;
		public string DocumentTypeName = "";
	}

	public class ListMaterialDetail_Data
	{
		public int MaterialID;
		public string MaterialCode = "";
		public string MaterialName = "";
	}

	public class MaterialUnitForDocDetail_Data
	{
		public int UnitLargeID;
		public string UnitLargeName = "";
		public decimal UnitLargeRatio;
		public decimal UnitSmallRatio;
	}

	public class SearchDocumentResult_Data
	{
		public int DocumentID;
		public int DocumentShopID;
		public int DocumentNumber;
		public DateTime DocumentDate;
		public string DocumentNote = "";
		public int DocumentStatus;
	}

	/// <summary>
	/// วัตถุดิบที่จำนวนในเอกสาร (หน่วยฐาน) มากกว่าสต๊อกในคลัง
	/// </summary>
	public class MaterialTransferAndCurrentAmount_Data
	{
		public int MaterialID;
		public string MaterialCode = "";
		public string MaterialName = "";
		public decimal MaterialAmount;
		/// <summary>
		/// Stock in base units as of today, from the stock query of the document's shop.
		/// </summary>
		public decimal CurrentAmount;
	}
}
