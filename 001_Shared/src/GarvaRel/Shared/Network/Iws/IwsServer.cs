/*
 * Sends one XML request to the IWS listener and returns the typed result or throws. PostAsync
 * wraps the payload, the validation and the organization's vpsId in an IwsRequest, serializes it
 * to XML and posts it as the form field "data". It then parses the XML reply. Any error in the
 * reply becomes an IwsException, and session or user expiry also runs the callback before the
 * throw.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Network.DataTransfer.Iws;
using GarvaRel.Shared.Utils;
using System.Xml.Serialization;

namespace GarvaRel.Shared.Network.Iws
{
    public class IwsServer
    {
        private GarvaRel.Shared.Model.Organization organization;
        private readonly string vpsId;
        private readonly Action onSessionExpired;
        protected IRestClientFactory client { get; set; }

        public IwsServer(GarvaRel.Shared.Model.Organization organization, Action onSessionExpired)
        {
            // The callback is required because expiry errors invoke it without a null check.
            if (onSessionExpired == null)
                throw new ArgumentNullException(nameof(onSessionExpired));

            this.onSessionExpired = onSessionExpired;
            this.vpsId = organization.VpsId;
            this.organization = organization;
        }

        private string SerializeRequest<TRequestPayload>(Validation validation, TRequestPayload payload) where TRequestPayload : RequestPayload
        {
            var request = new IwsRequest<TRequestPayload>(vpsId);
            request.Validation = validation;
            request.Payload = payload;

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(IwsRequest<TRequestPayload>));
            StringWriter text_writer = new StringWriter();
            xmlSerializer.Serialize(text_writer, request);
            return text_writer.ToString();
        }

        public async Task<TResponsePayload> PostAsync<TRequestPayload, TResponsePayload>(TRequestPayload payload, Validation validation, Error defaultError,
            CancellationToken token = default(CancellationToken)) where TRequestPayload : RequestPayload
        {
            var serializedRequest = SerializeRequest(validation, payload);
            var parameters = new System.Collections.Generic.Dictionary<string, object>
            {
                {"data", serializedRequest}
            };

            // The factory is resolved from the container on every call, and a client is created
            // for the organization's IWS base URL at that moment.
            client = DiContainer.Default.Resolve<IRestClientFactory>();
            client.CreateRestClient(organization.IwsBaseUrl);

            var deserializer = new Deserializer();
            var result = await client.PostAsync<IwsResponse<TResponsePayload>>("sdk/listener/listen.asp", null, parameters, token, deserializer);

            // A top-level error takes precedence over one inside the payload. When neither is
            // present, the Ok branch's response payload is returned.
            var errorResponse = result.Error ?? result.Payload.Error;
            if (errorResponse != null)
            {
                var exception = new IwsException(errorResponse, defaultError);
                // Only these two codes trigger the callback, and the exception is still thrown
                // afterwards.
                if (exception.Error == Error.PublishingSessionExpired || exception.Error == Error.PublishingUserExpired)
                {
                    onSessionExpired.Invoke();
                }

                throw exception;
            }
            return result.Payload.Ok.ResponsePayload;
        }
    }
}
