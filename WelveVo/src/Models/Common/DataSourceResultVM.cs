/*
 * Typed counterpart of DataSourceResult: a total count and a list of T rows.
 */
using System.Collections.Generic;

namespace WelveVo.Models.Common
{
    public class DataSourceResultVM<T>
    {
        public int Total { get; set; }
        public List<T> Data { get; set; }
    }
}
