namespace Briraria.Delo.Platform.Storage.Constants
{
    /// <summary>
    /// Database sequence names, one per table key. Each string must match an existing sequence name
    /// exactly, or key generation for that entity fails.
    /// </summary>
    public class SeqConstants
    {
        /// <summary>Последовательность для генерации <see cref="DocPrjRc.ISN_DOCPRJ_RC"/>.</summary>
        public const string SEQ_DOCPRJ_RC = "seq_docprj_rc";
        public const string SEQ_DOSSIER = "seq_dossier";

        /// <summary>Последовательность для генерации <see cref="RefFile.ISN_REF_FILE"/>.</summary>
        public const string SEQ_REF_FILE = "seq_ref_file";

        /// <summary>Последовательность для генерации <see cref="RefFileAccess.ISN_FILEACCESS"/>.</summary>
        public const string SEQ_REF_FILE_ACCESS = "seq_ref_file_access";

        /// <summary>Последовательность для генерации <see cref="RefFileEds.ISN_REF_FILE_EDS"/>.</summary>
        public const string SEQ_REF_FILE_EDS = "seq_ref_file_eds";

        /// <summary>Последовательность для генерации <see cref="PrjExec.ISN_PRJ_EXEC"/>.</summary>
        public const string SEQ_PRJ_EXEC = "seq_prj_exec";

        /// <summary>Последовательность для генерации <see cref="PrjVisaSign.ISN_PRJ_VISA_SIGN"/>.</summary>
        public const string SEQ_PRJ_VISA_SIGN = "seq_prj_visa_sign";

        /// <summary>Последовательность для генерации <see cref="PrjRefRubric.ISN_PRJ_REF_RUBRIC"/>.</summary>
        public const string SEQ_PRJ_REF_RUBRIC = "seq_prj_ref_rubric";

        /// <summary>Последовательность для генерации <see cref="PrjRefSend.ISN_PRJ_REF_SEND"/>.</summary>
        public const string SEQ_PRJ_REF_SEND = "seq_prj_ref_send";

        /// <summary>Последовательность для генерации <see cref="RefLink.ISN_REF_LINK"/>.</summary>
        public const string SEQ_REF_LINK = "seq_ref_link";

        /// <summary>Последовательность для генерации <see cref="BusinessModel.Classif.ISN_CLASSIF"/>.</summary>
        public const string SEQ_CLASSIF = "seq_classif";

        /// <summary>
        /// Used like the others to draw new key values.
        /// </summary>
        public const string SEQ_FORUM = "seq_forum";

        public const string SEQ_JOURNAL = "seq_journal";

        /// <summary>Последовательность для генерации <see cref="Forward.ISN_FORWARD"/>.</summary>
        public const string SEQ_FORWARD = "seq_forward";

        /// <summary>Последовательность для генерации <see cref="PrjReturn.ISN_PRJ_RETURN"/>.</summary>
        public const string SEQ_PRJ_RETURN = "seq_prj_return";

        /// <summary>Последовательность для генерации <see cref="RefCorresp.ISN_REF_CORRESP"/>.</summary>
        public const string SEQ_REF_CORRESP = "seq_ref_corresp";

        /// <summary>Последовательность для генерации <see cref="RefLetter.ISN_REF_LETTER"/>.</summary>
        public const string SEQ_REF_LETTER = "seq_ref_letter";

        /// <summary>Последовательность для генерации <see cref="RefSoisp.ISN_REF_SOISP"/>.</summary>
        public const string SEQ_REF_SOISP = "seq_ref_soisp";

        /// <summary>Последовательность для генерации <see cref="RefVisa.ISN_REF_VISA"/>.</summary>
        public const string SEQ_REF_VISA = "seq_ref_visa";

        /// <summary>Последовательность для генерации <see cref="Acquaintance.ISN_ACQUAINTANCE"/>.</summary>
        public const string SEQ_ACQUAINTANCE = "seq_acquaintance";

        /// <summary>Последовательность для генерации <see cref="RefSend.ISN_REF_SEND"/>.</summary>
        public const string SEQ_REF_SEND = "seq_ref_send";

        /// <summary>Последовательность для генерации <see cref="RefRubric.ISN_REF_RUBRIC"/>.</summary>
        public const string SEQ_REF_RUBRIC = "seq_ref_rubric";

        /// <summary>Последовательность для генерации <see cref="DocWho.ISN_DOC_WHO"/>.</summary>
        public const string SEQ_DOC_WHO = "seq_doc_who";

        /// <summary>Последовательность для генерации <see cref="DocSign.ISN_DOC_SIGN"/>.</summary>
        public const string SEQ_DOC_SIGN = "seq_doc_sign";

        /// <summary>Последовательность для генерации <see cref="DocExe.ISN_DOC_EXE"/>.</summary>
        public const string SEQ_DOC_EXE = "seq_doc_exe";

        /// <summary>Последовательность для генерации <see cref="Model.RefFileBlob.DeloBlob"/>.</summary>
        public const string SEQ_DELO_BLOB = "seq_delo_blob";

        /// <summary>Последовательность для генерации <see cref="Buf.ISN_BUF"/>.</summary>
        public const string SEQ_BUF = "seq_buf";

        /// <summary>Последовательность для генерации <see cref="CaCategory.ISN_CA_CATEGORY"/>.</summary>
        public const string SEQ_CA_CATEGORY = "seq_ca_category";

        /// <summary>Последовательность для генерации <see cref="ProtStreamScan.ISN_PROT_STREAM_SCAN"/>.</summary>
        public const string SEQ_PROT_STREAM_SCAN = "seq_prot_stream_scan";

        /// <summary>Последовательность для генерации <see cref="Resolution.ISN_RESOLUTION"/>.</summary>
        public const string SEQ_RESOLUTION = "seq_resolution";

        /// <summary>Последовательность для генерации <see cref="Ntfy.ISN_NTFY"/>.</summary>
        public const string SEQ_NTFY = "seq_ntfy";

        /// <summary>Последовательность для генерации <see cref="LibLink.ISN_LIB_LINK"/>.</summary>
        public const string SEQ_LIB_LINK = "seq_lib_link";

        /// <summary>Последовательность для генерации <see cref="UserCl.ISN_USER_CL"/>.</summary>
        public const string SEQ_USER_CL = "seq_user_cl";

        /// <summary>Последовательность для генерации <see cref="UserCertProfile.ISN_USER_CERT_PROFILE"/>.</summary>
        public const string SEQ_USER_CERT_PROFILE = "seq_user_cert_profile";

        /// <summary>Последовательность для генерации <see cref="UserAudit.ISN_USER_AUDIT"/>.</summary>
        public const string SEQ_USER_AUDIT = "seq_user_audit";

    }
}
