/*
 * Answers AJAX calls from a stock add/reduce adjustment page with JSON or grid XML. Page_Load
 * opens a MySQL connection, reads staff, language and inventory parameters, and dispatches on the
 * "action" parameter to one handler. Most handlers first call LoadDocumentDataObj, which reloads
 * the document named by "documentId" into the docData field. They then pass that document by
 * reference to a POSInventoryPOROModule built from the same connection, staff, inventory and
 * language. The current-stock text shown beside each detail row is kept in the docdetail
 * ExtraText1 column: UpdateCurrStockToExtravalueField writes it after an add or update, and
 * GetExtraValue reads it back when GenDataXML renders rows. The connection is closed in
 * Page_Unload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;
using System.Text;
using System.IO;
using InventoryStockCount;
using POSInventoryPOROModule;
using JSONUtil;

public partial class Inventory_DataXML_AdjustDocumentDataXML : System.Web.UI.Page
{	
	/// <summary>
	/// Replaced in Page_Load by the connection from EstablishConnection. Every query and module
	/// instance in this class shares this one connection until Page_Unload closes it.
	/// </summary>
	private MySqlConnection conn = new MySqlConnection();
	private CDBUtil dbUtil = new CDBUtil();
	/// <summary>
	/// These defaults survive only when Page_Load's parameter parsing throws before reaching the
	/// matching assignment, because each request parameter overwrites its field in turn.
	/// </summary>
	private int langid = 2;
	private int inv = 1;
	/// <summary>
	/// Filled by FormatParam in Page_Load with the culture string and the quantity and date format
	/// patterns used when formatting numbers and dates.
	/// </summary>
	private FormatClass formatClass = new FormatClass();
	private UtilityFunction posUtil = new UtilityFunction();
	private IFormatProvider dateProvider = System.Globalization.CultureInfo.InvariantCulture;
	
	//for session
	private POSInventoryPOROModule.Document_Data docData = null;

	//for store session value
	private int staffRole = 0;
	/// <summary>
	/// Passed to every module instance as the acting staff. LoadWorkingDocumnet also uses it to
	/// find this staff's open document.
	/// </summary>
	private int staffId = 0;
	/// <summary>
	/// Built from formatClass.CultureString. It stays null if Page_Load's setup throws before that
	/// point.
	/// </summary>
	private System.Globalization.CultureInfo culture;

	protected void Page_Load(object sender, EventArgs e)
	{
		// Any failure here, such as a missing or non-numeric parameter or a database error, is
		// logged and swallowed. The action dispatch below still runs with whatever fields were set
		// before the failure.
		try
		{
			conn = dbUtil.EstablishConnection();

			staffRole	= int.Parse(Request.Params.Get("staffRole"));
			staffId		= int.Parse(Request.Params.Get("staffId"));
			langid		= int.Parse(Request.Params.Get("langId"));
			inv			= int.Parse(Request.Params.Get("inv"));
			posUtil.FormatParam(ref formatClass,langid,conn);
			culture = new System.Globalization.CultureInfo(formatClass.CultureString);
		}
		catch (Exception ex)
		{
			// The logging call has its own empty catch, so a failure while writing the log cannot
			// escape Page_Load.
			try
			{
				LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(
					   Server.MapPath("../../LogFiles") + Path.DirectorySeparatorChar,
									"AddReduceStock",
									"ConnectDataBase",
									ex.ToString());

			}
			catch
			{
			}

		}

		// A missing or unrecognised action matches no case, so the request ends with an empty
		// response body.
		string action = Request.Params.Get("action");

		if (action != null)
		{
			switch (action)
			{
				case "getCurrStock":
					{
						this.getCurrentStock();
						break;
					}
				case "saveDocument":
					{					
						SaveDocument();
						break;
					}
				case "approveDocument":
					{
						ApproveDocument();
						break;
					}
				case "updateAdjustDocdetail":
					{
						UpdateAdjustDocDetail();
						break;
					}
				case "addAdjustDocDetail":
					{				    
						AddAdjustDocDetail();
						break;
					}
				case "cancelAdjDocument":
					{					
						CancelAdjDocument();
						break;
					}
				case "newAdjDocument":
					{
						CreateNewAdjustDocument();
						break;
					}
				case "getUnitJson":
					{
						GetUnitJson();
						break;
					}
				case "loadCurrentAdjustDocDetail":
					{						
						LoadCurrentAdjustDocDetail( );
						break;
					}
				case "loadDataJson":
					{
						LoadDataJson();
						break;
					}
				case "loadWorkingDocument":
					{
						LoadWorkingDocumnet();
						break;
					}
				case "searchMaterial":
					{						
						SearchMaterial();
						break;
					}
				case "searchMaterialFromTextBox":
					{
						GetMaterialWhenSearchFromTextBox();						
						break;
					}
				// Both dialog variants share one handler, which tells code, name and tree searches
				// apart by its own parameters.
				case "searchMaterialFromDialog":
                case "searchMaterialFromDialogInGrid":
                    {                        
						ListMaterialForSearchDialog();
						break;
					}
				case "searchAddReductDocument":
					{
						SearchAddReduceDocument();
						break;
					}
				case "loadAddReduceDocument":
					{
						LoadAddReduceDocument();
						break;
					}
                case "removeAddReduceMaterial":
                    {
                        RemoveAddReduceMaterial();
                        break;
                    }
				case "loadAddReduceDocumentDataJSON":
					{
						LoadAddReduceDocumentDataJSON();
						break;
					}
			}
		}      
	}

	protected void ExitDocument()
	{
	}

	/// <summary>
	/// Approves the loaded document with the date built from the day, month and year parameters. It
	/// writes one of three responses: approve 1, approve 0, or the shortage list.
	/// </summary>
	protected void ApproveDocument()
	{
		int day = int.Parse(Request.Params.Get("day"));
		int month = int.Parse(Request.Params.Get("month"));
		int year = int.Parse(Request.Params.Get("year"));

		// The DateTime constructor throws for an impossible date such as day 31 of month 2. The
		// exception is not caught here.
		DateTime ApproveDate = new DateTime(year, month, day);

		POSInventoryPOROModule.POSInventoryPOROModule pOSInventoryPOROModule = new POSInventoryPOROModule.POSInventoryPOROModule(dbUtil, conn, staffId, inv, langid);

		this.LoadDocumentDataObj();

		// MovementInStock below zero marks a reducing document, so stock is checked before
		// approval. Zero or positive values skip the check and approve directly.
		if (this.CheckDocumentType(docData.DocumentType) < 0)// กรณี การปรับยอดสต๊อกลดลง ให้เช็กว่า ของพอรึเปล่า
		{
			List<MaterialTransferAndCurrentAmount_Data> materialTransferAndCurrentAmountDataList = new List<MaterialTransferAndCurrentAmount_Data>();
			// The module fills the list with each material's transfer and current amounts. The
			// return value says whether every material is covered.
			bool materialInStockEnough = pOSInventoryPOROModule.CheckMaterialInStockEnoughForTransferDocument(docData, ref materialTransferAndCurrentAmountDataList);
			
			if ( materialInStockEnough )// ถ้าวัสดุในสต๊อกพอ
			{
				string errMsg = "";
				if (pOSInventoryPOROModule.AddReduce_ApproveDocumentData(ref docData, ApproveDate, ref errMsg))
				{
					Response.Write("{\"approve\":\"1\",\"mesg\":\"อนุมัติเอกสารเรียบร้อย.\"}");
				}
				else
				{
					LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(
						   Server.MapPath("../../LogFiles") + Path.DirectorySeparatorChar,
										"AddReduceStock",
										"ApproveDocument",
										errMsg);

					Response.Write("{\"approve\":\"0\", \"mesg\":\"Error ไม่สามารถอนุมัติเอกสารได้\"}");
				}
			}
			else
			{
				// On a shortage the response body is the serialized list itself, a JSON array
				// rather than an approve/mesg object. The client must tell the two apart by the
				// shape of the reply.
				JavaScriptSerializer serializer = new JavaScriptSerializer();
				String materialListJson = serializer.Serialize(materialTransferAndCurrentAmountDataList);

				try
				{											
					LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(
						   Server.MapPath("../../LogFiles") + Path.DirectorySeparatorChar,
										"AddReduceStock",
										"ApproveDocument Check not enough material ",
										materialListJson);
				}
				catch (Exception ex)
				{					
				}

				Response.Clear();
				Response.ContentType = "application/json";
				Response.Write(materialListJson);
			}
		}
		else
		{
			// Increasing documents, and types with no MovementInStock value, are approved without
			// any stock check.
			string errMsg = "";
			if (pOSInventoryPOROModule.AddReduce_ApproveDocumentData(ref docData, ApproveDate, ref errMsg))
			{
				Response.Write("{\"approve\":\"1\",\"mesg\":\"อนุมัติเอกสารเรียบร้อย.\"}");
			}
			else
			{
				LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(
					   Server.MapPath("../../LogFiles") + Path.DirectorySeparatorChar,
									"AddReduceStock",
									"ApproveDocument",
									errMsg);

				Response.Write("{\"approve\":\"0\", \"mesg\":\"Error ไม่สามารถอนุมัติเอกสารได้\"}");
			}
		}
	}

	/// <summary>
	/// Saves the loaded document's header with the remark and the document date taken from the day,
	/// month and year parameters.
	/// </summary>
	protected void SaveDocument()
	{
		string remark = Request.Params.Get("remark");
		int day = int.Parse(Request.Params.Get("day"));
		int month = int.Parse(Request.Params.Get("month"));
		int year = int.Parse(Request.Params.Get("year"));

		DateTime dateTime = new DateTime(year, month, day);

		POSInventoryPOROModule.POSInventoryPOROModule pOSInventoryPOROModule = new POSInventoryPOROModule.POSInventoryPOROModule(dbUtil, conn, staffId, inv, langid);

		this.LoadDocumentDataObj();

		string errorMessage = "";

		StringBuilder sBuilder = new StringBuilder();
		// The module call receives the page's inventory as the shop and 0 plus an empty string for
		// its remaining slots. The result goes back into docData by reference.
		if (pOSInventoryPOROModule.SaveTransferOrRequestDocumentDataIntoDB(ref docData, inv, 0, dateTime, remark, DateTime.MinValue/*no need */, "",ref errorMessage))
		{
			sBuilder.Append("{\"save\":\"1\",\"mesg\":\"บันทึกข้อมูลเรียบร้อย.\"}");
		}
		else
		{
			LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(
						   Server.MapPath("../../LogFiles") + Path.DirectorySeparatorChar,
										"AddReduceStock",
										"SaveDocument",
										errorMessage);


			// The module's error text is placed inside the JSON string as it stands.
			sBuilder.Append("{\"save\":\"0\", \"mesg\":\"Error " + errorMessage + "\"}");
		}

		Response.Clear();
		Response.ContentType = "application/json";
		Response.Write(sBuilder.ToString());		
	}

	/// <summary>
	/// Changes the amount and unit of an existing row. The row is picked by indexInList, its
	/// position in docData.DocDetailList, which GenDataXML writes as the last cell of each grid
	/// row.
	/// </summary>
	protected void UpdateAdjustDocDetail()
	{
		int materialId = int.Parse(Request.Params.Get("materialId"));//รหัสวัตถุดิบ
		int indexInList = int.Parse(Request.Params.Get("indexInList"));//แถวที่
		decimal materialAmount = decimal.Parse(Request.Params.Get("materialAmount"));//จำนวน
		int unitLargeId = int.Parse(Request.Params.Get("unitLargeId"));//หน่วยยิ่ง
		string currStock = Request.Params.Get("currStock");//สต๊อกปัจจุบัน

		POSInventoryPOROModule.POSInventoryPOROModule pOSInventoryPOROModule = new POSInventoryPOROModule.POSInventoryPOROModule(dbUtil, conn, staffId, inv, langid);

		this.LoadDocumentDataObj();

		string errorMessage = "";

		StringBuilder sBuilder = new StringBuilder();

		// The detail list is changed in docData by reference, so the DocDetailID read next comes
		// from the document after the update.
		if ( pOSInventoryPOROModule.AddReduce_UpdateDocDetail( ref docData, indexInList, materialId, materialAmount, unitLargeId, ref errorMessage ) )
		{
			int docDetailId = 0;

			try
			{
				// If indexInList is out of range the exception is swallowed and docDetailId stays
				// 0. The ExtraText1 update then targets DocDetailID 0.
				docDetailId = docData.DocDetailList[indexInList].DocDetailID;
			}
			catch (Exception ex) 
			{
			}
						
			// The client's current-stock text is stored as it was sent, so GenDataXML later shows
			// the same text in the grid's current-stock cell.
			UpdateCurrStockToExtravalueField(docData.DocumentID, docData.DocumentShopID, docDetailId, currStock);

			sBuilder.Append("{\"updateAdjDocDetail\":\"1\"}");
		}
		else
		{
			sBuilder.Append("{\"updateAdjDocDetail\":\"0\"}");
		}

		Response.Clear();
		Response.ContentType = "application/json";
		Response.Write(sBuilder.ToString());
	}


    /// <summary>
    /// ลบวัตถุดิบจากเอกสารปรับปรุงสต๊อก เอาออกจาก Doc.Detail.List ด้วย
    /// </summary>
    protected void RemoveAddReduceMaterial()
    {
        // A missing docDetailId becomes 0. The module then receives the one-element array {0}.
        int docDetailId = Request.Params["docDetailId"] != null ? Convert.ToInt32(Request.Params["docDetailId"]) : 0;
        int[] deleteDocDetailIdList = {docDetailId};

        POSInventoryPOROModule.POSInventoryPOROModule pOSInventoryPOROModule = new POSInventoryPOROModule.POSInventoryPOROModule(dbUtil, conn, staffId, inv, langid);        
        this.LoadDocumentDataObj();
        string errorMessage = "";
        if (pOSInventoryPOROModule.DeleteDocDetail(deleteDocDetailIdList, ref docData, ref errorMessage))
        {
            // On success the response is the regenerated grid XML built from the remaining rows in
            // docData.DocDetailList, not JSON. Failure returns JSON with the error text escaped.
            this.GenDataXML(docData.DocDetailList);
        }        
        else
        {
            LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(
                           Server.MapPath("../../LogFiles") + Path.DirectorySeparatorChar,
                                        "AddReduceStock",
                                        "RemoveAddReduceMaterial",
                                        errorMessage);

            Response.Clear();
            Response.ContentType = "application/json";
            Response.Write("{\"removeAddReduceMaterial\":0, \"msg\":\"Error " + HttpUtility.JavaScriptStringEncode(errorMessage) + "\"}");
        }
    }

    /// <summary>
    /// หาสต๊อกปัจจุบัน โดยใช้ kendo ajax ส่งค่าหน่วยใหญ่หน่วยเล็ก และ รหัสวัตถุดิบ
    /// คำนวณโดยใช้ ฟังก์ช่ันการแปลงค่าหน่วย (ที่ tbbarcode ฟิลด์ UnitLargeRatio , UnitSmallRatio
    /// </summary>
	private void getCurrentStock()
	{
		// The inventory is read again from the request here rather than taken from the inv field,
		// though both come from the same "inv" parameter.
		int inventory = int.Parse(Request.Params.Get("inv"));
		int materialId = int.Parse(Request.Params.Get("materialId"));
        decimal unitLargeRatio = decimal.Parse(Request.Params.Get("unitLargeRatio"));
        decimal unitSmallRatio = decimal.Parse(Request.Params.Get("unitSmallRatio"));

		// The stock period runs from midnight on the first of the current month to midnight today,
		// both in server local time.
		DateTime startOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month , 1);  
		DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month , DateTime.Now.Day); 

		// create tmp stock table
		DataTable tmpStockTable = ClsWebInventory.Documents.CreateDummyCurrentStockByMaterial(dbUtil, conn, startOfMonth, now, inventory, materialId);
		// Both values start at zero, so any failure below yields a current stock of 0.
		decimal currentStock = new decimal();

		decimal convertCurrentStock = new decimal();
		
		try
		{
			// Worked example: qty 10 with unitLargeRatio 1 and unitSmallRatio 4 gives 10 * 1 / 4 =
			// 2.5. An empty table or a unitSmallRatio of 0 throws into the empty catch and leaves
			// the converted value at 0.
			currentStock = decimal.Parse(tmpStockTable.Rows[0]["qty"].ToString());
			convertCurrentStock = currentStock * unitLargeRatio / unitSmallRatio;
		}
		catch (Exception e)
		{
		}

		// The value is sent as a formatted string in the page's culture and quantity format, not
		// as a JSON number.
		string json = "{\"currStock\":\"" + convertCurrentStock.ToString(formatClass.MaterialQtyFormat, culture) + "\"}";

		Response.Clear();
		Response.ContentType = "application/json";
		Response.Write(json);
	}

	/// <summary>
	/// Shared add step for AddAdjustDocDetail. It needs docData to be loaded already and returns
	/// the JSON text without writing it, so the caller sends the response.
	/// </summary>
	private StringBuilder addAdjDoc(int materialId, decimal materialAmount, int unitLargeId, string currentStock)
	{
		StringBuilder sBuilder = new StringBuilder();
		string errorMessage = "";

		POSInventoryPOROModule.POSInventoryPOROModule pOSInventoryPOROModule = new POSInventoryPOROModule.POSInventoryPOROModule(dbUtil, conn, staffId, inv, langid);

		if (pOSInventoryPOROModule.AddReduce_AddDocDetail(ref docData, materialId, materialAmount, unitLargeId, ref errorMessage))
		{
			int docDetailId = 0;

			try
			{
				// Relies on the new detail being the last item of DocDetailList after
				// AddReduce_AddDocDetail returns. With an empty list the exception is swallowed
				// and docDetailId stays 0.
				docDetailId = docData.DocDetailList[docData.DocDetailList.Count - 1].DocDetailID;
			}
			catch (Exception ex)
			{
			}

			UpdateCurrStockToExtravalueField(docData.DocumentID, docData.DocumentShopID, docDetailId, currentStock);

			sBuilder.Append("{\"addAdjDocDetail\":1}");
		}
		else
		{
			LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(
						   Server.MapPath("../../LogFiles") + Path.DirectorySeparatorChar,
										"AddReduceStock",
										"AddAdjustDocDetail",
										errorMessage);

			sBuilder.Append("{\"addAdjDocDetail\":0, \"msg\":\"Error " + errorMessage + "\"}");
		}

		return sBuilder;
	}

	/// <summary>
	/// Adds a material row to the loaded document. "currStock" is the display text saved to
	/// ExtraText1, while "stock" is the numeric current stock used for the limit check on reducing
	/// documents.
	/// </summary>
	protected void AddAdjustDocDetail()
	{
		int materialId		= int.Parse(Request.Params.Get("materialId"));//รหัสวัตถุดิบ
		decimal materialAmount = decimal.Parse(Request.Params.Get("materialAmount"));//จำนวน
		string currentStock	= Request.Params.Get("currStock");
		int unitLargeId		= int.Parse(Request.Params.Get("unitLargeId"));//หน่วยยิ่ง
		decimal stock		= decimal.Parse(Request.Params.Get("stock"));

		this.LoadDocumentDataObj();



		StringBuilder sBuilder = new StringBuilder();

		// Only a positive MovementInStock counts as an increase. A negative value, or 0 from an
		// unknown type, falls through to the quantity limit.
		if (this.CheckDocumentType(docData.DocumentType) > 0)// กรณี ประเภทการปรับสต็อก เพิ่มขึ้น
		{
			sBuilder = this.addAdjDoc(materialId, materialAmount, unitLargeId, currentStock);
		}
		else//กันค่า minus
		{
			// Example: with stock 5, an amount of 6 returns addAdjDocDetail -1 and nothing is
			// added, while an amount of 5 is allowed because only amounts strictly greater than
			// stock are rejected.
			if (materialAmount > stock)
				sBuilder.Append("{\"addAdjDocDetail\":-1}");
			else
				sBuilder = this.addAdjDoc(materialId, materialAmount, unitLargeId, currentStock);
		}

		Response.Clear();
		Response.ContentType = "application/json";
		Response.Write(sBuilder.ToString());
	}

	/// <summary>
	/// Cancels the loaded document only if no transfer document is dated later than it.
	/// </summary>
	protected void CancelAdjDocument()
	{
		POSInventoryPOROModule.POSInventoryPOROModule pOSInventoryPOROModule = new POSInventoryPOROModule.POSInventoryPOROModule(dbUtil, conn, staffId, inv, langid);

		this.LoadDocumentDataObj();

		Document document = new Document();
		DateTime lastTransferDocumentDate = DateTime.MinValue;

		//หาเอกสารขนของล่าสุด เทียบเอกสารเก่ากับเอกสารใหม่

		lastTransferDocumentDate = document.GetLastTransferDocument(dbUtil, conn, inv);

		string errorMessage = "";

		StringBuilder sBuilder = new StringBuilder();

		// Example: a document dated the 10th with the last transfer on the 12th gets
		// notAllowCancel. Equal dates still allow cancelling because the test is greater-or-equal.
		if (docData.DocumentDate >= lastTransferDocumentDate)
		{
			if (pOSInventoryPOROModule.CancelDocument(ref docData, ref errorMessage))
			{

				sBuilder.Append("{\"cancelAdjDoc\":1}");
			}
			else
			{
				LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(
					   Server.MapPath("../../LogFiles") + Path.DirectorySeparatorChar,
									"AddReduceStock",
									"CancelDocument",
									errorMessage);


				sBuilder.Append("{\"cancelAdjDoc\":\"0\", \"msg\": \"" + errorMessage + "\"}");

			}
		}
		else
		{
			sBuilder.Append("{\"notAllowCancel\":true, \"msg\":\"Cannot cancel document becuase already transfer stock.\"}");
		}

		Response.Clear();
		Response.ContentType = "application/json";
		Response.Write(sBuilder.ToString());

	}

	/// <summary>
	/// Creates a document of the type given by adjDocTypeId. It starts from a fresh Document_Data
	/// instead of calling LoadDocumentDataObj, so no documentId parameter is read.
	/// </summary>
	protected void CreateNewAdjustDocument()
	{
		int typeId = int.Parse(Request.Params.Get("adjDocTypeId"));
		string errorMessage = "";

		StringBuilder sBuilder = new StringBuilder();
		POSInventoryPOROModule.POSInventoryPOROModule pOSInventoryPOROModule = new POSInventoryPOROModule.POSInventoryPOROModule(dbUtil, conn, staffId, inv, langid);
		docData = new Document_Data();

		if (pOSInventoryPOROModule.AddReduce_NewDocument(typeId, inv, ref docData, ref errorMessage))
		{
			// Returns the new document's ID, the same preparing-status label that status 1 gets in
			// searches, and an empty header.
			sBuilder.Append("{\"newAdjDoc\":\"1\", \"documentId\": " + docData.DocumentID + ", \"documentStatus\":\"เตรียมเอกสาร\", \"documentHeader\":\"\"}");

		}
		else
		{
			LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(
						   Server.MapPath("../../LogFiles") + Path.DirectorySeparatorChar,
										"AddReduceStock",
										"CreateNewAdjDocument",
										errorMessage);

			sBuilder.Append("{\"newAdjDoc\":\"0\", \"msg\":\"" + errorMessage + "\"}");
		}

		Response.Clear();
		Response.ContentType = "application/json";
		Response.Write(sBuilder.ToString());
	}

	/// <summary>
	/// Lists adjustment documents of one type and status whose dates fall between two dates built
	/// from separate day, month and year parameters.
	/// </summary>
	protected void SearchAddReduceDocument()
	{
		string adjType = Request.Params.Get("adjType");
		string searchDocStatus = Request.Params.Get("searchDocStatus");
		int dateFrom = int.Parse(Request.Params.Get("dateFrom"));
		int dateTo = int.Parse(Request.Params.Get("dateTo"));
		int monthFrom = int.Parse(Request.Params.Get("monthFrom"));
		int monthTo = int.Parse(Request.Params.Get("monthTo"));
		int yearFrom = int.Parse(Request.Params.Get("yearFrom"));
		int yearTo = int.Parse(Request.Params.Get("yearTo"));

		DateTime startDatetime = new DateTime(yearFrom, monthFrom, dateFrom);

		DateTime endDatetime = new DateTime(yearTo, monthTo, dateTo);

		POSInventoryPOROModule.POSInventoryPOROModule pOSInventoryPOROModule = new POSInventoryPOROModule.POSInventoryPOROModule(dbUtil, conn, staffId, inv, langid);

		List<SearchDocumentResult_Data> searchDocumentResultDataList = new List<SearchDocumentResult_Data>();
		try
		{
            // A bad adjType or status value, or a module failure, is logged here. The page then
            // returns an empty "rows" array rather than an error.
            searchDocumentResultDataList = pOSInventoryPOROModule.SearchTransferOrRequestDocument(int.Parse(adjType), int.Parse(searchDocStatus), startDatetime, endDatetime , inv.ToString(), String.Empty, false, false);
		}
		catch (Exception ex)
		{
			LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(
				Server.MapPath("../../LogFiles") + Path.DirectorySeparatorChar,
				"AddReduceStock",
				"SearchAddreduceDocument",
				ex.ToString());
		}


		// create json obj
		JSONArray jsonArr = new JSONArray();
		jsonArr.JsonArrName = "rows";

		List<Dictionary<String, String>> DicList = new List<Dictionary<String, String>>();

		//no, documentNumber, documentDate, documentStatus
		if (searchDocumentResultDataList.Count > 0)
		{
			for (int i = 0; i <= searchDocumentResultDataList.Count - 1; i++)
			{
				Dictionary<String, String> strg = new Dictionary<String, String>();

				string documentStatusTh = "";

				// Status codes 1, 2 and 99 map to the preparing, approved and cancelled labels.
				// Any other code leaves the label empty.
				if (searchDocumentResultDataList[i].DocumentStatus == 1)
				{
					documentStatusTh = "เตรียมเอกสาร";
				}
				else if (searchDocumentResultDataList[i].DocumentStatus == 2)
				{
					documentStatusTh = "อนุมัติเอกสาร";
				}
				else if (searchDocumentResultDataList[i].DocumentStatus == 99)
				{
					documentStatusTh = "ยกเลิกเอกสาร";
				}

				// The row id is the 1-based position in this result, not the document ID. The link
				// passes that same position to the client's loadAddReduceDocument, and documentId
				// and invId are carried in their own fields.
				strg.Add("id", ( (i + 1).ToString() ));

				strg.Add("documentNumber", "<a href='javascript:void(0);'  onclick='loadAddReduceDocument(" + (i + 1) + ");'> " + searchDocumentResultDataList[i].DocumentNumber + "</a>");

				strg.Add("documentDate", searchDocumentResultDataList[i].DocumentDate.ToString(this.formatClass.FullDateFormat, culture));

				strg.Add("documentStatus", documentStatusTh);

				strg.Add("remark", searchDocumentResultDataList[i].DocumentNote);

				strg.Add("documentId", searchDocumentResultDataList[i].DocumentID.ToString());

				strg.Add("status", searchDocumentResultDataList[i].DocumentStatus.ToString());

				strg.Add("invId", searchDocumentResultDataList[i].DocumentShopID.ToString());

				DicList.Add(strg);
			}
		}

		jsonArr.DicList = DicList;

		JSONFormat jsonForm = new JSONFormat(jsonArr);

		Response.Clear();
		Response.ContentType = "application/json";
		Response.Write(jsonForm.JsonFormatString());
	}

	/// <summary>
	/// Returns the loaded document's header as one JSON object: number, status, type, date parts,
	/// remark and the names of the staff who created, updated, approved and cancelled it.
	/// </summary>
	protected void LoadAddReduceDocumentDataJSON()
	{
		//ดึงเอกสาร

		this.LoadDocumentDataObj();

		StringBuilder sBuilder = new StringBuilder();

		// convert  doc status code to thai
		string documentStatusTh = "";

		// Unlike the search list, status 0 is also shown as preparing here.
		if (docData.DocumentStatus == 1 || docData.DocumentStatus == 0)
		{
			documentStatusTh = "เตรียมเอกสาร";
		}
		else if (docData.DocumentStatus == 2)
		{
			documentStatusTh = "อนุมัติเอกสาร";
		}
		else if (docData.DocumentStatus == 99)
		{
			documentStatusTh = "ยกเลิกเอกสาร";
		}

		string insertStaffName = "";
		string updateStaffName = "";
		string approveStaffName = "";
		string cancelStaffName = "";

		//หาชื่อผู้ทำ ผู้แก้ไข
		Staffs STAFF = new Staffs();
		STAFF.StaffsInfo(dbUtil, conn, docData.InsertStaffID);
		insertStaffName = STAFF.StaffFirstName + " " + STAFF.StaffLastName;

		STAFF = new Staffs();
		STAFF.StaffsInfo(dbUtil, conn, docData.UpdateStaffID);
		updateStaffName = STAFF.StaffFirstName + " " + STAFF.StaffLastName;

		STAFF = new Staffs();
		STAFF.StaffsInfo(dbUtil, conn, docData.ApproveDocStaffID);
		approveStaffName = STAFF.StaffFirstName + " " + STAFF.StaffLastName;

		STAFF = new Staffs();
		STAFF.StaffsInfo(dbUtil, conn, docData.CancelStaffID);
		cancelStaffName = STAFF.StaffFirstName + " " + STAFF.StaffLastName;


		// A DocumentDate equal to DateTime.MinValue counts as unset, and today's day, month and
		// year are sent instead.
		int day = (docData.DocumentDate != DateTime.MinValue ? docData.DocumentDate.Day : DateTime.Now.Day);
		int month = (docData.DocumentDate != DateTime.MinValue ? docData.DocumentDate.Month : DateTime.Now.Month);
		int year = (docData.DocumentDate != DateTime.MinValue ? docData.DocumentDate.Year : DateTime.Now.Year);

		sBuilder.Append("{");
		// documentDate uses DateTime's default ToString in the server's current culture. Only the
		// remark is escaped with JavaScriptStringEncode.
		sBuilder.Append("\"documentNumber\": \"" + docData.DocumentNumber + "\""
						+ ", \"documentStatus\":\"" + documentStatusTh + "\""
						+ ", \"documentStatusId\":\"" + docData.DocumentStatus + "\""
						+ ", \"documentType\":\"" + docData.DocumentTypeName + "\""
						+ ", \"documentDate\": \"" + docData.DocumentDate + "\""
						+ ", \"documentDay\":" + day + ""
						+ ", \"documentMonth\":" + month + ""
						+ ", \"documentYear\":" + year + ""
						+ ", \"documentTypeId\":\"" + docData.DocumentType + "\""
						+ ", \"remark\":\"" + HttpUtility.JavaScriptStringEncode(docData.DocumentNote) + "\""
						+ ", \"insertStaff\":\"" + insertStaffName + "\""
						+ ", \"updateStaff\":\"" + updateStaffName + "\""
						+ ",\"approveStaff\":\"" + approveStaffName + "\""
						+ ", \"cancelStaff\":\"" + cancelStaffName + "\""//ชื่อผู้ยกเลิกเอกสาร
		);
		sBuilder.Append("}");

		Response.Clear();
		Response.ContentType = "application/json";
		Response.Write(sBuilder.ToString());
	}

	/// <summary>
	/// Loads the document named by the documentId parameter into docData. int.Parse throws when the
	/// parameter is missing. A documentId of 0 loads nothing and leaves docData as it was, which is
	/// null at the start of a request.
	/// </summary>
	protected void LoadDocumentDataObj()
	{
		string errMsg = "";
		int documentId = int.Parse(Request.Params.Get("documentId"));

		if (documentId != 0)
		{
			POSInventoryPOROModule.POSInventoryPOROModule pOSInventoryPOROModule = new POSInventoryPOROModule.POSInventoryPOROModule(dbUtil, conn, staffId, inv, langid);

			docData = new Document_Data();

			// The same documentId and inventory are passed for both the document and its shop
			// arguments.
			if (!pOSInventoryPOROModule.LoadDocumentDetail(documentId, inv, false, documentId, inv, ref docData, ref errMsg))
			{
				LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(
								   Server.MapPath("../../LogFiles") + Path.DirectorySeparatorChar,
												"AddReduceStock",
												"LoadDocumentDataObj",
												errMsg);
			}

			// The document is stored in session even after a failed load, so the session entry may
			// hold a partly filled object.
			Session["AddReduce_DocData"] = docData;
		}
	}

    /// <summary>
    /// โหลดเอกสาร และข้อมูลเอกสาร กรณี เอกสาร ได้รับการอนุมัติ หรือ ยกเลิก แล้ว
    /// </summary>
    protected void LoadAddReduceDocument()
    {
        this.LoadDocumentDataObj();
        this.GenDataXML(docData.DocDetailList);
    }

	/// <summary>
	/// Reports only whether this staff has an open document of the given type.
	/// SearchWorkingDocumentForThisStaff may replace the docData loaded just before it, through its
	/// ref argument.
	/// </summary>
	protected void LoadWorkingDocumnet()
	{
		int typeId = int.Parse(Request.Params.Get("adjDocTypeId"));

		POSInventoryPOROModule.POSInventoryPOROModule pOSInventoryPOROModule = new POSInventoryPOROModule.POSInventoryPOROModule(dbUtil, conn, staffId, inv, langid);
		bool foundData = false;
		string errorMessage = "";

		this.LoadDocumentDataObj();

		pOSInventoryPOROModule.SearchWorkingDocumentForThisStaff(staffId, typeId, ref foundData, ref docData, ref errorMessage);

		StringBuilder sBuilder = new StringBuilder();

		if (foundData == true)
		{
			sBuilder.Append("{\"working\":\"1\"}");
		}
		else
		{
			sBuilder.Append("{\"working\":\"0\"}");
		}

		Response.Clear();
		Response.ContentType = "application/json";
		Response.Write(sBuilder.ToString());
	}

	/// <summary>
	/// Same as LoadAddReduceDocument: reload the document and render its detail rows as grid XML.
	/// </summary>
	protected void LoadCurrentAdjustDocDetail()
	{
		this.LoadDocumentDataObj();
		this.GenDataXML(docData.DocDetailList);
	}

	/// <summary>
	/// Builds the initial page data: the document types for "add" or "reduce", with any other
	/// adjType giving only the placeholder, plus today's date and a default search range.
	/// </summary>
	protected void LoadDataJson()
	{
		string adjType = Request.Params.Get("adjType");

		List<AddReduceDocumentType_Data> AddReduceDocumentTypeDataList = new List<AddReduceDocumentType_Data>();

		POSInventoryPOROModule.POSInventoryPOROModule pOSInventoryPOROModule = new POSInventoryPOROModule.POSInventoryPOROModule(dbUtil, conn, staffId, inv, langid);

		this.LoadDocumentDataObj();

		string errorMessage = "";

		if (adjType == "add")
		{
			pOSInventoryPOROModule.AddReduce_ListAddDocumentType(this.docData, ref AddReduceDocumentTypeDataList, ref errorMessage);
		}
		else if (adjType == "reduce")
		{
			pOSInventoryPOROModule.AddReduce_ListReduceDocumentType(this.docData, ref AddReduceDocumentTypeDataList, ref errorMessage);
		}

		StringBuilder sBuilder = new StringBuilder();

		// The types form one object inside an array, keyed by type ID, with "0" as the
		// placeholder. Example: types 5 "A" and 6 "B" give {"adjDocType":[{"0":"--Please
		// select--","5":"A","6":"B"}],...}.
		sBuilder.Append("{\"adjDocType\":[{\"0\":\"--Please select--\"");

		if (AddReduceDocumentTypeDataList.Count > 0)
		{
			sBuilder.Append(",");
			for (int i = 0; i <= AddReduceDocumentTypeDataList.Count - 1; i++)
			{
				sBuilder.Append("\"" + AddReduceDocumentTypeDataList[i].DocumentTypeID + "\":\"" + AddReduceDocumentTypeDataList[i].DocumentTypeName + "\"");
				if (i < AddReduceDocumentTypeDataList.Count - 1)
				{
					sBuilder.Append(",");
				}
			}
		}

		sBuilder.Append("}],");
		// These dates use ToShortDateString in the server's current culture, not the page's
		// formatClass culture. The start date is the first of the current month.
		sBuilder.Append("\"adjDate\":\"" + DateTime.Now.ToShortDateString()
						+ "\","
		);
		sBuilder.Append("\"addReduceStartDate\":\"" + new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).ToShortDateString()
						+ "\","
		);
		sBuilder.Append("\"addReduceEndDate\":\"" + DateTime.Now.ToShortDateString()
						+ "\""
		);
		sBuilder.Append("}");

		Response.Clear();
		Response.ContentType = "application/json";
		Response.Write(sBuilder.ToString());
	}

	/// <summary>
	/// Fills the material search dialog. A non-empty code wins over a name, and with neither the
	/// search uses the selected group and department from the tree.
	/// </summary>
	protected void ListMaterialForSearchDialog()
	{
        string materialCode = Request.Params.Get("materialCode") != null ? Request.Params.Get("materialCode") : "";
        string materialName = Request.Params.Get("materialName") != null ? Request.Params.Get("materialName") : "";

		POSInventoryPOROModule.POSInventoryPOROModule pOSInventoryPOROModule = new POSInventoryPOROModule.POSInventoryPOROModule(dbUtil, conn, staffId, inv, langid);

		this.LoadDocumentDataObj();

		// Without a loaded document (documentId 0), an empty Document_Data is passed so the module
		// still gets a document object.
		if (docData == null)
		{
			docData = new Document_Data();
		}

		List<ListMaterialDetail_Data> materialDetailDataList = new List<ListMaterialDetail_Data>();
		string errorMessage = "";
		bool returnOk = false;

        if (materialCode != "")
        {
            returnOk = pOSInventoryPOROModule.Material_SearchMaterialByCode(materialCode, docData, ref materialDetailDataList, ref errorMessage);
        }
        else if (materialName != "")
        {
            returnOk = pOSInventoryPOROModule.Material_SearchMaterialByName(materialName, docData, ref materialDetailDataList, ref errorMessage);
        }
        else//เลือกในเทรี
        {
            // A value of "0" means that tree level is not filtered.
            int materialGroupId = (Request.Params.Get("materialGroupId") != "0" ? int.Parse(Request.Params.Get("materialGroupId")) : 0);
            int materialDeptId = (Request.Params.Get("materialDeptId") != "0" ? int.Parse(Request.Params.Get("materialDeptId")) : 0);

            returnOk = pOSInventoryPOROModule.Material_ListMaterial(materialGroupId, materialDeptId, docData, ref materialDetailDataList, ref errorMessage);
		}

		// If the module call fails, nothing is written and the response body stays empty.
		if (returnOk)
		{
			this.GenMaterialDataXMLForSearchDialog(materialDetailDataList);
		}
	}

	/// <summary>
	/// Resolves the material typed into a text box. It answers with the material and its unit list
	/// only when the search gives exactly one match.
	/// </summary>
	protected void GetMaterialWhenSearchFromTextBox()
	{
		string materialCode = Request.Params.Get("materialCode");
		string materialName = Request.Params.Get("materialName");

        // -1 tells the unit lookup that no existing row is being edited, unlike GetUnitJson, which
        // passes a row index.
        int currDocDetailIndex = -1;

		POSInventoryPOROModule.POSInventoryPOROModule pOSInventoryPOROModule = new POSInventoryPOROModule.POSInventoryPOROModule(dbUtil, conn, staffId, inv, langid);

		this.LoadDocumentDataObj();

		List<ListMaterialDetail_Data> materialDetailDataList = new List<ListMaterialDetail_Data>();
		string errorMessage = "";
		bool returnOk = false;

		StringBuilder sBuilder = new StringBuilder();
		sBuilder.Append("{");


		if (materialCode != "")
		{
			returnOk = pOSInventoryPOROModule.Material_SearchMaterialByCode(materialCode, docData, ref materialDetailDataList, ref errorMessage);
		}
		else if (materialName != "")
		{
			returnOk = pOSInventoryPOROModule.Material_SearchMaterialByName(materialName, docData, ref materialDetailDataList, ref errorMessage);
		}
		else
		{
			// With both fields empty the name search runs with an empty string.
			returnOk = pOSInventoryPOROModule.Material_SearchMaterialByName("", docData, ref materialDetailDataList, ref errorMessage);
		}

		if (returnOk)
		{			

			// Zero matches or more than one both produce the notFound reply. For example, a code
			// that matches two materials is reported as not found.
			if (materialDetailDataList.Count == 1)
			{				
				sBuilder.Append("\"materialId\":\"" + materialDetailDataList[0].MaterialID + "\", \"materialName\": \"" + HttpUtility.JavaScriptStringEncode(materialDetailDataList[0].MaterialName) + "\", ");

				List<MaterialUnitForDocDetail_Data> materialUnitDataList = pOSInventoryPOROModule.GetMaterialUnitNameForAddUpdateDocDetail(docData, currDocDetailIndex, materialDetailDataList[0].MaterialID, true, inv);

				sBuilder.Append("\"unitList\":[");
				//เป็น unitName
				for (int i = 0; i <= materialUnitDataList.Count - 1; i++)
				{
					// The unit ID and name are written as strings, and the two ratios as bare JSON
					// numbers. The client passes the ratios back to getCurrStock.
					sBuilder.Append("{\"unitLargeId\":\"" + materialUnitDataList[i].UnitLargeID 
									+ "\", \"unitLargeRatio\":" + materialUnitDataList [i].UnitLargeRatio
									+ ", \"unitSmallRatio\":" + materialUnitDataList[i].UnitSmallRatio
									+ ", \"unitName\":\"" + materialUnitDataList[i].UnitLargeName + "\"}"                                    
					);						

					if (i < materialUnitDataList.Count - 1)
					{
						sBuilder.Append(",");
					}
				}

				sBuilder.Append("]");
			}
			else
			{
				sBuilder.Append("\"notFound\":1, \"msg\":\"ไม่พบวัตถุดิบ "+materialCode+" ในระบบ\"");
			}
		}
		
		// If the module call itself fails, the response is just "{}".
		sBuilder.Append("}");

		Response.Clear();
		Response.ContentType = "application/json"; 
		Response.Write(sBuilder.ToString());		
	}


	/// <summary>
	/// Looks up a material by exact code and writes its ID, code and name as one JSON object.
	/// Nothing is written if the module call fails, and an empty body is written if there are no
	/// matches.
	/// </summary>
	protected void SearchMaterial()
	{
		string materialCode = Request.Params.Get("materialCode");
		POSInventoryPOROModule.POSInventoryPOROModule pOSInventoryPOROModule = new POSInventoryPOROModule.POSInventoryPOROModule(dbUtil, conn, staffId, inv, langid);

		this.LoadDocumentDataObj();

		List<ListMaterialDetail_Data> materialDetailDataList = new List<ListMaterialDetail_Data>();
		string errorMessage = "";

		if (pOSInventoryPOROModule.Material_SearchMaterialByCode(materialCode, docData, ref materialDetailDataList, ref errorMessage))
		{
			StringBuilder sBuilder = new StringBuilder();
			if (materialDetailDataList.Count > 0)
			{
				sBuilder.Append("{");
				for (int i = 0; i <= materialDetailDataList.Count - 1; i++)
				{
					sBuilder.Append("\"materialId\":\"" + materialDetailDataList[i].MaterialID 
									+ "\", \"materialCode\":\"" + materialDetailDataList[i].MaterialCode
									+ "\", \"materialName\":\"" + HttpUtility.JavaScriptStringEncode(materialDetailDataList[i].MaterialName)
									+ "\""
					);
				}
				sBuilder.Append("}");
			}
			Response.Clear();
			Response.ContentType = "application/json";
			Response.Write(sBuilder.ToString());

		}
	}

	/// <summary>
	/// Returns the units a material may use in a row. The "docDetailId" parameter is passed to the
	/// module as the current row index.
	/// </summary>
	protected void GetUnitJson()
	{
		int currDocDetailIndex = int.Parse(Request.Params.Get("docDetailId"));
		int materialId = int.Parse(Request.Params.Get("materialId"));

		POSInventoryPOROModule.POSInventoryPOROModule pOSInventoryPOROModule = new POSInventoryPOROModule.POSInventoryPOROModule(dbUtil, conn, staffId, inv, langid);

		this.LoadDocumentDataObj();

		List<MaterialUnitForDocDetail_Data> materialUnitDataList = new List<MaterialUnitForDocDetail_Data>();

		materialUnitDataList = pOSInventoryPOROModule.GetMaterialUnitNameForAddUpdateDocDetail(docData, currDocDetailIndex, materialId, false, inv);

		StringBuilder sBuilder = new StringBuilder("{");

		if (materialUnitDataList.Count > 0)
		{
			sBuilder.Append("\"unitList\":[");
		
			for (int i = 0; i <= materialUnitDataList.Count - 1; i++)
			{
				sBuilder.Append("{\"unitLargeId\":\"" + materialUnitDataList[i].UnitLargeID
								+ "\", \"unitLargeRatio\":" + materialUnitDataList[i].UnitLargeRatio
								+ ", \"unitSmallRatio\":" + materialUnitDataList[i].UnitSmallRatio
								+ ", \"unitName\": \"" + materialUnitDataList[i].UnitLargeName + "\"}"
				);

				if (i < materialUnitDataList.Count - 1)
				{
					sBuilder.Append(",");
				}
			}

			sBuilder.Append(" ]");
		}
		else
		{
			// An empty unit list is reported as notFound with a message saying the material is
			// already in the list.
			sBuilder.Append("\"notFound\":1, \"msg\":\"วัตถุดิบนี้ถูกใส่เข้าไปในรายการแล้ว\"");	
		}
		
		sBuilder.Append("}");

		Response.Clear();
		Response.ContentType = "application/json";
		Response.Write(sBuilder.ToString());
	}

	protected bool AddMaterial()
	{
		return false;
	}

	/// <summary>
	/// Writes grid XML for the search dialog: a rows element with page, total and records, then one
	/// row per material. Each row has its position, a clickable code, the name, the ID and the
	/// plain code as cells.
	/// </summary>
	protected void GenMaterialDataXMLForSearchDialog(List<ListMaterialDetail_Data> materialDetailDataList)
	{
		Response.Clear();
		Response.ContentType = "text/xml";

		System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(Response.OutputStream, UTF8Encoding.UTF8);

		writer.WriteStartDocument();

		writer.WriteStartElement("rows");

		writer.WriteElementString("page", "1");
		writer.WriteElementString("total", "");
		writer.WriteElementString("records", "");


		for (int i = 0; i <= materialDetailDataList.Count - 1; i++)
		{
			writer.WriteStartElement("row");
			writer.WriteAttributeString("id", (i + 1).ToString());

			writer.WriteElementString("cell", (i + 1).ToString());

			writer.WriteStartElement("cell");
			// The code and name are JavaScript-string-encoded and then HTML-attribute-encoded
			// because they sit inside a quoted JS call within an onclick attribute. The visible
			// link text is HTML-encoded, and CDATA lets the markup pass through the XML.
			writer.WriteCData("<a href=\"javascript:void(0);\" onclick=\"addMaterialToSearchTextBox('" + materialDetailDataList[i].MaterialID.ToString() + "', '" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(materialDetailDataList[i].MaterialCode)) + "', '" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(materialDetailDataList[i].MaterialName)) + "');\">" + HttpUtility.HtmlEncode(materialDetailDataList[i].MaterialCode) + "</a>");
			writer.WriteEndElement();

			writer.WriteStartElement("cell");
			writer.WriteCData(HttpUtility.HtmlEncode(materialDetailDataList[i].MaterialName));
			writer.WriteEndElement();

			writer.WriteElementString("cell", materialDetailDataList[i].MaterialID.ToString());
			writer.WriteElementString("cell", materialDetailDataList[i].MaterialCode);



			writer.WriteEndElement();
		}
		writer.WriteEndElement();

		writer.WriteEndDocument();

		writer.Flush();

		// Response.End stops page processing here, so nothing further is appended to the XML.
		Response.End();
	}

	/// <summary>
	/// Renders document detail rows as grid XML and rebuilds two session tables from the same rows
	/// for export. The export table is kept under dtAddReduceExportExcel and the minimum-stock data
	/// set under dsMinimumStock.
	/// </summary>
	protected void GenDataXML(List<DocumentDetail_Data> docDetailList)
	{
		// The export table is created with five text columns only when session has none yet.
		DataTable dt = (DataTable)Session["dtAddReduceExportExcel"];
		if (dt == null)
		{
			dt = new DataTable("dtAddReduceExportExcel");
			dt.Columns.Add("No");
			dt.Columns.Add("MaterialCode");
			dt.Columns.Add("MaterialName");
			dt.Columns.Add("MaterialUnitName");
			dt.Columns.Add("MaterialAmount");
		}
        // Rebuilt on every call with typed columns: Int32 for No and Decimal for both amounts.
        DataTable MinimumStock = new System.Data.DataTable("dtMinimumStock");


        MinimumStock.Columns.Add("No", System.Type.GetType("System.Int32"));
        MinimumStock.Columns.Add("MaterialCode");
        MinimumStock.Columns.Add("MaterialName");
        MinimumStock.Columns.Add("MaterialMinimumAmount", System.Type.GetType("System.Decimal"));
        MinimumStock.Columns.Add("MaterialCurrentAmount", System.Type.GetType("System.Decimal"));
        MinimumStock.Columns.Add("MaterialUnitName");

		Response.Clear();
		Response.ContentType = "text/xml";

		System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(Response.OutputStream, UTF8Encoding.UTF8);

		writer.WriteStartDocument();

		writer.WriteStartElement("rows");

		writer.WriteElementString("page", "1");
		writer.WriteElementString("total", "");
		writer.WriteElementString("records", "");

		for (int i = 0; i <= docDetailList.Count - 1; i++)
		{
			writer.WriteStartElement("row");
			writer.WriteAttributeString("id", (i + 1).ToString());

			writer.WriteElementString("cell", (i + 1).ToString());

			writer.WriteStartElement("cell");
			writer.WriteCData(docDetailList[i].MaterialCode);
			writer.WriteEndElement();

			writer.WriteStartElement("cell");
			writer.WriteCData(HttpUtility.HtmlEncode(docDetailList[i].MaterialName));
			writer.WriteEndElement();

			// jump currentstock first
			writer.WriteElementString("cell", this.GetExtraValue(docDetailList[i].DocumentID, docDetailList[i].DocumentShopID, docDetailList[i].DocDetailID));

            writer.WriteElementString("cell", docDetailList[i].Amount.ToString(this.formatClass.MaterialQtyFormat, culture));

			writer.WriteElementString("cell", docDetailList[i].UnitName);

			writer.WriteElementString("cell", "");
			writer.WriteElementString("cell", docDetailList[i].MaterialID.ToString());

			writer.WriteElementString("cell", docDetailList[i].DocDetailID.ToString());
			writer.WriteElementString("cell", docDetailList[i].UnitID.ToString());
			// This zero-based index is the value UpdateAdjustDocDetail expects as indexInList.
			writer.WriteElementString("cell", i.ToString());//IID

			writer.WriteEndElement();

            #region estimate
            DataRow newRow;

			newRow = dt.NewRow();

			newRow[0] = (i + 1).ToString();
			newRow[1] = docDetailList[i].MaterialCode;
			newRow[2] = docDetailList[i].MaterialName;
			newRow[3] = docDetailList[i].UnitName;
            newRow[4] = docDetailList[i].Amount.ToString(this.formatClass.MaterialQtyFormat, culture);

			dt.Rows.Add(newRow);

            DataRow newRowMinimum;

            newRowMinimum = MinimumStock.NewRow();
            newRowMinimum[0] = i + 1;
            newRowMinimum[1] = docDetailList[i].MaterialCode;
            newRowMinimum[2] = docDetailList[i].MaterialName;
            // The minimum amount is always 0, and the current-amount column receives the detail's
            // adjustment amount.
            newRowMinimum[3] = 0;
            newRowMinimum[4] = docDetailList[i].Amount;
            newRowMinimum[5] = docDetailList[i].UnitName;
            MinimumStock.Rows.Add(newRowMinimum);
            #endregion

		}
        
		Session["dtAddReduceExportExcel"] = dt;
        DataSet dsMinimumStock = new DataSet();
        dsMinimumStock.Tables.Add(MinimumStock);
        Session["dsMinimumStock"] = dsMinimumStock;
		writer.WriteEndElement();

		writer.WriteEndDocument();

		writer.Flush();

		Response.End();
	}

	/// <summary>
	/// Returns DocumentType.MovementInStock for the type, or 0 when the type is missing or the
	/// column is NULL. Callers treat a value above 0 as an increase and below 0 as a reduction.
	/// </summary>
	private int CheckDocumentType(int documentTypeId)
	{
		int checkValue=0;
		MySqlCommand docTypeInfoCmd = new MySqlCommand(" SELECT MovementInStock FROM  DocumentType WHERE DocumentTypeID=@documentTypeId", conn);
		docTypeInfoCmd.Parameters.AddWithValue("@documentTypeId", documentTypeId);
		MySqlDataReader docTypeReader = docTypeInfoCmd.ExecuteReader();
		if (docTypeReader.Read() && docTypeReader["MovementInStock"] !=System.DBNull.Value)
		{
			 checkValue = docTypeReader.GetInt32("MovementInStock");
		}
		// The reader is closed before returning because the same connection is used by later
		// commands, and a MySQL connection allows only one open reader at a time.
		docTypeReader.Close();

		return checkValue;
	}

	/// <summary>
	/// Reads the current-stock text saved in ExtraText1 for one detail row. It returns "0" when no
	/// row matches.
	/// </summary>
	private string GetExtraValue(int documentId, int shopId, int docDetailId)
	{
		string currStock = "0";

		MySqlCommand cmd = new MySqlCommand("SELECT ExtraText1 FROM docdetail " 
			                                + " WHERE DocumentID=@documentId AND ShopID=@shopId" 
			                                + " AND DocDetailID=@docDetailId", conn);
		cmd.Parameters.AddWithValue("@documentId", documentId);
		cmd.Parameters.AddWithValue("@shopId", shopId);
		cmd.Parameters.AddWithValue("@docDetailId", docDetailId);

		MySqlDataReader rdr = cmd.ExecuteReader();

		if (rdr.Read())
		{
			currStock = rdr.GetString("ExtraText1");
		}
		rdr.Close();

		return currStock;
	}

	/// <summary>
	/// Writes the client's current-stock text into ExtraText1 for one detail row, storing a null
	/// value as an empty string.
	/// </summary>
	private void UpdateCurrStockToExtravalueField(int documentId, int shopId, int docDetailId, string currStock)
	{
		string updateDocDetail = "UPDATE docdetail SET ExtraText1=@currStock"
		                       + " WHERE DocumentID=@documentId AND ShopID=@shopId"
		                       + " AND DocDetailID=@docDetailId";

		// Failures are logged and swallowed, so the add or update that called this still reports
		// success.
		try
		{
			MySqlCommand updateCmd = new MySqlCommand(updateDocDetail, conn);
			updateCmd.Parameters.AddWithValue("@currStock", currStock ?? "");
			updateCmd.Parameters.AddWithValue("@documentId", documentId);
			updateCmd.Parameters.AddWithValue("@shopId", shopId);
			updateCmd.Parameters.AddWithValue("@docDetailId", docDetailId);
			updateCmd.ExecuteNonQuery();
		}
		catch (Exception ex)
		{
			LoggingErrorMessage.LoggingErrorMessage.WriteErrorLog(
				Server.MapPath("../../LogFiles") + Path.DirectorySeparatorChar,
				"AddReduceStock",
				"UpdateCurrStockToExtravalueField",
				ex.ToString());
		}
	}

    /// <summary>
    /// Closes the shared connection opened in Page_Load once the request's handler has finished.
    /// </summary>
    protected void Page_Unload(object sender, EventArgs e)
    {
        this.conn.Close();
    }
}
