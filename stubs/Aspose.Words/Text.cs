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
    }

    public class Run : Node
    {
        public Run(Document doc, string text) : this(doc, new W.Run(new W.Text(text ?? "") { Space = SpaceProcessingModeValues.Preserve }))
        {
        }

        internal Run(Document doc, W.Run run) : base(doc, run)
        {
            Font = new Font(run);
        }

        public Font Font { get; }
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

        /// <summary>Line spacing in points, exact.</summary>
        public double LineSpacing
        {
            get => lineSpacing;
            set
            {
                // Always sets the Exact rule. In Aspose.Words the value's meaning follows
                // LineSpacingRule, which is Multiple by default.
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

    /// <summary>The font of one run, kept in its run properties.</summary>
    public class Font
    {
        private readonly W.Run run;

        internal Font(W.Run run)
        {
            this.run = run;
        }

        private W.RunProperties Properties => run.RunProperties ?? (run.RunProperties = new W.RunProperties());

        public string Name
        {
            set => Properties.RunFonts = new W.RunFonts { Ascii = value, HighAnsi = value, EastAsia = value };
        }

        /// <summary>Points.</summary>
        public double Size
        {
            set => Properties.FontSize = new W.FontSize { Val = ((int)(value * 2)).ToString() };
        }
    }
}
