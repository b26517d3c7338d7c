/*
 * Checks the inventory adjustment actions end to end: creating add or reduce documents, editing
 * their lines, saving, approving, cancelling and searching them. Each test starts a fresh
 * inventory through the Served helpers, so stock and documents never carry over between tests.
 * Answers come back as JSON, either parsed into dictionaries with Served.Json or as grid rows with
 * Served.Rows. Approving a document is what moves stock; cancelling it reverses the move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Xunit;

public class DocumentActionsTests
{
	[Fact]
	public void AddApproveReduceApproveCancel_MovesTheStockShownInTheUnitAsked()
	{
		// A box holds 12 pieces, so adding 2 boxes gives 24 pieces after approval. Reducing 6
		// pieces leaves 18, and cancelling that reduction restores 24.
		int inv = Served.NewInventory();
		int addDoc = Served.NewDocument(inv, Served.AddType);
		Assert.Equal("{\"addAdjDocDetail\":1}", Served.AddLine(inv, addDoc, Served.MaterialA, 2, Served.Box, 0));
		// Adding a line alone moves no stock; only approval does.
		Assert.Equal(0m, Served.Stock(inv, Served.MaterialA, false));
		Assert.Equal("1", Served.Json(Served.Approve(inv, addDoc))["approve"]);
		Assert.Equal(24m, Served.Stock(inv, Served.MaterialA, false));
		// Passing true reads the stock in the large unit, so the 24 pieces read as 2 boxes.
		Assert.Equal(2m, Served.Stock(inv, Served.MaterialA, true));

		int reduceDoc = Served.NewDocument(inv, Served.ReduceType);
		Served.AddLine(inv, reduceDoc, Served.MaterialA, 6, Served.Piece, 24);
		Assert.Equal("1", Served.Json(Served.Approve(inv, reduceDoc))["approve"]);
		Assert.Equal(18m, Served.Stock(inv, Served.MaterialA, false));

		Assert.Equal("{\"cancelAdjDoc\":1}", Served.Call(inv, "cancelAdjDocument", "documentId", reduceDoc));
		Assert.Equal(24m, Served.Stock(inv, Served.MaterialA, false));
		// A second, fresh inventory still reads zero, so stock is kept per inventory.
		Assert.Equal(0m, Served.Stock(Served.NewInventory(), Served.MaterialA, false));
	}

	[Fact]
	public void NewAdjDocument_IsTheStaffsWorkingDocument_AndAnUnknownTypeFails()
	{
		int inv = Served.NewInventory();
		// A new document answers the flag "1" and a positive id. Both an unknown type id and the
		// transfer type are refused with "0".
		Dictionary<string, object> answer = Served.Json(Served.Call(inv, "newAdjDocument", "documentId", 0, "adjDocTypeId", Served.ReduceType));
		Assert.Equal("1", answer["newAdjDoc"]);
		Assert.True((int)answer["documentId"] > 0);
		Assert.Equal("0", Served.Json(Served.Call(inv, "newAdjDocument", "documentId", 0, "adjDocTypeId", 999))["newAdjDoc"]);
		Assert.Equal("0", Served.Json(Served.Call(inv, "newAdjDocument", "documentId", 0, "adjDocTypeId", Served.TransferType))["newAdjDoc"]);

		// A working document is found only for the same type and the same staff, and no longer
		// once it has been approved.
		Assert.Equal("{\"working\":\"1\"}", Served.Call(inv, "loadWorkingDocument", "documentId", 0, "adjDocTypeId", Served.ReduceType));
		Assert.Equal("{\"working\":\"0\"}", Served.Call(inv, "loadWorkingDocument", "documentId", 0, "adjDocTypeId", Served.AddType));
		Assert.Equal("{\"working\":\"0\"}", Served.CallAs(Served.OtherStaffId, inv, "loadWorkingDocument", "documentId", 0, "adjDocTypeId", Served.ReduceType));
		Served.Approve(inv, (int)answer["documentId"]);
		Assert.Equal("{\"working\":\"0\"}", Served.Call(inv, "loadWorkingDocument", "documentId", 0, "adjDocTypeId", Served.ReduceType));
	}

	[Fact]
	public void LoadDataJson_ListsTheAddOrTheReduceTypes()
	{
		// The first entry of adjDocType has the key "0" followed by the one type that matches add
		// or reduce. An unknown adjType leaves only a single key.
		Dictionary<string, object> add = (Dictionary<string, object>)((object[])Served.Json(Served.Call(1, "loadDataJson", "documentId", 0, "adjType", "add"))["adjDocType"])[0];
		Dictionary<string, object> reduce = (Dictionary<string, object>)((object[])Served.Json(Served.Call(1, "loadDataJson", "documentId", 0, "adjType", "reduce"))["adjDocType"])[0];
		Dictionary<string, object> other = Served.Json(Served.Call(1, "loadDataJson", "documentId", 0, "adjType", "x"));
		Assert.Equal(new[] { "0", Served.AddType.ToString() }, add.Keys.ToArray());
		Assert.Equal(new[] { "0", Served.ReduceType.ToString() }, reduce.Keys.ToArray());
		Assert.Single((Dictionary<string, object>)((object[])other["adjDocType"])[0]);
		// adjDate is today as a short date string, so the expected text follows the current
		// culture.
		Assert.Equal(DateTime.Now.ToShortDateString(), other["adjDate"]);
	}

	[Fact]
	public void DocDetailActions_AddUpdateRemove_AreWhatTheGridLoads()
	{
		int inv = Served.NewInventory();
		int doc = Served.NewDocument(inv, Served.AddType);
		Served.AddLine(inv, doc, Served.MaterialA, 1, Served.Box, 3);
		Served.AddLine(inv, doc, Served.MaterialB, 5, Served.Piece, 7);
		// indexInList counts from zero, so index 1 updates the second line. Index 2 is past the
		// end and answers "0".
		Assert.Equal("{\"updateAdjDocDetail\":\"1\"}", Served.Call(inv, "updateAdjustDocdetail", "documentId", doc, "indexInList", 1,
			"materialId", Served.MaterialB, "materialAmount", 8, "unitLargeId", Served.Piece, "currStock", "9.00"));
		Assert.Equal("{\"updateAdjDocDetail\":\"0\"}", Served.Call(inv, "updateAdjustDocdetail", "documentId", doc, "indexInList", 2,
			"materialId", Served.MaterialB, "materialAmount", 8, "unitLargeId", Served.Piece, "currStock", "9.00"));

		List<string[]> rows = Served.Rows(Served.Call(inv, "loadCurrentAdjustDocDetail", "documentId", doc));
		Assert.Equal(2, rows.Count);
		// no, code, name, current stock stored, amount, unit, "", material, DocDetailID, unit id, index
		Assert.Equal(new[] { Served.CodeA, Served.NameA, "3.00", "1.00", "กล่อง" }, rows[0].Skip(1).Take(5).ToArray());
		Assert.Equal(new[] { Served.CodeB, "9.00", "8.00", Served.MaterialB.ToString() }, new[] { rows[1][1], rows[1][3], rows[1][4], rows[1][7] });
		// The name is HTML-encoded in the row, because NameB contains a '<'.
		Assert.Equal(HttpUtility.HtmlEncode(Served.NameB), rows[1][2]);

		// Removing a line by its DocDetailID in column 8 answers the lines that are left, the same
		// rows loadAddReduceDocument returns.
		List<string[]> left = Served.Rows(Served.Call(inv, "removeAddReduceMaterial", "documentId", doc, "docDetailId", rows[0][8]));
		Assert.Equal(Served.CodeB, left.Single()[1]);
		Assert.Equal(Served.CodeB, Served.Rows(Served.Call(inv, "loadAddReduceDocument", "documentId", doc)).Single()[1]);
	}

	[Fact]
	public void SaveApproveCancel_AreShownInTheHeaderWithTheStaffNames()
	{
		int inv = Served.NewInventory();
		int doc = Served.NewDocument(inv, Served.AddType);
		// The remark holds a double quote and a backslash, so a match after the round trip shows
		// the JSON is escaped correctly.
		Assert.Equal("1", Served.Json(Served.Call(inv, "saveDocument", "documentId", doc, "remark", "ปรับยอด 6\" \\", "day", 3, "month", 2, "year", 2026))["save"]);
		Dictionary<string, object> header = Served.Json(Served.Call(inv, "loadAddReduceDocumentDataJSON", "documentId", doc));
		Assert.Equal("เตรียมเอกสาร", header["documentStatus"]);
		// Day, month and year come back as numbers, while the status id and the other fields come
		// back as strings.
		Assert.Equal(new object[] { 3, 2, 2026 }, new[] { header["documentDay"], header["documentMonth"], header["documentYear"] });
		Assert.Equal("ปรับยอด 6\" \\", header["remark"]);
		Assert.Equal("สมชาย ใจดี", header["insertStaff"]);
		// Before approval the approving staff is a single space, not empty.
		Assert.Equal(" ", header["approveStaff"]);

		// The header names the staff who made each call, so approving as another staff shows that
		// staff as the approver.
		Served.CallAs(Served.OtherStaffId, inv, "approveDocument", "documentId", doc, "day", 4, "month", 2, "year", 2026);
		header = Served.Json(Served.Call(inv, "loadAddReduceDocumentDataJSON", "documentId", doc));
		Assert.Equal(new object[] { "2", "อนุมัติเอกสาร", "Other Staff" }, new[] { header["documentStatusId"], header["documentStatus"], header["approveStaff"] });
		Served.Call(inv, "cancelAdjDocument", "documentId", doc);
		header = Served.Json(Served.Call(inv, "loadAddReduceDocumentDataJSON", "documentId", doc));
		Assert.Equal(new object[] { "ยกเลิกเอกสาร", "สมชาย ใจดี" }, new[] { header["documentStatus"], header["cancelStaff"] });
		// A cancelled document cannot be approved again, so approval answers "0".
		Assert.Equal("0", Served.Json(Served.Approve(inv, doc))["approve"]);
	}

	[Fact]
	public void SearchAddReductDocument_FindsByTypeStatusAndDate()
	{
		int inv = Served.NewInventory();
		int added = Served.NewDocument(inv, Served.AddType);
		int reduced = Served.NewDocument(inv, Served.ReduceType);
		Served.Call(inv, "saveDocument", "documentId", reduced, "remark", "<ลด>", "day", 10, "month", 1, "year", 2025);
		Served.Approve(inv, reduced);
		// Type 0 and status 0 select all types and all statuses. The helper returns the found
		// document ids in the order they are listed.
		Func<int, int, int, string[]> search = (type, status, fromYear) => ((object[])Served.Json(Served.Call(inv, "searchAddReductDocument",
			"documentId", 0, "adjType", type, "searchDocStatus", status, "dateFrom", 1, "monthFrom", 1, "yearFrom", fromYear,
			"dateTo", 31, "monthTo", 12, "yearTo", DateTime.Today.Year))["rows"]).Select(found => (string)((Dictionary<string, object>)found)["documentId"]).ToArray();

		Assert.Equal(new[] { reduced.ToString(), added.ToString() }, search(0, 0, 2025));
		Assert.Equal(new[] { reduced.ToString() }, search(Served.ReduceType, 2, 2025));
		// The reduction is now approved (status 2), so searching for status 1 finds nothing.
		Assert.Empty(search(Served.ReduceType, 1, 2025));
		// From the current year onward only the added document remains. It was never saved with a
		// date, unlike the reduction dated 10 January 2025.
		Assert.Equal(new[] { added.ToString() }, search(0, 0, DateTime.Today.Year));
		Dictionary<string, object> row = (Dictionary<string, object>)((object[])Served.Json(Served.Call(inv, "searchAddReductDocument", "documentId", 0,
			"adjType", Served.ReduceType, "searchDocStatus", 0, "dateFrom", 10, "monthFrom", 1, "yearFrom", 2025, "dateTo", 10, "monthTo", 1, "yearTo", 2025))["rows"]).Single();
		// The date is shown as dd/MM/yyyy, and the remark comes back with its '<' unencoded.
		Assert.Equal(new object[] { "10/01/2025", "อนุมัติเอกสาร", "<ลด>", inv.ToString() }, new[] { row["documentDate"], row["documentStatus"], row["remark"], row["invId"] });
	}

	[Fact]
	public void ReduceAboveTheStock_IsRefusedAtTheLineAndAtApproval()
	{
		int inv = Served.NewInventory();
		int addDoc = Served.NewDocument(inv, Served.AddType);
		Served.AddLine(inv, addDoc, Served.MaterialA, 10, Served.Piece, 0);
		Served.Approve(inv, addDoc);

		int reduceDoc = Served.NewDocument(inv, Served.ReduceType);
		// Reducing 11 pieces against a stock of 10 answers -1, and no line is stored.
		Assert.Equal("{\"addAdjDocDetail\":-1}", Served.AddLine(inv, reduceDoc, Served.MaterialA, 11, Served.Piece, 10));
		Assert.Empty(Served.Rows(Served.Call(inv, "loadCurrentAdjustDocDetail", "documentId", reduceDoc)));

		// One box is 12 pieces. This line is accepted here, so approval is the step that catches
		// 12 > 10. The zero-amount line for MaterialB is not reported.
		Served.AddLine(inv, reduceDoc, Served.MaterialA, 1, Served.Box, 10);
		Served.AddLine(inv, reduceDoc, Served.MaterialB, 0, Served.Piece, 0);
		// On a refusal, approval answers an array of the short lines instead of an approve flag.
		// Each entry gives the amount in pieces and the stock on hand.
		Dictionary<string, object> shortLine = (Dictionary<string, object>)((object[])new System.Web.Script.Serialization.JavaScriptSerializer()
			.DeserializeObject(Served.Approve(inv, reduceDoc))).Single();
		Assert.Equal(new[] { Served.MaterialA, 12m, 10m }, new[] { shortLine["MaterialID"], shortLine["MaterialAmount"], shortLine["CurrentAmount"] }.Select(Convert.ToDecimal));
		// The refused document stays at status 1, and the stock is unchanged.
		Assert.Equal("1", Served.Json(Served.Call(inv, "loadAddReduceDocumentDataJSON", "documentId", reduceDoc))["documentStatusId"]);
		Assert.Equal(10m, Served.Stock(inv, Served.MaterialA, false));
	}

	[Fact]
	public void CancelAdjDocument_DatedBeforeTheLastTransfer_IsNotAllowed()
	{
		int inv = Served.NewInventory();
		int doc = Served.NewDocument(inv, Served.AddType);
		Served.Call(inv, "saveDocument", "documentId", doc, "remark", "", "day", 1, "month", 6, "year", 2025);
		// This inserts an approved transfer dated one day after the document's 1 June 2025 date,
		// which is enough to make cancelling refused.
		Served.Scalar("INSERT INTO document (ShopID, DocumentTypeID, DocumentNumber, DocumentDate, DocumentStatus) VALUES (@inv, @type, 99, '2025-06-02', 2)",
			"@inv", inv, "@type", Served.TransferType);
		Assert.Equal(true, Served.Json(Served.Call(inv, "cancelAdjDocument", "documentId", doc))["notAllowCancel"]);
		Assert.Equal("1", Served.Json(Served.Call(inv, "loadAddReduceDocumentDataJSON", "documentId", doc))["documentStatusId"]);
	}
}
