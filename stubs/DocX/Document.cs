// Stand-in for the DocX library's document model (Xceed.Document.NET), which no registry here
// serves: only the members that evvetra calls, working on the OpenXml elements underneath.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Xceed.Document.NET
{
    /// <summary>
    /// Only right and center exist here; the library's Alignment also has left and both.
    /// </summary>
    public enum Alignment { right, center }

    public enum MatchFormattingOptions { ExactMatch, SubsetMatch }

    /// <summary>
    /// Only Both exists here; the library's MergingMode also has Local and Remote.
    /// </summary>
    public enum MergingMode { Both }

    /// <summary>
    /// Text formatting; the callers pass none.
    /// </summary>
    public class Formatting
    {
    }

    /// <summary>
    /// Paragraphs under one element (a body, header, footer or table cell) of one part.
    /// </summary>
    public class Container
    {
        private readonly OpenXmlElement element;
        private readonly OpenXmlPart part;

        internal Container(OpenXmlElement element, OpenXmlPart part)
        {
            this.element = element;
            this.part = part;
        }

        public List<Paragraph> Paragraphs => element.Descendants<W.Paragraph>().Select(paragraph => new Paragraph(paragraph, part)).ToList();
    }

    /// <summary>
    /// The headers or the footers of a document; Odd is the default one.
    /// </summary>
    public class HeadersOrFooters
    {
        internal HeadersOrFooters(OpenXmlPart part)
        {
            Odd = part == null ? null : new Container(part.RootElement, part);
        }

        public Container Odd { get; }
    }

    public class Paragraph
    {
        private static int pictures;
        private readonly W.Paragraph element;
        private readonly OpenXmlPart part;

        internal Paragraph(W.Paragraph element, OpenXmlPart part)
        {
            this.element = element;
            this.part = part;
        }

        public string Text => string.Concat(element.Descendants<W.Text>().Select(text => text.Text));

        public Alignment Alignment
        {
            set
            {
                element.ParagraphProperties ??= new W.ParagraphProperties();
                element.ParagraphProperties.Justification = new W.Justification { Val = value == Alignment.right ? W.JustificationValues.Right : W.JustificationValues.Center };
            }
        }

        /// <summary>
        /// Text with "\n" as line breaks.
        /// </summary>
        private static IEnumerable<OpenXmlElement> Lines(string value)
        {
            string[] lines = value.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0) yield return new W.Break();
                yield return new W.Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve };
            }
        }

        /// <summary>
        /// All arguments after newValue are ignored, and a match must lie inside one text element.
        /// The library matches across the paragraph's runs and honours the regex, formatting and
        /// track-changes arguments.
        /// </summary>
        public void ReplaceText(string searchValue, string newValue, bool trackChanges = false, RegexOptions options = RegexOptions.None,
            Formatting newFormatting = null, Formatting matchFormatting = null, MatchFormattingOptions formattingOptions = MatchFormattingOptions.SubsetMatch,
            bool escapeRegEx = true, bool useRegExSubstitutions = false, bool removeEmptyParagraph = true)
        {
            foreach (W.Text text in element.Descendants<W.Text>().Where(text => text.Text.Contains(searchValue)).ToList())
            {
                OpenXmlElement last = text;
                foreach (OpenXmlElement line in Lines(text.Text.Replace(searchValue, newValue)))
                {
                    last = last.InsertAfterSelf(line);
                }
                text.Remove();
            }
        }

        public Paragraph Append(string text)
        {
            element.AppendChild(new W.Run(Lines(text)));
            return this;
        }

        private W.RunProperties LastRunProperties()
        {
            W.Run run = element.Elements<W.Run>().Last();
            return run.RunProperties ??= new W.RunProperties();
        }

        public Paragraph FontSize(double size)
        {
            string half_points = ((int)(size * 2)).ToString();
            W.RunProperties properties = LastRunProperties();
            properties.FontSize = new W.FontSize { Val = half_points };
            properties.FontSizeComplexScript = new W.FontSizeComplexScript { Val = half_points };
            return this;
        }

        public Paragraph Font(string name)
        {
            LastRunProperties().RunFonts = new W.RunFonts { Ascii = name, HighAnsi = name, ComplexScript = name };
            return this;
        }

        /// <summary>
        /// Puts the picture inline at the end of the paragraph, related from the part that holds it.
        /// </summary>
        public void AppendPicture(Picture picture)
        {
            byte[] data = picture.Image.Data;
            var image_part = part.AddNewPart<ImagePart>(data[0] == 0xFF && data[1] == 0xD8 ? "image/jpeg" : "image/png", null);
            image_part.FeedData(new MemoryStream(data));
            long cx = picture.Width * 9525L, cy = picture.Height * 9525L;
            int id = ++pictures;
            element.AppendChild(new W.Run(new W.Drawing(
                "<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\""
                + " xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\""
                + " xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\""
                + " xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\""
                + " xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">"
                + $"<wp:inline><wp:extent cx=\"{cx}\" cy=\"{cy}\"/><wp:docPr id=\"{id}\" name=\"Picture {id}\"/>"
                + "<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:pic>"
                + $"<pic:nvPicPr><pic:cNvPr id=\"{id}\" name=\"Picture {id}\"/><pic:cNvPicPr/></pic:nvPicPr>"
                + $"<pic:blipFill><a:blip r:embed=\"{part.GetIdOfPart(image_part)}\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>"
                + $"<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"{cx}\" cy=\"{cy}\"/></a:xfrm><a:prstGeom prst=\"rect\"/></pic:spPr>"
                + "</pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing>")));
        }
    }

    public class Image
    {
        internal Image(byte[] data)
        {
            Data = data;
        }

        internal byte[] Data { get; }

        /// <summary>
        /// Sizes in pixels.
        /// </summary>
        public Picture CreatePicture(int height, int width)
        {
            return new Picture(this, height, width);
        }
    }

    public class Picture
    {
        internal Picture(Image image, int height, int width)
        {
            Image = image;
            Height = height;
            Width = width;
        }

        internal Image Image { get; }

        internal int Height { get; }

        internal int Width { get; }
    }

    public class Table
    {
        private readonly W.Table element;
        private readonly OpenXmlPart part;

        internal Table(W.Table element, OpenXmlPart part)
        {
            this.element = element;
            this.part = part;
        }

        /// <summary>
        /// Adds a last row with one cell per column of the table's grid, each holding one empty paragraph.
        /// </summary>
        public Row InsertRow()
        {
            var row = new W.TableRow(element.GetFirstChild<W.TableGrid>().Elements<W.GridColumn>().Select(column => new W.TableCell(
                new W.TableCellProperties(new W.TableCellWidth { Width = column.Width, Type = W.TableWidthUnitValues.Dxa }), new W.Paragraph())));
            element.AppendChild(row);
            return new Row(row, part);
        }

        public void RemoveRow(int index)
        {
            element.Elements<W.TableRow>().ElementAt(index).Remove();
        }
    }

    public class Row
    {
        private readonly W.TableRow element;
        private readonly OpenXmlPart part;

        internal Row(W.TableRow element, OpenXmlPart part)
        {
            this.element = element;
            this.part = part;
        }

        public List<Container> Cells => element.Elements<W.TableCell>().Select(cell => new Container(cell, part)).ToList();

        /// <summary>
        /// The least height, in pixels.
        /// </summary>
        public double Height
        {
            set
            {
                W.TableRowProperties properties = element.GetFirstChild<W.TableRowProperties>() ?? element.PrependChild(new W.TableRowProperties());
                properties.RemoveAllChildren<W.TableRowHeight>();
                properties.AppendChild(new W.TableRowHeight { Val = (uint)(value * 15), HeightType = W.HeightRuleValues.AtLeast });
            }
        }
    }
}
