/*
 * Signs with a private key and certificate chain read from a PKCS#12 file. The constructor loads
 * the file at once, so a wrong path or password fails when the object is built rather than during
 * Sign. ApplySignature only hands the key and chain to the current signature appearance, and iText
 * computes the signature when Sign closes the stamper.
 */
using System.Collections.Generic;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Pkcs;
using System.IO;
using Org.BouncyCastle.Crypto;
using iTextSharp.text.pdf;

namespace Jalsano.DigitalSignature
{
    class RXPFX : RXSignature
    {
        public string Path = string.Empty;
        public string Password = string.Empty;
        public AsymmetricKeyParameter akp = null;

        /// <summary>
        /// Method to create the certificate based on certificate path and password
        /// </summary>
        public RXPFX(string cpath, string cpassword)
        {
            Path = cpath;
            Password = cpassword;

            processCert();

        }

        /// <summary>
        /// Method to load the X509 certificates
        /// </summary>
        private void processCert()
        {
            //Create the Certificate
            string alias = string.Empty;
            Pkcs12Store pk12 = new Pkcs12StoreBuilder().Build();
            // The same Password, passed as characters, opens the whole store.
            pk12.Load(new FileStream(Path, FileMode.Open, FileAccess.Read), Password.ToCharArray());

            System.Collections.IEnumerator list = pk12.Aliases.GetEnumerator();
            // Stops at the first alias that holds a private key; if none does, alias is left at
            // the last alias enumerated.
            while (list.MoveNext())
            {
                alias = (string)list.Current;
                if (pk12.IsKeyEntry(alias))
                    break;
            }

            akp = pk12.GetKey(alias).Key;
            X509CertificateEntry[] chainE = pk12.GetCertificateChain(alias);
            // Keeps the chain in the order the store returns it; AlignSignature reads entry 0 as
            // the signer for the name, email and issuer it prints.
            chain = new X509Certificate[chainE.Length];

            for (int i = 0; i < chainE.Length; i++)
            {
                chain[i] = chainE[i].Certificate;
            }
        }

        /// <summary>
        /// Method to apply the Pfx signature
        /// </summary>
        public override void ApplySignature(RXPDF CurPdf, Position  CurPos, int PosIndex)
        {
                // WincerSigned selects iText's own signing with the supplied key; pdfAppearance
                // must already have been created by Sign for the current position.
                pdfAppearance.SetCrypto(akp, chain, null, PdfSignatureAppearance.WincerSigned);

        }
    }
}
