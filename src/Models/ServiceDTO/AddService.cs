/*
 * Holds a new service registration. Validation requires Type, SvcId, SvcName and Team to be
 * non-empty, while the other members have no defaults and may stay null.
 */
using System.ComponentModel.DataAnnotations;

namespace Backend.Models.ServiceDTO
{
    public class AddService
    {
        [Required]
        public string Type { get; set; }
        public string BizType { get; set; }
        public string BizDetail { get; set; }
        public string ScnId { get; set; }
        public string ScnName { get; set; }
        [Required]
        public string SvcId { get; set; }
        [Required]
        public string SvcName { get; set; }
        [Required]
        public string Team {  get; set; }
        public string Developer { get; set; }
        public string Priority { get; set; }
        public string Automation { get; set; }
    }
}
