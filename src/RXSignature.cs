/*
 * Drives batch signing of PDFs with iTextSharp and logs who signed each file. For each position of
 * each PDF in the static ListOfPDF, Sign opens a reader and creates a signature stamper that
 * writes to a temporary file. It then sets the visible rectangle, lets the subclass's
 * ApplySignature supply the crypto, and calls AlignSignature to draw the details and fill the log
 * entry. Each pass reads the previous pass's output, the last one is copied to the PDF's output
 * path, and the temporary folder is then removed. MemoryStore takes its certificate from the
 * current user's Windows store and builds a detached CMS signature itself through PreClose and
 * Close.
 */
using System;
using System.Collections.Generic;
using System.Text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.X509;
using iTextSharp.text;
using Org.BouncyCastle.Crypto;
using System.Windows.Forms;
using System.IO;
using System.util;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;
using X509Store = System.Security.Cryptography.X509Certificates.X509Store;
using StoreName = System.Security.Cryptography.X509Certificates.StoreName;
using StoreLocation = System.Security.Cryptography.X509Certificates.StoreLocation;
using OpenFlags = System.Security.Cryptography.X509Certificates.OpenFlags;
using X509IncludeOption = System.Security.Cryptography.X509Certificates.X509IncludeOption;

namespace Jalsano.DigitalSignature
{
    public abstract class RXSignature
    {
        #region Member Variables and Properties

        public DateTime SignDate;
        /// <summary>
        /// Jalsano draws custom text in AlignSignature, BigName switches iText's rendering to name
        /// and description, and Default adds nothing.
        /// </summary>
        public enum ThemeTypes
        {
            Jalsano,
            BigName,
            Default
        }

        public ThemeTypes ThemeType = ThemeTypes.Jalsano;

        //Add the document information
        public string Reason = string.Empty;
        public string Location = string.Empty;
        public string MemberShipNo = string.Empty;
        public string roleType = string.Empty;
        public string UDIN = string.Empty;

        //iTextDLL Variables
        public PdfReader pdfReader = null;
        public PdfStamper pdfStamper = null;
        public PdfSignatureAppearance pdfAppearance = null;
        /// <summary>
        /// AlignSignature reads entry 0 as the signer, so a subclass must fill this before Sign
        /// calls AlignSignature.
        /// </summary>
        public X509Certificate[] chain = null;
        public string SignatureName = string.Empty;
        public string IssuerName = string.Empty;

        //Offset
        public int OffSetFromLeft = 0;
        public int OffSetFromBottom = 0;

        //Unlock PDF
        public string OwnerPassword = string.Empty;
        public bool isPasswordRequired = false;

        /// <summary>
        /// Static, so all signer instances share one batch.
        /// </summary>
        private static List<RXPDF> listOfPDF = new List<RXPDF>();
        public static List<RXPDF> ListOfPDF
        {
            get { return listOfPDF; }
            set { listOfPDF = value; }
        }

        /// <summary>
        /// Static and cleared at the start of each Sign; it gets one entry per PDF, and
        /// AlignSignature fills the last entry.
        /// </summary>
        public static List<SignedLog> ListOfSigned = new List<SignedLog>();
        #endregion Member Variables and Properties

        /// <summary>
        /// Sign calls it once per position after the rectangle and reason are set, passing that
        /// position's index within the PDF.
        /// </summary>
        public abstract void ApplySignature(RXPDF CurPdf, Position CurPos, int PosIndex);

        /// <summary>
        /// Method to apply digital signature to the pdf
        /// </summary>
        public void Sign()
        {
            //Check for the temporary folder availability. Create if not available
            string TempFolder = Application.StartupPath + @"\Temp\";
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(TempFolder);
            ListOfSigned.Clear();

            for (int j = 0; j < ListOfPDF.Count; j++)
            {
                RXPDF CurPdf = ListOfPDF[j];
                // The log entry is added before any signing so that AlignSignature can reach it as
                // the last element.
                SignedLog CurLog = new SignedLog();
                CurLog.PDFPath = CurPdf.OutputFilePath;
                CurLog.ControlNo = CurPdf.ControlNo;
                ListOfSigned.Add(CurLog);
                for (int i = 0; i < CurPdf.ListOfPosition.Count; i++)
                {
                    Position CurPos = CurPdf.ListOfPosition[i];
                    FileStream tempFile = null;
                    try
                    {
                        // Chains the passes: with three positions and OutFileName report, pass 0
                        // reads the input and writes report0.pdf, pass 1 reads report0.pdf and
                        // writes report1.pdf, and pass 2 writes report2.pdf, which is then copied
                        // to the output path.
                        if (i == 0)
                        {
                            // Read the first file
                            if (OwnerPassword.Length == 0)
                            {
                                pdfReader = new PdfReader(CurPdf.InputFilePath);
                            }
                            else
                            {
                                // ASCIIEncoding turns any non-ASCII character of the password into
                                // a question mark.
                                pdfReader = new PdfReader(CurPdf.InputFilePath, new ASCIIEncoding().GetBytes(OwnerPassword.ToCharArray()));
                            }
                        }
                        else
                        {
                            // Read from the Temp Folder
                            if (OwnerPassword.Length != 0)
                            {
                                pdfReader = new PdfReader(TempFolder + CurPdf.OutFileName + (i - 1) + ".pdf", new ASCIIEncoding().GetBytes(OwnerPassword.ToCharArray()));
                            }
                            else
                            {
                                pdfReader = new PdfReader(TempFolder + CurPdf.OutFileName + (i - 1) + ".pdf");
                            }
                        }

                        // FileMode.Create overwrites a leftover file of the same name.
                        tempFile = new FileStream(TempFolder + CurPdf.OutFileName + i + ".pdf", FileMode.Create, FileAccess.Write);
                        // A document that already has signatures is stamped in append mode (the
                        // true argument), so the earlier signatures' bytes are kept and those
                        // signatures stay valid; '\0' keeps the PDF version.
                        if (pdfReader.AcroFields.GetSignatureNames().Count == 0)
                        {
                            pdfStamper = PdfStamper.CreateSignature(pdfReader, tempFile, '\0', null);
                        }
                        else
                        {
                            pdfStamper = PdfStamper.CreateSignature(pdfReader, tempFile, '\0', null, true);
                        }

                        pdfAppearance = pdfStamper.SignatureAppearance;

                        #region Theme based settings
                        // This settings applies for all themes

                        if (ThemeType == ThemeTypes.BigName)
                            pdfAppearance.Render = PdfSignatureAppearance.SignatureRender.NameAndDescription;

                        pdfAppearance.Acro6Layers = true;
                        pdfAppearance.Reason = Reason;
                        pdfAppearance.Location = Location;
                        pdfAppearance.SignDate = SignDate;

                        if (i == 0)
                        {
                            pdfAppearance.Contact = "Certificate Number";
                            // The lower-left corner is the position plus the offset, and the
                            // upper-right corner adds Width and Height. For example, BottomRight
                            // (400, 25) with zero offsets, width 150 and height 50 gives (400,
                            // 25)-(550, 75). The page is the reader's last page, and the null name
                            // lets iText name the field.
                            pdfAppearance.SetVisibleSignature(new Rectangle(CurPos.FromLeft + OffSetFromLeft, CurPos.FromBottom + OffSetFromBottom,
                                CurPos.FromLeft + OffSetFromLeft + CurPos.Width, CurPos.FromBottom + OffSetFromBottom + CurPos.Height), pdfReader.NumberOfPages, null);
                        }
                        else
                        {
                            pdfAppearance.Contact = "Certificate Number";
                            pdfAppearance.SetVisibleSignature(new Rectangle(CurPos.FromLeft + OffSetFromLeft, CurPos.FromBottom + OffSetFromBottom,
                                CurPos.FromLeft + OffSetFromLeft + CurPos.Width, CurPos.FromBottom + OffSetFromBottom + CurPos.Height), pdfReader.NumberOfPages, null);

                        }

                        // ApplySignature must come first because AlignSignature reads chain[0],
                        // which MemoryStore only sets inside ApplySignature.
                        ApplySignature(CurPdf, CurPos, i);
                        AlignSignature(CurPos.Height);

                        #endregion Create different Themes
                    }
                    catch (Exception ex)
                    {
                        // Rethrows as a plain Exception whose message ends with "." and the input
                        // path; the original exception type is not kept.
                        throw new Exception(ex.Message + "." + CurPdf.InputFilePath);
                    }
                    finally
                    {
                        // Closing the stamper writes the temporary file; any exception from Close
                        // is discarded so the reader and file stream below still get closed.
                        try
                        {
                            pdfStamper.Close();

                        }
                        catch
                        {

                        }
                        if (pdfReader != null)
                            pdfReader.Close();
                        if (tempFile != null)
                            tempFile.Close();
                    }
                }
                // Copies the last pass's file over any existing output; a PDF with no positions
                // produces no output.
                if (CurPdf.ListOfPosition.Count > 0)
                    File.Copy(TempFolder + CurPdf.OutFileName + (CurPdf.ListOfPosition.Count - 1) + ".pdf", CurPdf.OutputFilePath, true);
            }
            Application.DoEvents();
            // Deletes the folder along with every intermediate file of the batch.
            Directory.Delete(TempFolder, true);
        }

        /// <summary>
        /// Takes the signer's common name and email from chain[0]'s subject and the O= part of its
        /// issuer. Only the Jalsano theme draws text; the log update at the end runs for every
        /// theme.
        /// </summary>
        public void AlignSignature(int HeightOfSignature)
        {
            var subjectFields = PdfPkcs7.GetSubjectFields(chain[0]);
            string nm = subjectFields.GetField("CN");
            string isby = GetSpecificName(chain[0].IssuerDN.ToString(), "O=");

            if (ThemeType == ThemeTypes.Jalsano)
            {
                //Write the signing details
                float Top = HeightOfSignature - 20;
                float Font_Size = 7;

                Font font = FontFactory.GetFont("Helvetica", Font_Size, Font.NORMAL);
                pdfAppearance.Layer2Font = font;
                pdfAppearance.Acro6Layers = true;
                PdfTemplate tp = pdfStamper.SignatureAppearance.GetLayer(2);
                tp.BeginText();
                // The name uses 12-point Times Roman; the detail lines switch to 7-point Helvetica
                // below.
                BaseFont bfo = BaseFont.CreateFont(BaseFont.TIMES_ROMAN, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
                tp.SetFontAndSize(bfo, 12);
                tp.SetTextMatrix(1, 1);
                tp.ShowTextAligned(PdfContentByte.ALIGN_LEFT, nm, 0, Top, 0);

                BaseFont companyFont = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
                tp.SetFontAndSize(companyFont, Font_Size);
                tp.SetTextMatrix(1, 1);


                Top = WriteLine(tp, Top, "Email     : ", subjectFields.GetField("E"));
                Top = WriteLine(tp, Top, "Issued by : ", isby);
                Top = WriteLine(tp, Top, "Reason    : ", Reason);
                Top = WriteLine(tp, Top, "Location  : ", Location);
                Top = WriteLine(tp, Top, "Date      : ", pdfAppearance.SignDate.ToString("yyyy.MM.dd HH:mm:ss zzz"));
                tp.EndText();
            }

            // Writes into the current PDF's entry; with several positions each pass overwrites
            // these values, so the entry ends up holding the last signature's details.
            ListOfSigned[ListOfSigned.Count - 1].Signatory = nm;
            ListOfSigned[ListOfSigned.Count - 1].SignedDate = pdfAppearance.SignDate.ToString("dd/MMM/yyyy");
            ListOfSigned[ListOfSigned.Count - 1].IssuedBy = isby;

        }

        /// <summary>
        /// Skips null or blank values and returns TopLocation unchanged; otherwise it moves 10
        /// units down, draws Head followed by value left-aligned at x 0, and returns the new
        /// baseline for the next call.
        /// </summary>
        private float WriteLine(PdfTemplate template, float TopLocation, string Head, string value)
        {
            if (value != null && value.Trim().Length > 0)
            {
                float lineHeight = 10;
                TopLocation = TopLocation - lineHeight;
                template.ShowTextAligned(PdfContentByte.ALIGN_LEFT, Head + value, 0, TopLocation, 0);
            }
            return TopLocation;
        }

        /// <summary>
        /// Splits a distinguished name on commas and returns the text after the prefix in the first
        /// part whose trimmed, upper-cased form starts with it, keeping that part's original case.
        /// For "CN=Signer, O=Sample CA, C=IN" and "O=" it returns "Sample CA", and an OU= part does
        /// not match O=. The prefix must be upper case to match; no match or any exception gives an
        /// empty string.
        /// </summary>
        protected string GetSpecificName(string FullString, string EqualsBeginWith)
        {
            try
            {
                string[] items = FullString.Split(new char[] { ',' });
                string gotit = string.Empty;
                string required = string.Empty;
                foreach (string part in items)
                {
                    if (part.Trim().ToUpper().StartsWith(EqualsBeginWith))
                    {
                        gotit = part.Trim();
                        break;
                    }
                }

                if (gotit.Length > 0)
                {
                    required = gotit.Substring(EqualsBeginWith.Length);
                }
                return required;
            }
            catch
            {
                return string.Empty;
            }
        }
    }


    /// <summary>
    /// Signs with a certificate from the current user's personal Windows store, computing a
    /// detached CMS signature through .NET and inserting it into space that iText reserves.
    /// </summary>
    internal class MemoryStore : RXSignature
    {
        #region Member functions

        public override void ApplySignature(RXPDF CurPdf, Position CurPos, int PosIndex)
        {
            X509Certificate2 cert = GetCertificate();
            if (cert == null)
                throw new Exception("No certificate for " + SignatureName + " issued by " + IssuerName);

            //Create a chain
            X509CertificateParser certificateParser = new X509CertificateParser();
            // Converts the .NET certificate's DER bytes to a BouncyCastle certificate; the chain
            // holds only the signer.
            chain = new X509Certificate[] { certificateParser.ReadCertificate(cert.RawData) };

            // No private key is given to iText; the signature bytes are produced further down.
            pdfAppearance.SetCrypto(null, chain, null, null);
            pdfAppearance.Acro6Layers = true;

            // Filter Adobe.PPKMS with subfilter adbe.pkcs7.detached: the CMS blob signs the byte
            // ranges without containing them.
            PdfSignature dic = new PdfSignature(PdfName.AdobePpkms, PdfName.AdbePkcs7Detached);
            dic.Date = new PdfDate(pdfAppearance.SignDate);
            dic.Name = PdfPkcs7.GetSubjectFields(chain[0]).GetField("CN");
            if (pdfAppearance.Reason != null)
                dic.Reason = pdfAppearance.Reason;
            if (pdfAppearance.Location != null)
                dic.Location = pdfAppearance.Location;
            pdfAppearance.CryptoDictionary = dic;

            // Reserves csize bytes for the signature; the hex-written Contents string needs two
            // characters per byte plus two angle brackets, so 4000 becomes 8002.
            int csize = 4000;

            NullValueDictionary<PdfName, int> exc = new NullValueDictionary<PdfName, int>();
            exc.Add(PdfName.Contents, csize * 2 + 2);

            //Write the signing details
            AlignSignature(CurPos.Height);
            // Fixes the byte ranges and leaves the Contents placeholder, after which RangeStream
            // yields every byte of the file except that placeholder.
            pdfAppearance.PreClose(exc);
            //Create signature
            
            MemoryStream range = new MemoryStream();
            Stream s = pdfAppearance.RangeStream;
            int read = 0;
            byte[] buff = new byte[8192];
            while ((read = s.Read(buff, 0, 8192)) > 0)
                range.Write(buff, 0, read);
            byte[] pk = SignMsg(range.ToArray(), cert, true);
            // A signature longer than 4000 bytes makes Array.Copy throw; a shorter one is padded
            // with zero bytes.
            byte[] outc = new byte[csize];

            PdfDictionary dic2 = new PdfDictionary();
            Array.Copy(pk, 0, outc, 0, pk.Length);
            dic2.Put(PdfName.Contents, new PdfString(outc).SetHexWriting(true));
            // Fills the placeholder and finishes writing the document.
            pdfAppearance.Close(dic2);
        }

        /// <summary>
        /// Returns the first certificate in CurrentUser\My whose subject contains SignatureName and
        /// whose issuer name contains IssuerName, matched as case-sensitive substrings; returns
        /// null if none matches.
        /// </summary>
        public X509Certificate2 GetCertificate()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            var cers = store.Certificates;
            X509Certificate2 certificateToUse = null;
            foreach (var item in cers)
            {
                if (item.SubjectName.Name.Contains(SignatureName) && item.GetIssuerName().Contains(IssuerName))
                {
                    certificateToUse = item;
                    break;
                }
            }
            store.Close();
            return certificateToUse;
        }

        /// <summary>
        /// EndCertOnly embeds only the signer's certificate, detached keeps msg out of the result,
        /// and silent false lets Windows prompt for access to the key. Returns the DER-encoded
        /// SignedData.
        /// </summary>
        public static byte[] SignMsg(byte[] msg, X509Certificate2 signerCert, bool detached)
        {
            ContentInfo contentInfo = new ContentInfo(msg);
            SignedCms signedCms = new SignedCms(contentInfo, detached);
            CmsSigner cmsSigner = new CmsSigner(signerCert);
            cmsSigner.IncludeOption = X509IncludeOption.EndCertOnly;
            cmsSigner.DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1"); // SHA-256
            signedCms.ComputeSignature(cmsSigner, false);
            return signedCms.Encode();
        }

        /// <summary>
        /// Lists the current user's personal certificates with Issued To (CN), Issued By (the
        /// issuer's O= part) and validity dates as short date strings.
        /// </summary>
        public System.Data.DataTable LoadCertificates()
        {
            var store = new System.Security.Cryptography.X509Certificates.X509Store("My");
            store.Open(OpenFlags.OpenExistingOnly);
            var MyCert = new System.Data.DataTable("Certificates");
            try
            {
                // Add Coloumns 
                MyCert.Columns.Add("Issued To");
                MyCert.Columns.Add("Issued By");
                MyCert.Columns.Add("Valid From");
                MyCert.Columns.Add("Valid To");
                foreach (var item in store.Certificates)
                {
                    // Certificates whose issuer has no O= part are left out.
                    string isby = GetSpecificName(item.IssuerName.Name, "O=");
                    if (isby != string.Empty)
                    {
                        var dr = MyCert.NewRow();
                        string isto = GetSpecificName(item.SubjectName.Name, "CN=");
                        string from = item.NotBefore.ToShortDateString();
                        string to = item.NotAfter.ToShortDateString();
                        dr.ItemArray = new[] { isto, isby, from, to };
                        MyCert.Rows.Add(dr);
                    }
                }

                return MyCert;
            }
            catch
            {
                throw;
            }
            finally
            {
                store.Close();
                MyCert.Dispose();
            }
        }
        #endregion Member functions
    }
}
