/*
 * Sends a crash report to PSS through an authorized server. BuildBody wraps the crash type and
 * text in a report with one log entry. The report is posted to the system log endpoint, a non-OK
 * response is logged and thrown as RemoteReturnedNotOkException, and the server's boolean result
 * is returned.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Network.DataTransfer;
using GarvaRel.Shared.Utils;
using Newtonsoft.Json;

namespace GarvaRel.Shared.Network
{
    public class SystemService
    {
        private readonly AuthorizedPssServer server;

        public SystemService(AuthorizedPssServer server)
        {
            this.server = server;
        }

        public async Task<bool> SendCrashReport(string crashType, string crashString, CancellationToken token = default(CancellationToken))
        {
            var body = BuildBody(crashType, crashString);
            var result = await server.PostAsync<bool>("api/system/log", null, body, token);

            if (!result.IsOkResponse())
            {
                Logger.Warn($"Send Crash Report Failed - {result.StatusCodeString}");
                throw RemoteReturnedNotOkException.FromResponse(result);
            }
            return result.Result;
        }

        private CrashLogRport BuildBody(string crashType, string crashString)
        {
            // With null or empty crash text, the log stays null, but it is still added below, so
            // the list then holds one null element.
            Logs log = null;
            if (!string.IsNullOrEmpty(crashString))
            {
                log = new Logs
                {
                    Type = crashType,
                    Data = crashString
                };
            }
            
            // The collection initializer calls Add on the list created in the constructor rather
            // than replacing that list.
            return new CrashLogRport
            {
                Logs = { log }
            };
        }

        private class Logs
        {
            public string Type { get; set; }
            public string Data { get; set; }
        }

        private class CrashLogRport
        {
            public CrashLogRport()
            {
                Logs = new List<Logs>();
            }

            public List<Logs> Logs { get; set; }
        }
    }
}
