/*
 * Bundles the user-id, KMS key-id and system-config models in one object.
 */
namespace GarvaRel.Shared.Model.Collaboration
{
    public class CollaborationDTO
    {
        public APIScsUserId CollabSCSUserIdData { get; set; }
        public APIKMSKeyId CollabKMSKeyIdData { get; set; }
        public APISystemConfigs CollabSystemConfigData { get; set; }
    }
}
