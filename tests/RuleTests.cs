/*
 * Checks the floor-naming helpers directly, then runs jobs on edge inputs: a household without
 * heads, a PV TAS without dossiers, an id the server lacks, and unknown arguments.
 */
using System;
using System.IO;
using System.Net;
using Xunit;

namespace evvetra.Tests
{
    /// <summary>
    /// The rules and error paths that the jobs rest on.
    /// </summary>
    [Collection("service")]
    public class RuleTests
    {
        [Fact]
        public void Levels_are_named_from_the_ground_floor_to_the_tenth_then_numbered()
        {
            Assert.Equal("Rez-de-chaussée", Program.ConvertirNiveau(0));
            Assert.Equal("dixième étage", Program.ConvertirNiveau(10));
            // French names run from 0 to 10; 11 and above, and every negative level, take the
            // numbered form.
            Assert.Equal("Étage 11", Program.ConvertirNiveau(11));
            Assert.Equal("Étage -1", Program.ConvertirNiveau(-1));
            Assert.Equal("الطابق الأرضي", Program.ConvertirNiveauAr(0));
            // The Arabic helper follows the same split: 0 and 1 are named, while 11 and -1 are
            // numbered.
            Assert.Equal("الطابق الأول", Program.ConvertirNiveauAr(1));
            Assert.Equal("الطابق رقم 11", Program.ConvertirNiveauAr(11));
            Assert.Equal("الطابق رقم -1", Program.ConvertirNiveauAr(-1));
        }

        [Fact]
        public void A_household_with_no_heads_leaves_cin_and_nom_empty()
        {
            // Household 2 has no heads. The job passes only because the empty-list guard avoids
            // Substring(0, -1), and Job's check proves [cin] and [nom] were still replaced.
            string text = JobTests.Job(Output.Generated("46", "AV-002.pdf"), "document=AUTORISATION_VERSEMENT", "menage_id=2", "reference=AV-002", "qr_code_id=46");
            Assert.Contains("Douar Ouled Ahmed", text);
        }

        [Fact]
        public void A_pv_tas_with_no_dossiers_throws_before_any_file_is_written()
        {
            // The folder is removed first, so its absence afterwards shows the failing job created
            // nothing.
            if (Directory.Exists(Output.Generated("4"))) Directory.Delete(Output.Generated("4"), true);
            Assert.Throws<ArgumentOutOfRangeException>(() => Program.Main(new[] { "document=PV_TAS_BONS", "pv_tas_id=4" }));
            Assert.False(Directory.Exists(Output.Generated("4")));
        }

        [Fact]
        public void An_id_the_service_does_not_know_ends_in_its_error_and_writes_no_file()
        {
            var error = Assert.Throws<WebException>(() => Program.Main(new[] { "document=PV_ETUDE", "pv_etude_id=99", "qr_code_id=99" }));
            // The server's 404 reaches Main as a WebException whose Response carries that status.
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
            Assert.False(Directory.Exists(Output.Generated("99")));
        }

        [Fact]
        public void An_unknown_document_or_argument_prints_the_usage_line_and_exits_with_1()
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.Equal(1, Program.Main(new[] { "document=NOPE" }));
                Assert.Equal(1, Program.Main(new[] { "colour=red", "document=PV_TAS" }));
            }
            finally
            {
                // Console output is restored in finally, so a failed assert does not leave later
                // tests writing into this StringWriter.
                Console.SetOut(console);
            }
            // Splitting on the usage text gives one more piece than there are occurrences: two
            // calls print it once each, giving 2.
            Assert.Equal(2, output.ToString().Split("usage: evvetra document=").Length - 1);
        }
    }
}
