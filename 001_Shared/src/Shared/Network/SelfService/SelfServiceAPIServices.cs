/*
 * Calls the IWS self-service REST endpoints for one connected organization. It reads and updates
 * the signed-in user's profile, and lists, adds, updates and deletes organization subscriptions.
 * Each public method may first store its input in a field, then passes a private worker to
 * ProcessRequestForSelfService along with an org code. A worker builds a bearer header, resolves a
 * REST client, points it at the org's IwsBaseUrl and calls an endpoint whose path holds the org
 * code and usually the login name decoded from the access token. Exceptions inside a worker's try
 * become an error code or server error list on a RemoteIWSAPIResponse. Profile reads first fill
 * organization.SelfServiceCache with attribute and device metadata, which picks the requested
 * fields and feeds the mapper.
 */
using GarvaRel.Shared;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Network.IWSAPI;
using GarvaRel.Shared.Utils;
using Shared.Model.SelfService;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Services;     

namespace Shared.Network.SelfService
{
    /// <summary>
    /// Public entry points take no state beyond their arguments. Workers get only an org code and a
    /// token, so any other input reaches them through the fields below, which the entry point sets
    /// just before delegating.
    /// </summary>
    public class SelfServiceAPIServices : BaseAPIService
    {
        /// <summary>
        /// Replaced by every worker and cache helper with a freshly resolved and configured
        /// factory. Whichever call configured it last is the one that serves the next request,
        /// always with the same base URL and header.
        /// </summary>
        protected IRestClientFactory client { get; set; }
        /// <summary>
        /// Input for the profile update, set by UpdateSelfServiceProfileAsync and read by
        /// BuildBody.
        /// </summary>
        List<Model.SelfService.ProfileItem> updateProfileItems;
        /// <summary>
        /// Supplies the base URL, org code, access tokens and the SelfServiceCache that profile
        /// reads fill and reuse.
        /// </summary>
        OrganizationConnection organization;

        #region My Orgs(Get UserOrgSubscriptions/SubscrptionOrgs)
        /// <summary>
        /// Set by the public AddUpdateOrganizationSubscriptionsAsync and walked in order by its
        /// private overload; this field shadows the local of the same name in GetSubscriptionsAsync
        /// only by name.
        /// </summary>
        List<Model.SelfService.OrgSubscription> subscriptions;
        /// <summary>
        /// Set by DeleteOrgSubscriptionAsync; supplies both the OrgCode in the delete path and the
        /// OrganizationName used to label errors.
        /// </summary>
        Model.SelfService.OrgSubscription subscriptionTobeDeleted;
        #endregion

        public SelfServiceAPIServices(OrganizationConnection connectedorg) => organization = connectedorg;

        /// <summary>
        /// Builds the single Authorization header used by every request, for example "Bearer
        /// abc123" for a token value of abc123, taking the token from the organization's config
        /// through the base class.
        /// </summary>
        NameValueCollection CreateAPIHeader()
        {
            var accessToken = GetAccessTokenFromOrgConfig(organization);
            NameValueCollection headers = new NameValueCollection() {
                    {"Authorization", "Bearer " + accessToken}
                    };
            return headers;
        }

        #region UPDATE SELFSERVICE PROFILE 

        /// <summary>
        /// The edited items must be stored before delegating, because the worker signature only
        /// carries the org code and token; arg1 becomes that org code.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<Dictionary<string, string>>> UpdateSelfServiceProfileAsync(System.Func<Error, Task<bool>> executeOnError, string arg1, List<Model.SelfService.ProfileItem> profileItems, CancellationToken token = new CancellationToken())
        {
            updateProfileItems = profileItems;
            return await ProcessRequestForSelfService(UpdateSelfServiceUserProfileAsync, executeOnError, arg1, token);
        }

        /// <summary>
        /// Turns only the edited profile items into the PUT body. Device fields are keyed "Device:"
        /// plus the common name so the server can tell them from plain attributes. For example, an
        /// edited non-TEXT item named WORK with value 5551234 and Extn 22 becomes "Device:WORK" =
        /// "5551234x22". An edited TEXT item FIRSTNAME = "Ann" stays as "FIRSTNAME" = "Ann". Two
        /// edited items with the same common name make Add throw, which the caller's generic catch
        /// turns into UnknownGeneric.
        /// </summary>
        Dictionary<string, string> BuildBody()
        {
            var payload = new Dictionary<string, string>();
            foreach (var item in updateProfileItems)
            {
                if (item.IsEdited)
                {
                    var devicevalue = item.Value;

                    // An empty or null extension adds nothing, so the value is sent as entered.
                    if (!string.IsNullOrEmpty(item.Extn))
                    {
                        devicevalue += "x";
                        devicevalue += item.Extn;
                    }

                    if (item.FieldType != FieldType.TEXT)
                    {
                        payload.Add($"Device:{item.CommonName}", devicevalue);
                    }
                    else
                    {
                        payload.Add(item.CommonName, devicevalue);
                    }
                }
            }
            return payload;
        }

        /// <summary>
        /// Performs the profile PUT. BuildBody runs inside the try, so an empty or bad item list is
        /// reported through the response and does not throw out of this method.
        /// </summary>
        async Task<RemoteIWSAPIResponse<Dictionary<string, string>>> UpdateSelfServiceUserProfileAsync(string orgCode, CancellationToken cancellationToken = default(CancellationToken))
        {
            var headers = CreateAPIHeader();
            
            client = DiContainer.Default.Resolve<IRestClientFactory>();
            RemoteIWSAPIResponse<Dictionary<string, string>> pkgdResponse = new RemoteIWSAPIResponse<Dictionary<string, string>>();
            client.CreateRestClient(organization.Configuration.IwsBaseUrl, headers);
            try
            {
                var bodyParams = BuildBody();
                // The login name is URL-encoded and forms a path segment; an empty result means
                // the token could not be decoded, and is reported as IWSAPIInvalidAccessToken
                // before any request is sent.
                var loginName = await GetUserNameFromAccessToken(organization.Configuration.ConfigIwsAccessToken);
                if (string.IsNullOrEmpty(loginName)) {
                    throw new GarvaRelException(Error.IWSAPIInvalidAccessToken);
                }
                // Yields a path such as "<UrlAPIVersion>SelfService/ORG1/jdoe/Profile" for org
                // code ORG1 and login jdoe.
                var endpointMedium = Settings.Instance.UrlAPIVersion + string.Format("SelfService/{0}/{1}/Profile", orgCode,loginName );
                var apiResponse = await client.PutAsync<Dictionary<string, string>>(endpointMedium,bodyParams,cancellationToken);
                pkgdResponse.Result = apiResponse;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (IWSAPIException iwsApiEx)
            {
                // Server validation errors come back with "Device:"-prefixed field names; they are
                // rewritten so they match the plain common names the profile items use.
                pkgdResponse.APIErrorsList = GetUserProfileErrorList(iwsApiEx.FinalAPIErrorsList);
                pkgdResponse.IWSAPIError = iwsApiEx;
                Logger.Error(iwsApiEx.Message);
            }
            catch (GarvaRelException aEx)
            {
                pkgdResponse.ErrorStatusCode = aEx.Error;
                Logger.Error(aEx.Message);
            }
            catch (System.Exception ex)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(ex.Message);
            }
            return pkgdResponse;
        }

        #endregion

        #region GET SELFSERVICE PROFILE

        /// <summary>
        /// arg1 is passed through as the org code for the profile GET path.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<Model.SelfService.SelfServiceProfile>> GetSelfServiceProfileAsync(System.Func<Error, Task<bool>> executeOnError, string arg1, CancellationToken token = new CancellationToken())
        {
            return await ProcessRequestForSelfService(GetSelfServiceUserProfileAsync, executeOnError, arg1, token);
        }

        /// <summary>
        /// Needs both metadata steps to succeed before it asks for the profile. Attributes fill the
        /// cache, then devices supply the device common names. Only those device names are listed
        /// in the fields query. Either failure is returned as that step's error code with no
        /// profile.
        /// </summary>
        async Task<RemoteIWSAPIResponse<Model.SelfService.SelfServiceProfile>> GetSelfServiceUserProfileAsync(string orgCode, CancellationToken cancellationToken = default(CancellationToken))
        {
            var headers = CreateAPIHeader();
           
            client = DiContainer.Default.Resolve<IRestClientFactory>();
            var pkgdResponse = new RemoteIWSAPIResponse<Model.SelfService.SelfServiceProfile>();
            client.CreateRestClient(organization.Configuration.IwsBaseUrl, headers);
            try
            {
                // On a warm cache this returns at once without a request; otherwise it fetches
                // FIRSTNAME and LASTNAME metadata into the cache.
                var attributesResponse = await GetSelfServiceAttributes(orgCode);
                if (!attributesResponse.IsResponseSuccess())
                {
                    pkgdResponse.ErrorStatusCode = attributesResponse.ErrorStatusCode;
                    return pkgdResponse;
                }

                // Reads device names from the cache when any device group is already cached,
                // otherwise fetches and caches them first.
                var devicesResponse = await GetSelfServiceDevicesAsync(orgCode);
                if (!devicesResponse.IsResponseSuccess())
                {
                    pkgdResponse.ErrorStatusCode = devicesResponse.ErrorStatusCode;
                    return pkgdResponse;
                }

                // Builds the fields list from the device names. For example, devices WORK and HOME
                // give "Device:WORK,Device:HOME", which UrlEncode turns into
                // "Device%3AWORK%2CDevice%3AHOME". An empty device list gives an empty fields
                // value.
                var fieldlist = new List<string>();
                foreach (var devicecommonName in devicesResponse.Result)
                {
                    fieldlist.Add($"Device:{devicecommonName}");
                }
                var fields  = string.Join(",", fieldlist.ToArray());
                var loginName = await GetUserNameFromAccessToken(organization.Configuration.ConfigIwsAccessToken);
                if (string.IsNullOrEmpty(loginName)) {
                    throw new GarvaRelException(Error.IWSAPIInvalidAccessToken);
                }
                var endpointMedium = Settings.Instance.UrlAPIVersion + string.Format("SelfService/{0}/{1}/Profile?fields={2}", orgCode, loginName,WebUtility.UrlEncode(fields));
                var apiResponse = await client.GetAsync<Dictionary<string, string>>(endpointMedium, null, cancellationToken);

                // LOGIN_ID and DISPLAYNAME are dropped before mapping, so they never become
                // profile items. The cache is passed so each returned key can be matched with its
                // display name, editability and limits.
                var profileItems = SelfServiceAPIMapper.MapToProfileItems(apiResponse.Where(x => x.Key != "LOGIN_ID" && x.Key != "DISPLAYNAME").ToDictionary(x => x.Key, x => x.Value), organization.SelfServiceCache);
                var selfServiceProfile = new Model.SelfService.SelfServiceProfile();
                selfServiceProfile.ProfileItems = profileItems;
                pkgdResponse.Result = selfServiceProfile;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException aEx)
            {
                pkgdResponse.ErrorStatusCode = aEx.Error;
                Logger.Error(aEx.Message);
            }
            catch (System.Exception ex)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(ex.Message);
            }
            return pkgdResponse;
        }

        /// <summary>
        /// Returns true once cache metadata is available. Any non-empty cache counts as ready, even
        /// if it holds only device groups.
        /// </summary>
        async Task<RemoteIWSAPIResponse<bool>> GetSelfServiceAttributes(string orgCode, CancellationToken token = new CancellationToken())
        {
            var pkgdResponse = new RemoteIWSAPIResponse<bool>();
            if (organization.SelfServiceCache != null && organization.SelfServiceCache.Count>0)
            {
                pkgdResponse.Result = true;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
                return pkgdResponse;
            }
            // The cache is reset to empty before the request. If the request fails it stays empty,
            // Count is 0, and the next profile read fetches again. StoreAttributesInCache can then
            // add "ATTRIBUTE" without hitting an existing key.
            organization.SelfServiceCache = new Dictionary<string, Dictionary<string, Model.SelfService.DeviceOrAttribute>>();
            var headers = CreateAPIHeader();
            client = DiContainer.Default.Resolve<IRestClientFactory>();
            client.CreateRestClient(organization.Configuration.IwsBaseUrl, headers);
            try
            {
                var attributes = new string[] {
                        "FIRSTNAME",
                        "LASTNAME"
                };
                
                var firstLastnamesCommonName = string.Join(",", attributes);
               
                // Both attribute names go in one comma-joined, URL-encoded commonNames query
                // value, "FIRSTNAME%2CLASTNAME".
                var endpointMedium = Settings.Instance.UrlAPIVersion + string.Format("SelfService/{0}/Attributes?commonNames={1}", orgCode,WebUtility.UrlEncode(firstLastnamesCommonName));
                var apiResponse = await client.GetAsync<List<SelfServiceAttribute>>(endpointMedium, null, token);
                // Stored under the single outer key "ATTRIBUTE", keyed inside by each attribute's
                // CommonName.
                StoreAttributesInCache(apiResponse);
              
                pkgdResponse.Result = true;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException aEx)
            {
                pkgdResponse.ErrorStatusCode = aEx.Error;
                Logger.Error(aEx.Message);
            }
            catch (System.Exception ex)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(ex.Message);
            }
            return pkgdResponse;
        }

        /// <summary>
        /// Returns the common names of every cached device. The request runs only when none of the
        /// three device group keys is in the cache. A cache holding just "ATTRIBUTE", which is the
        /// state right after GetSelfServiceAttributes, therefore still triggers the fetch.
        /// </summary>
        async Task<RemoteIWSAPIResponse<List<string>>> GetSelfServiceDevicesAsync(string orgCode, CancellationToken token = new CancellationToken())
        {
            var pkgdResponse = new RemoteIWSAPIResponse<List<string>>();
            if (organization.SelfServiceCache != null && organization.SelfServiceCache.Count > 0)
            {
                // Any one cached group is enough to skip the request, even if the other groups are
                // absent.
                if (organization.SelfServiceCache.ContainsKey("EMAIL") ||
                    organization.SelfServiceCache.ContainsKey("PHONE") ||
                    organization.SelfServiceCache.ContainsKey("TEXT-MESSAGING"))
                {
                    var commonNames = GetDeviceCommonNames();
                    pkgdResponse.Result = commonNames;
                    pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
                    return pkgdResponse;
                }
            }
            var headers = CreateAPIHeader();
            client = DiContainer.Default.Resolve<IRestClientFactory>();
            client.CreateRestClient(organization.Configuration.IwsBaseUrl, headers);
            try
            {
                var deviceGroups = new string[] {
                        "EMAIL",
                        "PHONE",
                        "TEXT-MESSAGING"
                    };
                var deviceGroupCommonNames = string.Join(",", deviceGroups);
                // All three group names go in one URL-encoded deviceGroupCommonNames value,
                // "EMAIL%2CPHONE%2CTEXT-MESSAGING".
                var endpointMedium = Settings.Instance.UrlAPIVersion + string.Format("SelfService/{0}/Devices?deviceGroupCommonNames={1}", orgCode,WebUtility.UrlEncode(deviceGroupCommonNames));
                var apiResponse = await client.GetAsync<List<SelfServiceDevice>>(endpointMedium, null, token);
                // Devices are grouped in the cache by their group's CommonName, so the names
                // returned next come from the cache rather than directly from the response.
                StoreDevicesInCache(apiResponse);
                pkgdResponse.Result = GetDeviceCommonNames();
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException aEx)
            {
                pkgdResponse.ErrorStatusCode = aEx.Error;
                Logger.Error(aEx.Message);
            }
            catch (System.Exception ex)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(ex.Message);
            }
            return pkgdResponse;
        }

        /// <summary>
        /// Collects inner keys from every cache entry except those holding FIRSTNAME or LASTNAME,
        /// which is how the "ATTRIBUTE" entry filled with those two names is left out. For example,
        /// EMAIL {WORK_EMAIL} and PHONE {MOBILE, HOME} give WORK_EMAIL, MOBILE, HOME, in dictionary
        /// enumeration order. A device group that contains a key FIRSTNAME or LASTNAME would also
        /// be skipped.
        /// </summary>
        List<string> GetDeviceCommonNames()
        {
            var deviceCommonNames = new List<string>();
            foreach (var attributes in organization.SelfServiceCache.Values) {
                if (!attributes.ContainsKey("FIRSTNAME") && !attributes.ContainsKey("LASTNAME")) {
                    deviceCommonNames.AddRange(attributes.Keys);
                }
            }
            return deviceCommonNames;
        }

        /// <summary>
        /// Copies each attribute's name, editability (the inverse of IsReadOnly), min and max
        /// values, and mandatory flag. A repeated CommonName in the response makes Add throw, and
        /// the caller reports UnknownGeneric.
        /// </summary>
        void StoreAttributesInCache(List<SelfServiceAttribute> attributes)
        {
            var dic = new Dictionary<string, Model.SelfService.DeviceOrAttribute>();
            foreach (var attribute in attributes)
            {
                var a = new Model.SelfService.DeviceOrAttribute();
                a.DisplayName = attribute.Name;
                a.IsEditable = !attribute.IsReadOnly;
                a.MinValue = attribute.MinValue;
                a.MaxValue = attribute.MaxValue;
                a.IsMandatory = attribute.IsMandatory;
                dic.Add(attribute.CommonName, a);
            }
            if (organization.SelfServiceCache == null)
            {
                organization.SelfServiceCache = new Dictionary<string, Dictionary<string, Model.SelfService.DeviceOrAttribute>>();
            }
            // Add throws if "ATTRIBUTE" already exists; the reset in GetSelfServiceAttributes
            // keeps that key absent on the path shown here.
            organization.SelfServiceCache.Add("ATTRIBUTE",dic);
        }

        /// <summary>
        /// Merges devices into per-group dictionaries. An existing group's dictionary is reused, so
        /// devices arriving in several entries of the response end up together. For example, WORK
        /// and HOME in group PHONE give PHONE = {WORK, HOME}. A device common name repeated within
        /// one group makes Add throw.
        /// </summary>
        void StoreDevicesInCache(List<SelfServiceDevice> devices)
        {
            if (organization.SelfServiceCache == null)
            {
                organization.SelfServiceCache = new Dictionary<string, Dictionary<string, Model.SelfService.DeviceOrAttribute>>();
            }
            foreach (var device in devices)
            {
                var dic = new Dictionary<string, Model.SelfService.DeviceOrAttribute>();
                var deviceGroupCommonName = device.DeviceGroup.CommonName;

                // The existing inner dictionary is taken by reference, so the Add below already
                // updates the cached entry; the reassignment after it stores the same object.
                if (organization.SelfServiceCache.ContainsKey(deviceGroupCommonName)) {
                    dic = organization.SelfServiceCache[deviceGroupCommonName];
                }
                var a = new Model.SelfService.DeviceOrAttribute();
                a.DisplayName = device.Name;
                a.IsEditable = !device.IsReadOnly;
                a.IsMandatory = device.Required;
                dic.Add(device.CommonName, a);
                if (organization.SelfServiceCache.ContainsKey(deviceGroupCommonName))
                {
                    organization.SelfServiceCache[deviceGroupCommonName] = dic;
                }
                else
                {
                    organization.SelfServiceCache.Add(deviceGroupCommonName, dic);
                }
            }
        }

        /// <summary>
        /// Decodes the token through the base class and returns its USERNAME URL-encoded for use as
        /// a path segment. For example, "j doe" becomes "j+doe". A null decode result returns null,
        /// which most callers treat as an invalid token.
        /// </summary>
        async Task<string> GetUserNameFromAccessToken(string accessToken)
        {
            var decodedAccessToken = DecodeAccessToken(accessToken);
            return decodedAccessToken != null ? WebUtility.UrlEncode(decodedAccessToken.USERNAME) : null;
        }

        /// <summary>
        /// Strips the prefix up to and including the first colon from fields that start with
        /// "Device:", compared case-insensitively. "Device:MOBILE" becomes "MOBILE" and "FIRSTNAME"
        /// is unchanged. The error objects are changed in place, and a null list is passed back as
        /// null.
        /// </summary>
        List<IWSAPIError> GetUserProfileErrorList(List<IWSAPIError> apiErrorList)
        {
            if (apiErrorList == null) {
                return null;
            }
            var finalProfileErrorList = new List<IWSAPIError>();
            foreach (var apierror in apiErrorList) {
                if (apierror.Field.StartsWith("Device:", System.StringComparison.OrdinalIgnoreCase)) {
                    apierror.Field = apierror.Field.Substring(apierror.Field.IndexOf(":") + 1);
                }

                finalProfileErrorList.Add(apierror);
            }
            return finalProfileErrorList;
        }

        #endregion

        #region GET ORG SUBSCRIPTIONS

        /// <summary>
        /// Subscriptions are always read for the connected organization's own code, taken from its
        /// configuration.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<Model.SelfService.Subscription>> GetSubscriptionsAsync(System.Func<Error, Task<bool>> executeOnError, CancellationToken token = new CancellationToken())
        {
            var orgCode = organization.Configuration.Code;
            return await ProcessRequestForSelfService(GetSubscriptionsAsync, executeOnError, orgCode, token);
        }

        /// <summary>
        /// Combines two requests: the user's active subscriptions, then all organizations offered
        /// for subscription. If either fails, its error list and code are returned and the other
        /// data is discarded. On success the offered list is sorted and reduced to the
        /// organizations the user is not already subscribed to.
        /// </summary>
        async Task<RemoteIWSAPIResponse<Model.SelfService.Subscription>> GetSubscriptionsAsync(string orgCode, CancellationToken cancellationToken = default(CancellationToken))
        {
            var pkgdResponse = new RemoteIWSAPIResponse<Model.SelfService.Subscription>();
            try
            {
                // Get User Org Subscriptions
                var subResponse1 = await GetUserSubscribedOrganizationsAsync(orgCode);
                if (!subResponse1.IsResponseSuccess())
                {
                    pkgdResponse.APIErrorsList = subResponse1.APIErrorsList;
                    pkgdResponse.ErrorStatusCode = subResponse1.ErrorStatusCode;
                    return pkgdResponse;
                }
                
                // Runs only after the active list succeeded, so a failure here never leaves a
                // partly filled result.
                var subResponse2 = await GetOrgsAvailableForSubscriptionAsync(orgCode);
                if (!subResponse2.IsResponseSuccess())
                {
                    pkgdResponse.APIErrorsList = subResponse2.APIErrorsList;
                    pkgdResponse.ErrorStatusCode = subResponse2.ErrorStatusCode;
                    return pkgdResponse;
                }

                var availableSubscriptions = subResponse2.Result;
                // Case-insensitive sort by OrganizationName using the app's current culture, so
                // "alpha" and "Alpha" compare equal and "beta" follows both. The sort is done
                // first because Except keeps the order of its first sequence.
                availableSubscriptions.Sort(delegate (Model.SelfService.OrgSubscription org1, Model.SelfService.OrgSubscription org2) { return string.Compare(org1.OrganizationName, org2.OrganizationName, true, DiContainer.Default.Resolve<ILocalize>().CurrentCulture); });
                var activeSubscriptions = subResponse1.Result;

                // Remove active subscritions from list
                availableSubscriptions = availableSubscriptions.Except(activeSubscriptions, new OrgCodeComparer()).ToList();

                var subscriptions = new Model.SelfService.Subscription();
                subscriptions.ActiveSubscriptions = activeSubscriptions;
                subscriptions.AvailableSubscriptions = availableSubscriptions;
                pkgdResponse.Result = subscriptions;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (GarvaRelException aEx)
            {
                pkgdResponse.ErrorStatusCode = aEx.Error;
                Logger.Error(aEx.Message);
            }
            catch (System.Exception ex)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(ex.Message);
            }
            return pkgdResponse;
        }

        /// <summary>
        /// Lists the user's current subscriptions at "SelfService/{org}/{login}/OrgSubscriptions".
        /// The login name is used without the empty check the update and delete paths make.
        /// </summary>
        async Task<RemoteIWSAPIResponse<List<Model.SelfService.OrgSubscription>>> GetUserSubscribedOrganizationsAsync(string orgCode, CancellationToken cancellationToken = default(CancellationToken))
        {
            var headers = CreateAPIHeader();
            client = DiContainer.Default.Resolve<IRestClientFactory>();
            var pkgdResponse = new RemoteIWSAPIResponse<List<Model.SelfService.OrgSubscription>>();
            client.CreateRestClient(organization.Configuration.IwsBaseUrl, headers);
            try
            {
                var loginName = await GetUserNameFromAccessToken(organization.Configuration.ConfigIwsAccessToken);
                var endpointMedium = Settings.Instance.UrlAPIVersion + string.Format("SelfService/{0}/{1}/OrgSubscriptions", orgCode, loginName);
                var apiResponse = await client.GetAsync<List<Model.SelfService.OrgSubscription>>(endpointMedium, null, cancellationToken);
                pkgdResponse.Result = apiResponse;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (IWSAPIException iwsApiEx)
            {
                // The server's error list and the exception are handed back so the combining
                // method can return them to its caller unchanged.
                pkgdResponse.APIErrorsList = iwsApiEx.FinalAPIErrorsList;
                pkgdResponse.IWSAPIError = iwsApiEx;
                Logger.Error("Error in UserOrgSubscriptions API response: " + iwsApiEx.Message);
            }
            catch (GarvaRelException aEx)
            {
                pkgdResponse.ErrorStatusCode = aEx.Error;
                Logger.Error(aEx.Message);
            }
            catch (System.Exception ex)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(ex.Message);
            }
            return pkgdResponse;
        }

        /// <summary>
        /// Lists every organization open for subscription under the given org. The path has no
        /// login segment, so the result does not depend on the user.
        /// </summary>
        async Task<RemoteIWSAPIResponse<List<Model.SelfService.OrgSubscription>>> GetOrgsAvailableForSubscriptionAsync(string orgCode, CancellationToken cancellationToken = default(CancellationToken))
        {
            var headers = CreateAPIHeader();
            client = DiContainer.Default.Resolve<IRestClientFactory>();
            var pkgdResponse = new RemoteIWSAPIResponse<List<Model.SelfService.OrgSubscription>>();
            client.CreateRestClient(organization.Configuration.IwsBaseUrl, headers);
            try
            {
                var endpointMedium = Settings.Instance.UrlAPIVersion + string.Format("SelfService/{0}/OrgSubscriptions", orgCode);
                var apiResponse = await client.GetAsync<List<Model.SelfService.OrgSubscription>>(endpointMedium, null, cancellationToken);
                pkgdResponse.Result = apiResponse;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (IWSAPIException iwsApiEx)
            {
                pkgdResponse.APIErrorsList = iwsApiEx.FinalAPIErrorsList;
                pkgdResponse.IWSAPIError = iwsApiEx;
                Logger.Error("Error in OrgSubscriptions API response: " + iwsApiEx.Message);
            }
            catch (GarvaRelException aEx)
            {
                pkgdResponse.ErrorStatusCode = aEx.Error;
                Logger.Error(aEx.Message);
            }
            catch (System.Exception ex)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(ex.Message);
            }
            return pkgdResponse;
        }

        #endregion

        #region POST ORG SUBSCRIPTIONS
        /// <summary>
        /// The list must be stored in the field before delegating, because the worker receives only
        /// the org code and token.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<bool>> AddUpdateOrganizationSubscriptionsAsync(List<Model.SelfService.OrgSubscription> subscriptions, System.Func<Error, Task<bool>> executeOnError, CancellationToken token = new CancellationToken())
        {
            var orgCode = organization.Configuration.Code;
            this.subscriptions = subscriptions;
            return await ProcessRequestForSelfService(AddUpdateOrganizationSubscriptionsAsync, executeOnError, orgCode, token);
        }

        /// <summary>
        /// Posts one request per subscription in list order, each to ".../OrgSubscriptions/{that
        /// OrgCode}". It stops at the first failure, so subscriptions before it stay posted and
        /// later ones are not sent. An empty list returns a default response with Result false.
        /// </summary>
        async Task<RemoteIWSAPIResponse<bool>> AddUpdateOrganizationSubscriptionsAsync(string orgCode, CancellationToken cancellationToken = default(CancellationToken))
        {
            var headers = CreateAPIHeader();
            client = DiContainer.Default.Resolve<IRestClientFactory>();
            var pkgdResponse = new RemoteIWSAPIResponse<bool>();
            client.CreateRestClient(organization.Configuration.IwsBaseUrl, headers);
            foreach (var subscription in subscriptions)
            {
                var payload = new Dictionary<string, string>();
                // Dates are parsed with DateTime.Parse before the try block. A string it cannot
                // parse therefore throws out of this method, and is not turned into an error code.
                if (!string.IsNullOrEmpty(subscription.StartDate))
                {
                    payload.Add("StartDate", System.DateTime.Parse(subscription.StartDate).ToLongDateTimeString());
                }
                if (!string.IsNullOrEmpty(subscription.EndDate))
                {
                    // The localized "none" text is sent as an empty EndDate. A null or empty
                    // EndDate leaves the key out of the payload entirely.
                    if (!subscription.EndDate.Equals(Res.strings.none))
                    {
                        payload.Add("EndDate", System.DateTime.Parse(subscription.EndDate).ToLongDateTimeString());
                    }
                    else
                    {
                        payload.Add("EndDate", string.Empty);
                    }
                }
                var addOrgCode = subscription.OrgCode;
                try
                {
                    var loginName = await GetUserNameFromAccessToken(organization.Configuration.ConfigIwsAccessToken);
                    if (string.IsNullOrEmpty(loginName))
                    {
                        throw new GarvaRelException(Error.IWSAPIInvalidAccessToken);
                    }
                    // The outer org code is the connected organization; the last segment is the
                    // organization being subscribed to.
                    var endpointMedium = Settings.Instance.UrlAPIVersion + string.Format("SelfService/{0}/{1}/OrgSubscriptions/{2}", orgCode, loginName, addOrgCode);
                    await client.PostAsync<string>(endpointMedium, null, payload, cancellationToken);
                    pkgdResponse.Result = true;
                    pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
                }
                catch (IWSAPIException iwsApiEx)
                {
                    // Labels the first server error with the organization name, so a failure in a
                    // batch shows which subscription caused it.
                    PrependSubscriptionNameInErrorMessage(iwsApiEx.FinalAPIErrorsList, subscription.OrganizationName);
                    pkgdResponse.APIErrorsList = iwsApiEx.FinalAPIErrorsList;
                    pkgdResponse.IWSAPIError = iwsApiEx;
                    Logger.Error("Error in AddUpdateOrganizationSubscriptions API response: " + iwsApiEx.Message);
                }
                catch (GarvaRelException aEx)
                {
                    pkgdResponse.ErrorStatusCode = aEx.Error;
                    Logger.Error(aEx.Message);
                }
                catch (System.Exception ex)
                {
                    pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                    Logger.Error(ex.Message);
                }
                // Each iteration overwrites the shared response. On success it therefore holds the
                // last post's values; on failure it holds the error from the subscription that
                // stopped the loop.
                if (!pkgdResponse.IsResponseSuccess())
                {
                    break;
                }
            }
            return pkgdResponse;
        }

        #endregion

        #region DELETE ORG SUBSCRIPTION
        /// <summary>
        /// connectedOrgCode becomes the org code in the path; the subscription to remove must be
        /// stored before delegating.
        /// </summary>
        public async Task<RemoteIWSAPIResponse<Dictionary<string, string>>> DeleteOrgSubscriptionAsync(System.Func<Error, Task<bool>> executeOnError, string connectedOrgCode, Model.SelfService.OrgSubscription subscription, CancellationToken token = new CancellationToken())
        {
            subscriptionTobeDeleted = subscription;
            return await ProcessRequestForSelfService(DeleteSubscribedOrgAsync, executeOnError, connectedOrgCode, token);
        }

        /// <summary>
        /// Sends a DELETE to ".../OrgSubscriptions/{OrgCode of the stored subscription}" and
        /// returns the server's dictionary body as the result.
        /// </summary>
        async Task<RemoteIWSAPIResponse<Dictionary<string, string>>> DeleteSubscribedOrgAsync(string orgCode, CancellationToken cancellationToken = default(CancellationToken))
        {
            var headers = CreateAPIHeader();
            client = DiContainer.Default.Resolve<IRestClientFactory>();
            var pkgdResponse = new RemoteIWSAPIResponse<Dictionary<string, string>>();
            client.CreateRestClient(organization.Configuration.IwsBaseUrl, headers);
            try
            {
                var orgCodeTobeDeleted = subscriptionTobeDeleted.OrgCode;
                var loginName = await GetUserNameFromAccessToken(organization.Configuration.ConfigIwsAccessToken);
                if (string.IsNullOrEmpty(loginName))
                {
                    throw new GarvaRelException(Error.IWSAPIInvalidAccessToken);
                }
                var endpointMedium = Settings.Instance.UrlAPIVersion + string.Format("SelfService/{0}/{1}/OrgSubscriptions/{2}", orgCode, loginName, orgCodeTobeDeleted);
                var apiResponse = await client.DeleteAsync<Dictionary<string, string>>(endpointMedium, null, cancellationToken);
                pkgdResponse.Result = apiResponse;
                pkgdResponse.ErrorStatusCode = Error.IWSAPIResponseSuccess;
            }
            catch (IWSAPIException iwsApiEx)
            {
                // The subscription's name is put in front of the first error message so the user
                // sees which organization could not be removed.
                PrependSubscriptionNameInErrorMessage(iwsApiEx.FinalAPIErrorsList, subscriptionTobeDeleted.OrganizationName);
                pkgdResponse.APIErrorsList = iwsApiEx.FinalAPIErrorsList;
                pkgdResponse.IWSAPIError = iwsApiEx;
                Logger.Error(iwsApiEx.Message);
            }
            catch (GarvaRelException aEx)
            {
                pkgdResponse.ErrorStatusCode = aEx.Error;
                Logger.Error(aEx.Message);
            }
            catch (System.Exception ex)
            {
                pkgdResponse.ErrorStatusCode = Error.UnknownGeneric;
                Logger.Error(ex.Message);
            }
            return pkgdResponse;
        }

        /// <summary>
        /// Changes only the first error's message, in place. For example, "Invalid date" for org
        /// "North Unit" becomes "[North Unit]: Invalid date". A null list is left alone.
        /// </summary>
        void PrependSubscriptionNameInErrorMessage(List<IWSAPIError> apiErrorsList, string organizationName)
        {
            if (apiErrorsList != null)
            {
                apiErrorsList[0].Message = $"[{organizationName}]: {apiErrorsList[0].Message}";
            }
        }
        #endregion
    }
}
