/*
 * Checks that building an Order from a deserialized OrderInfo copies its customer, order type,
 * combos, items and modifiers, and leaves out the deleted item. The fetched order is written as
 * JSON with single quotes for readability, then turned into valid JSON before Newtonsoft reads it.
 */
using System.Linq;
using Get.Binaries.IikoTransportDTOs.DTOs;
using Newtonsoft.Json;
using Xunit;

public class OrderCopyTests
{
    /// <summary>
    /// Fixed GUIDs keep the expected strings comparable with Guid.ToString output, which is
    /// lowercase with hyphens, as these are.
    /// </summary>
    const string C = "00000000-0000-0000-0000-0000000000c1", P1 = "00000000-0000-0000-0000-000000000001",
        P2 = "00000000-0000-0000-0000-000000000002", P3 = "00000000-0000-0000-0000-000000000003",
        M = "00000000-0000-0000-0000-0000000000a1", G = "00000000-0000-0000-0000-0000000000b1";

    [Fact]
    public void RebuildsFetchedOrderWithCombosWithoutDeletedItems()
    {
        // Both combo items share this comboInformation, which ties them to combo C and group G.
        var combo = "{'comboId':'" + C + "','comboSourceId':'" + C + "','groupId':'" + G + "'}";
        // Replace turns every single quote into a double quote, so no value in this text may
        // contain an apostrophe.
        var info = JsonConvert.DeserializeObject<OrderInfo>(("{'order':{'customer':{'id':'" + P1 + "'},'phone':'+100'," +
            "'orderType':{'id':'" + P2 + "'},'combos':[{'id':'" + C + "','name':'Lunch','amount':1,'price':12,'sourceId':'" + C + "'}]," +
            "'items':[" +
            "{'product':{'id':'" + P1 + "'},'price':5,'amount':1,'type':'Product','comboInformation':" + combo + "," +
            "'modifiers':[{'product':{'id':'" + M + "'},'price':1,'amount':2}]}," +
            "{'product':{'id':'" + P2 + "'},'price':7,'amount':1,'comboInformation':" + combo + "}," +
            "{'product':{'id':'" + P3 + "'},'price':9,'amount':1,'deleted':{'deletionMethod':null}}," +
            "{'product':{'id':'" + P3 + "'},'price':3,'amount':2}]}}").Replace('\'', '"'));

        var order = new Order(info);

        Assert.Equal(12m, order.Combos.Single().Price);
        // The first combo item takes the combo's price of 12 and the second gets null. The deleted
        // P3 at 9 is gone, and the remaining P3 keeps its price of 3.
        Assert.Equal(new decimal?[] { 12m, null, 3m }, order.Items.Select(i => i.Price));
        Assert.Equal(new[] { P1, P2, P3 }, order.Items.Select(i => i.ProductId.ToString()));
        Assert.Equal(G, order.Items[0].ComboInformation.ComboGroupId.ToString());
        var modifier = order.Items[0].Modifiers.Single();
        Assert.Equal((M, 1m, 2m), (modifier.ProductId.ToString(), modifier.Price.Value, modifier.Amount.Value));
        Assert.Equal(P2, order.OrderTypeId.ToString());
        Assert.Equal(P1, order.Customer.Id.ToString());
    }
}
