/*
 * Pairs a binary payload's file name with where that file is located.
 */
namespace Backend.Models.RestBuilderDTO
{
    public class RequestBinary
    {
        public string FileName { get; set; }
        public string FileLocation { get; set; }
    }
}
