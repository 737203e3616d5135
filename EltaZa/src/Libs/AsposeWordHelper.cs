using Aspose.Words;
using Aspose.Words.Tables;
using System.Collections.Generic;
using System.Linq;

namespace EltaZa.Libs
{
    /// <summary>
    /// 报告模板操作 over Aspose.Words: open the template, place images at bookmarks, fill tables and
    /// merge fields, save.
    /// </summary>
    public class AsposeWordHelper
    {
        private Document doc;
        private DocumentBuilder builder;

        /// <summary>
        /// 打开模板
        /// </summary>
        public void OpenTempelte(string path)
        {
            doc = new Document(path);
            builder = new DocumentBuilder(doc);
        }

        /// <summary>
        /// 在书签处插入图片
        /// </summary>
        public void AddImage(string imagePath, string bookmarkName, double width, double height)
        {
            if (builder.MoveToBookmark(bookmarkName))
            {
                builder.InsertImage(imagePath, width, height);
            }
        }

        /// <summary>
        /// 文档中的全部表格, in document order
        /// </summary>
        public List<Table> GetAllTable()
        {
            return doc.GetChildNodes(NodeType.Table, true).Cast<Table>().ToList();
        }

        /// <summary>
        /// 邮件合并: each key names a merge field of the template
        /// </summary>
        public void Execute(Dictionary<string, string> data)
        {
            doc.MailMerge.Execute(data.Keys.ToArray(), data.Values.Cast<object>().ToArray());
        }

        public void Save(string path, SaveFormat format)
        {
            doc.Save(path, format);
        }
    }
}
