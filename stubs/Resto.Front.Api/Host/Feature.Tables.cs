// Stand-in host (see README, stubs): the tables an order stands at. CreateOrder(tables, waiter) puts the
// new order at the tables given; an order made without tables (by the cashier) stands at the first table
// of the host's terminal group, as the program opens an order at a table; so does a delivery order (the
// plugins read its table).
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Host
{
    public partial class Order
    {
        public List<Table> TableList = new List<Table>();
        private static ITable _defaultTable;
        private IReadOnlyList<ITable> OrderTables
            => TableList.Count > 0 ? TableList
                : (_defaultTable ?? (_defaultTable = PluginDomain.Current?.State.Data.HostGroup?.DefaultTable)) is ITable table ? new List<ITable> { table } : new List<ITable>();
    }

    public partial class EditSession
    {
        public INewOrderStub CreateOrder(IEnumerable<ITable> tables, IUser waiter)
        {
            var order = CreateOrder();
            Record("SetTables", order, new EditCommand { ItemIds = (tables ?? Enumerable.Empty<ITable>()).Where(t => t != null).Select(t => t.Id).ToList() });
            return order;
        }
    }
}
