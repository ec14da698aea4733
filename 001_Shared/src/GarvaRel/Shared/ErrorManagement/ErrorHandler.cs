/*
 * Funnels errors from anywhere into one path: each overload turns its input into an ErrorInfo,
 * logs it, then passes it to the OnError callback given at construction. Exceptions go through
 * GetErrorInfo, which picks the ErrorInfo from the exception type or falls back to the supplied
 * Error, and may return null to drop an error entirely. The Handle overloads are async void
 * wrappers for callers that do not await. LoggingErrorHandler only logs, as its callback returns a
 * completed task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ErrorManagement
{
    public class ErrorHandler
    {
        public delegate Task OnError(ErrorInfo errorInfo);

        /// <summary>
        /// The callback does nothing, so this instance only writes to the log.
        /// </summary>
        public static readonly ErrorHandler LoggingErrorHandler = new ErrorHandler(a => Task.FromResult(0));

        /// <summary>
        /// Exception types, including their subclasses, that Log records by message only instead of
        /// with the full exception.
        /// </summary>
        private static readonly List<Type> recurringExceptions = new List<Type>()
        {
            typeof(GarvaRelException),
            typeof(WebException),
            typeof(HttpRequestException),
        };

        private readonly OnError onError;

        public ErrorHandler(OnError onError)
        {
            this.onError = onError;
        }

        public Task HandleAsync(ErrorInfo errorInfo)
        {
            Log(errorInfo.ToString());
            return onError(errorInfo);
        }

        public Task HandleAsync(Exception exception)
        {
            return HandleAsync(exception, Error.UnknownGeneric);
        }

        /// <summary>
        /// Logs the exception under the operation name, but reports a generic unknown error whose
        /// message is the operation string.
        /// </summary>
        public Task HandleAsync(string operation, Exception exception)
        {
            Log(operation, exception);
            return onError(Errors.UnknownError(operation));
        }

        public Task HandleAsync(Exception exception, Error error)
        {
            // Checked before any lookup or logging so the exception reaches the caller; through an
            // async void Handle wrapper it is raised on the synchronization context.
            if (exception is CrashTheAppException)
            {
                Logger.Info("App crash initiated by alert");
                throw exception;
            }

            ErrorInfo errorInfo = GetErrorInfo(exception, error);

            // A null ErrorInfo means the error is ignored: nothing is logged and the callback is
            // not invoked.
            if (errorInfo == null)
            {
                return Task.FromResult(1);
            }

            Log(errorInfo.ToString(), exception);
            return onError(errorInfo);
        }

        public Task HandleAsync(Error error)
        {
            ErrorInfo errorInfo = Errors.ByStatusCode(error);
            Log(errorInfo.ToString());
            return onError(errorInfo);
        }

        /// <summary>
        /// async void: callers cannot await completion or catch failures, which escape to the
        /// synchronization context.
        /// </summary>
        public async void Handle(Error error)
        {
            await HandleAsync(error);
        }

        public async void Handle(Exception e)
        {
            await HandleAsync(e);
        }

        public async void Handle(string operation, Exception e)
        {
            await HandleAsync(operation, e);
        }

        public async void Handle(Exception e, Error error)
        {
            await HandleAsync(e, error);
        }

        public async void Handle(ErrorInfo errorInfo)
        {
            await HandleAsync(errorInfo);
        }

        /// <summary>
        /// Remaps only UnknownGeneric to CannotConnect before the lookup; any other Error is looked
        /// up unchanged.
        /// </summary>
        private static ErrorInfo TranslateWebError(Error error)
        {
            //As we cant get the reason for remote disconnect, we add this hack to get the resolution to the actual errr
            if (error == Error.UnknownGeneric)
            {
                error = Error.CannotConnect;
            }
            return Errors.ByStatusCode(error);
        }

        /// <summary>
        /// Checks run in order and the first match wins. ApplicationExpired remote errors and
        /// cancellations return null and are dropped. For a WebException, connect or secure-channel
        /// failures become IwsNotLiveOrNotResponsive; otherwise the caller's Error is used, with
        /// UnknownGeneric turned into CannotConnect.
        /// </summary>
        private static ErrorInfo GetErrorInfo(Exception e, Error error)
        {
            if (e is RemoteReturnedNotOkException)
            {
                var exception = ((RemoteReturnedNotOkException)e);
                if(exception.Error == Error.ApplicationExpired)
                {
                    return null;
                }
            }
            if (e is OperationCanceledException)
            {
                return null;
            }
            if (e is GarvaRelException)
            {
                return ((GarvaRelException)e).ErrorInfo;
            }
            if (e is WebException)
            {
                WebExceptionStatus status = ((WebException)e).Status;
                if (status == WebExceptionStatus.ConnectFailure || status == WebExceptionStatus.SecureChannelFailure)
                {
                    error = Error.IwsNotLiveOrNotResponsive;
                }
                return TranslateWebError(error);
            }
            return Errors.ByStatusCode(error);
        }

        /// <summary>
        /// Exceptions of the recurring types are logged with their message as an "error" parameter;
        /// any other exception is attached in full.
        /// </summary>
        private static void Log(string message, Exception e = null)
        {
            LoggerParams loggerParams = new LoggerParams().WithMessage(message);

            if (e != null)
            {
                Type eType = e.GetType();
                if (recurringExceptions.Any(t => t.IsAssignableFrom(eType)))
                {
                    loggerParams.WithParam("error", e.Message);
                }
                else
                {
                    loggerParams.WithExcpetion(e);
                }
            }

            Logger.Error(loggerParams);
        }
    }
}
