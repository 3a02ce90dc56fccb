/*
 * Builds the PV TAS voucher document. It fetches the record from the API and splits its dossiers
 * into groups of two. Each group becomes its own docx page, and every later page is appended onto
 * the first. The merged file is then moved into a per-id folder under files/generated and
 * converted to PDF. Two helpers turn a floor number into French or Arabic wording.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xceed.Words.NET;
using Xceed.Document.NET;
using System.Reflection;

namespace evvetra
{
    partial class Program
    {
        private static void generate_PV_TAS_BONS()
        {
            //get and format data
            Console.WriteLine("API : get_pv_tas...");
            dynamic api_result = API.get_pv_tas(global.pv_tas_id);
            Console.WriteLine("API : get_pv_tas : done ");

            string temp_bon = null;

            // Each inner list holds at most two dossiers, so five dossiers give groups of 2, 2 and
            // 1.
            var dossier_occ = new List<List<dynamic>>();
            var temp_occ = new List<dynamic>();

            foreach (dynamic dossier in api_result.dossiers)
            {
                // A full pair is flushed only when a third dossier arrives, so the last group is
                // still open when the loop ends and is added just after it.
                if (temp_occ.Count == 2)
                {
                    dossier_occ.Add(temp_occ);
                    temp_occ = new List<dynamic>();
                }

                temp_occ.Add(dossier);
            }
            if (temp_occ.Count > 0)
            {
                dossier_occ.Add(temp_occ);
            }

            // With no dossiers, dossier_occ is empty and this index throws; otherwise the first
            // group's page becomes the base document that later pages are merged into.
            temp_bon = generate_PV_TAS_BON_page(api_result, dossier_occ[0]);

            //merge the rest
            using (DocX doc = DocX.Load(temp_bon))
            {
                // Starts at 1 because group 0 is already the base; each later page file is loaded,
                // appended, then deleted once its content is in the base.
                for (int i = 1; i < dossier_occ.Count; i++)
                {
                    string page_file = generate_PV_TAS_BON_page(api_result, dossier_occ[i]);
                    using (DocX page_docx = DocX.Load(page_file))
                    {
                        doc.InsertDocument(page_docx, true, false);
                    }
                    File.Delete(page_file);
                }

                doc.Save();
            }

            //get the path
            string dossiers_dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The two extra GetDirectoryName calls climb two levels above the executable's folder
            // before files/generated/<id> is appended.
            dossiers_dir = Path.GetDirectoryName(dossiers_dir);
            dossiers_dir = Path.GetDirectoryName(dossiers_dir);
            dossiers_dir = Path.Combine(dossiers_dir, "files", "generated", global.pv_tas_id);

            //verify the path
            if (!Directory.Exists(dossiers_dir))
            {
                Directory.CreateDirectory(dossiers_dir);
            }

            //create the final file
            string final_path = Path.Combine(dossiers_dir, ((string) api_result.reference) + "-Bons.docx");
            // An existing output with the same reference is removed first, because File.Move fails
            // when the target exists.
            if(File.Exists(final_path)) File.Delete(final_path);

            File.Move(temp_bon, final_path);

            convertToPDF(final_path, false);
        }

        public static string ConvertirNiveau(int niveau)
        {
            if (niveau == 0)
                return "Rez-de-chaussée";

            string[] ordinaux = {
                "premier étage", "deuxième étage", "troisième étage", "quatrième étage",
                "cinquième étage", "sixième étage", "septième étage", "huitième étage",
                "neuvième étage", "dixième étage"
            };

            // Levels 1 to 10 index ordinaux[niveau - 1], so 3 gives "troisième étage"; negative
            // values or values above 10 fall back to "Étage n".
            if (niveau > 0 && niveau <= ordinaux.Length)
                return ordinaux[niveau - 1];
            else
                return $"Étage {niveau}";
        }

        public static string ConvertirNiveauAr(int niveau)
        {
            if (niveau == 0)
                return "الطابق الأرضي";

            string[] ordinaux = {
                "الطابق الأول", "الطابق الثاني", "الطابق الثالث", "الطابق الرابع",
                "الطابق الخامس", "الطابق السادس", "الطابق السابع", "الطابق الثامن",
                "الطابق التاسع", "الطابق العاشر"
            };

            // Same mapping as ConvertirNiveau, with Arabic wording for ground, 1 to 10, and the
            // numbered fallback.
            if (niveau > 0 && niveau <= ordinaux.Length)
                return ordinaux[niveau - 1];
            else
                return $"الطابق رقم {niveau}";
        }

    }
}
