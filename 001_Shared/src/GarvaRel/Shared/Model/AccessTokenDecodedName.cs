namespace GarvaRel.Shared.Model
{
    // Access Token decoded name
    public class AccessTokenDecodedName
    {
        /// <summary>
        /// Both names are plain strings and stay null until they are set.
        /// </summary>
        public string DISPLAYNAME { get; set; }
        public string USERNAME { get; set; }
    }
}
