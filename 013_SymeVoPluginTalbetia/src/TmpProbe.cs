namespace Resto.Front.Api.Data.View { internal class TmpProbe013 {} }
