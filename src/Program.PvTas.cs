/*
 * Fills an embedded Word template with one record fetched through API.get_pv_tas for
 * global.pv_tas_id, then files it and converts it to PDF. The template bytes go to a temporary
 * .docx, which is loaded with DocX. Bracketed placeholders are replaced, one row per dossier is
 * added to the template's third table, and a members table is appended. A QR code image is
 * downloaded into every paragraph holding its placeholder. The edited file is then moved under
 * files/generated/<id>/<reference>.docx and passed to convertToPDF.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xceed.Document.NET;
using Xceed.Words.NET;


namespace evvetra
{
    partial class Program
    {
      
       /// <summary>
       /// Reads global.pv_tas_id, global.qr_code_url and global.qr_code_id, so these must be set
       /// before the call.
       /// </summary>
       private static void generate_PV_TAS()
       {
            // The working copy gets a .docx extension and is edited in place, then moved at the
            // end rather than copied.
            string temppath = temp.GetTempFileName() + ".docx";
            File.WriteAllBytes(temppath, evvetra.Properties.Resources.PV_TAS);

            Console.WriteLine("API : get_pv_tas...");
            // The result is dynamic, so any property read below that is missing or of the wrong
            // shape fails only at run time.
            dynamic json_data = API.get_pv_tas(global.pv_tas_id);
            Console.WriteLine("API : get_pv_tas : done ");

            using (DocX document = DocX.Load(temppath))
            {
                document.ReplaceText("[arrondissement]", (String)json_data.arrondissement.nom_ar, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch);
                document.ReplaceText("[annexe_gu]", (String)json_data.annexe_administrative.nom_ar, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch);
                // The record's reference fills both [num_pv_etude] and [num_pv_tas].
                document.ReplaceText("[num_pv_etude]", (String)json_data.reference, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch);
                document.ReplaceText("[date_tas]", (String)json_data.created_at_ar, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch);
                document.ReplaceText("[nbr_etude]", (String)json_data.dossiers_count, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch);

                document.ReplaceText("[num_pv_tas]", (String)json_data.reference, false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch);

                // Tables[2] is the template's third table, so the template must contain at least
                // three tables. Each row added to it uses cells 0 to 11, so it needs twelve
                // columns.
                Table table = document.Tables[2];
                int index = 0;
                foreach (dynamic dossier in json_data.dossiers)
                {
                    // The counter is incremented before it is written, so row numbering starts at
                    // 1.
                    index++;
                    Row row_A = table.InsertRow();
                    row_A.Cells[0].Paragraphs[0].Append(index.ToString()).FontSize(10).Font("Calibri");

                    // NOM ET PRENOM
                    row_A.Cells[1].Paragraphs[0].Append((String)dossier.chef_menage.chef_menage_prenom + " " + (String)dossier.chef_menage.chef_menage_nom).FontSize(10).Font("Calibri");

                    // CIN
                    row_A.Cells[2].Paragraphs[0].Append((String)dossier.chef_menage.chef_menage_cin).FontSize(10).Font("Calibri");

                    // ETAT CIVIL
                    String etatCivil = (String)dossier.chef_menage.situation ?? ""; // Récupère le texte original
                    // The keys are matched exactly and case-sensitively. A null situation becomes
                    // "", which is not a key, so it falls back to the unknown label.
                    Dictionary<String, String> traductions = new Dictionary<String, String>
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
                    // Vérifier si la valeur est dans le dictionnaire, sinon mettre "غير معروف"
                    String etatCivilAr = traductions.ContainsKey(etatCivil) ? traductions[etatCivil] : "غير معروف";
                    // The Arabic label is right-aligned. The other text cells keep the template's
                    // alignment.
                    row_A.Cells[3].Paragraphs[0].Append(etatCivilAr).FontSize(10).Font("Calibri").Alignment = Alignment.right;

                    // CIN ENSEMBLE
                    String nomsEnsemble = "";
                    // Each spouse adds a bullet line to both strings, keeping names and CINs in
                    // the same order. With no spouses, both cells stay empty.
                    String cinEnsemble = "";
                    foreach (dynamic conjoint in dossier.chef_menage.conjoints)
                    {
                        nomsEnsemble += "• " + (String)conjoint.prenom + " " + (String)conjoint.nom + "\n";
                        cinEnsemble += "• " + (String)conjoint.cin + "\n";
                    }
                    row_A.Cells[4].Paragraphs[0].Append(nomsEnsemble).Font("Calibri").FontSize(10);
                    row_A.Cells[5].Paragraphs[0].Append(cinEnsemble).Font("Calibri").FontSize(10);

                    // MENAGE
                    row_A.Cells[6].Paragraphs[0].Append((String)dossier.menage.douar.nom).FontSize(10).Font("Calibri");

                    // PROJET
                    row_A.Cells[7].Paragraphs[0].Append((String)dossier.selected_appartement.immeuble.projet.nom).Font("Calibri").FontSize(10).Alignment = Alignment.center;

                    // IMMEUBLE
                    row_A.Cells[8].Paragraphs[0].Append((String)dossier.selected_appartement.immeuble.numero).Font("Calibri").FontSize(10).Alignment = Alignment.center;

                    // APPARTEMENT
                    row_A.Cells[9].Paragraphs[0].Append(ConvertirNiveauAr((int)dossier.selected_appartement.niveau)).Font("Calibri").FontSize(10).Alignment = Alignment.center;

                    // NUMERO
                    row_A.Cells[10].Paragraphs[0].Append((String)dossier.selected_appartement.num).Font("Calibri").FontSize(10).Alignment = Alignment.center;

                    // TF
                    row_A.Cells[11].Paragraphs[0].Append((String)dossier.selected_appartement.TF).Font("Calibri").FontSize(10).Alignment = Alignment.center;
                }

                // The 1x3 table starts with a placeholder row that is removed once the members are
                // placed.
                Table membersTable = document.InsertTable(1, 3);
                int memberIndex = 0;
                Row row = null;
                // Members fill each row right to left. Members 0, 1 and 2 land in cells 2, 1 and 0
                // of a new row. Member 3 has memberIndex 3, so it starts another row back at cell
                // 2.
                int cellIndex = 2;
                foreach (dynamic membre in json_data.membres)
                {
                    if(memberIndex %3 == 0)
                    {
                        row = membersTable.InsertRow();
                        cellIndex = 2;
                    }
                    row.Cells[cellIndex].Paragraphs[0].Append((String)membre.user.membre_role + "," + (String)membre.user.nom_ar + " " + (String)membre.user.prenom_ar).Font("Calibri").Alignment = Alignment.right;
                    // The height is set again on every write, so each row that holds a member ends
                    // at 180.
                    row.Height = 180;
                    cellIndex -= 1;
                    memberIndex ++;
                }
                // Removing the placeholder row leaves only member rows. With no members, the table
                // has no rows at all.
                membersTable.RemoveRow(0);


                // Remplacer [qr_code_img] par l'image du QR code
                foreach (Paragraph paragraph in document.Paragraphs)
                {
                    // Every matching paragraph triggers its own download and gets its own picture.
                    if (paragraph.Text.Contains("[qr_code_img]"))
                    {
                        // Créer un fichier temporaire pour l'image du QR code
                        string qrCodePath = temp.GetTempFileName();

                        try
                        {
                            // Télécharger l'image
                            using WebClient client = new WebClient();
                            // When global.qr_code_url is null, a default host is used. The id is
                            // appended as a query parameter.
                            client.DownloadFile((global.qr_code_url ?? "https://qrcode.example") + "/qr_code/generate_img?id="+global.qr_code_id, qrCodePath);

                            // Ajouter l'image
                            Xceed.Document.NET.Image image = document.AddImage(qrCodePath);
                            // The image is sized to 90 by 90.
                            Picture picture = image.CreatePicture(90, 90); // Définir la taille
                            paragraph.AppendPicture(picture);

                            // Supprimer [qr_code_img]
                            paragraph.ReplaceText("[qr_code_img]", "", false, RegexOptions.None, null, null, MatchFormattingOptions.SubsetMatch);

                        }
                        finally
                        {
                            // The temporary image is deleted in finally, so it is removed even
                            // when the download or insertion throws. The exception still
                            // propagates.
                            File.Delete(qrCodePath);
                        }
                    }
                }


                // Sauvegarder le document
                document.Save(""); 
            }

            // generate file
            string filePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // Two more levels are climbed from the assembly's folder. For example, an assembly in
            // /app/bin/Release leads to /app/files/generated/<id>.
            filePath = Path.GetDirectoryName(filePath);
            filePath = Path.GetDirectoryName(filePath);
            filePath =  Path.Combine(filePath, "files", "generated", (String)json_data.id);

            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            filePath =  Path.Combine(filePath, (String)json_data.reference + ".docx");

            // Any previous output with the same reference is deleted first, because File.Move
            // throws when the destination already exists.
            if (File.Exists(filePath)) File.Delete(filePath);
            File.Move(temppath, filePath);

            // The final .docx path is handed to convertToPDF together with the flag true.
            convertToPDF(filePath, true);

        }
}
}
