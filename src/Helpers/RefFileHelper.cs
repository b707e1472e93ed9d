/*
 * Relates the files attached to a record by type (1 main, 2 portion, 3 draft) and by description.
 * A draft .docx pairs with a main file whose description is the draft's description with its
 * extension changed to ".pdf". A main "visual.pdf" pairs with a portion "digital.xml". Extensions
 * are read from Name when it is not blank, otherwise from Description, but matching compares
 * descriptions. The pdf/docx pairing ignores case under the current culture, while the xml/pdf
 * pairing is exact. The class also converts byte sizes to kilobytes, lists which file types may
 * carry a no-delete flag, and strips the dot from extensions.
 */
using Briraria.Delo.Platform.Storage.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Briraria.Delo.Platform.Storage.Helpers
{
    public static class RefFileHelper
    {
        #region Properties

        public const int FILE_TYPE_MAIN = 1;
        public const int FILE_TYPE_PORTION = 2;
        public const int FILE_TYPE_DRAFT = 3;

        /// <summary>
        /// Both patterns are anchored at the end and ignore case, so "Report.PDF" matches but
        /// "a.pdf.bak" does not.
        /// </summary>
        public static readonly Regex MAIN_FILE_PDF_NEW = new Regex("\\.pdf$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        public static readonly Regex MAIN_FILE_DOCX_NEW = new Regex("\\.docx$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        public const string FILE_TAG_ANNEX = "#сборка";
        public const string FILE_TAG_DO_NOT_COPY = "#не_копировать";
        public const string DIGITAL_XML = "digital.xml";
        public const string VISUAL_PDF = "visual.pdf";
        public const string PDF_EXT = ".pdf";

        #endregion

        #region Methods

        /// <summary>
        /// Example: a draft described "Letter.docx" becomes "Letter.pdf" and matches a main file
        /// described "letter.pdf". A null refFile returns null, and the first matching draft wins.
        /// </summary>
        public static IRefFile GetMainDocx(IRefFile refFile, IEnumerable<IRefFile> refFileList)
        {
            if (refFile is null)
            {
                return null;
            }

            return refFileList
                .Where(p =>
                        p.IsnFileType == FILE_TYPE_DRAFT &&
                        RefFileHelper.MAIN_FILE_DOCX_NEW.IsMatch(string.IsNullOrWhiteSpace(p.Name) ? p.Description : p.Name) &&
                        RefFileHelper.ChangeExtInDescription(p, PDF_EXT).Equals(refFile.Description, StringComparison.CurrentCultureIgnoreCase)
                    )
                .FirstOrDefault();
        }

        /// <summary>
        /// This is the reverse lookup. For a draft, it returns the first main file whose
        /// description equals the draft's description with ".pdf" swapped in. Any other type
        /// returns null.
        /// </summary>
        public static IRefFile GetCleanCopy(IRefFile refFile, IEnumerable<IRefFile> refFileList)
        {
            if (refFile.IsnFileType == FILE_TYPE_DRAFT)
            {
                string description = RefFileHelper.ChangeExtInDescription(refFile, PDF_EXT);

                return refFileList.Where(p => p.IsnFileType == FILE_TYPE_MAIN && p.Description.Equals(description, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// True for a main PDF file that has at least one draft whose converted description equals
        /// its own.
        /// </summary>
        public static bool IsMainCleanCopy(IRefFile refFile, IEnumerable<IRefFile> refFileList)
        {
            string name = string.IsNullOrWhiteSpace(refFile.Name) ? refFile.Description : refFile.Name;

            return refFile.IsnFileType == FILE_TYPE_MAIN &&
                    RefFileHelper.MAIN_FILE_PDF_NEW.IsMatch(name) &&
                    refFileList.Where(
                                p =>
                                    p.IsnFileType == FILE_TYPE_DRAFT &&
                                    RefFileHelper.ChangeExtInDescription(p, PDF_EXT).Equals(refFile.Description, StringComparison.CurrentCultureIgnoreCase)
                                ).Any();
        }

        /// <summary>
        /// The main file's description must be exactly "visual.pdf". Any portion described
        /// "digital.xml" anywhere in the list satisfies the check.
        /// </summary>
        internal static bool HasDigitalXmlFile(IRefFile refFile, IEnumerable<IRefFile> refFileList)
        {
            string name = string.IsNullOrWhiteSpace(refFile.Name) ? refFile.Description : refFile.Name;
            return refFile.IsnFileType == FILE_TYPE_MAIN &&
                RefFileHelper.MAIN_FILE_PDF_NEW.IsMatch(name) &&
                refFile.Description == VISUAL_PDF && refFileList.Where(
                                p =>
                                    p.IsnFileType == FILE_TYPE_PORTION &&
                                    p.Description == DIGITAL_XML
                                ).Any();
        }

        /// <summary>
        /// Mirror of HasDigitalXmlFile, checked from the portion side.
        /// </summary>
        internal static bool HasVisualPdfFile(IRefFile refFile, IEnumerable<IRefFile> refFileList)
        {
            return refFile.IsnFileType == FILE_TYPE_PORTION &&
                refFile.Description == DIGITAL_XML && refFileList.Where(
                                p =>
                                    p.IsnFileType == FILE_TYPE_MAIN &&
                                    p.Description == VISUAL_PDF
                                ).Any();
        }

        /// <summary>
        /// Example: Name "scan.PDF" with Description "Scan.pdf" gives ".PDF". That is found
        /// ignoring case at index 4, so the result is "Scan" + extWithDot. If that extension does
        /// not occur in Description, the description is returned unchanged.
        /// </summary>
        public static string ChangeExtInDescription(IRefFile refFile, string extWithDot)
        {
            var currentExt = Path.GetExtension(string.IsNullOrWhiteSpace(refFile.Name) ? refFile.Description : refFile.Name);

            string description = refFile.Description;

            if (!string.IsNullOrEmpty(currentExt))
            {
                var index = refFile.Description.LastIndexOf(currentExt, StringComparison.OrdinalIgnoreCase);
                if (index >= 0)
                {
                    description = refFile.Description.Substring(0, index) + extWithDot;
                }
            }

            return description;
        }

        public static long CalculateRefFileSize(long sizeInBytes)
        {
            // Rounds up to whole kilobytes: 0 gives 0, 1 and 1024 give 1, and 1025 gives 2.
            return Convert.ToInt64(Math.Ceiling(sizeInBytes / 1024d));
        }

        /// <summary>
        /// Portion, draft and types 4, 5, 6, 8 and 10 return false; every other value returns true.
        /// </summary>
        public static bool CanUseDontdelFlag(long refFileType)
        {
            return refFileType != RefFileHelper.FILE_TYPE_PORTION &&
                refFileType != RefFileHelper.FILE_TYPE_DRAFT &&
                refFileType != 8 &&
                refFileType != 4 &&
                refFileType != 6 &&
                refFileType != 5 &&
                refFileType != 10;
        }

        /// <summary>
        /// Path.GetExtension keeps only the last extension with its dot, so "doc.tar.gz" gives
        /// "gz". "README" and null both give an empty string.
        /// </summary>
        public static string GetExtension(string fileName)
        {
            var extension = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(extension))
            {
                return string.Empty;
            }

            return extension.TrimStart('.');
        }

        #endregion
    }
}
