namespace TelleRen.Dialogs
{
    /// <summary>
    /// The texts of a Dialog_Confirm: its message and the captions of its two buttons.
    /// </summary>
    public class TextInputDialogViewModel
    {
        public string AffirmativeButtonText { get; set; }
        public string NegativeButtonText { get; set; }
        public string Message { get; set; }
    }
}
