/*
 * End-to-end tests that run Program.Main with a test PFX against small generated PDFs. Each test
 * checks the exit code, the printed text, and the signatures and appearance streams written to the
 * output files. Every test gets its own new temporary folder. Run captures everything Main prints,
 * MakePdf builds the inputs, and AssertSignaturesVerify and AppearanceText read the results back
 * with iTextSharp.
 */
using System;
using System.IO;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Jalsano.DigitalSignature;
using Xunit;

// Sign() works on static lists and one Temp folder: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    public class SigningTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test writes into its own new folder.
        /// </summary>
        private readonly string dir = NewFolder();

        [Fact]
        public void PfxSignsEveryPdfAtEveryPosition()
        {
            string first = Path.Combine(dir, "a-signed.pdf"), second = Path.Combine(dir, "b-signed.pdf");
            // Two -at options give each PDF two signatures, yet ListOfSigned still gets one entry
            // per PDF.
            string output = Run(0, "pfx", "signer.pfx", "secret", "-at", "BottomRight:150x80", "-at", "50,300:200x100",
                MakePdf(dir, "a.pdf", null), first, MakePdf(dir, "b.pdf", null), second);

            Assert.Equal(2, AssertSignaturesVerify(first));
            Assert.Equal(2, AssertSignaturesVerify(second));
            Assert.Equal(2, RXSignature.ListOfSigned.Count);
            Assert.Contains(second + "\tJane Signer\t" + DateTime.Now.ToString("dd/MMM/yyyy") + "\tTest Authority", output);
            // Signing must remove the Temp folder it uses under the application's startup path.
            Assert.False(Directory.Exists(Path.Combine(System.Windows.Forms.Application.StartupPath, "Temp")));
        }

        [Fact]
        public void DefaultThemeWritesItsOwnTextBlockAndBigNameDoesNot()
        {
            string input = MakePdf(dir, "in.pdf", null);
            Run(0, "pfx", "signer.pfx", "secret", "-at", "TopLeft:200x80", "-reason", "Approved", "-location", "Office", input, Path.Combine(dir, "default.pdf"));
            Run(0, "pfx", "signer.pfx", "secret", "-at", "TopLeft:200x80", "-theme", "BigName", input, Path.Combine(dir, "bigname.pdf"));

            string text = AppearanceText(Path.Combine(dir, "default.pdf"));
            // The default theme writes these labelled lines. Only the date prefix is matched, so
            // any time after it is not compared.
            foreach (string line in new[] { "(Jane Signer)", "(Issued by : Test Authority)", "(Reason    : Approved)", "(Location  : Office)", "(Date      : " + DateTime.Now.ToString("yyyy.MM.dd") })
                Assert.Contains(line, text);
            text = AppearanceText(Path.Combine(dir, "bigname.pdf"));
            Assert.DoesNotContain("Issued by", text);
            // BigName puts its text in Tj operators, with the name part 'Jane' on its own, and
            // writes no issuer line.
            Assert.Contains("(Jane)Tj", text);
            Assert.Contains("(Digitally signed by)Tj", text);
        }

        [Fact]
        public void ProtectedPdfIsSignedOnlyWithTheOwnerPassword()
        {
            string input = MakePdf(dir, "locked.pdf", "owner"), output = Path.Combine(dir, "locked-signed.pdf");

            // Without -owner the encrypted input fails with exit 1 and its path in the message.
            // The same output path is then reused for the run that succeeds.
            Assert.Contains(input, Run(1, "pfx", "signer.pfx", "secret", "-at", "BottomLeft:150x80", input, output));
            Run(0, "pfx", "signer.pfx", "secret", "-at", "BottomLeft:150x80", "-owner", "owner", input, output);
            Assert.Equal(1, AssertSignaturesVerify(output));
        }

        [Fact]
        public void InputThatCannotBeOpenedIsNamed()
        {
            string input = Path.Combine(dir, "missing.pdf");
            Assert.Contains(input, Run(1, "pfx", "signer.pfx", "secret", "-at", "BottomLeft:150x80", input, Path.Combine(dir, "out.pdf")));
        }

        [Fact]
        public void WrongPfxPasswordEndsWithTheKeyStoreMessage()
        {
            Assert.Contains("wrong password", Run(1, "pfx", "signer.pfx", "wrong", "-at", "BottomLeft:150x80", MakePdf(dir, "in.pdf", null), Path.Combine(dir, "out.pdf")));
        }

        [Fact]
        public void BadCommandLineExitsTwo()
        {
            string input = MakePdf(dir, "in.pdf", null), output = Path.Combine(dir, "out.pdf");
            // Each call fails to parse: no -at, an unknown alignment name, an odd number of files,
            // and an unknown command.
            Run(2, "pfx", "signer.pfx", "secret", input, output);
            Run(2, "pfx", "signer.pfx", "secret", "-at", "Nowhere:150x80", input, output);
            Run(2, "pfx", "signer.pfx", "secret", "-at", "BottomLeft:150x80", input);
            Run(2, "sign");
        }

        internal static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes a one-paragraph PDF. With an owner password it is encrypted with a null user
        /// password and only printing allowed, so signing it needs -owner.
        /// </summary>
        internal static string MakePdf(string folder, string name, string ownerPassword)
        {
            string path = Path.Combine(folder, name);
            Document document = new Document();
            PdfWriter writer = PdfWriter.GetInstance(document, new FileStream(path, FileMode.Create));
            if (ownerPassword != null)
                writer.SetEncryption(true, null, ownerPassword, PdfWriter.AllowPrinting);
            document.Open();
            document.Add(new Paragraph("Hello"));
            document.Close();
            return path;
        }

        internal static string Run(int exitCode, params string[] args)
        {
            // Standard output and error go to one writer, so the returned text holds both. That
            // text becomes the failure message when the exit code differs, and the redirection
            // stays in place after the call.
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Console.SetError(output);
            Assert.True(Program.Main(args) == exitCode, output.ToString());
            return output.ToString();
        }

        internal static int AssertSignaturesVerify(string pdf)
        {
            // Every signature must verify; the returned count lets callers check how many
            // signatures were applied.
            AcroFields fields = new PdfReader(pdf).AcroFields;
            foreach (string name in fields.GetSignatureNames())
                Assert.True(fields.VerifySignature(name).Verify(), name);
            return fields.GetSignatureNames().Count;
        }

        private static string AppearanceText(string pdf)
        {
            PdfReader reader = new PdfReader(pdf);
            StringBuilder text = new StringBuilder();
            // Object numbers run from 1 to XrefSize - 1. Each stream is decoded and read as ASCII,
            // so content operators such as '(Jane)Tj' can be searched as plain text.
            for (int i = 1; i < reader.XrefSize; i++)
            {
                PrStream stream = reader.GetPdfObject(i) as PrStream;
                if (stream != null)
                    text.Append(Encoding.ASCII.GetString(PdfReader.GetStreamBytes(stream)));
            }
            return text.ToString();
        }
    }
}
