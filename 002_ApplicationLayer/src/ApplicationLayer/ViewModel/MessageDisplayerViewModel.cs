/*
 * Enumerations for message boxes: the kind of message, the buttons offered and the user's answer.
 */
namespace PrilaDex.JPK_SF.ApplicationLayer.ViewModel
{
    public enum MessageType
    {
        None,
        Error = 16,
        Question = 32,
        Warning = 48,
        Information = 64
    }

    public enum PossibleActions
    {
        /// <summary>
        /// These numbers match the MessageBoxButton and MessageBoxResult members named in the
        /// trailing comments.
        /// </summary>
        OK = 0,//MessageBoxButton.OK,
        OKCancel = 1,//MessageBoxButton.OKCancel,
        YesNoCancel = 3,//MessageBoxButton.YesNoCancel,
        YesNo = 4//MessageBoxButton.YesNo
    }

    public enum UserResponse
    {
        None,
        OK = 1,//MessageBoxResult.OK,
        Cancel = 2,//MessageBoxResult.Cancel,
        Yes = 6,//MessageBoxResult.Yes,
        No = 7//MessageBoxResult.No,
    }
}
