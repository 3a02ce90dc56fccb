/*
 * Builds a filled Word document from the BONS template resource and returns the path of the
 * result. The template is written to a temporary .docx file and loaded with DocX. Header
 * placeholders are then replaced with fields of pv_tas. Each dossier fills one numbered slot of
 * placeholders, and any slots up to 2 left without a dossier are blanked. The document is saved,
 * and the caller receives the temporary file's path and is left to use or remove that file.
 */
using System.IO;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using Xceed.Document.NET;
using Xceed.Words.NET;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
namespace evvetra
{
    partial class Program
    {
        private static string generate_PV_TAS_BON_page(dynamic pv_tas, List<dynamic> dossiers)
        {
            // Appending ".docx" to the name from temp.GetTempFileName() gives the file the
            // extension the Word format uses.
            var temp_file = temp.GetTempFileName()+".docx";
            // The template must exist on disk first, because DocX.Load is given a path here, not a
            // stream.
            File.WriteAllBytes(temp_file, evvetra.Properties.Resources.BONS);       
            using (DocX document = DocX.Load(temp_file))
            {
                {
                    // i is the 1-based slot number for each dossier; after the loop it is one past
                    // the last filled slot, and the blanking loop starts from it.
                    int i = 1;
                    document.ReplaceText("[arrondissement]", (string)pv_tas.arrondissement.nom_ar, false, RegexOptions.None, null, null, MatchFormattingOptions.ExactMatch, true, false, true);
                    document.ReplaceText("[annexe]", (string)pv_tas.annexe_administrative.nom_ar, false, RegexOptions.None, null, null, MatchFormattingOptions.ExactMatch, true, false, true);
                    // This placeholder gets fixed text rather than a value read from pv_tas.
                    document.ReplaceText("[direction_habitat]", "المديرية الإقليمية للسكنى وسياسة المدينة لعين الشق الحي الحسني", false, RegexOptions.None, null, null, MatchFormattingOptions.ExactMatch, true, false, true);
                    document.ReplaceText("[num_pv_tas]", (string)pv_tas.reference, false, RegexOptions.None, null, null, MatchFormattingOptions.ExactMatch, true, false, true);
                    document.ReplaceText("[date_tas_ar]", (string)pv_tas.created_at_ar, false, RegexOptions.None, null, null, MatchFormattingOptions.ExactMatch, true, false, true);
                    // Dossiers fill slots in list order, so the first dossier goes into the
                    // placeholders ending in 1.
                    foreach (dynamic dossier in dossiers)
                    {
                        document.ReplaceText("[nom" + i + "]", (string)dossier.chef_menage.chef_menage_nom +" "+ (string)dossier.chef_menage.chef_menage_prenom , false, RegexOptions.None, null, null, MatchFormattingOptions.ExactMatch, true, false, true);
                        document.ReplaceText("[cin" + i + "]", (string)dossier.chef_menage.chef_menage_cin, false, RegexOptions.None, null, null, MatchFormattingOptions.ExactMatch, true, false, true);
                        document.ReplaceText("[projet" + i + "]", (string)dossier.selected_appartement.immeuble.projet.nom, false, RegexOptions.None, null, null, MatchFormattingOptions.ExactMatch, true, false, true);
                        document.ReplaceText("[imm" + i + "]", (string)(dossier.selected_appartement.immeuble.numero), false, RegexOptions.None, null, null, MatchFormattingOptions.ExactMatch, true, false, true);
                        document.ReplaceText("[appt" + i + "]", (string)(dossier.selected_appartement.num), false, RegexOptions.None, null, null, MatchFormattingOptions.ExactMatch, true, false, true);
                        document.ReplaceText("[tf" + i + "]", (string)(dossier.selected_appartement.TF), false, RegexOptions.None, null, null, MatchFormattingOptions.ExactMatch, true, false, true);
                        i++;
                    }

                    // Clears slots that had no dossier: with one dossier i is 2 and slot 2 is
                    // blanked; with two, i is 3 and nothing runs. Slots above 2 are never blanked.
                    for (int j = i; j <= 2; j++)
                    {
                        document.ReplaceText("[nom" + j + "]",  "", false, RegexOptions.None, null, null, MatchFormattingOptions.ExactMatch, true, false, true);
                        document.ReplaceText("[cin" + j + "]",  "", false, RegexOptions.None, null, null, MatchFormattingOptions.ExactMatch, true, false, true);
                        document.ReplaceText("[projet" + j + "]",  "", false, RegexOptions.None, null, null, MatchFormattingOptions.ExactMatch, true, false, true);
                        document.ReplaceText("[imm" + j + "]" , "", false, RegexOptions.None, null, null, MatchFormattingOptions.ExactMatch, true, false, true);
                        document.ReplaceText("[appt" + j + "]" , "", false, RegexOptions.None, null, null, MatchFormattingOptions.ExactMatch, true, false, true);
                        document.ReplaceText("[tf" + j + "]" ,  "", false, RegexOptions.None, null, null, MatchFormattingOptions.ExactMatch, true, false, true);
                    }

                    // Both QR placeholders are replaced with empty text, so no image is inserted.
                    document.ReplaceText("[qr_code_img1]", "", false, RegexOptions.None, null, null, MatchFormattingOptions.ExactMatch, true, false, true);
                    document.ReplaceText("[qr_code_img2]", "", false, RegexOptions.None, null, null, MatchFormattingOptions.ExactMatch, true, false, true);

                    // Saving must happen before the path is returned, so that the file holds the
                    // replaced text.
                    document.Save("");
                }
                return temp_file;
            }
        }
    }
}
