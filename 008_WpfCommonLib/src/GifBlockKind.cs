/*
 * Internal four-way classification whose default value is Control.
 */
namespace WpfCommonLib
{
    internal enum GifBlockKind
    {
        Control,
        GraphicRendering,
        SpecialPurpose,
        Other
    }
}
