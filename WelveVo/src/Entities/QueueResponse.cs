/*
 * Holds two boolean results, HasError and HasAddNew, and has no table mapping.
 */
namespace WelveVo.Entities
{
    public class QueueResponse
    { 
        public bool HasError { get; set; }
        public bool HasAddNew { get; set; }
    }
}
