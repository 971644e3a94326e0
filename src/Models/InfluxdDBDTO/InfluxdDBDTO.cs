/*
 * Data shapes for two kinds of payload. The lower-case classes (organizations, buckets, their link
 * maps and retention rules) have property names that match the JSON keys of the InfluxDB v2 HTTP
 * API. The PascalCase RealTime classes hold summarized real-time figures. Nesting follows the
 * JSON: OrgList holds Org items and OrgLinks, BucketList holds Bucket items, and each Bucket holds
 * its own BucketLinks and a RetentionRule list. Every class has an empty public constructor and
 * settable properties, so a deserializer can create it and fill members by name.
 */
using System.Collections.Generic;

namespace Backend.Models.InfluxdDBDTO
{
    /// <summary>
    /// Each property holds the link string for one related resource, named after that resource.
    /// </summary>
    public class OrgLinks
    {
        public string self { get; set; }
        public string buckets { get; set; }
        public string dashboards { get; set; }
        public string labels { get; set; }
        public string logs { get; set; }
        public string members { get; set; }
        public string owners { get; set; }
        public string secrets { get; set; }
        public string tasks { get; set; }
        public OrgLinks()
        {
        }
    }
    public class Org
    {
        public string id { get; set; }
        public string name { get; set; }
        public Org()
        {
        }
    }
    public class OrgList
    {
        public OrgLinks links { get; set; }
        public List<Org> orgs { get; set; }
        public OrgList()
        {
        }
    }
    public class Bucket
    {
        public string id { get; set; }
        public string orgID { get; set; }
        public string type { get; set; }
        public string name { get; set; }
        /// <summary>
        /// retentionRules is a list, so one bucket can carry several rules. labels is typed as
        /// dynamic, so its items keep whatever structure the deserializer produced.
        /// </summary>
        public List<RetentionRule> retentionRules { get; set; }
        public string createdAt { get; set; }
        public string updatedAt { get; set; }
        public BucketLinks links { get; set; }
        public List<dynamic> labels { get; set; }
        public Bucket()
        {
        }
    }
    public class BucketLinks
    {
        public string self { get; set; }
        public string labels { get; set; }
        public string members { get; set; }
        public string org { get; set; }
        public string owners { get; set; }
        public string write { get; set; }
        public BucketLinks()
        {
        }
    }
    public class RetentionRule
    {
        public string type { get; set; }
        /// <summary>
        /// Both durations are whole seconds stored as an int.
        /// </summary>
        public int everySeconds { get; set; }
        public int shardGroupDurationSeconds { get; set; }
        public RetentionRule()
        {
        }
    }
    /// <summary>
    /// BucketList reuses the BucketLinks type for its own links rather than declaring a separate
    /// one.
    /// </summary>
    public class BucketList
    {
        public BucketLinks links { get; set; }
        public List<Bucket> buckets { get; set; }
        public BucketList()
        {
        }
    }
    /// <summary>
    /// The counts here are strings while the two rates are floats, so the counts must be parsed
    /// before they can be used in arithmetic with the rates.
    /// </summary>
    public class RealTimeSummary
    {
        /// <summary>활성 사용자 수</summary>
        public string ActiveUser { get; set; }
        /// <summary>총 요청 건수</summary>
        public string RequestCount { get; set; }
        /// <summary>총 에러 건수</summary>
        public string ErrorCount { get; set; }
        /// <summary>평균 TPS</summary>
        public string Tps { get; set; }

        /// <summary>성공률(%)</summary>
        public float SuccessRate { get; set; }
        /// <summary>실패율(%)</summary>
        public float ErrorRate { get; set; }
        public RealTimeSummary()
        {
        }
    }
    public class RealTimeChartData
    {
        /// <summary>요청명</summary>
        public string Transaction { get; set; }
        /// <summary>측정 시간</summary>
        public string Time { get; set; }
        /// <summary>실시간 데이터 값</summary>
        public double Value { get; set; }
        public RealTimeChartData()
        {
        }
    }
    public class RealTimeErrorList
    {
        /// <summary>에러 발생 시간</summary>
        public string Time { get; set; }
        /// <summary>에러가 발생된 요청명</summary>
        public string RequestName { get; set; }
        /// <summary>응답 코드</summary>
        public string ResponseCode { get; set; }
        /// <summary>에러 메시지</summary>
        public string ErrorMessage { get; set; }
        /// <summary>오류 응답값</summary>
        public string ErrorResponseBody { get; set; }
        /// <summary>에러 발생 건수</summary>
        public string Count { get; set; }
        public RealTimeErrorList()
        {
        }
    }
    /// <summary>
    /// Count is a double here but a string in RealTimeErrorList, so the two counts need different
    /// handling.
    /// </summary>
    public class RealTimeResponseCodeList
    {
        /// <summary>응답 코드</summary>
        public string ResponseCode { get; set; }
        /// <summary>응답 코드 건수</summary>
        public double Count { get; set; }
        public RealTimeResponseCodeList()
        {
        }
    }
}
