/*
 * Filter and paging settings for a list. The constructor starts with empty search text, a page
 * size of 500 and empty department, class and category ID lists, so none of them is null on a new
 * instance.
 */
using System.Collections.Generic;

namespace WelveVo.Models.Common
{
    public  class SettingVM
    {
        public SettingVM()
        {
            SearchFilter = "";
            PageSize = 500;
            DepartmentIds = new List<int>();
            ClassIds = new List<int>();
            CategoryIds = new List<int>();
        }
        public List<int> DepartmentIds { get; set; }

        public  List<int> ClassIds { get; set; }

        public  List<int> CategoryIds { get; set; }

        public string SearchFilter { get; set; }

        public int PageSize { get; set; }


    }
}
