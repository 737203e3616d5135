/*
 * Checks report generation end to end. The shipped Word template is opened with AsposeWordHelper,
 * filled with pictures, a two-night table and field values, and saved. It is then reopened with
 * the Open XML SDK to check its text, rows and images. A second test checks that Utils.IsFileInUse
 * follows an exclusive lock. Each test gets its own folder, since xUnit creates a new instance per
 * test.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Aspose.Words.Tables;
using DocumentFormat.OpenXml.Packaging;
using EltaZa.Libs;
using Libs;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace EltaZa.Tests
{
    /// <summary>The report, filled as CaseListView.wordToTemplate fills the shipped template.</summary>
    public class ReportTests
    {
        private readonly string dir = Recordings.NewFolder();

        /// <summary>
        /// Writes a solid-colour JPEG of the given pixel size into the test folder and returns its
        /// path.
        /// </summary>
        private string Jpg(string name, int width, int height)
        {
            string path = Path.Combine(dir, name + ".jpg");
            using (var bmp = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.SteelBlue);
                bmp.Save(path, ImageFormat.Jpeg);
            }
            return path;
        }

        [Fact]
        public void TemplateIsFilledWithValuesNightsAndPictures()
        {
            var word = new AsposeWordHelper();
            word.OpenTempelte(Path.Combine(SimpleFilesTool.ProgramRootDirectory, "Template", "Report.docx"));
            string images = Path.Combine(SimpleFilesTool.ProgramRootDirectory, "Images");
            word.AddImage(Path.Combine(images, "logo.png"), "logo", 90, 26);
            word.AddImage(Path.Combine(images, "logo1.png"), "logo1", 90, 26);
            // Eight pictures in all: two logos, the pie chart and five trend charts. That is the
            // count asserted below for both drawings and image parts.
            word.AddImage(Jpg("pieTimeImg", 560, 280), "pieTimeImg", 280, 140);
            foreach (string chart in new[] { "Duration", "Avg", "AHI", "P90", "P95" })
                word.AddImage(Jpg(chart, 1046, 280), chart, 523, 140);

            // Two nights: one row is added to the template's empty one, as wordToTemplate does.
            Table table = word.GetAllTable()[4];
            // The template's table 4 holds two rows. Adding one gives rows 1 and 2 for the two
            // nights, hence the three rows asserted later.
            Row row = new Row(table.Document);
            table.Rows.Add(row);
            for (int i = 0; i < 10; i++) row.AppendChild(new Cell(table.Document));
            string[][] nights = { new[] { "15-03-2023", "6:0:0" }, new[] { "16-03-2023", "7:30:0" } };
            for (int n = 0; n < 2; n++)
            {
                for (int c = 0; c < 10; c++)
                {
                    // CaseListView.CreateCellParagraph's cell paragraph (its class needs WPF to load).
                    var paragraph = new Aspose.Words.Paragraph(table.Document);
                    paragraph.ParagraphFormat.LineSpacing = 18;
                    paragraph.ParagraphFormat.Alignment = Aspose.Words.ParagraphAlignment.Center;
                    // The first two cells get the night's date and duration, and the others get
                    // 'v' plus the column. The second night's row therefore starts with its date,
                    // its duration and v2.
                    paragraph.AppendChild(new Aspose.Words.Run(table.Document, c < 2 ? nights[n][c] : "v" + c));
                    // Existing cell content is removed first, so the cell text is only the new
                    // value.
                    table.Rows[n + 1].Cells[c].RemoveAllChildren();
                    table.Rows[n + 1].Cells[c].AppendChild(paragraph);
                }
                foreach (Aspose.Words.Run run in table.Rows[n + 1].GetChildNodes(Aspose.Words.NodeType.Run, true))
                {
                    run.Font.Name = "微软雅黑";
                    run.Font.Size = 9;
                }
            }
            // Execute fills the template fields by name. The checks below then look for each value
            // and confirm that no «name» placeholder is left.
            word.Execute(new Dictionary<string, string> { { "name", "Li Ming" }, { "avgP95", "9.8" }, { "a_time4", "2.75" } });
            string outPath = Path.Combine(dir, "Report.docx");
            word.Save(outPath, Aspose.Words.SaveFormat.Docx);

            using (var doc = WordprocessingDocument.Open(outPath, false))
            {
                W.Body body = doc.MainDocumentPart.Document.Body;
                string text = body.InnerText;
                Assert.Contains("Li Ming", text);
                Assert.Contains("9.8", text);
                Assert.Contains("2.75", text);
                Assert.DoesNotContain("«name»", text);
                List<W.TableRow> rows = body.Descendants<W.Table>().ElementAt(4).Elements<W.TableRow>().ToList();
                // A header row plus the two night rows.
                Assert.Equal(3, rows.Count);
                Assert.Equal(new[] { "16-03-2023", "7:30:0", "v2" }, rows[2].Elements<W.TableCell>().Take(3).Select(c => c.InnerText));
                Assert.Equal(8, body.Descendants<W.Drawing>().Count());
                Assert.Equal(8, doc.MainDocumentPart.ImageParts.Count());
            }
        }

        [Fact]
        public void ReportOpenElsewhereIsNotOverwritten()
        {
            string outPath = Path.Combine(dir, "Report.docx");
            File.WriteAllText(outPath, "");
            // FileShare.None keeps the file locked until the stream is disposed. IsFileInUse must
            // therefore be true inside the block and false after it.
            using (new FileStream(outPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.True(Utils.IsFileInUse(outPath));
            }
            Assert.False(Utils.IsFileInUse(outPath));
        }
    }
}
