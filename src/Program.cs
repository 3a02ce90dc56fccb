using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace evvetra
{
    internal partial class Program
    {
        /// <summary>
        /// Each argument name=value sets the global field of that name; global.document picks the
        /// job. The four PV documents are reported to the service once written.
        /// </summary>
        public static int Main(string[] args)
        {
            temp.init();

            foreach (string arg in args)
            {
                string[] pair = arg.Split(new[] { '=' }, 2);
                FieldInfo field = typeof(global).GetField(pair[0]);
                if (pair.Length != 2 || field == null) return usage();
                field.SetValue(null, pair[1]);
            }

            switch (global.document)
            {
                case "AUTORISATION_VERSEMENT": generate_AUTORISATION_VERSEMENT(); break;
                case "PROJET_PV_AFFECTATION": generate_PROJET_PV_AFFECTATION(); break;
                case "ATTESTATION_ATTRIBUTION": generate_ATTESTATION_ATTRIBUTION(); break;
                case "PV_ETUDE": generate_PV_ETUDE(); API.PV_ETUDE_generated(global.pv_etude_id); break;
                case "PV_TAS": generate_PV_TAS(); API.PV_TAS_generated(global.pv_tas_id); break;
                case "PV_TAS_STOCK": generate_PV_TAS_STOCK(); API.PV_TAS_STOCK_generated(global.pv_tas_id); break;
                case "PV_TAS_BONS": generate_PV_TAS_BONS(); API.PV_TAS_BONS_generated(global.pv_tas_id); break;
                default: return usage();
            }
            return 0;
        }

        static int usage()
        {
            Console.WriteLine("usage: evvetra document=AUTORISATION_VERSEMENT|PROJET_PV_AFFECTATION|ATTESTATION_ATTRIBUTION|PV_ETUDE|PV_TAS|PV_TAS_STOCK|PV_TAS_BONS [qr_code_id=...] [pv_etude_id=...] [menage_id=...] [reference=...] [pv_tas_id=...]");
            return 1;
        }

        /// <summary>
        /// LibreOffice writes the PDF beside the .docx under the same name; the .docx is deleted
        /// once the PDF is there when delete_docx is true.
        /// </summary>
        static void convertToPDF(string docx_path, bool delete_docx)
        {
            var start = new ProcessStartInfo("soffice", new[] { "--headless", "--convert-to", "pdf", "--outdir", Path.GetDirectoryName(docx_path), docx_path });
            using (Process soffice = Process.Start(start))
            {
                soffice.WaitForExit();
            }

            if (delete_docx && File.Exists(Path.ChangeExtension(docx_path, ".pdf"))) File.Delete(docx_path);
        }
    }
}
