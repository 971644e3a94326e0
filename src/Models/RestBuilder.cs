/*
 * Describes one REST API test step: its target address, request parts, captured response and the
 * links that tie it to a test, a service, a scenario and a run. RestBuilder holds a full step with
 * request and response data. EditRestBuilder carries the editable subset plus file path, API key,
 * timeout and user agent. Ids are kept as strings; a step's own Id starts at "0" and its links to
 * other records start at "-1".
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using Backend.Helpers;
using Backend.Models.RestBuilderDTO;
using Backend.Models.SystemDTO;
using QueryString = Backend.Models.SystemDTO.QueryString;

namespace Backend.Models
{
	public class RestBuilder
	{
		/// <summary>
		/// Copies id, step, stepno, address, body, file, status, link ids, flags and version. Other
		/// properties, including Run_Id and the request and response lists, keep their
		/// initializers.
		/// </summary>
		public RestBuilder(string id,string step,string stepno, string apiType, string url, Uri baseUri, Uri realUrl, string jsonString, string binaryfile, string paramData, string variable, string verification,   string status, string test_Id,string service_Id, string scenarioTest_Id, bool modified, bool newType, string version)
		{
			this.Id = id;
			this.Step = step;
			this.ApiType = apiType;
			this.Url = url;
			this.BaseUri = baseUri;
			this.RealUrl = realUrl;
			this.JsonString = jsonString;
			this.BinaryFile = binaryfile;
			this.Status = status;
			this.Test_Id = test_Id;
			this.Service_Id = service_Id;
			this.ScenarioTest_Id = scenarioTest_Id;
			this.StepNo = stepno;
			this.Modified = modified;
			this.NewType = newType;
			this.Version = version;
		}

		/// <summary>
		/// Leaves every initializer in place, so a new step starts with ApiType "본처리", status 미수행
		/// and link ids of "-1".
		/// </summary>
		public RestBuilder() { }

		public string Id { get; set; } = "0";
		public string Step { get; set; }
		public string ApiType { get; set; } = "본처리";
		public string Url { get; set; }
		/// <summary>
		/// Url is text, while BaseUri, RealUrl and TestUrl are System.Uri values set separately;
		/// nothing here derives one from another.
		/// </summary>
		public Uri BaseUri { get; set; }
		public Uri RealUrl { get; set; }
		public Uri TestUrl { get; set; }
		public string RequestHeader { get; set; }		
		public string QueryParam { get; set; }
		public string PostDataDb { get; set; }
		public string JsonString { get; set; }
		public string BinaryFile { get; set; }
		public string Method { get; set; }
		public string ParamData { get; set; }
		public string Variable { get; set; }
		public string Verification { get; set; }
		/// <summary>
		/// The list properties have no initializer, so they are null until assigned and need a null
		/// check before enumeration.
		/// </summary>
		public List<Header> RequestHeaders { get; set; }

		public List<QueryString> QueryStrings { get; set; }

		/// <summary>
		/// Both of these lists hold ResponseHeader entries, unlike RequestHeaders, which holds
		/// Header entries.
		/// </summary>
		public List<ResponseHeader> RequestHeaderList { get; set; }
		public List<ResponseHeader> ResponeHeaderList { get; set; }
		public string RequestBody { get; set; }
		public string ResponseBody { get; set; }
		/// <summary>
		/// Enum ToString gives the member name, so Status starts as the text 미수행.
		/// </summary>
		public string Status { get; set; } = Util.TestStatus.미수행.ToString();
		public string Test_Id { get; set; } = "-1";
		public string Service_Id { get; set; } = "-1";

		public string ScenarioTest_Id { get; set; } = "-1";
		public string Version { get; set; }
		public string StepNo { get; set;} = "0";
		public string Server { get; set; }
		public string ContentType { get; set; }
		public string Run_Id { get; set; } = "-1";
		public string NodeName { get; set; }
		public bool Modified { get; set; } = false;
		public bool NewType { get; set; } = false;
		/// <summary>
		/// AvgTime is a string defaulting to "0", so callers must parse it before doing arithmetic.
		/// </summary>
		public string AvgTime { get; set; } = "0";
		public string QeuryStringParameters { get; set; }
		public string HeaderParameters { get; set; }
		public string FormDataKey { get; set; }
		public string FormDataType { get; set; }
		public string FormDataValue { get; set; }
		public string BeautifyString { get; set; }
	}

	/// <summary>
	/// Edit form for one step. It has no JsonString or response data, adds FilePath, ApiKey,
	/// TimeOut and UserAgent, and gives ApiType and Status no defaults, so those are null unless
	/// set.
	/// </summary>
	public class EditRestBuilder
	{
		public string Id { get; set; } = "0";
		public string ScenarioTest_Id { get; set; } = "-1";
		public string Test_Id { get; set; } = "-1";
		public string Service_Id { get; set; } = "-1";
		public string Run_Id { get; set; } = "-1";
		public string StepNo { get; set; } = "0";
		public string Step { get; set; }
		public string ApiType { get; set; }
		public string Url { get; set; }
		public Uri BaseUri { get; set; }
		public Uri RealUrl { get; set; }
		public Uri TestUrl { get; set; }
		public string RequestHeader { get; set; }
		public string QueryParam { get; set; }
		public string PostDataDb { get; set; }
		
		public string BinaryFile { get; set; }
		public string Method { get; set; }
		public string ParamData { get; set; }
		public string Variable { get; set; }
		public string Verification { get; set; }

		public string FilePath { get; set; }

		public string Status { get; set; }
		public bool Modified { get; set; }
		public bool NewType { get; set; }

		public string Server { get; set; }
		public string ContentType { get; set; }

		public string ApiKey { get; set; }
		public string TimeOut { get; set; }
		public string UserAgent { get; set; }
	}
}
