// Stand-in for Aspose.Words.Tables: tables, rows and cells, over DocumentFormat.OpenXml.
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words.Tables
{
    public class Table : CompositeNode
    {
        internal Table(Document doc, W.Table table) : base(doc, table)
        {
        }

        public RowCollection Rows => new RowCollection(this);
    }

    public class RowCollection
    {
        private readonly Table table;

        internal RowCollection(Table table)
        {
            this.table = table;
        }

        public int Count => table.Element.Elements<W.TableRow>().Count();

        public Row this[int index] => new Row(table.Document, table.Element.Elements<W.TableRow>().ElementAt(index));

        public void Add(Row row)
        {
            table.AppendChild(row);
        }
    }

    public class Row : CompositeNode
    {
        public Row(Document doc) : base(doc, new W.TableRow())
        {
        }

        internal Row(Document doc, W.TableRow row) : base(doc, row)
        {
        }

        public CellCollection Cells => new CellCollection(this);
    }

    public class CellCollection
    {
        private readonly Row row;

        internal CellCollection(Row row)
        {
            this.row = row;
        }

        public int Count => row.Element.Elements<W.TableCell>().Count();

        public Cell this[int index] => new Cell(row.Document, row.Element.Elements<W.TableCell>().ElementAt(index));
    }

    /// <summary>
    /// Unlike this stub, Aspose.Words gives new Cell(doc) no paragraph, so one must be appended.
    /// </summary>
    public class Cell : CompositeNode
    {
        /// <summary>A new cell holds one empty paragraph, as Word requires.</summary>
        public Cell(Document doc) : base(doc, new W.TableCell(new W.Paragraph()))
        {
        }

        internal Cell(Document doc, W.TableCell cell) : base(doc, cell)
        {
        }
    }
}
