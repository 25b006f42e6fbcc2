/*
 * Reads the next GIF block from a stream by its leading type byte and hands off to the extension,
 * frame or trailer reader. The control extensions and metadataOnly flag are passed unchanged to
 * the extension and frame readers.
 */
using System.Collections.Generic;
using System.IO;

namespace WpfCommonLib
{
    /// <summary>
    ///     GIF ファイルを構成する 3 種類のブロック（拡張ブロック / フレームブロック / トレーラブロック）の
    ///     基底クラス。ストリームから次のブロックを判別して読み取る静的ファクトリを持つ。
    /// </summary>
    abstract class GifBlock
    {
        internal abstract GifBlockKind Kind { get; }

        internal static GifBlock ReadBlock(Stream stream, IEnumerable<GifExtension> controlExtensions, bool metadataOnly)
        {
            var blockTypeID = stream.ReadByte();

            // A negative ReadByte result means the stream ended before a block began.
            if (blockTypeID < 0) throw GifHelpers.UnexpectedEndOfStreamException();

            switch (blockTypeID)
            {
                case GifExtension.ExtensionIntroducer:
                    return GifExtension.ReadExtension(stream, controlExtensions, metadataOnly);

                case 0x2C:
                    return GifFrame.ReadFrame(stream, controlExtensions, metadataOnly);

                case 0x3B:
                    return GifTrailer.ReadTrailer();

                default:
                    throw GifHelpers.UnknownBlockTypeException(blockTypeID);
            }
        }
    }
}
