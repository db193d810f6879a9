// Stand-in host (see README, stubs): a table handed to a plugin (an order's or a kitchen order's, copied
// into the plugin's domain on its own) knows its section, and the section its terminal group, as in the
// host data. The sections are read from the host once per plugin domain.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Resto.Front.Api.Host
{
    public partial class Table
    {
        [ThreadStatic] private static bool _readingSections;
        private static List<RestaurantSection> _domainSections;

        [OnDeserialized]
        private void LinkSection(StreamingContext context)
        {
            if (SectionInfo != null || _readingSections || PluginDomain.Current?.State == null) return;
            if (_domainSections == null)
            {
                _readingSections = true; // the host data copied here has tables too: they are linked by it
                try { _domainSections = PluginDomain.Current.State.Data.Sections.ToList(); }
                finally { _readingSections = false; }
            }
            SectionInfo = _domainSections.FirstOrDefault(s => s.TableList.Any(t => t.Id == Id));
        }
    }
}
