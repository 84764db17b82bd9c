namespace WelveVo.Models.WorkOrder
{
    using System.Collections.Generic;


    /// <summary>
    /// WorkOrder test ViewModel used to create a work order test.
    /// Test VM is used to create or update a Asset test or Readings.
    /// The ModuleName species if the test is for Readings or Test.
    /// </summary>
    public class WorkOrderTestVM
    {
        /// <summary>
        /// WOIds starts null even though it can hold many work order ids.
        /// </summary>
        public WorkOrderTestVM()
        {
        }

        public int AssetID { get; set; }
        /// <summary>
        /// Tells whether this entry is a reading or a test, as the summary above says.
        /// </summary>
        public string ModuleName { get; set; }
        public int TestId { get; set; }
        public int WOId { get; set; }
        public List<int> WOIds { get; set; }

    }
}
