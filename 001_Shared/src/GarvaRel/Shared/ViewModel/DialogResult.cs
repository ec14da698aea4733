namespace GarvaRel.Shared.ViewModel
{
    // Button indexes of a two-button dialog, as DialogCallback returns them: the second button confirms.
    public static class DialogResult
    {
        /// <summary>
        /// Follows DialogModel.SecondButtonPressed, so any change to that constant changes OK.
        /// </summary>
        public const int OK = DialogModel.SecondButtonPressed;
    }
}
