using System;
using System.Collections.Generic;

namespace BellaRia.OfflineTraffic
{
    /// <summary>
    /// XML root of the offline models file. Definitions creates the lists when it seeds the
    /// defaults.
    /// </summary>
    public class OfflineModelDB
    {
        public List<OfflineModel> helicopters;
        public List<OfflineModel> militaryplanes;
        public List<OfflineModel> gaplanes;
        public List<VirtualHelipad> virtualHelipads;
    }
}
