/*
 * Describes a variable captured at a given step and Seq. Its VariableDetail entries each hold a
 * type, a name and left and right boundary strings.
 */
namespace Backend.Models.RestBuilderDTO
{
    public class ResponseVariable
    {
        public string Seq { get; set; }
        public string Step { get; set; }
        public string VariableName { get; set; }
        public string VariableValue { get; set; }
        /// <summary>
        /// Detail has no initializer, so it is null until assigned.
        /// </summary>
        public List<VariableDetail> Detail { get; set; }
    }
    public class VariableDetail
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public string LeftBoundary { get; set; }
        public string RightBoundary { get; set; }
    }
}
