// Stand-in for Aspose.Words: the members EltaZa calls, doing the work on .docx files through
// DocumentFormat.OpenXml. Nodes wrap the OpenXml elements they stand for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public enum SaveFormat
    {
        Docx
    }

    public enum NodeType
    {
        Table,
        Run
    }

    public enum ParagraphAlignment
    {
        Left,
        Center,
        Right,
        Justify
    }

    public abstract class Node
    {
        internal OpenXmlElement Element;

        private readonly Document document;

        protected Node(Document doc, OpenXmlElement element)
        {
            document = doc;
            Element = element;
        }

        public Document Document => document ?? (Document)this;
    }

    public abstract class CompositeNode : Node
    {
        protected CompositeNode(Document doc, OpenXmlElement element) : base(doc, element)
        {
        }

        public virtual Node AppendChild(Node node)
        {
            Element.AppendChild(node.Element);
            return node;
        }

        public NodeCollection GetChildNodes(NodeType type, bool isDeep)
        {
            IEnumerable<OpenXmlElement> found = isDeep ? Element.Descendants() : Element.Elements();
            return new NodeCollection(type == NodeType.Table
                ? found.OfType<W.Table>().Select(t => (Node)new Tables.Table(Document, t))
                : found.OfType<W.Run>().Select(r => (Node)new Run(Document, r)));
        }

        /// <summary>Removes the content; an element's own properties stay.</summary>
        public void RemoveAllChildren()
        {
            foreach (OpenXmlElement child in Element.ChildElements.ToList())
            {
                if (!(child is W.TableCellProperties || child is W.TableRowProperties || child is W.ParagraphProperties))
                    child.Remove();
            }
        }
    }

    public class NodeCollection : IEnumerable<Node>
    {
        private readonly List<Node> nodes;

        internal NodeCollection(IEnumerable<Node> nodes)
        {
            this.nodes = nodes.ToList();
        }

        public int Count => nodes.Count;

        public Node this[int index] => nodes[index];

        public IEnumerator<Node> GetEnumerator() => nodes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => nodes.GetEnumerator();
    }

    public class Document : CompositeNode
    {
        internal readonly WordprocessingDocument Package;

        /// <summary>Opens a .docx in memory; the file itself is left as it is.</summary>
        public Document(string fileName) : base(null, null)
        {
            // Reads only .docx, unlike Aspose.Words, which also opens .doc, .rtf and more.
            Package = WordprocessingDocument.Open(new MemoryStream(File.ReadAllBytes(fileName)), true);
            Element = Body;
        }

        internal W.Body Body => Package.MainDocumentPart.Document.Body;

        public MailMerge MailMerge => new MailMerge(this);

        public void Save(string fileName, SaveFormat format)
        {
            Package.MainDocumentPart.Document.Save();
            // Ignores format and always writes .docx, unlike Aspose.Words.
            Package.Clone(fileName).Dispose();
        }
    }
}
