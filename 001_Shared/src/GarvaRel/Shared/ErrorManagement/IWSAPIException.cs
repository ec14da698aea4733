/*
 * Turns an API's JSON error body into an exception that carries an Error value and the API's list
 * of errors. CreateIWSAPIException parses the body. Empty input gives an empty list, a body
 * without an "Errors" array goes to a keyword check on its "Error" field, and otherwise the first
 * listed code is mapped to an Error. Each listed error is copied into FinalAPIErrorsList and
 * logged. ErrorInfo then builds the display text, filling the message with the bracketed part of
 * the first error's message.
 */
using GarvaRel.Shared.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace GarvaRel.Shared.ErrorManagement
{
    public class IWSAPIException : GarvaRelException
    {
        /// <summary>
        /// Only Initialize fills this list, and its first entry supplies the bracketed text used
        /// for DisplayMessage.
        /// </summary>
        public List<IWSAPIError> FinalAPIErrorsList = new List<IWSAPIError>();

        public override ErrorInfo ErrorInfo
        {
            get
            {
                // The title and message resource keys come from the error's resource code plus the
                // _title and _message suffixes.
                var errorInfo = new ErrorInfo(error, error.ToResxCode() + "_title", error.ToResxCode() + "_message", new ErrorCodes()[error]);
                // With the generic error or an empty list there is nothing to insert, so the
                // message is shown as is. Otherwise the message is used as a format string that
                // takes the bracketed text, such as "<group>" from "Bad [group] id".
                if (error == Error.IWSAPIGenericPublishFailed || FinalAPIErrorsList.Count == 0)
                {
                    errorInfo.DisplayMessage = errorInfo.Message;
                }
                else
                {
                    errorInfo.DisplayMessage = string.Format(errorInfo.Message, GetStringInsideBrackets(FinalAPIErrorsList[0].Message));
                }

                return errorInfo;
            }
        }

        private IWSAPIException(Error error) : base(error)
        {
        }

        /// <summary>
        /// The base constructor gets the mapped Error first, and Initialize then copies and logs
        /// the list.
        /// </summary>
        private IWSAPIException(IWSAPIErrorModel apiError) : base(GetErrorToBeProcessed(apiError))
        {
            Initialize(apiError);
        }

        /// <summary>
        /// This handles bodies that have no Errors array. An Error text containing "event", "not"
        /// and "live" in any order gives IWSAPIAccountStatusUpdateFailed, and anything else gives
        /// NotFound.
        /// </summary>
        private static IWSAPIException ProcessNonStandardAPIError(string jsonString)
        {
            try
            {
                JObject json = JObject.Parse(jsonString);
                if (json != null)
                {
                    // Lowercasing makes the keyword test case-insensitive. A missing Error field
                    // converts to an empty string and falls through to NotFound.
                    string value = Convert.ToString(json["Error"]).Trim().ToLower();
                    if (value.Contains("event") && value.Contains("not") && value.Contains("live"))
                    {
                        return new IWSAPIException(Error.IWSAPIAccountStatusUpdateFailed);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
            return new IWSAPIException(Error.NotFound);
        }

        public static IWSAPIException CreateIWSAPIException(string jsonString)
        {

            IWSAPIErrorModel apiError;
            // Null or empty input builds an empty list, which GetErrorToBeProcessed maps to
            // IWSAPIGenericPublishFailed.
            if (string.IsNullOrEmpty(jsonString))
            {
                apiError = new IWSAPIErrorModel { APIErrorsList = new List<IWSAPIError>() };
            } else
            {
                apiError = JsonConvert.DeserializeObject<IWSAPIErrorModel>(jsonString);
            }

            // A body that parses but lacks an Errors array does not have the standard shape, so it
            // goes to the keyword check.
            if (apiError.APIErrorsList == null && !string.IsNullOrEmpty(jsonString))
            {
                return ProcessNonStandardAPIError(jsonString);
            }

            return new IWSAPIException(apiError);
        }

        private void Initialize(IWSAPIErrorModel apiErrorModel)
        {
            foreach (IWSAPIError i in apiErrorModel.APIErrorsList)
            {
                this.FinalAPIErrorsList.Add(i);
                this.LogError(i);
            }
        }

        private string GetStringInsideBrackets(string inputString)
        {
            // Splitting on both brackets puts the text after the first bracket at index 1. For
            // example, "Value [abc] bad" gives "<abc>", and a message with no bracket yields an
            // empty string.
            string[] array = inputString.Split(new char[]
            {  '[',']'  });
            if (array.Length <= 1)
            {
                return string.Empty;
            }

            return "<" + array[1] + ">";
        }

        private void LogError(IWSAPIError error)
        {
            Logger.Error(string.Format("[API ErrorInfo: Code={0}, Field={1}, Message={2}]", error.Code, error.Field, error.Message));
        }

        /// <summary>
        /// Only the first listed error's code decides the Error. Unknown codes and null or empty
        /// lists fall back to IWSAPIGenericPublishFailed.
        /// </summary>
        private static Error GetErrorToBeProcessed(IWSAPIErrorModel apiErrorModel)
        {
            if (apiErrorModel == null || apiErrorModel.APIErrorsList == null || apiErrorModel.APIErrorsList.Count == 0)
            {
                return Error.IWSAPIGenericPublishFailed;
            }

            var errorCode = apiErrorModel.APIErrorsList[0].Code;

            switch (errorCode)
            {
                case "INVVAL1107":
                    {
                        return Error.IWSAPIInvalidBlockedGroup;
                    }
                case "INVVAL1108":
                    {
                        return Error.IWSAPIInvalidTargetGroup;
                    }
                case "INVVAL1159":
                    {
                        return Error.IWSAPIInvalidAlertTemplate;
                    }
                case "INVVAL1154":
                    {
                        return Error.IWSAPIInvalidPersonalDevice;
                    }

                case "INVVAL1281":
                case "INVVAL1282":
                    {
                        return Error.IWSAPIUpdateUserProfileFailed;
                    }

                case "INVVAL1279":
                case "NOTSUP1276":
                    {
                        return Error.IWSAPIOrgSubscriptionFailed;
                    }

                case "INVVAL1283":
                    {
                        return Error.IWSAPIDeleteOrgSubscriptionFailed;
                    }

                // Each of these codes maps to the same update-subscription error.
                case "INVVAL1285":
                case "INVPAY1001":
                case "INVVAL1290":
                case "INVVAL1288":
                case "REQFLD1287":
                case "INVVAL1021":
                case "INVVAL1023":
                case "INVVAL1289":
                case "INVVAL1022":
                case "INVVAL1115":
                case "INVVAL1286":
                    {
                        return Error.IWSAPIUpdateOrgSubscriptionFailed;
                    }

                default:
                    return Error.IWSAPIGenericPublishFailed;

            }
        }
    }

    /// <summary>
    /// This is the deserialization target: the JSON "Errors" array binds to APIErrorsList, which
    /// stays null when the key is absent.
    /// </summary>
    public class IWSAPIErrorModel
    {
        [JsonProperty("Errors")]
        public List<IWSAPIError> APIErrorsList;
    }

    /// <summary>
    /// Each API error entry supplies a Code that drives the Error mapping and a Message that feeds
    /// the display text.
    /// </summary>
    public class IWSAPIError
    {

        [JsonProperty("Code")]
        public string Code { get; set; }

        [JsonProperty("Field")]
        public string Field { get; set; }

        [JsonProperty("Message")]
        public string Message { get; set; }
    }
}
