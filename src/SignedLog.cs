/*
 * Records the outcome of a Sign run for one PDF. Sign creates the entry with PDFPath and ControlNo
 * before signing, and AlignSignature later fills Signatory, SignedDate and IssuedBy.
 */
namespace Jalsano.DigitalSignature
{
    public class SignedLog
    {

        #region member variables and properties
        private string pdfPath = string.Empty;
        public string PDFPath
        {
            get { return pdfPath; }
            set { pdfPath = value; }
        }

        private string controlNo = string.Empty;
        public string ControlNo
        {
            get { return controlNo; }
            set { controlNo = value; }
        }

        /// <summary>
        /// Set in dd/MMM/yyyy form from the appearance's sign date.
        /// </summary>
        private string signedDate = string.Empty;
        public string SignedDate
        {
            get { return signedDate; }
            set { signedDate = value; }
        }

        /// <summary>
        /// The common name from the signer certificate's subject.
        /// </summary>
        private string signatory = string.Empty;
        public string Signatory
        {
            get { return signatory; }
            set { signatory = value; }
        }

        /// <summary>
        /// The O= part of the signer certificate's issuer.
        /// </summary>
        private string issuedBy = string.Empty;
        public string IssuedBy
        {
            get { return issuedBy; }
            set { issuedBy = value; }
        }

        #endregion member variables and properties
    }
}
