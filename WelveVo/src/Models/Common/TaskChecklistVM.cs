/*
 * Checklist item for a task, with description, text and a selection flag; the constructor sets
 * nothing.
 */
namespace WelveVo.Models.Common
{
    public class TaskChecklistVM
    {
        public TaskChecklistVM()
        {
        }
        public int TaskCheckListID { get; set; }
        public string TaskDesc { get; set; }
        public string TaskText { get; set; }
        public int TaskID { get; set; }
        public bool IsSelected { get; set; }
    }
}
