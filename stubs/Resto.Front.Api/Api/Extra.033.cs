// Stand-in for the front program's plugin API (see README): members 033 calls — a screen the API
// does not describe further (any screen other than an order's).
namespace Resto.Front.Api.Data.Screens
{
    public partial interface IUnknownScreen : IScreen { }
}
