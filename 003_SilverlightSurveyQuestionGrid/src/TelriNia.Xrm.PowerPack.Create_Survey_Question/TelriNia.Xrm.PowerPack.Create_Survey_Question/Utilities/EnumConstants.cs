/*
 * Outcome codes for a record operation, with zero meaning none took place.
 */
namespace TelriNia.Xrm.PowerPack.Create_Survey_Question.Utilities
{
    public enum OperationStatusMessage
    {
        No_Operation = 0,
        Save_Successfully = 1,
        Delete_Successfully = 2,
        Update_Successfully = 3
    }
}
