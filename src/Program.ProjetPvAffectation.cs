/*
 * Fills an embedded Word template with a QR code image in the odd-page footer, then stores the
 * result under a folder named for global.qr_code_id and passes it to convertToPDF. Each footer
 * paragraph holding the [qr_code_img] marker gets a downloaded image appended, and its temporary
 * image file is deleted even if the download fails.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.IO;
using Xceed.Document.NET;
using Xceed.Words.NET;

using System.Net;
using System.Reflection;

namespace evvetra
{
    partial class Program
    {
        static void generate_PROJET_PV_AFFECTATION() {

            // The template is written to a temporary .docx file so DocX can load it from disk, and
            // this same file is later moved into the output folder.
            string path = temp.GetTempFileName() + ".docx";
            File.WriteAllBytes(path, Properties.Resources.Projet_de_PV_d_affectation);

            using (Xceed.Words.NET.DocX doc = Xceed.Words.NET.DocX.Load(path))
            {
                foreach (var p in doc.Footers.Odd.Paragraphs)
                {
                    var text = p.Text;
                    if (text.Contains("[qr_code_img]"))
                    {
                        var img_file = temp.GetTempFileName();

                        try
                        {
                            using var wc = new WebClient();
                            // When global.qr_code_url is null, the fallback base URL is used.
                            wc.DownloadFile((global.qr_code_url ?? "https://qrcodes.example") + "/qr_code/generate_img?id=" + global.qr_code_id, img_file);

                            var img = doc.AddImage(img_file);
                            var picture = img.CreatePicture(90, 90);

                            p.AppendPicture(picture);

                            // The marker is cleared only after the picture is added; a failed
                            // download stops the job before the document is saved.
                            p.ReplaceText("[qr_code_img]", "");

                        }
                        finally { File.Delete(img_file); }

                    }
                }


                doc.Save("");
            }


            // Three GetDirectoryName calls climb from the assembly file, so root/bin/Debug/app.dll
            // becomes root.
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            dir = Path.GetDirectoryName(dir);
            dir = Path.GetDirectoryName(dir);

            dir = Path.Combine(dir, "files", "generated", global.qr_code_id);

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            dir = Path.Combine(dir, "PROJET_PV_AFFECTATION.docx");

            // File.Move throws if the target exists, so any earlier output for this id is removed
            // first.
            if (File.Exists(dir))
                File.Delete(dir);

            File.Move(path, dir);

            convertToPDF(dir, true);

        }
    }
}
