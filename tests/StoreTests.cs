/*
 * Tests of the store mode and the list command against the signer certificate. The fixture imports
 * that certificate into the user's personal store once, before this class's tests run.
 */
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text.pdf;
using Xunit;

namespace Security.Tests
{
    // The user's store under the XDG_CONFIG_HOME that the test command sets: the signer with its key,
    // and the two certificates above it, whose issuers have no O=.
    public class StoreFixture
    {
        public StoreFixture()
        {
            // Imports signer.pfx with password secret into the My store. Standard output is read
            // to the end before waiting, so a full pipe cannot block the tool.
            Process certmgr = Process.Start(new ProcessStartInfo("certmgr", "-add -c -p secret My signer.pfx") { UseShellExecute = false, RedirectStandardOutput = true });
            certmgr.StandardOutput.ReadToEnd();
            certmgr.WaitForExit();
        }
    }

    public class StoreTests : IClassFixture<StoreFixture>
    {
        private readonly string dir = SigningTests.NewFolder();

        [Fact]
        public void StoreSignsWithTheCertificateNamed()
        {
            string output = Path.Combine(dir, "out.pdf");
            // The subject and issuer arguments pick the certificate, and the printed line carries
            // the signer's name.
            Assert.Contains("\tJane Signer\t", SigningTests.Run(0, "store", "Jane Signer", "Test Authority", "-at", "MiddleCenter:150x80", SigningTests.MakePdf(dir, "in.pdf", null), output));
            Assert.Equal(1, SigningTests.AssertSignaturesVerify(output));
            // The single signature field is named Signature1 and is hashed with SHA-256.
            Assert.Equal("SHA256", new PdfReader(output).AcroFields.VerifySignature("Signature1").GetHashAlgorithm());
        }

        [Fact]
        public void NoMatchingCertificateFails()
        {
            string input = SigningTests.MakePdf(dir, "in.pdf", null);
            Assert.Contains(input, SigningTests.Run(1, "store", "Nobody", "Test Authority", "-at", "MiddleCenter:150x80", input, Path.Combine(dir, "out.pdf")));
        }

        [Fact]
        public void ListShowsOnlyCertificatesWhoseIssuerHasAnOrganization()
        {
            X509Certificate2 signer = new X509Certificate2("signer.pfx", "secret");
            string[] lines = SigningTests.Run(0, "list").Trim().Split('\n');

            // Only the header and the signer's row are expected, with dates in the short date
            // format.
            Assert.Equal(new[] { "Issued To\tIssued By\tValid From\tValid To",
                "Jane Signer\tTest Authority\t" + signer.NotBefore.ToShortDateString() + "\t" + signer.NotAfter.ToShortDateString() }, lines);
        }
    }
}
