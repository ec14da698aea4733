/*
 * Describes one disclosure row in a details list. The row kind stored in DisclosureType picks
 * three things through three switch properties: the callback run when the arrow is tapped, the
 * centre text and the left icon name. Callers set the kind and the matching Open… action. Pdf rows
 * also need PdfFile, which builds the PDFCellViewModel used for the filename and icon. Shape rows
 * need SsaObj, which supplies the title and the attachment check. When a Pdf or Shape row is
 * missing its data, it shows empty strings instead of failing.
 */
using System;
using System.IO;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel.SsaDetails;
using GarvaRel.Shared.Model;

namespace GarvaRel.Shared.ViewModel.CellsViewModel
{
    public class DisclosureCellViewModel : DetailsRowDescriptor
    {

        public override GeneralRowType RowType { get { return GeneralRowType.DisclosureCell; } }
        /// <summary>
        /// Each value has its own case in ArrowAction, CenterText and LeftImage. A value added
        /// without those cases falls to the default branches: DefaultAction and empty strings.
        /// </summary>
        public enum DisclosureRowType { Map, File, Url, Pdf, Shape};

        public DisclosureRowType DisclosureType { get; set; }
        public Action OpenMapInfo { get; set; }
        public Action OpenFileAdditionalInfo { get; set; }
        public Action OpenPdfAdditionalInfo { get; set; }
        public Action OpenUrlAdditionalInfo { get; set; }
        public Action OpenSsaAdditionalInfo { get; set; }

        /// <summary>
        /// ArrowAction returns this for any kind that has no case of its own.
        /// </summary>
        private Action DefaultAction { get; set; }

        private SsaAttachment pdfFile;
        public SsaAttachment PdfFile
        {
            get { return pdfFile; }
            // Setting the attachment also rebuilds the PDF helper, so the Pdf row's text and icon
            // follow the newest value. Writing the backing field directly would leave the helper
            // out of date.
            set
            {
                pdfFile = value;
                pDFCellViewModel = new PDFCellViewModel(pdfFile);
            }
        }
        public SsaObject SsaObj { get; set; }
        PDFCellViewModel pDFCellViewModel;

        public Action ArrowAction
        {
            get
            {
                // The result is whichever Open… action matches the kind. It is null if the caller
                // never assigned that action.
                switch (DisclosureType)
                {
                case DisclosureRowType.Map:
                    return this.OpenMapInfo;
                case DisclosureRowType.File:
                    return this.OpenFileAdditionalInfo;
                case DisclosureRowType.Url:
                    return this.OpenUrlAdditionalInfo;
                case DisclosureRowType.Pdf:
                    return this.OpenPdfAdditionalInfo;
                case DisclosureRowType.Shape:
                    return this.OpenSsaAdditionalInfo;
                default:
                    return this.DefaultAction;
                }
            }
        }

        public string CenterText
        {
            get
            {
                switch (DisclosureType)
                {
                case DisclosureRowType.Map:
                    return Res.strings.view_on_map;
                case DisclosureRowType.File:
                    return Res.strings.file;
                case DisclosureRowType.Url:
                    return Res.strings.more_info;
                case DisclosureRowType.Pdf:
                    // No helper exists until PdfFile has been set, so the row shows no text.
                    if(pDFCellViewModel == null)
                    {
                        return "";
                    }
                    else
                    {
                        return pDFCellViewModel.Filename;
                    }
                case DisclosureRowType.Shape:
                    if(SsaObj == null)
                    {
                        return "";
                    }
                    else
                    {
                        // Shape rows get their title from SsaHelper, based on the assigned object.
                        return SsaHelper.GetTitle(SsaObj);
                    }
                default:
                    return "";
                }
            }
        }

        public string LeftImage
        {
            get
            {
                switch(DisclosureType)
                {
                case DisclosureRowType.Map:
                    // The getter returns image names, not images. For example, a Map row gives
                    // "message_icon_globe", while File and Url rows share the same name.
                    return "message_icon_globe";
                case DisclosureRowType.File:
                case DisclosureRowType.Url:
                    return "btn_additional_info_normal";
                case DisclosureRowType.Pdf:
                    if (pDFCellViewModel == null)
                    {
                        return "";
                    }
                    else
                    {
                        return pDFCellViewModel.IconFilename;
                    }
                case DisclosureRowType.Shape:
                    // SsaObj is converted with an as-cast, so an object that is not a
                    // ShapeSsaObject reaches ObjectHasAttachment as null. The attachment icon
                    // appears only when that helper reports an attachment.
                    if(SsaObj != null && SsaHelper.ObjectHasAttachment(SsaObj as ShapeSsaObject))
                    {
                        return "attachment";
                    }
                    else
                    {
                        return "";
                    }
                default:
                    return "";
                }
            }
        }

        public DisclosureCellViewModel() {}
    }
}
