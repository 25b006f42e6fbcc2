/*
 * Strings shared by both ends of a pipe exchange: the pipe name, message texts naming hooked
 * file-open, file-save and print dialog calls, an end-of-contents marker, and two result words.
 */
namespace WpfCommonLib
{
    public class ServiceNotification
    {
        /// <summary>
        /// Both ends must use exactly this string, or they will not meet on the same pipe.
        /// </summary>
        public const string PipeName = "SecureBrowserPro-64B368B1-51C7-40FC-BEAF-01422B0D391B";

        public static class Message
        {
            public const string HookIFileOpenDialogShowSingleSelect = "HookIFileOpenDialog::Show(SingleSelect)";
            public const string HookIFileOpenDialogShowSingleSelectFolder = "HookIFileOpenDialog::Show(SingleSelect)(Folder)";
            public const string HookIFileOpenDialogShowMultiSelect = "HookIFileOpenDialog::Show(MultiSelect)";
            public const string HookIFileOpenDialogShowMultiSelectFolder = "HookIFileOpenDialog::Show(MultiSelect)(Folder)";
            public const string HookIFileSaveDialogShow = "HookIFileSaveDialog::Show";
            public const string HookPrintDialogShow = "HookPrintDialog::Show";
            public const string END_OF_CONTENTS = "[EOC]";
        }

        public static class Result
        {
            public const string Cancel = "Cancel";
            public const string PassThru = "PassThru";
        }
    }
}
