/*
 * Lists what a QR code holds: a card or a phone.
 */
namespace ObriRel.MindBox.DTOs
{

    public enum QrContainsType
    {
        Card,
        Phone
    }
}
