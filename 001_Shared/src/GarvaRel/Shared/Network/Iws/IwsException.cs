/*
 * Turns a server ErrorResponse into an application Error code and keeps the response's Id and
 * MoreData for diagnostics. TranslateIwsError tests the Description in a fixed order, first by
 * suffix and then by substring. The first match wins, and the caller's default is used when
 * nothing matches.
 */
using System;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Network.DataTransfer.Iws;

namespace GarvaRel.Shared.Network.Iws
{
    public class IwsException : GarvaRelException
    {
        private readonly string moreData;

        public string MoreData => moreData;

        private readonly int id;

        public int Id => id;

        private static Error TranslateIwsError(ErrorResponse error, Error defaultError)
        {
            // These suffix checks are ordinal and case-sensitive, while the later checks lowercase
            // the text first.
            if (error.Description.EndsWith("AccountLocked", StringComparison.Ordinal))
                return Error.PublishingAccountLocked;
            if (error.Description.EndsWith("AccountSuspended", StringComparison.Ordinal))
                return Error.PublishingAccountSuspended;
            if (error.Description.EndsWith("UserExpired", StringComparison.Ordinal))
                return Error.PublishingUserExpired;
            if (error.Description.EndsWith("UsernameInvalid", StringComparison.Ordinal))
                return Error.PublishingUsernameInvalid;
            if (error.Description.EndsWith("PasswordInvalid", StringComparison.Ordinal))
                return Error.PublishingInvalidPassword;
            // For "Invalid Login", MoreData decides the code: disabled or unknown users give the
            // unknown login error, an unauthorized SDK user gives invalid permission, and anything
            // else counts as a wrong password.
            if (error.Description.EndsWith("Invalid Login", StringComparison.Ordinal))
            {
                if (error.MoreData.ToLower().Contains("is disabled") || error.MoreData.ToLower().Contains("not a valid user"))
                    return Error.PublishingUnknownLoginError;
                if (error.MoreData.ToLower().Contains("sdk user is not authorized for organization"))
                    return Error.PublishingInvalidPermission;
                return Error.PublishingLoginInvalidPassword;
            }
            if (error.Description.ToLower().EndsWith("OperationNotPermitted".ToLower()))
                return Error.UserNotActive;
            // Descriptions ending in "UserExpired" were already caught above, so only other texts
            // containing "expired" reach this check. For example, "Session expired" gives
            // PublishingSessionExpired.
            if (error.Description.ToLowerInvariant().Contains("expired"))
                return Error.PublishingSessionExpired;
            if (error.Description.ToLower().Contains("invalid permissions"))
                return Error.PublishingInvalidPermission;
            if (error.Description.ToLower().Contains("invalid distribution list"))
                return Error.PublishingDLErrorPublish;
            if (error.Description.ToLower().Contains("auth token is invalid"))
                return Error.PublishingAPISessionExpired;

            return defaultError;
        }

        /// <summary>
        /// The base exception receives the translated code, not the raw description.
        /// </summary>
        public IwsException(ErrorResponse errorResponse, Error defaultError = Error.PublishingUnknownError)
            : base(TranslateIwsError(errorResponse, defaultError))
        {
            moreData = errorResponse.MoreData;
            id = errorResponse.Id;
        }

        public override string ToString()
        {
            var s = base.ToString();
            return $"[IwsException: Id={Id}, MoreData={MoreData}, Base={s}]";
        }
    }
}
