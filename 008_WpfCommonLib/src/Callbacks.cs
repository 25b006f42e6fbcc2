/*
 * Declares an empty public class with only a parameterless constructor.
 */
namespace WpfCommonLib
{
    public class Callbacks
    {
        public Callbacks() { }
    }
}
