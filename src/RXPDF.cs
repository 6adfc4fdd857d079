/*
 * Carries one PDF to be signed: where to read it, where to write the result, and the positions to
 * sign at. Sign walks ListOfPosition in order. Each later pass reads the temporary file of the
 * pass before it, named from OutFileName, and the last one is copied to OutputFilePath. ControlNo
 * goes into the SignedLog entry for the file, while Email, Name, DOB and PAN are only held here.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using iTextSharp.text.pdf;
using iTextSharp.text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using System.ComponentModel;

namespace Jalsano.DigitalSignature
{
    public class RXPDF
    {
        #region Member Variables and Properties

        private string inputFilePath = string.Empty;
        [Category("PDF Details"), Description("Path of the unsigned file")]
        public string InputFilePath
        {
            get { return inputFilePath; }
            set { inputFilePath = value; }
        }

        private string outputFilePath = string.Empty;
        [Category("PDF Details"), Description("Path of the signed file")]
        public string OutputFilePath
        {
            get { return outputFilePath; }
            set
            {
                outputFilePath = value;
                // An empty path leaves OutFileName at its previous value.
                if (outputFilePath.Length > 0)
                {
                    FileInfo fi = new FileInfo(OutputFilePath);
                    // Strips the extension from the file name: C:\out\report.pdf gives Name
                    // report.pdf and Extension .pdf, so the result is report, and a name with no
                    // extension is kept whole. Sign uses the result as the prefix of its temporary
                    // files.
                    outFileName = fi.Name.Substring(0, fi.Name.Length - fi.Extension.Length);
                }
            }
        }

        /// <summary>
        /// Read-only; it changes only through the OutputFilePath setter.
        /// </summary>
        private string outFileName = string.Empty;
        [Category("PDF Details"), Description("Name of the file")]
        public string OutFileName
        {
            get { return outFileName; }
        }

        /// <summary>
        /// Each entry is one signature, applied in list order on top of the earlier ones; with an
        /// empty list, Sign writes no output file for this PDF.
        /// </summary>
        private List<Position> listOfPosition = new List<Position>();
        [Category("Positions"), Description("Create the positions where you want to sign")]
        public List<Position> ListOfPosition
        {
            get { return listOfPosition; }
            set { listOfPosition = value; }
        }

        private string email = string.Empty;
        [Category("PDF Details"), Description("Email ID of the receipent of the file")]
        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        /// <summary>
        /// Hidden from the property grid; Sign copies it into the SignedLog entry for this PDF.
        /// </summary>
        private string controlNo = string.Empty;
        [Browsable(false)]
        public string ControlNo
        {
            get { return controlNo; }
            set { controlNo = value; }
        }

        private string name = string.Empty;
        [Category("More Details"), Description("Name of the employee")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string dob = string.Empty;
        [Category("More Details"), Description("Date of birth of the employee")]
        public string DOB
        {
            get { return dob; }
            set { dob = value; }
        }

        private string pan = string.Empty;
        [Category("More Details"), Description("PAN of the employee")]
        public string PAN
        {
            get { return pan; }
            set { pan = value; }
        }

        #endregion Member Variables and Properties

    }
}
