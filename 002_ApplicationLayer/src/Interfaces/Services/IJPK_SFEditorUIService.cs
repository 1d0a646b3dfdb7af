/*
 * Dialogs the application layer asks the view for: file open and save, new, existing and imported
 * reports, report properties, and attachment picking and preview.
 */
using PrilaDex.JPK_SF.Interfaces.DTO;
using System;
using System.Collections.Generic;

namespace PrilaDex.JPK_SF.Interfaces.Services
{
    /// <summary>
    /// Okna edytora (dostarcza warstwa widoku)
    /// </summary>
    public interface IJPK_SFEditorUIService
    {
        string OpenFile(string filter, string defaultExt);

        string SaveFile(string filter, string defaultExt, string fileName);

        JPK_SF_CreationResult CreateNewJPK_SF();

        JPK_SF_EditingResult LoadExistingJPK_SF();

        /// <summary>
        /// The returned value carries both documents and the source element paths picked.
        /// </summary>
        JPK_SF_ImportSFParam ImportExternalJPK_SF(Func<string, string> getMainElementDescription, JPK_SF_CreationParameters creationParameters);

        bool ShowJPK_SFProperties(JPK_SF_CreationParameters creationParameters);

        IEnumerable<JPK_SF_Attachment> SelectAttachments(bool multiselect);

        void PreviewAttachment(JPK_SF_Attachment attachment);
    }
}
