/*
 * Fills the payment-authorisation Word template stored in the program's resources with one
 * household's data from API.get_menage and a downloaded QR code image, then converts it to PDF.
 * The template is copied to a temp .docx, loaded, edited and saved back to that same path. The
 * file is then moved into a folder named after global.qr_code_id and handed to convertToPDF.
 * global.menage_id, global.reference and global.qr_code_id must be set before the call.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using Xceed.Words.NET;

namespace evvetra
{
    partial class Program
    {
        static void generate_AUTORISATION_VERSEMENT()
        {
            // Save writes back to this path, and this path is what gets moved at the end, so every
            // edit lives in this one file.
            string myPath = temp.GetTempFileName() + ".docx";
            File.WriteAllBytes(myPath, Properties.Resources.AUTORISATION_VERSEMENT);

            Console.WriteLine("API : get_menage...");
            // menage is dynamic, so a record that lacks douar.nom, chefs_menage,
            // projet.banque.banque or projet.rib fails only at run time, when that member is read.
            dynamic menage = API.get_menage(global.menage_id);
            Console.WriteLine("API : get_menage : done ");

            // The clock is read once, so the issue date and the expiry date (15 calendar days
            // later, AddDays crossing month ends) always come from the same instant.
            var date = DateTime.Now;
            
            using (DocX document = DocX.Load(myPath))
            {
                    document.ReplaceText("[num_auto_versement]", global.reference);
                    document.ReplaceText("[date_auto_versement]", date.ToString("dd/MM/yyyy"));
                    document.ReplaceText("[date_experation_versement]", date.AddDays(15).ToString("dd/MM/yyyy"));

                    document.ReplaceText("[douar]", (string)menage.douar.nom);


                    string cins = "";
                    foreach (var chef_menage  in  menage.chefs_menage)
                    {
                        cins += chef_menage.chef_menage_cin + "\n";
                    }
                    // This trims the trailing "\n": heads "A" and "B" give "A\nB\n", then "A\nB".
                    // With no heads cins stays "", and the guard avoids Substring(0, -1), which
                    // throws.
                    if(cins.Length > 0) cins = cins.Substring(0, cins.Length - 1);

                    document.ReplaceText("[cin]", cins);

                    string nom = "";

                    foreach (var chef_menage in menage.chefs_menage)
                    {
                        // Each head is written as first name, a space and last name, one head per
                        // line, in the same order as the CIN list above.
                        nom += chef_menage.chef_menage_prenom + " " + chef_menage.chef_menage_nom + "\n";
                    }
                    if (nom.Length > 0) nom = nom.Substring(0, nom.Length - 1);
                    document.ReplaceText("[nom]", nom);

                    document.ReplaceText("[banque_projet]", (string)menage.projet.banque.banque);

                    document.ReplaceText("[rib_banque_projet]", (string)menage.projet.rib);

                    // This runs after the text replacements. Each paragraph whose text contains
                    // the image placeholder gets its own download and picture.
                    foreach (var para in document.Paragraphs)
                {
                    if (para.Text.Contains("[qr_code_img]"))
                    {
                        // The temp image is deleted in finally even when the download or the
                        // insertion throws; the exception still propagates.
                        string img_path = temp.GetTempFileName();
                        try
                        {
                            using var wc = new WebClient();
                            // global.qr_code_url is used when it is set, otherwise the fixed base.
                            // The id is appended to the query unescaped.
                            wc.DownloadFile((global.qr_code_url ?? "https://qr-service.example") + "/qr_code/generate_img?id=" + global.qr_code_id, img_path);

                            var img = document.AddImage(img_path);

                            var pic = img.CreatePicture(87, 81);
                            para.AppendPicture(pic);

                            // The placeholder is removed after the picture is appended, so the
                            // image sits at the paragraph's end, not where the placeholder stood.
                            para.ReplaceText("[qr_code_img]", "");
                        } finally
                        {
                            File.Delete(img_path);
                        }
                    }
                }

                    document.Save();
            }




            // Three GetDirectoryName calls climb from the assembly's file to its grandparent
            // folder. For example, R/app/bin/evvetra.dll gives R/app/bin, then R/app, then R, and
            // the output goes under R/files/generated/<qr_code_id>.
            var dirs = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            dirs = Path.GetDirectoryName(dirs);
            dirs = Path.GetDirectoryName(dirs);
            dirs = Path.Combine(dirs, "files", "generated", global.qr_code_id);

            if (!Directory.Exists(dirs))
            {
                Directory.CreateDirectory(dirs);
            }

            string file_path = Path.Combine(dirs, global.reference + ".docx");
            // This File.Move overload throws if the target exists, so an earlier file with the
            // same reference is deleted first and a rerun replaces it.
            if (File.Exists(file_path)) File.Delete(file_path);
            File.Move(myPath, file_path);

            convertToPDF(file_path, true);
        }
    }
}
