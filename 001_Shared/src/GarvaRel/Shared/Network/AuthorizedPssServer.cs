/*
 * Builds a PssServer whose REST client sends the user's auth token and the device's client type as
 * default headers on every request, and records that user plus the Udid from settings. The base
 * constructor gets an empty URL and null headers; CreateRestClient then sets the real URL and
 * headers.
 */
using GarvaRel.Shared.Registration;
using GarvaRel.Shared.Utils;
using System;
using System.Collections.Specialized;

namespace GarvaRel.Shared.Network
{
    public class AuthorizedPssServer : PssServer
    {
        private readonly OrganizationUser user;
        private readonly string udid;

        public OrganizationUser User
        {
            get { return user; }
        }

        public string Udid
        {
            get { return udid; }
        }

        public AuthorizedPssServer(String pssUrl, OrganizationUser user) : base("", null)
        {
            string garvarelClientType = DiContainer.Default.Resolve<IDeviceUtils>().GarvarelClientType();
            NameValueCollection lstHeader = new NameValueCollection();
            lstHeader.Add("authKey", user.AuthToken);
            lstHeader.Add("x-garvarel-client", garvarelClientType);
            base.CreateRestClient(pssUrl, lstHeader);
            Logger.Verbose("Regional PSS Url:" + pssUrl);
            udid = Settings.Instance.Udid;
            this.user = user;
        }

    }
}
