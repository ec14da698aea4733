namespace Shared.Model.SelfService
{
    /// <summary>
    /// The result of a validation.
    /// </summary>
    public class ValidationResponse
    {
        public bool IsValid { get; set; }
        /// <summary>
        /// Meaningful only when IsValid is false; validators do not clear it on success.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
