using System.Threading.Tasks;
using WelveVo.Models.WorkOrder;

namespace WelveVo.Droid
{
    /// <summary>
    /// Implemented by the activity that hosts ScheduledFragment and CompletedFragment
    /// (WOTaskActivity). Ticking or unticking a task row hands the task to the host, which saves
    /// it and returns the work order with its updated task list, or null when nothing was saved.
    /// </summary>
    public interface ITaskUpdateListener
    {
        Task<WorkOrderVM> CreateUpdateWOTaskAsync(WorkOrderTaskVM task);
    }
}
