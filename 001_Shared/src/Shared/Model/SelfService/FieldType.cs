/*
 * Self-service field kinds: text, email, phone or SMS.
 */
namespace Shared.Model.SelfService
{
    public enum FieldType
    {
        TEXT,
        EMAIL,
        PHONE,
        SMS
    }
}
