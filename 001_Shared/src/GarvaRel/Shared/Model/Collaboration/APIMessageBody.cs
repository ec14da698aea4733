/*
 * Groups ten string properties of a message: function type, file name, extension, type and
 * attachment data, endpoint, message and regId values, plus an error code and message.
 */
using System;

namespace GarvaRel.Shared.Model.Collaboration
{
    public class APIMessageBody
    {
        public String functionType { get; set; }
        public String fileExt { get; set; }
        public String attachmentData { get; set; }
        public String endpointId { get; set; }
        public String messageId { get; set; }
        public String fileName { get; set; }
        public String fileType { get; set; }
        public String errorCode { get; set; }
        public String errorMessage { get; set; }
        public String regId { get; set; }
    }
}
