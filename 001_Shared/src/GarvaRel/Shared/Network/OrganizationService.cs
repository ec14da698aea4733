/*
 * Holds the connection to an organization's server and wraps its calls for configuration, device
 * address registration, resource and icon downloads, and SSA objects. The constructor starts
 * resolving the server URL and building the client in the background. Every public method awaits
 * that same initTask before touching server, so calls made right after construction wait for it. A
 * failure while resolving is rethrown from each method that awaits it. A non-OK response is turned
 * into a RemoteReturnedNotOkException, except for the one status that GetSsaObjects maps to null.
 */
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Interface;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Network.DataTransfer;
using GarvaRel.Shared.Registration;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.Network
{
	public class OrganizationService
	{
		private AuthorizedPssServer server;
		/// <summary>
		/// Set once in the constructor and awaited by every public method. It is the only guard
		/// that server has been assigned before use.
		/// </summary>
		private readonly Task initTask;

		private const string dummySsaData = "{\"SsaObjects\":[{\"Status\":\"Upddate\",\"FirstName\":\"Alex\",\"LastName\":\"Sample\",\"Contacts\":[{\"Type\":\"Email-Office\",\"Value\":\"asample@mail.example\"},{\"Type\":\"Email-Office\",\"Value\":\"contact@mail.example\"},{\"Type\":\"Phone-Office\",\"Value\":\"555-010-0001\"},{\"Type\":\"Phone-Home\",\"Value\":\"555-010-0002\"}],\"Type\":\"Person\",\"Id\":\"0835c26ffa108003dd77e8dbd29f44f702055f78\",\"GeoObject\":{\"Layers\":[{\"Id\":1,\"Name\":\"People\"}],\"Point\":{\"Coordinates\":[-117.992620592117,34.9336239426417]},\"PointStyle\":{\"AnchorPoint\":{\"Relative\":[0.5,1]},\"Transparency\":65,\"IconResource\":\"/api/multimedia/E8EDF0C6-D98C-4E86-8BB9-2EF0FD2768E2\"}},\"Checkpoint\":1364601694},{\"Status\":\"Delete\",\"Title\":\"Emergency\",\"Description\":\"there is an emergency\",\"Attachments\":[{\"MediaChecksum\":\"3d9a8dc570e665c0330ebedd932d7ef813bddfa4\",\"Text\":\"Hello world\",\"MediaId\":\"ff8a0e62-c18f-4c26-bf4e-b0a1b646ae10\",\"MediaType\":\"video/mp4\"}],\"Who\":{\"FirstName\":\"Alex\",\"LastName\":\"Sample\"},\"When\":1364601694,\"What\":{\"Title\":\"Emergency\",\"Body\":null},\"Type\":\"Event\",\"EventType\":\"Panic\",\"Id\":\"b780e050c3ad1f201979f1c71010ac8fa06ca206\",\"GeoObject\":{\"Layers\":[{\"Id\":2,\"Name\":\"Event\"}],\"Point\":{\"Coordinates\":[-117.97253621,34.90392438]},\"PointStyle\":{\"AnchorPoint\":{\"Relative\":[0.1,0.4]},\"Transparency\":65,\"IconResource\":\"/api/multimedia/9808D187-D971-43EE-A871-842E39805AC8\"}},\"Checkpoint\":1364601694},{\"Title\":\"I am a CheckIn\",\"Description\":\"It's a Checkin\",\"Attachments\":null,\"Who\":{\"FirstName\":\"Alex\",\"LastName\":\"Sample\"},\"When\":1364601694,\"What\":{\"Title\":\"CheckIn\",\"Body\":null},\"Type\":\"Event\",\"EventType\":\"Checkin\",\"Id\":\"1a702b7ede6b77514aba84e90ca63d2d7e5a81c0\",\"GeoObject\":{\"Layers\":[{\"Id\":3,\"Name\":\"Event\"}],\"Point\":{\"Coordinates\":[-117.97253621,33.90392438]},\"PointStyle\":{\"AnchorPoint\":{\"Relative\":[0.1,0.4]},\"Transparency\":65,\"IconResource\":\"/api/multimedia/9808D187-D971-43EE-A871-842E39805AC8\"}},\"Checkpoint\":1364601694},{\"Title\":\"I am a report\",\"Description\":\"It's a Report\",\"Attachments\":[{\"MediaChecksum\":\"3d9a8dc570e665c0330ebedd932d7ef813bddfa4\",\"Text\":\"Hello world Report\",\"MediaId\":\"9f60dc4d-19e8-48fb-9180-af12723792ea\",\"MediaType\":\"video/mp4\"},{\"Text\":\"something is wrong\",\"MediaType\":\"text/plain\"}],\"Who\":{\"FirstName\":\"Alex\",\"LastName\":\"Sample\"},\"When\":1364601694,\"What\":{\"Title\":\"Report title\",\"Body\":\"There is a shooter\"},\"Type\":\"Event\",\"EventType\":\"Report\",\"Id\":\"76f87e1d38997ad2247bb9d7c2081ca6fd1e53c7\",\"GeoObject\":{\"Layers\":[{\"Id\":4,\"Name\":\"Event\"}],\"Point\":{\"Coordinates\":[-117.76253621,34.0392438]},\"PointStyle\":{\"AnchorPoint\":{\"Relative\":[0.1,0.4]},\"Transparency\":65,\"IconResource\":\"/api/multimedia/9808D187-D971-43EE-A871-842E39805AC8\"}},\"Checkpoint\":1364601694},{\"Title\":\"this is a escape route\",\"Description\":\"escape route\",\"Attachments\":[{\"MediaChecksum\":\"3d9a8dc570e665c0330ebedd932d7ef813bddfa4\",\"Text\":\"Hello world excape route\",\"MediaId\":\"fb298a62-1230-4257-8245-7c0d797a8fcb\",\"MediaType\":\"video/mp4\"}],\"Type\":\"Shape\",\"Id\":\"bc15fbcccc6659cb4072c458ff5fe7de4975bfbc\",\"GeoObject\":{\"BeginPointStyle\":{\"AnchorPoint\":{\"Relative\":[0.5,1]},\"Rotation\":30,\"Transparency\":65,\"IconResource\":\"/api/Resources/map/iconimage/mini_circle.png\"},\"EndPointStyle\":{\"AnchorPoint\":{\"Relative\":[0.5,1]},\"Transparency\":65,\"IconResource\":\"/api/Resources/map/iconimage/next.png\"},\"Layers\":[{\"Id\":4,\"Name\":\"Shape\"}],\"Polyline\":{\"Coordinates\":[[-117.9975987720487,34.919408906652855,4.830231983601223],[-117.9723645496374,34.91448232953516,5.165717350861857],[-117.93700230598631,34.91800134336434,4.059282999513337],[-117.90318501472225,34.90392438289351,10.28213662527601],[-117.94421208381941,34.884353399004816,1.2434249633194063],[-117.90799153327762,34.883367686580584,11.06013251657604]]},\"PolylineStyle\":{\"Transparency\":65,\"OutlineWidth\":3,\"OutlineColor\":\"FF14B4FF\"}},\"Checkpoint\":1364601694},{\"Title\":\"this is a circle\",\"Description\":\"Circle\",\"Attachments\":[{\"MediaChecksum\":\"3d9a8dc570e665c0330ebedd932d7ef813bddfa4\",\"Text\":\"Hello world\",\"MediaId\":\"43fe02de-ae15-4f9d-9d8e-6d759816faab\",\"MediaType\":\"video/mp4\"}],\"Type\":\"Shape\",\"Id\":\"132be5e1d6a9b66259eca80eb6d0ffd78f7beaab\",\"GeoObject\":{\"Layers\":[{\"Id\":3,\"Name\":\"Shape\"}],\"Polygon\":{\"Coordinates\":[[-117.97882734887993,34.93550227927643,4.830231983601223],[-117.97837269805302,34.934609051917015,5.165717350861857],[-117.97775319858764,34.933785119750084,4.059282999513337],[-117.97698410571373,34.93305077348078,10.28213662527601],[-117.97608435618649,34.93242409733704,1.2434249633194063],[-117.97507610563544,34.93192052502861,11.06013251657604],[-117.97398417969447,34.93155245844563,10.294665627318745],[-117.9728354657275,34.93132896263535,1.5661443847073915],[-117.9716582487384,34.93125554178759,1.009260055147698],[-117.97048151567596,34.931334004314934,9.772210233273082],[-117.96933424179831,34.93156241750901,8.582141768458365],[-117.96824467671722,34.93193515650408,2.5407312538198807],[-117.96723964876223,34.9324430407074,0.11123044514620231],[-117.96634390587533,34.9330735618674,12.25528541545164],[-117.96557950339826,34.9338111924915,10.891530016386662],[-117.96496526390852,34.934637766619424,7.789546036529144],[-117.96451631148352,34.93553292868565,11.057376507696405],[-117.96424370171952,34.9364746356044,12.849435553350222],[-117.96415414640597,34.93743969757596,4.916515883485095],[-117.96424985112584,34.93840435157275,12.671558501045945],[-117.96452845934839,34.93934484495934,1.0808546301353978],[-117.96498311053209,34.940238020644074,8.05666934654893],[-117.9656026096166,34.94106188787248,4.620343977874305],[-117.96637170254496,34.94179616257215,12.503639233998786],[-117.9672714519333,34.94242276694102,5.632599037900846],[-117.96827970297609,34.942926275042986,8.836042146587765],[-117.96937162855146,34.943294290355894,4.519139354358957],[-117.97052034261937,34.94351775381486,5.51572750625933],[-117.97169755947965,34.943591163503065,6.051759894961379],[-117.97287429257867,34.94351271275398,4.706754525055529],[-117.97402156661782,34.94328433269531,7.5886997797473805],[-117.97511113165935,34.942911645513675,8.24328828893755],[-117.97611615943471,34.94240382617076,5.286203454847542],[-117.97701190275369,34.941773376459075,6.6534667013462006],[-117.97777630480914,34.941035817531755,10.930317571819907],[-117.97839054475888,34.940209308026596,11.627763197118306],[-117.97883949659777,34.93931419681412,12.642486126926954],[-117.97911210665202,34.93837252258488,8.287206879019367],[-117.97920166170319,34.93740747143467,2.033227438588267],[-117.9791059570207,34.936442805859045,0.6534034328783878],[-117.97882734887993,34.93550227927643,8.541924335314857]]},\"PolygonStyle\":{\"Transparency\":65,\"OutlineWidth\":3,\"OutlineColor\":\"FF0000ff\",\"FillColor\":\"4100ccff\"}},\"Checkpoint\":1364601694}],\"Checkpoint\":1364601695}";
		private string remotepssUrl = "";

		public OrganizationService(OrganizationUser user, string pssUrl)
		{
			// The task is stored, not awaited, so construction returns at once while GetPssUrl
			// runs on.
			initTask = GetPssUrl(user, pssUrl);
		}

		/// <summary>
		/// Chooses the base URL in order: an explicit pssUrl, then the active organization's
		/// RemotePssUrl, then Settings.RemotePssUrl. For example, an empty pssUrl and a stored
		/// organization with an empty RemotePssUrl fall through to the settings value. It then
		/// builds the authorized client with the PSS serializer.
		/// </summary>
		private async Task GetPssUrl(OrganizationUser user, string pssUrl)
		{
			if (string.IsNullOrEmpty(pssUrl))
			{
				// Runs only when no URL was passed. It looks up the stored organization whose id
				// matches the active one in settings.
				Organization mOrg = await DiContainer.Default.Resolve<IDao>().Find<Organization>(Settings.Instance.ActiveOrganizationId);
				if (mOrg != null)
					remotepssUrl = mOrg.RemotePssUrl;
				// Also covers the case where no organization was found, because remotepssUrl then
				// keeps its initial empty value.
				if (string.IsNullOrEmpty(remotepssUrl))
				{
					remotepssUrl = Settings.Instance.RemotePssUrl;
				}
			}
			else {
				remotepssUrl = pssUrl;
			}
			server = new AuthorizedPssServer(remotepssUrl, user);
			server.Serializer = new PssSerializer();
		}

		/// <summary>
		/// Fetches the mobile configuration newer than checkpoint and maps its settings onto an
		/// Organization for the verified email and the client's user. A checkpoint of 0, the
		/// default, asks with no lower bound.
		/// </summary>
		public async Task<Organization> GetOrganizationConfigurationAsync(VerifiedEmail verifiedEmail, long checkpoint = 0, CancellationToken token = default)
		{
			// The key "checkpoint" matches the {checkpoint} placeholder in the request path below.
			var parameters = new System.Collections.Generic.Dictionary<string, object> { { "checkpoint", checkpoint } };
			await initTask;
			Logger.Info("Get Configuration Sent");
			var configForMobileClient = await server.GetAsync<RemoteMobileConfiguration>("/api/configurations/{checkpoint}", parameters, token);
			// The status string is logged before throwing, so failures show up in the log as well
			// as in the exception.
			if (!configForMobileClient.IsOkResponse())
			{
				Logger.Warn("Get Configuration Failure - " + configForMobileClient.StatusCodeString);
				throw RemoteReturnedNotOkException.FromResponse(configForMobileClient);
			}
			Logger.Info("Get Configuration Success - " + configForMobileClient.StatusCodeString);
			var globalConfig = configForMobileClient.Result.MobileConfiguration;
			// The settings and VpsResource are dereferenced with no null checks, so a response
			// without them throws here.
			Logger.Info("Org config received: IWS ID: " + globalConfig.Settings.IwsId + " and VPS ID: " + globalConfig.Settings.VpsResource.VpsId);
			return globalConfig.Settings.Map(verifiedEmail, server.User);
		}

		/// <summary>
		/// Only the status is checked; the returned RegisterDeviceAddressResult body is discarded.
		/// </summary>
		public async Task RegisterDeviceAddressAsync(string deviceAddress, CancellationToken token = default)
		{
			// The device address goes into a path segment Base64-encoded rather than as raw text.
			var parameters = new System.Collections.Generic.Dictionary<string, object> { { "deviceAddress", TextUtils.Base64Encode(deviceAddress) } };
			await initTask;
			var response = await server.GetAsync<RegisterDeviceAddressResult>("/api/users/registerdeviceaddress/{deviceAddress}", parameters, token);
			if (!response.IsOkResponse())
			{
				throw RemoteReturnedNotOkException.FromResponse(response);
			}
		}

		/// <summary>
		/// Mirrors RegisterDeviceAddressAsync with the unregister route. It sends the same Base64
		/// encoding and checks only the status in the same way.
		/// </summary>
		public async Task UnregisterDeviceAddressAsync(string deviceAddress, CancellationToken token = default)
		{
			var parameters = new System.Collections.Generic.Dictionary<string, object> { { "deviceAddress", TextUtils.Base64Encode(deviceAddress) } };
			await initTask;
			var response = await server.GetAsync<RegisterDeviceAddressResult>("/api/users/unregisterdeviceaddress/{deviceAddress}", parameters, token);
			if (!response.IsOkResponse())
			{
				throw RemoteReturnedNotOkException.FromResponse(response);
			}
		}

		/// <summary>
		/// Maps an id to a server path. An Icon id is used as it stands, so it must already be a
		/// path. A Media id such as "abc" becomes "api/multimedia/abc". Any other enum value
		/// throws.
		/// </summary>
		private static string GetResourcePath(string id, ResourceType resourceType)
		{
			switch (resourceType)
			{
				case ResourceType.Icon:
					return id;
				case ResourceType.Media:
					return "api/multimedia/" + id;
				default:
					throw new System.InvalidOperationException("Unknown resource type " + resourceType);
			}
		}

		public async Task<FileInfo> DownloadResourceAsync(string id, ResourceType resourceType, CancellationToken token)
		{
			await initTask;
			// No URL parameters are passed, so the path from GetResourcePath is used as it stands.
			return await server.DownloadFileAsync(GetResourcePath(id, resourceType), null, token);
		}

		/// <summary>
		/// Downloads the logo from the multimedia route and saves it under a name made from the
		/// user id and the logo id. For example, user 42 and logo "L1" give "42-L1". It returns the
		/// file name that SaveFile reports together with the logo id.
		/// </summary>
		public async Task<OrganizationIcon> DownloadOrgIconAsync(string logoId, CancellationToken token)
		{
			var parameters = new System.Collections.Generic.Dictionary<string, object> { { "mediaid", logoId } };
			await initTask;
			// The response status is not checked here, unlike the other calls in this class.
			var icon = await server.DownloadFileAsync("/api/multimedia/{mediaid}", parameters, token);
			string fileName = DiContainer.Default.Resolve<IFileManager>().SaveFile(icon.DownloadedFileName, server.User.UserId + "-" + logoId);
			return new OrganizationIcon { FileName = fileName, MediaId = logoId };
		}

		/// <summary>
		/// Fetches SSA objects changed since checkpoint. An internal server error yields null
		/// instead of an exception, which Poller.PollAsync treats as nothing to handle. Any other
		/// non-OK status throws.
		/// </summary>
		public async Task<RemoteResponse<RemoteSsaObjects>> GetSsaObjects(long checkpoint = 0, CancellationToken token = default)
		{
			await initTask;
			// The checkpoint is added to the query string directly, so no parameter dictionary is
			// passed.
			var getSsaObjects = await server.GetAsync<RemoteSsaObjects>("api/users/SsaObjects?checkpoint=" + checkpoint, null, token);
			if (!getSsaObjects.IsOkResponse() && getSsaObjects.StatusCode == Error.InternalServerError)
			{
				return null;
			}
			if (!getSsaObjects.IsOkResponse())
			{
				throw RemoteReturnedNotOkException.FromResponse(getSsaObjects);
			}
			return getSsaObjects;
		}
	}
}
