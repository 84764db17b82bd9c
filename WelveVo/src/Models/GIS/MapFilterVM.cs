/*
 * Carries sort field, sort order, page number and unique values to filter a map list.
 */
using System.Collections.Generic;

namespace WelveVo.Models.GIS
{
    public class MapFilterVM
    {
        public string SortBy { get; set; }

        public string SortOrder { get; set; }

        public int Page { get; set; }

        public List<string> UniqueValues { get; set; }
    }
}
