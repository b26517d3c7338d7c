/*
 * Checks the material lookups behind the adjustment screen: by exact code, from a text box, from a
 * search dialog by name, code, group or department, and the unit list offered for a document line.
 * Not-found cases are answered either as an empty string or as a notFound value of 1, depending on
 * the action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Xunit;

public class MaterialActionsTests
{
	[Fact]
	public void SearchMaterial_AnswersTheMaterialOfThatCode()
	{
		Assert.Equal(new Dictionary<string, object> { { "materialId", Served.MaterialA.ToString() }, { "materialCode", Served.CodeA }, { "materialName", Served.NameA } },
			Served.Json(Served.Call(1, "searchMaterial", "documentId", 0, "materialCode", Served.CodeA)));
		// An unknown code answers an empty string, not a JSON object.
		Assert.Equal("", Served.Call(1, "searchMaterial", "documentId", 0, "materialCode", "no-such-code"));
	}

	[Fact]
	public void SearchMaterialFromTextBox_AnswersOneMaterialWithItsUnits_ElseNotFound()
	{
		// NameB is cut at its '<' to give a name prefix, which finds MaterialB together with its
		// one unit.
		Dictionary<string, object> found = Served.Json(Served.Call(1, "searchMaterialFromTextBox", "documentId", 0, "materialCode", "", "materialName", Served.NameB.Split('<')[0]));
		Assert.Equal(new object[] { Served.MaterialB.ToString(), Served.NameB }, new[] { found["materialId"], found["materialName"] });
		Assert.Equal("ชิ้น", ((Dictionary<string, object>)((object[])found["unitList"]).Single())["unitName"]);

		Assert.Equal(1, Served.Json(Served.Call(1, "searchMaterialFromTextBox", "documentId", 0, "materialCode", "no-such-code", "materialName", ""))["notFound"]);
		// A fragment of a code given as a name matches nothing, so the answer is notFound 1 as a
		// number.
		Assert.Equal(1, Served.Json(Served.Call(1, "searchMaterialFromTextBox", "documentId", 0, "materialCode", "", "materialName", Served.CodeA.Substring(1)))["notFound"]);
	}

	[Fact]
	public void SearchMaterialFromDialog_ListsByNameOrByGroupAndDepartment()
	{
		// Column 4 of each dialog row holds the material code.
		Func<string[], string[]> codes = query => Served.Rows(Served.Call(1, "searchMaterialFromDialog", new object[] { "documentId", 0 }.Concat(query).ToArray()))
			.Select(row => row[4]).ToArray();
		// Dropping the first three characters of the name still matches, so the name search
		// matches anywhere in the name.
		Assert.Equal(new[] { Served.CodeB }, codes(new[] { "materialName", Served.NameB.Split('<')[0].Substring(3) }));
		string[] rowB = Served.Rows(Served.Call(1, "searchMaterialFromDialog", "documentId", 0, "materialCode", Served.CodeB)).Single();
		// Column 1 links the code to addMaterialToSearchTextBox with the id and the code. Its
		// third quoted argument must contain no quote and no '<'.
		Assert.Matches("^<a href=\"javascript:void\\(0\\);\" onclick=\"addMaterialToSearchTextBox\\('" + Served.MaterialB + "', '" + Served.CodeB + "', '[^'\"<]*'\\);\">" + Served.CodeB + "</a>$", rowB[1]);
		Assert.Equal(HttpUtility.HtmlEncode(Served.NameB), rowB[2]);
		// Department 0 means every department in the group, while department 1 keeps only
		// MaterialA.
		Assert.Equal(new[] { Served.CodeA, Served.CodeB }, codes(new[] { "materialGroupId", Served.Group.ToString(), "materialDeptId", "0" }));
		Assert.Equal(new[] { Served.CodeA }, codes(new[] { "materialGroupId", Served.Group.ToString(), "materialDeptId", "1" }));
		Assert.Empty(codes(new[] { "materialGroupId", (Served.Group + 1).ToString(), "materialDeptId", "0" }));
		Assert.Equal(new[] { Served.CodeA }, Served.Rows(Served.Call(1, "searchMaterialFromDialogInGrid", "documentId", 0, "materialCode", Served.CodeA)).Select(row => row[4]));
	}

	[Fact]
	public void GetUnitJson_AnswersTheUnits_UnlessTheMaterialStandsOnAnotherLine()
	{
		int inv = Served.NewInventory();
		int doc = Served.NewDocument(inv, Served.AddType);
		Served.AddLine(inv, doc, Served.MaterialA, 1, Served.Piece, 0);
		Served.AddLine(inv, doc, Served.MaterialB, 1, Served.Piece, 0);

		// The second unit of MaterialA is the box, at a ratio of 1 box to 12 pieces.
		object[] units = (object[])Served.Json(Served.Call(inv, "getUnitJson", "documentId", doc, "docDetailId", 0, "materialId", Served.MaterialA))["unitList"];
		Dictionary<string, object> box = (Dictionary<string, object>)units[1];
		Assert.Equal(new object[] { Served.Box.ToString(), "กล่อง", 1m, 12m }, new[] { box["unitLargeId"], box["unitName"], Convert.ToDecimal(box["unitLargeRatio"]), Convert.ToDecimal(box["unitSmallRatio"]) });
		// A docDetailId of -1 answers notFound, and so does MaterialB with docDetailId 0, while
		// MaterialA answers its units.
		Assert.Equal(1, Served.Json(Served.Call(inv, "getUnitJson", "documentId", doc, "docDetailId", -1, "materialId", Served.MaterialA))["notFound"]);
		Assert.Equal(1, Served.Json(Served.Call(inv, "getUnitJson", "documentId", doc, "docDetailId", 0, "materialId", Served.MaterialB))["notFound"]);
	}
}
