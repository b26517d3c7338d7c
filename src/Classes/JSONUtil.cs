/*
 * Wraps a named list of string-to-string rows as one JSON object whose only key is that name,
 * serialized by JavaScriptSerializer.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace JSONUtil
{
	public class JSONArray
	{
		public string JsonArrName;
		public List<Dictionary<String, String>> DicList;
	}

	public class JSONFormat
	{
		private JSONArray jsonArray;

		public JSONFormat(JSONArray jsonArray)
		{
			this.jsonArray = jsonArray;
		}

		/// <summary>
		/// {"ชื่อ":[{...},...]} โดย key และ value ถูก escape ตาม JSON
		/// </summary>
		public string JsonFormatString()
		{
			Dictionary<String, object> root = new Dictionary<String, object>();
			// A null DicList is written as an empty array rather than as null; a null JsonArrName
			// makes Dictionary.Add throw ArgumentNullException.
			root.Add(jsonArray.JsonArrName, jsonArray.DicList ?? new List<Dictionary<String, String>>());
			return new JavaScriptSerializer().Serialize(root);
		}
	}
}
