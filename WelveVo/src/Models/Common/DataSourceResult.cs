/*
 * Wraps one set of grid results: an untyped row list, a total count, an error object and the
 * filters applied.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WelveVo.Models.Common
{
    public class DataSourceResult
    {
        public DataSourceResult()
        {
            // AppliedFilter starts empty rather than null, while Data and Errors stay null until
            // set.
            AppliedFilter = new Dictionary<string, Dictionary<string, string>>();
        }

        public IList Data { get; set; }
        public int Total { get; set; }
        public Object Errors { get; set; }
        public Dictionary<string, Dictionary<string, string>> AppliedFilter { get; set; }
    }
}
