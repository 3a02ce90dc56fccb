// Stand-in for the DocX library (Xceed.Words.NET), which no registry here serves: only the
// members that evvetra calls, doing their work on the .docx through DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Xceed.Document.NET;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Xceed.Words.NET
{
    /// <summary>
    /// A Word document held in memory; nothing touches the file until Save.
    /// </summary>
    public class DocX : IDisposable
    {
        private readonly string path;
        private readonly MemoryStream stream;
        private readonly WordprocessingDocument package;

        private DocX(string path, MemoryStream stream, WordprocessingDocument package)
        {
            this.path = path;
            this.stream = stream;
            this.package = package;
        }

        private MainDocumentPart MainPart => package.MainDocumentPart;

        private W.Body Body => MainPart.Document.Body;

        public static DocX Load(string path)
        {
            var stream = new MemoryStream();
            stream.Write(File.ReadAllBytes(path));
            return new DocX(path, stream, WordprocessingDocument.Open(stream, true));
        }

        /// <summary>
        /// A new empty A4 document for that path.
        /// </summary>
        public static DocX Create(string path)
        {
            var stream = new MemoryStream();
            var package = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document);
            package.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.SectionProperties(
                new W.PageSize { Width = 11906, Height = 16838 },
                new W.PageMargin { Top = 1440, Bottom = 1440, Left = 1440, Right = 1440 })));
            return new DocX(path, stream, package);
        }

        /// <summary>
        /// Every paragraph of the body, those in table cells too.
        /// </summary>
        public List<Paragraph> Paragraphs => new Container(Body, MainPart).Paragraphs;

        /// <summary>
        /// The body's tables, in order.
        /// </summary>
        public List<Table> Tables => Body.Elements<W.Table>().Select(table => new Table(table, MainPart)).ToList();

        public HeadersOrFooters Headers => new HeadersOrFooters(DefaultPart<W.HeaderReference>());

        public HeadersOrFooters Footers => new HeadersOrFooters(DefaultPart<W.FooterReference>());

        private OpenXmlPart DefaultPart<T>() where T : W.HeaderFooterReferenceType
        {
            T reference = Body.Descendants<T>().FirstOrDefault(r => r.Type == null || r.Type.Value == W.HeaderFooterValues.Default);
            return reference == null ? null : MainPart.GetPartById(reference.Id);
        }

        /// <summary>
        /// Replaces every occurrence in the body, the headers and the footers. The options are
        /// taken as the callers pass them; the search is plain text inside one run.
        /// </summary>
        public void ReplaceText(string searchValue, string newValue, bool trackChanges = false, RegexOptions options = RegexOptions.None,
            Formatting newFormatting = null, Formatting matchFormatting = null, MatchFormattingOptions formattingOptions = MatchFormattingOptions.SubsetMatch,
            bool escapeRegEx = true, bool useRegExSubstitutions = false, bool removeEmptyParagraph = true)
        {
            var parts = new List<OpenXmlPart> { MainPart };
            parts.AddRange(MainPart.HeaderParts);
            parts.AddRange(MainPart.FooterParts);
            foreach (OpenXmlPart part in parts)
            {
                foreach (Paragraph paragraph in new Container(part.RootElement, part).Paragraphs)
                {
                    paragraph.ReplaceText(searchValue, newValue);
                }
            }
        }

        public Image AddImage(string path)
        {
            return new Image(File.ReadAllBytes(path));
        }

        /// <summary>
        /// Appends a table with rows of empty cells at the end of the body.
        /// </summary>
        public Table InsertTable(int rowCount, int columnCount)
        {
            var element = new W.Table(new W.TableProperties(new W.TableWidth { Width = "5000", Type = W.TableWidthUnitValues.Pct }),
                new W.TableGrid(Enumerable.Range(0, columnCount).Select(i => new W.GridColumn { Width = (9000 / columnCount).ToString() })));
            AppendToBody(element);
            var table = new Table(element, MainPart);
            for (int i = 0; i < rowCount; i++)
            {
                table.InsertRow();
            }
            return table;
        }

        /// <summary>
        /// Ends the current section, with the same page setup, so what follows starts a new page.
        /// </summary>
        public void InsertSectionPageBreak(bool trackChanges = false)
        {
            var section = (W.SectionProperties)Body.GetFirstChild<W.SectionProperties>()?.CloneNode(true) ?? new W.SectionProperties();
            AppendToBody(new W.Paragraph(new W.ParagraphProperties(section)));
            // The new section opens with a paragraph: LibreOffice loses the page break before a
            // table that would open it.
            AppendToBody(new W.Paragraph());
        }

        /// <summary>
        /// Appends the other document's body; it starts on a new page unless this body is empty.
        /// </summary>
        public void InsertDocument(DocX other, bool append, bool useSectionBreak, MergingMode mergingMode = MergingMode.Both)
        {
            if (MainPart.StyleDefinitionsPart == null && other.MainPart.StyleDefinitionsPart != null)
            {
                MainPart.AddNewPart<StyleDefinitionsPart>().Styles = (W.Styles)other.MainPart.StyleDefinitionsPart.Styles.CloneNode(true);
            }
            if (Body.Elements().Any(element => !(element is W.SectionProperties)))
            {
                AppendToBody(new W.Paragraph(new W.Run(new W.Break { Type = W.BreakValues.Page })));
            }
            foreach (OpenXmlElement element in other.Body.Elements().Where(element => !(element is W.SectionProperties)))
            {
                AppendToBody(element.CloneNode(true));
            }
        }

        private void AppendToBody(OpenXmlElement element)
        {
            W.SectionProperties section = Body.GetFirstChild<W.SectionProperties>();
            if (section == null) Body.AppendChild(element);
            else Body.InsertBefore(element, section);
        }

        // Margins are in points; each section of the document gets them.
        public float MarginTop { set { foreach (W.PageMargin margin in Margins()) margin.Top = (int)(value * 20); } }

        public float MarginBottom { set { foreach (W.PageMargin margin in Margins()) margin.Bottom = (int)(value * 20); } }

        public float MarginLeft { set { foreach (W.PageMargin margin in Margins()) margin.Left = (uint)(value * 20); } }

        public float MarginRight { set { foreach (W.PageMargin margin in Margins()) margin.Right = (uint)(value * 20); } }

        private List<W.PageMargin> Margins()
        {
            return Body.Descendants<W.SectionProperties>().ToList()
                .Select(section => section.GetFirstChild<W.PageMargin>() ?? section.AppendChild(new W.PageMargin())).ToList();
        }

        public void Save()
        {
            package.Save();
            File.WriteAllBytes(path, stream.ToArray());
        }

        public void Save(string password)
        {
            Save();
        }

        public void Dispose()
        {
            package.Dispose();
        }
    }
}
