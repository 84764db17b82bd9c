using System.Collections.Generic;

namespace WelveVo.Models.GIS
{
    /// <summary>
    /// This class will return all sub services from which a service can be chosen
    /// </summary>
    public class BaseMapServiceVM
    {
        /// <summary>
        /// Lowercase names match the JSON field names the map service returns.
        /// </summary>
        public double currentVersion { get; set; }
        public List<ServiceVM> services { get; set; }
    }

    /// <summary>
    /// This class represents a sub service under a service.  It just holds the name and type
    /// </summary>
    public class ServiceVM
    {
        /// <summary>
        /// Lowercase names match the JSON the service returns.
        /// </summary>
        public string name { get; set; }
        public string type { get; set; }       
    }
}
