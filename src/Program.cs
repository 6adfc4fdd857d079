/*
 * Command-line entry point for signing PDF files. It either prints the store's certificates, or
 * builds one signer from a PFX file or from a store subject and issuer name. It sets the shared
 * options on that signer, queues each input/output pair in the static RXSignature.ListOfPDF, calls
 * Sign, and then prints the static RXSignature.ListOfSigned. Exit 0 is success, 2 is a command
 * line that does not parse, and 1 is any exception, whose message goes to standard error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;

namespace Jalsano.DigitalSignature
{
    public static class Program
    {
        private const string Usage = @"usage:
  Security.exe list
  Security.exe pfx <certificate.pfx> <password> [options] <input.pdf> <output.pdf> [<input.pdf> <output.pdf> ...]
  Security.exe store <subject name> <issuer name> [options] <input.pdf> <output.pdf> [...]
options: -at <place>:<width>x<height>   one signature position; repeat for more; at least one.
                                        <place> is a ContentAlignment name (BottomRight, TopLeft, ...)
                                        or <left>,<bottom>
         -reason <text>  -location <text>
         -theme <a RXSignature.ThemeTypes name>
         -owner <owner password of protected inputs>";

        public static int Main(string[] args)
        {
            try
            {
                // Only a lone list argument lists. The output is a header of column names, then
                // one tab-joined line per row.
                if (args.Length == 1 && args[0] == "list")
                {
                    DataTable certificates = new MemoryStore().LoadCertificates();
                    List<string> columns = new List<string>();
                    foreach (DataColumn column in certificates.Columns)
                        columns.Add(column.ColumnName);
                    Console.WriteLine(string.Join("\t", columns));
                    foreach (DataRow row in certificates.Rows)
                        Console.WriteLine(string.Join("\t", row.ItemArray));
                    return 0;
                }
                // args[1] and args[2] are the PFX path and password, or the subject and issuer
                // names; options and files start at index 3.
                if (args.Length < 3 || (args[0] != "pfx" && args[0] != "store"))
                    return BadArguments();

                List<Position> positions = new List<Position>();
                List<string> files = new List<string>();
                string reason = string.Empty, location = string.Empty, owner = string.Empty;
                RXSignature.ThemeTypes theme = RXSignature.ThemeTypes.Jalsano;
                for (int i = 3; i < args.Length; i++)
                {
                    // Options and files may be interleaved. File names are taken in order as
                    // input, output pairs, and a name that starts with '-' is read as an option.
                    if (!args[i].StartsWith("-"))
                    {
                        files.Add(args[i]);
                        continue;
                    }
                    if (i + 1 == args.Length)
                        return BadArguments();
                    string value = args[i + 1];
                    // The post-increment moves past the option's value, so the loop resumes at the
                    // next option or file.
                    switch (args[i++])
                    {
                        case "-at":
                            Position position = ParsePosition(value);
                            if (position == null)
                                return BadArguments();
                            positions.Add(position);
                            break;
                        case "-reason": reason = value; break;
                        case "-location": location = value; break;
                        case "-owner": owner = value; break;
                        case "-theme":
                            if (!Enum.TryParse(value, out theme))
                                return BadArguments();
                            break;
                        default:
                            return BadArguments();
                    }
                }
                // Three file names, for example, leave one input without an output and exit 2.
                if (positions.Count == 0 || files.Count == 0 || files.Count % 2 != 0)
                    return BadArguments();

                RXSignature signer;
                if (args[0] == "pfx")
                    signer = new RXPFX(args[1], args[2]);
                else
                    signer = new MemoryStore { SignatureName = args[1], IssuerName = args[2] };
                signer.SignDate = DateTime.Now;
                signer.Reason = reason;
                signer.Location = location;
                signer.ThemeType = theme;
                signer.OwnerPassword = owner;

                // Replacing the static list drops entries left by an earlier call. Every PDF
                // shares the same positions list object.
                RXSignature.ListOfPDF = new List<RXPDF>();
                for (int i = 0; i < files.Count; i += 2)
                    RXSignature.ListOfPDF.Add(new RXPDF { InputFilePath = files[i], OutputFilePath = files[i + 1], ListOfPosition = positions });
                signer.Sign();

                foreach (SignedLog log in RXSignature.ListOfSigned)
                    Console.WriteLine(string.Join("\t", log.PDFPath, log.Signatory, log.SignedDate, log.IssuedBy));
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// Returns null for any malformed part. '50,300:200x100' gives width 200, height 100,
        /// FromLeft 50 and FromBottom 300; 'BottomRight:150x80' sets Align instead.
        /// </summary>
        private static Position ParsePosition(string value)
        {
            string[] parts = value.Split(':');
            // Split returns at least one element, so indexing the last part is safe before the
            // counts are checked.
            string[] size = parts[parts.Length - 1].Split('x');
            int width, height, left, bottom;
            if (parts.Length != 2 || size.Length != 2 || !int.TryParse(size[0], out width) || !int.TryParse(size[1], out height))
                return null;

            Position position = new Position { Width = width, Height = height };
            string[] place = parts[0].Split(',');
            ContentAlignment align;
            // The numeric left,bottom form is tried first, and the text is parsed as a
            // ContentAlignment name only if that fails.
            if (place.Length == 2 && int.TryParse(place[0], out left) && int.TryParse(place[1], out bottom))
            {
                position.FromLeft = left;
                position.FromBottom = bottom;
            }
            else if (Enum.TryParse(parts[0], out align))
                position.Align = align;
            else
                return null;
            return position;
        }

        /// <summary>
        /// Usage goes to standard error. Exit code 2 tells a usage error apart from a signing
        /// failure, which exits 1.
        /// </summary>
        private static int BadArguments()
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }
    }
}
