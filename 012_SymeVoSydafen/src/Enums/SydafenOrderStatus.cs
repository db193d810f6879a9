/*
 * Order statuses, each tagged with its text form in a Description attribute.
 */
using System.ComponentModel;

namespace SymeVo.Sydafen.Enums;

/// <summary>
/// Статусы заказа Sydafen
/// </summary>
public enum SydafenOrderStatus
{
    [Description("CREATED")]
    Created,

    [Description("ACCEPTED")]
    Accepted,

    [Description("FINISHED")]
    Finished,

    [Description("CANCELED")]
    Canceled,
}
