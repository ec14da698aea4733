/*
 * Kinds of cells a details screen can show, which DetailsRowDescriptor subclasses report through
 * their abstract RowType property.
 */
namespace GarvaRel.Shared.ViewModel
{
    public enum GeneralRowType
    {
        HeaderCell,
        CategoryCell,
        OneLinerCell,
        TwoLinerCell,
        SubTitleCell,
        EventReplyCell,
        EventButtonCell,
        DisclosureCell,
        ImagesCell,
        AlertAttachmentCell,
        MapCell,
        MediaSendCell,
        RelatedInfoCell,
        SsaHeaderCell,
        BoldedCell,
        ContactCell
    }
}
