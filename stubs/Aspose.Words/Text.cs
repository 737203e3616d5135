// Stand-in for Aspose.Words: paragraphs, runs and their formatting, over DocumentFormat.OpenXml.
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public class Paragraph : CompositeNode
    {
        public Paragraph(Document doc) : base(doc, new W.Paragraph())
        {
            ParagraphFormat = new ParagraphFormat((W.Paragraph)Element);
        }

        public ParagraphFormat ParagraphFormat { get; }

        /// <summary>A run takes the paragraph's font.</summary>
        public override Node AppendChild(Node node)
        {
            if (node is Run)
                node.Element.PrependChild(ParagraphFormat.Style.Font.RunProperties());
            return base.AppendChild(node);
        }
    }

    public class Run : Node
    {
        public Run(Document doc, string text) : base(doc, new W.Run(new W.Text(text ?? "") { Space = SpaceProcessingModeValues.Preserve }))
        {
        }
    }

    public class ParagraphFormat
    {
        private readonly W.Paragraph paragraph;
        private double lineSpacing;
        private ParagraphAlignment alignment;

        internal ParagraphFormat(W.Paragraph paragraph)
        {
            this.paragraph = paragraph;
        }

        private W.ParagraphProperties Properties => paragraph.ParagraphProperties ?? (paragraph.ParagraphProperties = new W.ParagraphProperties());

        public Style Style { get; } = new Style();

        /// <summary>Line spacing in points, exact.</summary>
        public double LineSpacing
        {
            get => lineSpacing;
            set
            {
                lineSpacing = value;
                Properties.SpacingBetweenLines = new W.SpacingBetweenLines { Line = ((int)(value * 20)).ToString(), LineRule = W.LineSpacingRuleValues.Exact };
            }
        }

        public ParagraphAlignment Alignment
        {
            get => alignment;
            set
            {
                alignment = value;
                W.JustificationValues[] values = { W.JustificationValues.Left, W.JustificationValues.Center, W.JustificationValues.Right, W.JustificationValues.Both };
                Properties.Justification = new W.Justification { Val = values[(int)value] };
            }
        }
    }

    public class Style
    {
        public Font Font { get; } = new Font();
    }

    public class Font
    {
        public string Name { get; set; }

        /// <summary>Points.</summary>
        public double Size { get; set; }

        internal W.RunProperties RunProperties()
        {
            var props = new W.RunProperties();
            if (Name != null)
                props.Append(new W.RunFonts { Ascii = Name, HighAnsi = Name, EastAsia = Name });
            if (Size > 0)
                props.Append(new W.FontSize { Val = ((int)(Size * 2)).ToString() });
            return props;
        }
    }
}
