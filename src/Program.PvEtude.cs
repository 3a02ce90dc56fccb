/*
 * Builds a study report as a Word document from an embedded template and the record returned by
 * API.get_pv_etude, then files it and hands it to convertToPDF. Header placeholders are replaced
 * first, one row per dossier is appended to the template's third table, and a new section gets a
 * three-column table of members. Any paragraph holding the QR placeholder receives a downloaded
 * image. The template is worked on in a temporary copy, which is moved into a folder named after
 * the record id only after the DocX block has ended.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Xceed.Words.NET;
using Xceed.Document.NET;
using System.Text.RegularExpressions;
using System.Reflection;
using Newtonsoft.Json;

namespace evvetra
{
    partial class Program
    {
        private static void generate_PV_ETUDE()
        {
            // The random temp name gets a ".docx" suffix, and the template resource bytes are
            // written there so the copy can be edited without touching the resource.
            string tmp_file_path = temp.GetTempFileName() + ".docx";
            File.WriteAllBytes(tmp_file_path, evvetra.Properties.Resources.PV_ETUDE);
            dynamic pv_etude;
            Console.WriteLine("API : get_pv_etude...");
            pv_etude = API.get_pv_etude(global.pv_etude_id);
            Console.WriteLine("API : get_pv_etude : done ");
            using (var document = DocX.Load(tmp_file_path))
            {
                document.ReplaceText("[arrondissement]", (string)pv_etude.arrondissement.nom_ar, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                document.ReplaceText("[annexe_gu]", (string)pv_etude.annexe_administrative.nom_ar, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                document.ReplaceText("[num_pv_etude]", (string)pv_etude.reference, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                document.ReplaceText("[date_étude_ar]", (string)pv_etude.created_at_ar, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                document.ReplaceText("[nbr_etude]", (string)pv_etude.dossiers_count, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                // Index 2 is the template's third table; dossier rows are appended below whatever
                // rows it already has.
                Table table = document.Tables[2];
                int counter = 0;
                foreach (var dossier in pv_etude.dossiers)
                {
                    counter++;
                    Row r = table.InsertRow();
                    // The counter is incremented before use, so the first dossier is numbered 1.
                    r.Cells[0].Paragraphs[0].Append(counter.ToString()).FontSize(10D).Font("Calibri");
                    r.Cells[1].Paragraphs[0].Append((string)dossier.chef_menage.chef_menage_prenom + " " + (string)dossier.chef_menage.chef_menage_nom).FontSize(10D).Font("Calibri");
                    r.Cells[2].Paragraphs[0].Append((string)dossier.chef_menage.chef_menage_cin).FontSize(10D).Font("Calibri");
                    // The French situation value is looked up among eight keys. A null situation
                    // is coalesced to an empty string for ContainsKey only, so it takes the
                    // fallback label and never reaches the indexer.
                    r.Cells[3].Paragraphs[0].Append((new Dictionary<string, string> { { "Abandonné", "متخلى عها" }, { "Célibataire", "أعزب(ة)" }, { "Divorcé", "مطلق(ة)" }, { "Marié", "متزوج(ة)" }, { "Mère célibataire", "أم عازبة" }, { "ND", "غير محدد" }, { "Père célibataire", "أب أعزب" }, { "Veuf", "أرمل(ة)" } }).ContainsKey((string)dossier.chef_menage.situation ?? "") ? new Dictionary<string, string> { { "Abandonné", "متخلى عها" }, { "Célibataire", "أعزب(ة)" }, { "Divorcé", "مطلق(ة)" }, { "Marié", "متزوج(ة)" }, { "Mère célibataire", "أم عازبة" }, { "ND", "غير محدد" }, { "Père célibataire", "أب أعزب" }, { "Veuf", "أرمل(ة)" } }[(string)dossier.chef_menage.situation] : "غير معروف").FontSize(10D).Font("Calibri").Alignment = Alignment.right;
                    string conjoints_noms = "";
                    string conjoints_cins = "";
                    // Each spouse adds one bulleted line to both strings, so names and ID numbers
                    // line up by position. A household with no spouses leaves both cells empty.
                    foreach (var conjoint in dossier.chef_menage.conjoints)
                    {
                        conjoints_noms += "• " + (string)conjoint.prenom + " " + (string)conjoint.nom + "\n";
                        conjoints_cins += "• " + (string)conjoint.cin + "\n";
                    }
                    r.Cells[4].Paragraphs[0].Append(conjoints_noms).Font("Calibri").FontSize(10D);
                    r.Cells[5].Paragraphs[0].Append(conjoints_cins).Font("Calibri").FontSize(10D);
                    r.Cells[6].Paragraphs[0].Append((string)dossier.menage.douar.nom).FontSize(10D).Font("Calibri");
                    // Only "Validé", "Rejeté" and "Ajourné" write a label into cell 7; any other
                    // decision, or null, leaves that cell blank.
                    string decision = (string)dossier.decision;
                    if (decision == "Validé")
                    {
                        r.Cells[7].Paragraphs[0].Append("بالموافقة").Font("Calibri").FontSize(10D).Alignment = Alignment.right;
                    }
                    if (decision == "Rejeté")
                    {
                        r.Cells[7].Paragraphs[0].Append("بالرفض").Font("Calibri").FontSize(10D).Alignment = Alignment.right;
                    }
                    if (decision == "Ajourné")
                    {
                        r.Cells[7].Paragraphs[0].Append("بالتأجيل").Font("Calibri").FontSize(10D).Alignment = Alignment.right;
                    }
                }
                document.InsertSectionPageBreak(false);
                // The table starts with one row only because InsertTable needs a row count. That
                // row is removed after the loop.
                Table table2 = document.InsertTable(1, 3);
                int this_counter = 0;
                Row this_r = null;
                int this_cell = 2;
                foreach (var membre in pv_etude.membres)
                {
                    // Every third member opens a new row, and cells are filled from index 2 down
                    // to 0. For example, with four members, the first row gets cells 2, 1, 0 and
                    // the second row gets only cell 2.
                    if (this_counter % 3 == 0)
                    {
                        this_r = table2.InsertRow();
                        this_cell = 2;
                    }
                    this_r.Cells[this_cell].Paragraphs[0].Append(string.Concat(new string[] { (string)membre.user.membre_role, ",", (string)membre.user.nom_ar, " ", (string)membre.user.prenom_ar })).Font("Calibri").Alignment = Alignment.right;
                    this_r.Height = 180;
                    this_cell--;
                    this_counter++;
                }
                // This drops the empty starting row. It runs even when there are no members,
                // leaving the table with no rows.
                table2.RemoveRow(0);
                // If the download or insertion throws, the job stops before the document is saved.
                foreach (Paragraph p in document.Paragraphs)
                {
                    if (p.Text.Contains("[qr_code_img]"))
                    {
                        string tempFilePath = temp.GetTempFileName();
                        try
                        {
                            using WebClient client = new System.Net.WebClient();
                            // When no QR base URL is set, the fixed fallback host is used, with
                            // the QR id passed as the query value.
                            client.DownloadFile((global.qr_code_url ?? "https://qr.example") + "/qr_code/generate_img?id=" + global.qr_code_id, tempFilePath);
                            // Add an image to the document, this will add a new image to the Document.Images list and return a new Xceed.Document.NET.Image object.  
                            Xceed.Document.NET.Image img = document.AddImage(tempFilePath);
                            Xceed.Document.NET.Picture pic = img.CreatePicture(90, 90);
                            // The picture is appended to the same paragraph before the placeholder
                            // text is blanked, so the image takes the placeholder's place.
                            p.AppendPicture(pic);
                            // remove placeholder
                            p.ReplaceText("[qr_code_img]", "", false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                        }
                        finally { File.Delete(tempFilePath); }
                    }
                }
                document.Save("");
            }
            string output_path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Together with the next call, this climbs two levels above the assembly's folder. An
            // assembly in X/a/b leads to X, so output goes to X/files/generated/<id>.
            output_path = Path.GetDirectoryName(output_path);
            output_path = Path.GetDirectoryName(output_path);
            output_path = Path.Combine(output_path, "files", "generated", (string)pv_etude.id);
            if (!Directory.Exists(output_path))
            {
                Directory.CreateDirectory(output_path);
            }
            output_path = Path.Combine(output_path, (string)pv_etude.reference + ".docx");
            // File.Move throws if the target exists, so an older report with the same reference is
            // deleted first.
            if (File.Exists(output_path)) File.Delete(output_path);
            File.Move(tmp_file_path, output_path);
            // The final .docx path, not the temp path, is what convertToPDF receives.
            convertToPDF(output_path, true);
        }
    }
}
