/*
 * Holds app-wide constants: an app id, the parts of a cache lifetime, a padding value, image
 * resource names for icons, file types, placeholders and launch pages, and a push message type
 * key. All are static readonly, so they are fixed when the type initializes and read without
 * creating an instance.
 */
namespace Education.VOs {
    public class Register {
        public Register() {

        }       

        public static readonly string AppId = "YOUR_APP_ID";
        /// <summary>
        /// Read together, the three cache fields give a lifetime of 0 hours, 30 minutes and 0
        /// seconds.
        /// </summary>
        public static readonly int CacheHours = 0;
        public static readonly int CacheMinutes = 30;
        public static readonly int CacheSeconds = 0;
        public static readonly int GlobalPadding = 10;

        /// <summary>
        /// Icon names carry no file extension, unlike the placeholder and launch image names
        /// further down.
        /// </summary>
        public static readonly string IconPencilBlack = "ic_pencil_black";
        public static readonly string IconPencilWhite = "ic_pencil_white";

        public static readonly string IconPencil = "ic_pencil_outline";
        public static readonly string IconContentSaveWhite = "ic_content_save_white";
        public static readonly string IconContentSaveBlack = "ic_content_save_black";
        public static readonly string IconMoveResizeVariantBlack = "ic_move_resize_variant_black";
        public static readonly string IconMoveResizeVariantWhite = "ic_move_resize_variant_white";

        public static readonly string IconPencilGrey = "ic_pencil_grey";
        public static readonly string IconContentSaveGrey = "ic_content_save_grey";
        public static readonly string IconImageRotateGrey = "ic_image_rotate_grey";

        /// <summary>
        /// One file-type image name per extension, plus a generic file image in
        /// ImageExtensionDefault.
        /// </summary>
        public static readonly string ImageExtensionAvi = "ic_extension_avi";
        public static readonly string ImageExtensionCsv = "ic_extension_csv";
        public static readonly string ImageExtensionDoc = "ic_extension_doc";
        public static readonly string ImageExtensionHtml = "ic_extension_html";
        public static readonly string ImageExtensionJpg = "ic_extension_jpg";
        public static readonly string ImageExtensionMp3 = "ic_extension_mp3";
        public static readonly string ImageExtensionMp4 = "ic_extension_mp4";
        public static readonly string ImageExtensionPdf = "ic_extension_pdf";
        public static readonly string ImageExtensionPng = "ic_extension_png";
        public static readonly string ImageExtensionGif = "ic_extension_gif";
        public static readonly string ImageExtensionPpt = "ic_extension_ppt";
        public static readonly string ImageExtensionTex = "ic_extension_txt";
        public static readonly string ImageExtensionTxt = "ic_extension_txt";
        public static readonly string ImageExtensionXls = "ic_extension_xls";
        public static readonly string ImageExtensionZip = "ic_extension_zip";
        public static readonly string ImageExtensionDefault = "ic_extension_file";

        /// <summary>
        /// These image names include the .png extension.
        /// </summary>
        public static readonly string ImagePlaceholder = "placeholder.png";
        public static readonly string ImagePlaceholderLocation = "dummy_firma.png";

        public static readonly string ImageInfoPageOne = "launch_education.png";
        public static readonly string ImageInfoPageTwo = "launch_calender.png";
        public static readonly string ImageInfoPageThree = "launch_nachricht.png";

        /// <summary>
        /// Key name for the push message type, kept as a plain string constant.
        /// </summary>
        public static readonly string PUSH_MESSAGE_TYPE = "PushMessageType";

    }

}
