namespace ObriRel.Front.Kiosk.Interfaces;

/// <summary>Kiosk orders over HTTP (list by status, re-add payment, refund).</summary>
public interface IOrderHandler : IRestHandler { }

/// <summary>Kiosk configurations over HTTP.</summary>
public interface IConfigHandler : IRestHandler { }

/// <summary>Connected kiosks over HTTP.</summary>
public interface IKiosksHandler : IRestHandler { }

/// <summary>Files of the plugin's data directory over HTTP.</summary>
public interface IStaticFileHandler : IRestHandler { }

/// <summary>Plugin state and actions over HTTP.</summary>
public interface ISystemHandler : IRestHandler { }
