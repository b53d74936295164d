/*
 * Two enums: the uploader control's three states and the three actions a click can trigger.
 */
namespace MultipleImageUploader.Controls
{
    public enum MultipleImageUploaderStates
    {
        Normal,
        Retrieve,
        Add
    }

    public enum ClickAction
    {
        Add,
        Delete,
        Select
    }
}
