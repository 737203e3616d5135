// Stand-in for Aspose.Words' mail merge and document builder, over DocumentFormat.OpenXml.
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace Aspose.Words
{
    public class MailMerge
    {
        private readonly Document doc;

        internal MailMerge(Document doc)
        {
            this.doc = doc;
        }

        private static string FieldName(string instruction)
        {
            string[] words = (instruction ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return words.Length > 1 && words[0] == "MERGEFIELD" ? words[1].Trim('"') : null;
        }

        /// <summary>
        /// Replaces each MERGEFIELD with the value of its name, as a simple field or as the runs
        /// from its begin to its end field character.
        /// </summary>
        public void Execute(string[] fieldNames, object[] values)
        {
            for (int i = 0; i < fieldNames.Length; i++)
            {
                string name = fieldNames[i];
                string text = values[i]?.ToString() ?? "";
                foreach (W.SimpleField field in doc.Body.Descendants<W.SimpleField>().Where(f => FieldName(f.Instruction) == name).ToList())
                {
                    field.InsertAfterSelf(new W.Run(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve }));
                    field.Remove();
                }
                foreach (W.FieldCode code in doc.Body.Descendants<W.FieldCode>().Where(c => FieldName(c.Text) == name).ToList())
                {
                    W.Run codeRun = code.Ancestors<W.Run>().First();
                    W.Run begin = codeRun.ElementsBefore().OfType<W.Run>().Last(r => r.Elements<W.FieldChar>().Any(c => c.FieldCharType == W.FieldCharValues.Begin));
                    W.Run end = codeRun.ElementsAfter().OfType<W.Run>().First(r => r.Elements<W.FieldChar>().Any(c => c.FieldCharType == W.FieldCharValues.End));
                    foreach (W.Run run in begin.ElementsAfter().OfType<W.Run>().TakeWhile(r => r != end).ToList())
                        run.Remove();
                    end.Remove();
                    begin.InsertAfterSelf(new W.Run(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve }));
                    begin.Remove();
                }
            }
        }
    }

    public class DocumentBuilder
    {
        private readonly Document doc;
        private OpenXmlElement cursor;

        /// <summary>
        /// The cursor is null until MoveToBookmark succeeds, so InsertImage throws. Aspose.Words
        /// starts the builder at the document's start.
        /// </summary>
        public DocumentBuilder(Document doc)
        {
            this.doc = doc;
        }

        /// <summary>Puts the cursor at the bookmark's start; false when there is none.</summary>
        public bool MoveToBookmark(string bookmarkName)
        {
            cursor = doc.Body.Descendants<W.BookmarkStart>().FirstOrDefault(b => b.Name == bookmarkName);
            return cursor != null;
        }

        /// <summary>Inserts the image inline at the cursor, width and height in points.</summary>
        public void InsertImage(string fileName, double width, double height)
        {
            MainDocumentPart main = doc.Package.MainDocumentPart;
            // Any extension but .png is stored as JPEG. Aspose.Words detects the image format from
            // the file itself.
            ImagePart part = main.AddImagePart(Path.GetExtension(fileName).ToLower() == ".png" ? ImagePartType.Png : ImagePartType.Jpeg);
            using (FileStream fs = File.OpenRead(fileName))
            {
                part.FeedData(fs);
            }
            string id = main.GetIdOfPart(part);
            long cx = (long)(width * 12700), cy = (long)(height * 12700);
            uint n = (uint)main.Document.Descendants<DW.DocProperties>().Count() + 1;
            var drawing = new W.Drawing(new DW.Inline(
                new DW.Extent { Cx = cx, Cy = cy },
                new DW.DocProperties { Id = n, Name = "Picture " + n },
                new A.Graphic(new A.GraphicData(
                    new PIC.Picture(
                        new PIC.NonVisualPictureProperties(new PIC.NonVisualDrawingProperties { Id = n, Name = Path.GetFileName(fileName) }, new PIC.NonVisualPictureDrawingProperties()),
                        new PIC.BlipFill(new A.Blip { Embed = id }, new A.Stretch(new A.FillRectangle())),
                        new PIC.ShapeProperties(new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = cx, Cy = cy }), new A.PresetGeometry { Preset = A.ShapeTypeValues.Rectangle })))
                { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
            { DistanceFromTop = 0, DistanceFromBottom = 0, DistanceFromLeft = 0, DistanceFromRight = 0 });
            var run = new W.Run(drawing);
            cursor.InsertAfterSelf(run);
            cursor = run;
        }
    }
}
