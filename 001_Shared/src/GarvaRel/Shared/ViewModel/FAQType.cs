/*
 * An internal enum that tells FAQ question rows from FAQ answer rows.
 */
namespace GarvaRel.Shared.ViewModel
{
    enum FAQType
    {
        FAQ_QUESTION,
        FAQ_ANSWER
    }
}
