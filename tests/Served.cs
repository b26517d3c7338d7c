/*
 * Test helper that seeds rows straight into the MySQL database once, in its static constructor,
 * then drives the served page over HTTP and parses its JSON or XML answers. New ids for staff,
 * material group and inventory are chosen above the current maximum, and codes and names carry the
 * current tick count, so repeated runs do not collide with rows from earlier runs. Every call
 * sends the action, a fixed staff role and language, the staff and inventory, and alternating
 * name/value pairs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using MySql.Data.MySqlClient;

/// <summary>
/// Calls the page that start.sh serves, and puts the tests' own data into its database: two staff, two materials
/// (A counted in pieces or boxes of 12, B in pieces) in a group of their own. Each test takes an inventory of its own.
/// </summary>
public static class Served
{
	public const string Url = "http://127.0.0.1:8080/Inventory/DataXML/AdjustDocumentDataXML.aspx";
	public const string ConnectionString = "Server=127.0.0.1;Port=3306;Database=inventory;Uid=inventory;Pwd=inventory;CharSet=utf8mb4;SslMode=None;";
	public const int TransferType = 1, AddType = 2, ReduceType = 3;
	public static readonly int StaffId, OtherStaffId, MaterialA, MaterialB, Piece, Box, Group;
	public static readonly string CodeA, CodeB, NameA, NameB;
	/// <summary>
	/// Starts 100 above the highest ShopID in document; NewInventory hands out the next one
	/// atomically, so tests that run in parallel get distinct inventories.
	/// </summary>
	private static int lastInventory;

	static Served()
	{
		string tag = DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture);
		CodeA = "A" + tag;
		CodeB = "B" + tag;
		NameA = "น้ำตาลทราย " + tag;
		// Name B mixes a single quote, a double quote, a slash and markup, so escaping in the JSON
		// and XML answers is exercised.
		NameB = "เกลือป่น O'Neil 1/2\" " + tag + " <b>ถุง</b>";
		// MAX on an empty table is NULL, so COALESCE makes the first staff id 1; the other staff
		// takes the next id.
		StaffId = Scalar("SELECT COALESCE(MAX(StaffID), 0) + 1 FROM staffs");
		OtherStaffId = StaffId + 1;
		Group = Scalar("SELECT COALESCE(MAX(MaterialGroupID), 0) + 1 FROM materials");
		lastInventory = Scalar("SELECT COALESCE(MAX(ShopID), 0) + 100 FROM document");
		// Scalar also runs statements with no result set: ExecuteScalar returns null, which
		// becomes 0.
		Scalar("INSERT INTO staffs VALUES (@s, 'สมชาย', 'ใจดี'), (@s + 1, 'Other', 'Staff')", "@s", StaffId);
		// Two statements in one command on the same connection, so LAST_INSERT_ID() returns the id
		// of this insert.
		Piece = Scalar("INSERT INTO unitlarge (UnitLargeName) VALUES ('ชิ้น'); SELECT LAST_INSERT_ID()");
		Box = Scalar("INSERT INTO unitlarge (UnitLargeName) VALUES ('กล่อง'); SELECT LAST_INSERT_ID()");
		MaterialA = Scalar("INSERT INTO materials (MaterialCode, MaterialName, MaterialGroupID, MaterialDeptID) VALUES (@c, @n, @g, 1); SELECT LAST_INSERT_ID()",
			"@c", CodeA, "@n", NameA, "@g", Group);
		MaterialB = Scalar("INSERT INTO materials (MaterialCode, MaterialName, MaterialGroupID, MaterialDeptID) VALUES (@c, @n, @g, 2); SELECT LAST_INSERT_ID()",
			"@c", CodeB, "@n", NameB, "@g", Group);
		// A gets a piece row (1, 1) and a box row (1, 12), and B a piece row only, matching the
		// unitLargeRatio 1 and unitSmallRatio 12 that Stock sends for a box.
		Scalar("INSERT INTO tbbarcode VALUES (@a, @piece, 1, 1), (@a, @box, 1, 12), (@b, @piece, 1, 1)",
			"@a", MaterialA, "@b", MaterialB, "@piece", Piece, "@box", Box);
	}

	public static int Scalar(string sql, params object[] nameValues)
	{
		using (MySqlConnection conn = new MySqlConnection(ConnectionString))
		{
			conn.Open();
			MySqlCommand cmd = new MySqlCommand(sql, conn);
			for (int i = 0; i < nameValues.Length; i += 2)
			{
				cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
			}
			// Null becomes 0, but DBNull would make Convert throw InvalidCastException, which is
			// why the MAX queries use COALESCE.
			return Convert.ToInt32(cmd.ExecuteScalar() ?? 0);
		}
	}

	public static int NewInventory()
	{
		return Interlocked.Increment(ref lastInventory);
	}

	public static string CallAs(int staffId, int inv, string action, params object[] nameValues)
	{
		StringBuilder query = new StringBuilder("?action=" + action + "&staffRole=1&staffId=" + staffId + "&langId=2&inv=" + inv);
		for (int i = 0; i < nameValues.Length; i += 2)
		{
			// Values are formatted with the invariant culture and escaped, so decimals keep a dot
			// and Thai text and symbols survive in the URL; names are appended as given.
			query.Append("&" + nameValues[i] + "=" + Uri.EscapeDataString(Convert.ToString(nameValues[i + 1], CultureInfo.InvariantCulture)));
		}
		using (WebClient client = new WebClient())
		{
			client.Encoding = Encoding.UTF8;
			// A leading byte-order mark is stripped so the JSON and XML parsers see the body from
			// its first real character.
			return client.DownloadString(Url + query).TrimStart('\ufeff');
		}
	}

	public static string Call(int inv, string action, params object[] nameValues)
	{
		return CallAs(StaffId, inv, action, nameValues);
	}

	public static Dictionary<string, object> Json(string body)
	{
		return (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(body);
	}

	/// <summary>the cells of each grid row</summary>
	public static List<string[]> Rows(string body)
	{
		return XDocument.Parse(body).Root.Elements("row").Select(row => row.Elements("cell").Select(cell => cell.Value).ToArray()).ToList();
	}

	public static int NewDocument(int inv, int typeId)
	{
		// JavaScriptSerializer returns a whole number that fits in int as an int, so the direct
		// cast works.
		return (int)Json(Call(inv, "newAdjDocument", "documentId", 0, "adjDocTypeId", typeId))["documentId"];
	}

	public static string AddLine(int inv, int documentId, int materialId, decimal amount, int unitId, decimal stock)
	{
		// currStock is sent as text with two decimals and stock as the raw decimal.
		return Call(inv, "addAdjustDocDetail", "documentId", documentId, "materialId", materialId, "materialAmount", amount,
			"unitLargeId", unitId, "currStock", stock.ToString("0.00", CultureInfo.InvariantCulture), "stock", stock);
	}

	public static string Approve(int inv, int documentId)
	{
		// Approves with today's date split into day, month and year.
		return Call(inv, "approveDocument", "documentId", documentId, "day", DateTime.Today.Day, "month", DateTime.Today.Month, "year", DateTime.Today.Year);
	}

	/// <summary>getCurrStock in boxes of 12 when box, else in pieces</summary>
	public static decimal Stock(int inv, int materialId, bool box)
	{
		// currStock comes back as a string, parsed below with a dot as the decimal separator.
		string answer = (string)Json(Call(inv, "getCurrStock", "documentId", 0, "materialId", materialId, "unitLargeRatio", 1, "unitSmallRatio", box ? 12 : 1))["currStock"];
		return decimal.Parse(answer, NumberStyles.Number, CultureInfo.InvariantCulture);
	}
}
