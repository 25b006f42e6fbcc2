using System;

// ReSharper disable InconsistentNaming

namespace WebPWrapper
{
    /// <summary>
    /// 编码器配置预设
    /// </summary>
    enum WebPPreset
    {
        /// <summary>
        /// Member order sets the numeric values 0 to 5 passed to the native encoder, so new presets
        /// go at the end and existing ones are never reordered.
        /// </summary>
        WEBP_PRESET_DEFAULT, // default preset.
        WEBP_PRESET_PICTURE, // digital picture, like portrait, inner shot
        WEBP_PRESET_PHOTO,   // outdoor photograph, with natural lighting
        WEBP_PRESET_DRAWING, // hand or line drawing, with high-contrast details
        WEBP_PRESET_ICON,    // small-sized colorful images
        WEBP_PRESET_TEXT     // text-like
    }

    /// <summary>
    /// 输出像素信息
    /// </summary>
    struct WebPRGBABuffer
    {
        // 像素缓冲区
        public IntPtr rgba;
        // 每行字节数
        public Int32 stride;
        // 缓冲区的大小
        public UIntPtr size;
    }
}
