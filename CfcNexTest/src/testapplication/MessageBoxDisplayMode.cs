/*
 * Message box modes, modal or modeless and plain or Attached, numbered 0 to 3.
 */
namespace testapplication
{
    public enum MessageBoxDisplayMode
    {
        Modal,
        Modeless,
        AttachedModal,
        AttachedModeless
    }
}
