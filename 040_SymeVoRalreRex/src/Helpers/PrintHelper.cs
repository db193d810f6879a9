/*
 * Builds the markup document for a bouquet label and prints it on the terminal's receipt printer.
 * GetPrintDocument assembles an XElement tree with the name, the price, a two-column table of
 * items, and then a QR code or a barcode chosen from the article and barcode. PrintBouquetInfo
 * converts that tree to the front API's Document type and sends it to the printer. When the
 * FullLog setting is on, it also logs the serialized document and the print result.
 */
using SymeVo.RalreRex.DTOs;
using SymeVo.RalreRex.Extensions;
using SymeVo.RalreRex.Properties;
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Resto.Front.Api;
using Resto.Front.Api.Data.Print;
using static System.Math;

namespace SymeVo.RalreRex.Helpers
{
    internal class PrintHelper
    {
        internal static bool PrintBouquetInfo(BouquetInfo bouquetInfo)
        {
            // With no receipt printer, a plain Exception is thrown before any document is built.
            IPrinterQueueRef printerRef = (PluginContext.Operations.TryGetReceiptChequePrinter(false)
                                           ?? throw new Exception("Receipt cheque printer not found!"));
            // Relies on the explicit conversion from XElement to Document.
            var doc = (Document)GetPrintDocument(bouquetInfo);

            bool result = PluginContext.Operations.Print(printerRef, doc, true);

            // Serialization happens after printing and only for the log, so it never changes the
            // returned result.
            if (Settings.Default.FullLog)
            {
                var serializer = new XmlSerializer(typeof(Document));

                var printCommand = string.Empty;

                using (var sw = new StringWriter())
                {
                    using (XmlWriter writer = XmlWriter.Create(sw))
                    {
                        serializer.Serialize(writer, doc);
                        printCommand = sw.ToString();
                    }
                }

                PluginContext.Log.Info($"Print command: {printCommand}");
                PluginContext.Log.Info($"{string.Format("Send print command result: {0}", result)}");
            }

            return result;
        }

        private static XElement GetPrintDocument(BouquetInfo bouquetInfo)
        {
            var printDocument = new XElement("doc");

            printDocument.Add(new XElement("center", new XElement("f2", bouquetInfo.Name)));

            printDocument.Add(new XElement("center",
                new XElement("f1", string.Format("Цена: {0}р.",
                    bouquetInfo.Price.ShortFormat()))));
            printDocument.Add(new XElement("np"));

            var table = new XElement("table");

            var columns = new XElement("columns");

            var cells = new XElement("cells");

            // The table has a left-aligned column for names and a right-aligned autowidth column
            // for amounts.
            columns.Add(new XElement("column", new XAttribute("align", "left")));

            columns.Add(new XElement("column", new XAttribute("align", "right"), new XAttribute("autowidth", "")));

            table.Add(columns);

            // Two cells are added per item, first the name and then the amount, so each item fills
            // one table row.
            foreach (BouquetItem bouquetItem in bouquetInfo.Items)
            {
                // The amount is rounded to two decimals before formatting, for example 0.3333 is
                // printed as "x" followed by the short format of 0.33.
                decimal amount = Round(bouquetItem.Amount, 2);

                cells.Add(new XElement("ct", new XElement("f0", bouquetItem.Name)));

                cells.Add(new XElement("ct", new XElement("f0", string.Format("x{0}", amount.ShortFormat()))));
            }

            table.Add(cells);

            printDocument.Add(table);

            printDocument.Add(new XElement("np"));

            string typeAndValueCode;

            // In QR-only mode, an article longer than 5 characters is encoded as it is; otherwise
            // the barcode, or an EAN-13 built from the article when the barcode is empty, goes
            // into the QR code.
            if (Settings.Default.PrintOnlyQr)
            {
                typeAndValueCode = (bouquetInfo.Article.Length > 5)
                    ? bouquetInfo.Article
                    : string.IsNullOrEmpty(bouquetInfo.Barcode)
                        ? BarcodeHelper.GetEan13(bouquetInfo.Article)
                        : bouquetInfo.Barcode;

                printDocument.Add(new XElement("qrcode", new XAttribute("size", "small")
                    , typeAndValueCode));
                return printDocument;
            }

            // Without QR-only mode, an article longer than 5 characters still gives a QR code, for
            // example "123456".
            if (bouquetInfo.Article.Length > 5)
            {
                typeAndValueCode = bouquetInfo.Article;
                printDocument.Add(new XElement("qrcode", new XAttribute("size", "small")
                    , typeAndValueCode));
                return printDocument;
            }

            // A short article such as "123" with an empty barcode prints a linear barcode with the
            // value GetEan13 derives from "123".
            typeAndValueCode = string.IsNullOrEmpty(bouquetInfo.Barcode)
                ? BarcodeHelper.GetEan13(bouquetInfo.Article)
                : bouquetInfo.Barcode;

            printDocument.Add(new XElement("barcode", typeAndValueCode));

            return printDocument;
        }
    }
}
