/*
 * Reads an extension block once its introducer byte has been consumed, choosing the concrete
 * reader from the label byte that follows.
 */
using System.Collections.Generic;
using System.IO;

namespace WpfCommonLib
{
    /// <summary>
    ///     拡張ブロック（Extension Block）の基底クラス。Graphic Control / Comment /
    ///     Plain Text / Application の 4 種類がこれを継承して具体化する。
    /// </summary>
    abstract class GifExtension : GifBlock
    {
        internal const int ExtensionIntroducer = 0x21;

        /// <summary>
        /// Expects the stream just past the introducer byte, as GifBlock.ReadBlock leaves it; an
        /// unrecognized label throws rather than being skipped.
        /// </summary>
        internal static GifExtension ReadExtension(Stream stream, IEnumerable<GifExtension> controlExtensions, bool metadataOnly)
        {
            var blockTypeID = stream.ReadByte();

            if (blockTypeID < 0)
                throw GifHelpers.UnexpectedEndOfStreamException();

            switch (blockTypeID)
            {
                case 0xF9:
                    return GifGraphicControlExtension.ReadGraphicsControl(stream);

                case 0xFE:
                    return GifCommentExtension.ReadComment(stream);

                case 0x01:
                    // Only the plain text reader receives controlExtensions and metadataOnly; the
                    // other three readers take only the stream.
                    return GifPlainTextExtension.ReadPlainText(stream, controlExtensions, metadataOnly);

                case 0xFF:
                    return GifApplicationExtension.ReadApplication(stream);

                default:
                    throw GifHelpers.UnknownExtensionTypeException(blockTypeID);
            }
        }
    }
}
