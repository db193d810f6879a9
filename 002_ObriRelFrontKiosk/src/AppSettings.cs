/*
 * Holds the kiosk plugin's configuration as settable properties, each with an inline default that
 * applies until a value is assigned. Some properties carry a MapFrom attribute whose string
 * differs from the property name. The only logic is in LocatorText, which refuses blank input.
 */
using System;
using System.Collections.Generic;
using ObriRel.Front.Kiosk.Attributes;

namespace ObriRel.Front.Kiosk;

public class AppSettings
{
    [MapFrom("Host")] public string WebSocketServerHost { get; set; } = "127.0.0.1";

    /// <summary>
    /// This port and LoopbackServerPort below share the same default, 8001, so both keep that value
    /// unless one is set apart from the other.
    /// </summary>
    [MapFrom("Port")] public int WebSocketServerPort { get; set; } = 8001;

    public int LoopbackServerPort { get; set; } = 8001;

    public string iikoPin { get; set; } = "12344321";

    public int StopListAmount { get; set; } = 5;

    [MapFrom("TRNApiKey")] public string TransportApiKey { get; set; } = string.Empty;

    /// <summary>
    /// With no initializer this starts as Guid.Empty, the same value TransportProgramId sets
    /// explicitly.
    /// </summary>
    [MapFrom("TRNOrgId")] public Guid TransportOrganizationId { get; set; }

    [MapFrom("TRNOrgProgramId")] public Guid TransportProgramId { get; set; } = Guid.Empty;

    public bool UseAllProducts { get; set; }

    public bool PrintOrderNumber { get; set; }

    [MapFrom("KitchenSizeNaming")] public bool UseKitchenSizeNames { get; set; }

    public bool ReOpenShiftSignal { get; set; }

    public Guid PackageGroupId { get; set; } = Guid.Empty;

    /// <summary>
    /// The collection expression starts an empty list, so readers can enumerate it without a null
    /// check unless null is assigned.
    /// </summary>
    public List<Guid> ProhibitedSizes { get; set; } = [];

    [MapFrom("ApiEndPoint")] public string ApiNotificationUrl { get; set; } = "https://platform.mlkitchen.ai/";

    public bool GenerateRandomOrderNumber { get; set; }

    public bool PreorderMode { get; set; }

    public int MaxOrderNumberLength { get; set; }

    public string AdultProductTags { get; set; } = string.Empty;

    public bool RemoveComboTriggerGroup { get; set; }

    [MapFrom("ApplyStoplists")]
    public bool ApplyStopList { get; set; } = true;

    public bool UseZeroValueForProductWithoutTax { get; set; }

    public bool IgnoreProductsTax { get; set; }

    public bool UseExternalMarkingPlugin { get; set; }

    public bool SendReturnPaymentNotification { get; set; } = true;

    public bool UseChequeTaskProcessorForAllOrders { get; set; }

    [MapFrom("TRNBaseURL")] public string TransportBaseUrl { get; set; } = "https://api-ru.iiko.services";

    [MapFrom("BarcodePrefixeForWeightGoods")]
    public int BarcodePrefixForWeightGoods { get; set; } = 20;

    [MapFrom("BarcodePrefixeForPieceGoods")]
    public int BarcodePrefixForPieceGoods { get; set; } = 21;

    /// <summary>
    /// Holds several unit names in one comma-separated string, "кг, kg" by default, rather than a
    /// list.
    /// </summary>
    public string IncludedToSendMeasuringUnitNames { get; set; } = "кг, kg";

    public bool FrontIsAgentMode { get; set; }

    public bool ExitFromServiceModeWhenCafeSessionOpened { get; set; }

    public bool PrintOrderExternalNumber { get; set; }

    public bool EnableAutomaticComboBuild { get; set; } = false;
    public string CloseOrderMode { get; set; } = "All";

    public string LoyaltyProvider { get; set; } = "None";

    public string LanviLorApiKey { get; set; } = "<HUB_API_KEY>";

    [MapFrom("LanviLorOrganisationId")] public Guid LanviLorOrganizationId { get; set; }

    public string LanviLorMenuUrl { get; set; } = "https://menu-api.example/api/v1/menu";

    /// <summary>The settings storage (general settings, kiosk hierarchy) of the organisation.</summary>
    public string PluginStorageUrl { get; set; } = "https://plugin-storage.example/api/data/";

    public string LanviLorMenuName { get; set; } = string.Empty;

    public string LanviLorAdditionalMenuName { get; set; } = string.Empty;

    public string LanviLorGiftsMenuName { get; set; } = string.Empty;

    public int BasketDelay { get; set; } = 2000;

    /// <summary>
    /// new(1, 0, 0) is hours, minutes, seconds, so the default is one hour.
    /// </summary>
    public TimeSpan DelayedPickupTime { get; set; } = new(1, 0, 0);

    public Guid DefaultDeliveryProductId { get; set; }

    /// <summary>
    /// All-zero constructor arguments make this TimeSpan.Zero by default.
    /// </summary>
    public TimeSpan ExpectedPickupTime { get; set; } = new(0, 0, 0);

    public int SyncTimeoutMinutes { get; set; } = 10;

    public string RegisterPortUsersGroupName { get; set; } = string.Empty;

    public string PortReservedMessage { get; set; } = string.Empty;

    public string DefaultUserPhoneForCreateDelivery { get; set; } = "+78000000000";

    public bool TrustPricesFromIiko { get; set; } = true;

    public decimal DefaultProductTax { get; set; } = -1;

    public string LocatorAddingType { get; set; } = "ToExternalNumber";

    /// <summary>
    /// Backing field for LocatorText; its initial value matches the fallback the setter uses.
    /// </summary>
    private string _defaultLocatorText = "{1}: {0}";

    public string LocatorText
    {
        get => _defaultLocatorText;
        // Null, empty or whitespace input is replaced with "{1}: {0}", so the getter never returns
        // a blank template. For example, assigning "  " stores "{1}: {0}", while "#{0}" is kept as
        // given. In that default, placeholder 1 comes before placeholder 0.
        set => _defaultLocatorText = string.IsNullOrWhiteSpace(value) ? "{1}: {0}" : value;
    }

    /// <summary>
    /// Both cafe session times default to TimeSpan.Zero, that is 00:00:00.
    /// </summary>
    public TimeSpan OpenCafeSessionTime { get; set; } = new(0, 0, 0);

    public TimeSpan CloseCafeSessionTime { get; set; } = new(0, 0, 0);

    public int MarkingPluginAwaitingTimeout { get; set; } = 120;
}
