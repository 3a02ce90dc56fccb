/*
 * Builds the stock document for a PV TAS by fetching its stock items from the API and splitting
 * them into groups of at most 18. Each group fills one copy of an embedded Word template, and the
 * filled pages are appended into one document. That document is moved into a per-id output folder
 * and converted to PDF. generate_PV_TAS_STOCK drives the flow and calls generate_PV_TAS_STOCK_page
 * once per group; each page comes back as a temporary file that the caller loads, merges and
 * deletes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using Xceed.Words.NET;
using System.Diagnostics;
using Xceed.Document.NET;

namespace evvetra
{
    partial class Program
    {

        /*
         * 
         * Process the PV_TAS_STOCK pages
         *
         */

        static string generate_PV_TAS_STOCK_page(List<dynamic> stock)
        {
            // Slot numbers start at 1 to match placeholders such as [projet1]; after the loop, i
            // is one past the last filled slot.
            int i = 1;

            // The template is written to a fresh temporary path so each page is edited on its own
            // copy; the caller deletes this file.
            string page = temp.GetTempFileName() + ".docx";
            File.WriteAllBytes(page, Properties.Resources.Stock_TAS);

            using (DocX page_template = DocX.Load(page))
            {

                foreach (dynamic element in stock)
                {

                    // Every element fills five placeholders for its slot; the explicit casts throw
                    // if a dynamic field has an incompatible runtime type.
                    page_template.ReplaceText("[projet" + i + "]", (string)element.projet_nom, false, System.Text.RegularExpressions.RegexOptions.None,
                                        null, null, MatchFormattingOptions.SubsetMatch, true, false, true);

                    page_template.ReplaceText("[appart" + i + "]", (string)element.num, false, System.Text.RegularExpressions.RegexOptions.None,
                                        null, null, MatchFormattingOptions.SubsetMatch, true, false, true);

                    page_template.ReplaceText("[immeuble" + i + "]", (string)element.immeuble.numero, false, System.Text.RegularExpressions.RegexOptions.None,
                                        null, null, MatchFormattingOptions.SubsetMatch, true, false, true);

                    page_template.ReplaceText("[niveau" + i + "]", ConvertirNiveau((int)element.niveau), false, System.Text.RegularExpressions.RegexOptions.None,
                                        null, null, MatchFormattingOptions.SubsetMatch, true, false, true);

                    page_template.ReplaceText("[tf" + i + "]", (string)element.TF, false, System.Text.RegularExpressions.RegexOptions.None,
                                        null, null, MatchFormattingOptions.SubsetMatch, true, false, true);


                    i++;

                }

                // Blanks the unused slots so no bracketed tokens remain; with 5 items, slots 1 to
                // 5 are filled and 6 to 18 are cleared.
                for (int j = i; j <= 18; j++)
                {
                    page_template.ReplaceText("[projet" + j + "]", "", false, System.Text.RegularExpressions.RegexOptions.None,
                                        null, null, MatchFormattingOptions.SubsetMatch, true, false, true);

                    page_template.ReplaceText("[appart" + j + "]", "", false, System.Text.RegularExpressions.RegexOptions.None,
                                        null, null, MatchFormattingOptions.SubsetMatch, true, false, true);

                    page_template.ReplaceText("[immeuble" + j + "]", "", false, System.Text.RegularExpressions.RegexOptions.None,
                                        null, null, MatchFormattingOptions.SubsetMatch, true, false, true);

                    page_template.ReplaceText("[niveau" + j + "]", "", false, System.Text.RegularExpressions.RegexOptions.None,
                                        null, null, MatchFormattingOptions.SubsetMatch, true, false, true);

                    page_template.ReplaceText("[tf" + j + "]", "", false, System.Text.RegularExpressions.RegexOptions.None,
                                        null, null, MatchFormattingOptions.SubsetMatch, true, false, true);
                }

                // The changes are saved to the loaded file, whose path is what the caller reloads
                // after return.
                page_template.Save("");
            }

                return page;
        }

        static void generate_PV_TAS_STOCK()
        {

            // Get all the stock of the page
            string fichier_temp = temp.GetTempFileName() + ".docx";

            Console.WriteLine("API : get_pv_tas...");
            dynamic response = API.get_pv_tas(global.pv_tas_id);
            Console.WriteLine("API : get_pv_tas : done ");

            using (DocX doc = DocX.Create(fichier_temp))
            {
                // On defini les 18 caracs
                List<List<dynamic>> table_page = new List<List<dynamic>>();
                // The current group starts empty and collects items until it holds 18.
                List<dynamic> page = new List<dynamic>();

                foreach (dynamic el in response.stock)
                {
                    // The check runs before adding, so a full group is stored only when another
                    // item arrives; 40 items give groups of 18, 18 and 4, and exactly 36 give two
                    // groups with no empty third.
                    if (page.Count == 18) {
                        table_page.Add(page);
                        page = new List<dynamic>();
                    }

                    page.Add(el);
                }

                // Stores the last, partial group; an empty stock list produces no pages.
                if(page.Count > 0)
                {
                    table_page.Add(page);
                }

                /*
                 * On genere tous les pages 
                 */

                foreach (List<dynamic> t in table_page)
                {
                    string page_file = generate_PV_TAS_STOCK_page(t);
                    using (DocX page_docx = DocX.Load(page_file))
                    {
                        // Pages are appended in group order.
                        doc.InsertDocument(page_docx, true, false, MergingMode.Both);
                    }
                    // The temporary page is removed once its content has been merged.
                    File.Delete(page_file);
                }

                // Margins are set on the combined document after all pages are merged.
                doc.MarginBottom = 14;
                doc.MarginTop = 14;
                doc.MarginRight = 14;
                doc.MarginLeft = 14;
                doc.Save("");
            }

            // On recupere le repertoire de l'application
            string fichier = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Two more parent steps place the output folder three levels above the assembly file.
            fichier = Path.GetDirectoryName(fichier);
            fichier = Path.GetDirectoryName(fichier);


            fichier = Path.Combine(fichier, "files", "generated", global.pv_tas_id);

            if (!Directory.Exists(fichier))
            {
                Directory.CreateDirectory(fichier);
            }



            //Conversion en PDF
            fichier = Path.Combine(fichier, (string)response.reference + " - Stock.docx");
            // An existing file is removed first because File.Move throws when the destination
            // already exists.
            if (File.Exists(fichier)) File.Delete(fichier);
            
            File.Move(fichier_temp, fichier);

            // The Word file is converted to PDF at its final location.
            convertToPDF(fichier, false);
        }
    }
}
