/*
 * One tree path, given as root, parent and child node strings.
 */
namespace Backend.Models.RestBuilderDTO
{
    public class TreeView
    {
        public string RootNode { get; set; }
        public string ParentNode { get; set; }
        public string ChildNode { get;set; }  
    }
}
