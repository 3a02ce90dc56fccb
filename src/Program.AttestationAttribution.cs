/*
 * Fills a Word attestation template with one household's data and saves it as a generated document
 * that is then converted to PDF. The embedded template is copied to a temporary .docx, and the
 * household record fetched from the API supplies the placeholder values. Today's date is written
 * in day/month/year form and again with the Moroccan Arabic month name. A QR-code image is
 * downloaded into the odd-page header. The filled file is moved to a folder keyed by
 * global.qr_code_id and named after global.reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using System.IO;
using System.Net;
using System.Globalization;
using Xceed.Words.NET;
using Xceed.Document.NET;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace evvetra
{
    partial class Program
    {
        private static void generate_ATTESTATION_ATTRIBUTION()
        {
            string path = temp.GetTempFileName() + ".docx";
            // The template is copied out of the embedded resource, so each run edits a fresh copy
            // and the resource itself stays unchanged.
            File.WriteAllBytes(path, evvetra.Properties.Resources.attestation_d_attribution);
            Console.WriteLine("API : get_menage...");
            dynamic menage = API.get_menage(global.menage_id);
            Console.WriteLine("API : get_menage : done ");
            DateTime date_jour = DateTime.Now;
            CultureInfo arMA = new CultureInfo("ar-MA");
            string monthName_AR = arMA.DateTimeFormat.GetMonthName(date_jour.Month);
            // The Arabic date takes only the month name from the ar-MA culture; day and year stay
            // plain integers, in the order "day month year".
            string date_jour_ar = string.Format("{0} {1} {2}", date_jour.Day, monthName_AR, date_jour.Year);
            using (DocX docx = DocX.Load(path))
            {
                docx.ReplaceText("[doaur_cm]", (string)menage.douar.nom, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                docx.ReplaceText("[arrondissement]", (string)menage.arrondissement.nom, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                docx.ReplaceText("[num_pv_tas]", (string)menage.pv_tas.reference, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);

                docx.ReplaceText("[date_att_attrib]", date_jour.ToString("dd/MM/yyyy"), false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                docx.ReplaceText("[date_att_attrib_ar]", date_jour_ar, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                docx.ReplaceText("[direction_habitat]", "المديرية الإقليمية للسكنى وسياسة المدينة لعين الشق الحي الحسني", false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                // Household values come from the API record, while [reference] comes from global
                // state, which also names the output file.
                docx.ReplaceText("[reference]", global.reference, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);

                // Each household head's CIN is followed by "\n", and the last newline is trimmed,
                // so CINs A and B give "A\nB". With no heads the string stays empty.
                string cins = "";
                foreach (var chef_menage in menage.chefs_menage)
                {
                    cins += (string)chef_menage.chef_menage_cin + "\n";
                }
                if (cins.Length > 0)
                    cins = cins.Substring(0, cins.Length - 1);
                // The same CIN string fills both [cin] and [cin_cm].
                docx.ReplaceText("[cin]", cins, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);

                string noms = "";
                string familial_situ = "";
                foreach (var chef_menage in menage.chefs_menage)
                {
                    // The loop overwrites this value on every pass, so only the last head's
                    // situation is used. A null situation becomes "", which has no entry in the
                    // table below.
                    familial_situ = (string)chef_menage.situation ?? "";
                    noms += (string)chef_menage.chef_menage_prenom + " " + (string)chef_menage.chef_menage_nom + "\n";
                }
                if (noms.Length > 0)
                    noms = noms.Substring(0, noms.Length - 1);
                docx.ReplaceText("[nom_cm]", noms, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                docx.ReplaceText("[cin_cm]", cins, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                // Création de la table de correspondance
                Dictionary<string, string> correspondances = new Dictionary<string, string>
                {
                    { "Abandonné", "متخلى عها" },
                    { "Célibataire", "أعزب(ة)" },
                    { "Divorcé", "مطلق(ة)" },
                    { "Marié", "متزوج(ة)" },
                    { "Mère célibataire", "أم عازبة" },
                    { "ND", "غير محدد" },
                    { "Père célibataire", "أب أعزب" },
                    { "Veuf", "أرمل(ة)" }
                };

                // Récupération de la valeur en arabe ou "غير معروف" si la clé n'existe pas
                string situation_arabe = correspondances.ContainsKey(familial_situ) ? correspondances[familial_situ] : "غير معروف";
                            
                // Any French situation missing from the table, including an empty one, gets the
                // Arabic fallback text.
                docx.ReplaceText("[sm_cm]", situation_arabe, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                docx.ReplaceText("[appart]", (string)menage.appartement.num, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                // The floor number is cast to int and turned into Arabic text by
                // ConvertirNiveauAr.
                docx.ReplaceText("[niveau_ar]", ConvertirNiveauAr((int)menage.appartement.niveau), false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                docx.ReplaceText("[immeuble]", (string)menage.appartement.immeuble.numero, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                docx.ReplaceText("[tf]", (string)menage.appartement.TF, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                docx.ReplaceText("[projet]", (string)menage.appartement.projet.nom, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                docx.ReplaceText("[province_projet]", (string)menage.appartement.projet.province.nom, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);

                
                // Only paragraphs in the odd-page header are searched for [qr_code_img].
                // Placeholders in the body or in other headers are left as they are.
                foreach (Paragraph paragraph in docx.Headers.Odd.Paragraphs)
                {
                    if (paragraph.Text.Contains("[qr_code_img]"))
                    {
                        // The image goes to its own temporary file, and the finally block deletes
                        // that file whether or not the download or insertion succeeds.
                        string img_path = temp.GetTempFileName();
                        try
                        {
                            using WebClient wc = new WebClient();
                            // If global.qr_code_url is null, a default base URL is used. The image
                            // is fetched with global.qr_code_id as its id.
                            wc.DownloadFile((global.qr_code_url ?? "https://housing-portal.example") + "/qr_code/generate_img?id=" + global.qr_code_id, img_path);
                            Image _img = docx.AddImage(img_path);
                            Picture _picture = _img.CreatePicture(90, 90);
                            paragraph.AppendPicture(_picture);
                            // The 90x90 picture is added to the end of the paragraph first, and
                            // only then is the placeholder text removed.
                            paragraph.ReplaceText("[qr_code_img]", "", false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                        }
                        finally { File.Delete(img_path); }
                    }
                }


                // Saving has to happen inside the using block, before the temporary file is moved,
                // or the replacements would be lost.
                docx.Save();
            }
            // The three GetDirectoryName calls climb from the assembly file to the folder two
            // levels above its own. For X/bin/Debug/app.dll the result is X.
            string output_path = Assembly.GetExecutingAssembly().Location;
            output_path = Path.GetDirectoryName(output_path);
            output_path = Path.GetDirectoryName(output_path);
            output_path = Path.GetDirectoryName(output_path);
            output_path = Path.Combine(output_path, "files", "generated", global.qr_code_id);
            if (!Directory.Exists(output_path))
            {
                Directory.CreateDirectory(output_path);
            }
            output_path = Path.Combine(output_path, global.reference + ".docx");
            // Any existing document with the same reference is deleted first, because File.Move
            // throws when the destination already exists.
            if (File.Exists(output_path))
                File.Delete(output_path);
            File.Move(path, output_path);
            // The PDF conversion runs on the moved file in its final location.
            convertToPDF(output_path, true);
        }
    }
}
