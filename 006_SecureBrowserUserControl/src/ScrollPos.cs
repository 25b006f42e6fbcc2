/*
 * Scroll directions, numbered 0 to 3 by their declaration order.
 */
namespace SecureBrowserUserControl
{
    public enum ScrollPos
    {
        UP,
        DOWN,
        RIGHT,
        LEFT
    }
}
