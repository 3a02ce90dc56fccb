using System;
using System.IO;
using Xunit;

namespace evvetra.Tests
{
    /// <summary>
    /// One test a document, run through Main against the stand-in server.
    /// </summary>
    [Collection("service")]
    public class JobTests
    {
        private readonly Service service;

        public JobTests(Service service)
        {
            this.service = service;
        }

        /// <summary>
        /// Runs the job and returns the text of its PDF, in which no placeholder is left.
        /// </summary>
        internal static string Job(string pdf, params string[] args)
        {
            // A PDF left by an earlier run is deleted first, so every later check reads this run's
            // output.
            if (File.Exists(pdf)) File.Delete(pdf);
            Assert.Equal(0, Program.Main(args));
            string text = Output.Text(pdf);
            // \w matches letters, digits and underscores, so any leftover bracketed placeholder,
            // such as "[nom]" or "[qr_code_img]", fails the test.
            Assert.DoesNotMatch(@"\[\w+\]", text);
            return text;
        }

        private static void AssertContainsAll(string text, params string[] values)
        {
            foreach (string value in values)
            {
                Assert.Contains(value, text);
            }
        }

        [Fact]
        public void AutorisationVersement_fills_the_household_and_expires_15_days_after_issue()
        {
            string pdf = Output.Generated("42", "AV-001.pdf");
            string text = Job(pdf, "document=AUTORISATION_VERSEMENT", "menage_id=1", "reference=AV-001", "qr_code_id=42");
            // Two heads appear one per line in the same order for both lists, as the job joins
            // them with "\n". The expiry is the job's 15-day rule.
            AssertContainsAll(text, "AV-001", "Douar Lahjar", "BK123456\nBE789012", "Mohamed Bennani\nFatima Alaoui", "Banque Populaire", "190780211110045632000123",
                "Date : " + DateTime.Now.ToString("dd/MM/yyyy"), DateTime.Now.AddDays(15).ToString("dd/MM/yyyy"));
            // The one image expected is the QR code that replaced its placeholder.
            Assert.Equal(1, Output.Images(pdf));
            // This job leaves no .docx beside its PDF, whereas the stock and bons jobs keep
            // theirs.
            Assert.False(File.Exists(Path.ChangeExtension(pdf, ".docx")));
        }

        [Fact]
        public void ProjetPvAffectation_puts_the_qr_code_in_the_footer()
        {
            string pdf = Output.Generated("42", "PROJET_PV_AFFECTATION.pdf");
            Job(pdf, "document=PROJET_PV_AFFECTATION", "qr_code_id=42");
            // Here the QR code lives in the footer, not the body, and still counts as the PDF's
            // one image.
            Assert.Equal(1, Output.Images(pdf));
        }

        [Fact]
        public void AttestationAttribution_fills_the_household_and_its_flat()
        {
            string pdf = Output.Generated("43", "AT-001.pdf");
            string text = Job(pdf, "document=ATTESTATION_ATTRIBUTION", "menage_id=1", "reference=AT-001", "qr_code_id=43");
            // The last head, whose situation is read, has none, so it reads "unknown".
            AssertContainsAll(text, "AT-001", "Hay Hassani", "Douar Lahjar", "PVTAS-2024-031", "BK123456\nBE789012", "Residence Al Amal", "Casablanca", "B7", "TF-4521/21", "الطابق الثالث", "غير معروف");
            Assert.Equal(1, Output.Images(pdf));
        }

        [Fact]
        public void PvEtude_lists_the_dossiers_then_the_members_on_a_new_page_and_notifies()
        {
            string pdf = Output.Generated("7", "PVE-2024-007.pdf");
            string text = Job(pdf, "document=PV_ETUDE", "pv_etude_id=7", "qr_code_id=44");
            // The dossier data is looked for on page 1 alone, and a member's name on page 2 alone,
            // which proves the page break between them.
            AssertContainsAll(Output.Text(pdf, 1), "PVE-2024-007", "Youssef El Idrissi", "BH334455", "Khadija Tazi", "BH667788", "Douar Sekouila", "Abdelkader Berrada");
            // A head with no situation reads "unknown"; a decision outside the three writes nothing.
            AssertContainsAll(text, "غير معروف", "بالموافقة", "بالرفض");
            Assert.DoesNotContain("بالتأجيل", text);
            Assert.Contains("العلمي", Output.Text(pdf, 2));
            Assert.Equal(1, Output.Images(pdf));
            Assert.True(service.Notified("PV_ETUDE_generated 7"));
        }

        [Fact]
        public void PvTas_lists_the_dossiers_with_their_flats_and_notifies()
        {
            string pdf = Output.Generated("3", "PVTAS-2024-003.pdf");
            string text = Job(pdf, "document=PV_TAS", "pv_tas_id=3", "qr_code_id=45");
            // The narrow columns wrap, so single words are looked for.
            AssertContainsAll(text, "PVTAS-2024-003", "Amrani", "BE112233", "Kettani", "Essalam", "6102/33", "الثاني", "Lahlou", "الصقلي", "معروف");
            Assert.Equal(1, Output.Images(pdf));
            Assert.True(service.Notified("PV_TAS_generated 3"));
        }

        [Fact]
        public void PvTasStock_puts_20_flats_on_pages_of_18_and_2_and_notifies()
        {
            string pdf = Output.Generated("3", "PVTAS-2024-003 - Stock.pdf");
            Job(pdf, "document=PV_TAS_STOCK", "pv_tas_id=3");
            // With 18 flats per page, 20 flats fill one page and leave 2 for a second, so 2 pages
            // are expected.
            Assert.Equal(2, Output.Pages(pdf));
            // The first page runs from TF-7001 to TF-7018, and ground level shows as its named
            // form.
            AssertContainsAll(Output.Text(pdf, 1), "TF-7001/33", "TF-7018/33", "Rez-de-chaussée");
            // The second page holds the last two flats, and level 11 takes the numbered form.
            AssertContainsAll(Output.Text(pdf, 2), "Residence Yasmine", "TF-7019/33", "TF-7020/33", "Étage 11");
            Assert.True(File.Exists(Path.ChangeExtension(pdf, ".docx")));
            Assert.True(service.Notified("PV_TAS_STOCK_generated 3"));
        }

        [Fact]
        public void PvTasBons_puts_3_households_on_pages_of_2_and_1_and_notifies()
        {
            string pdf = Output.Generated("3", "PVTAS-2024-003-Bons.pdf");
            Job(pdf, "document=PV_TAS_BONS", "pv_tas_id=3");
            // With 2 households per page, 3 households give 2 pages, and the third lands alone on
            // page 2.
            Assert.Equal(2, Output.Pages(pdf));
            AssertContainsAll(Output.Text(pdf, 1), "Amrani Hassan", "Benkirane Said");
            AssertContainsAll(Output.Text(pdf, 2), "Lahlou Mustapha", "TF-6125/33");
            Assert.True(File.Exists(Path.ChangeExtension(pdf, ".docx")));
            Assert.True(service.Notified("PV_TAS_BONS_generated 3"));
        }
    }
}
