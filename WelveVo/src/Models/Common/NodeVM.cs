/*
 * A plain node record: an Id, a Text and a nullable ParentId.
 */
namespace WelveVo.Models.Common
{
    public class NodeVM
    {
        public int Id { get; set; }
        public string Text { get; set; }
        public int? ParentId { get; set; }
    }
}
