/*
 * Creates the marking-scan window view model for one order item within its order.
 */
using ObriRel.SouchiefMarking.WPF.ViewModel;
using ObriRel.SouschefMarking.SdkAdapters;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.SouschefMarking.WPF.Factory
{
    public interface IMarkingScanningViewModelFactory
    {
        IMarkingScanningWindowViewModel Create(IMarkingOrderItem markingOrderItem, IOrder order);
    }
}
