/*
 * Holds an edited service, with Id defaulting to "0", Priority to "CP" and Automation to "N".
 * Unlike AddService, Team is not Required here.
 */
using System.ComponentModel.DataAnnotations;

namespace Backend.Models.ServiceDTO
{
    public class EditService
    {
        public string Id { get; set; } = "0";
        [Required]
        public string Type { get; set; }
        public string BizType { get; set; }
        public string BizDetail { get; set; }
        public string ScnId { get; set; }
        public string ScnName { get; set; }
        /// <summary>
        /// SvcId and SvcName must be non-empty for the model to validate.
        /// </summary>
        [Required]
        public string SvcId { get; set; }
        [Required]
        public string SvcName { get; set; }
        public string Team { get; set; }
        public string Developer { get; set; }
        public string Priority { get; set; } = "CP";
        public string Automation { get; set; } = "N";
    }
}
