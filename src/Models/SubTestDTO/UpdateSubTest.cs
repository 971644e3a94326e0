/*
 * Holds a sub-test result update: execution date, status, comment, TPS and response-time figures,
 * counts, rates and ten server values. No member has a default, so omitted members bind as null
 * rather than the "0" that EditSubTest supplies.
 */
using static Backend.Helpers.Util;

namespace Backend.Models.SubTestDTO
{
    public class UpdateSubTest
    {
        public string TestType { get; set; }
        public string TransactionName { get; set; }
        public string Cycle { get; set; }
        public string ExecDate { get; set; }
        public string Status { get; set; }
        public string Comment { get; set; }
        //테스트 결과 상세 정보 추가
        public string ActualTps { get; set; } 
        public string TpsRate { get; set; } 
        public string ActualRt { get; set; }
        public string Actual90Pct { get; set; }
        public string RtRate { get; set; }
        public string Executed { get; set; } 
        public string Passed { get; set; } 
        public string Failed { get; set; } 
        public string ExecutedRate { get; set; }
        /// <summary>
        /// Server1 to Server10 follow the same fixed ten-slot layout as EditSubTest and
        /// RegisterSubTest.
        /// </summary>
        public string Server1 { get; set; }
        public string Server2 { get; set; }
        public string Server3 { get; set; }
        public string Server4 { get; set; }
        public string Server5 { get; set; }
        public string Server6 { get; set; }
        public string Server7 { get; set; }
        public string Server8 { get; set; }
        public string Server9 { get; set; }
        public string Server10 { get; set; }
    }
}
