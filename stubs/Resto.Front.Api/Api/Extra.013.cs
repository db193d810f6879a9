// Stand-in for the front program's plugin API (see README): members 013 calls — screens that show
// an order, an error popup with its button's caption, whether a payment type can be processed
// outside the program.
namespace Resto.Front.Api.Data.Screens
{
    public partial interface IScreenWithOrder : IScreen { Data.Orders.IOrder Order { get; } }
    public partial interface IOrderEditScreen : IScreenWithOrder { }
    public partial interface IPaymentScreen : IScreenWithOrder { }
}

namespace Resto.Front.Api.Data.Payments
{
    public partial interface IPaymentType { bool CanBeExternalProcessed { get; } }
}

namespace Resto.Front.Api.UI
{
    public partial interface IViewManager { void ShowErrorPopup(string message, string buttonText); }
}
