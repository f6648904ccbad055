// Stands in for the Forguncy designer's command context: it lists the table infos it is given.
using System.Collections.Generic;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;

namespace Forguncy.StandIn
{
    public class StandInBuilderCommandContext : IBuilderCommandContext
    {
        private readonly List<TableInfo> _tables;

        public StandInBuilderCommandContext(List<TableInfo> tables)
        {
            _tables = tables;
        }

        public IEnumerable<TableInfo> EnumAllTableInfos() => _tables;
    }
}
