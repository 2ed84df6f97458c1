using System;
using System.Collections.Generic;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;

namespace dravavio.AppCode
{
    /// <summary>
    /// Builds the application's printed lists with MigraDoc.
    /// </summary>
    public static class MigraDocPdf
    {
        public static class Documents
        {
            /// <summary>
            /// A new document with one letter-size section, in the font the printed lists use.
            /// </summary>
            public static Document CreateDocument()
            {
                Document document = new Document();
                Style style = document.Styles["Normal"];
                style.Font.Name = "DejaVu Sans";
                style.Font.Size = 9;
                Section section = document.AddSection();
                section.PageSetup.PageFormat = PageFormat.Letter;
                section.PageSetup.LeftMargin = Unit.FromInch(.5);
                section.PageSetup.RightMargin = Unit.FromInch(.5);
                return document;
            }
        }

        public static class Tables
        {
            /// <summary>
            /// Adds the report's title and a table to the document's last section. The list holds
            /// the column titles (string[]), then the column widths in inches (double[]), then one
            /// string array per row.
            /// </summary>
            public static void BuildReport(Document report, List<Array> theList)
            {
                Section section = report.LastSection;
                Paragraph title = section.AddParagraph(report.Info.Title ?? "");
                title.Format.Font.Size = 14;
                title.Format.Font.Bold = true;
                title.Format.SpaceAfter = Unit.FromPoint(12);

                string[] titles = (string[])theList[0];
                double[] widths = (double[])theList[1];
                Table table = section.AddTable();
                table.Borders.Width = 0.5;
                for (int i = 0; i < titles.Length; i++)
                {
                    table.AddColumn(Unit.FromInch(widths[i]));
                }

                Row header = table.AddRow();
                header.HeadingFormat = true;
                header.Format.Font.Bold = true;
                for (int i = 0; i < titles.Length; i++)
                {
                    header.Cells[i].AddParagraph(titles[i] ?? "");
                }

                for (int r = 2; r < theList.Count; r++)
                {
                    string[] values = (string[])theList[r];
                    Row row = table.AddRow();
                    for (int i = 0; i < values.Length && i < titles.Length; i++)
                    {
                        row.Cells[i].AddParagraph(values[i] ?? "");
                    }
                }
            }
        }
    }
}
