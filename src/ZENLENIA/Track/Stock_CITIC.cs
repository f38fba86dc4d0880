using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ZENLENIA.Track
{
    /// <summary>
    /// One code of a stock document: the code, who scanned it and when.
    /// </summary>
    public class Stock_CITIC_Code
    {
        public string JCode { get; set; }
        public string Actor { get; set; }
        public string ScanOn { get; set; }
    }

    /// <summary>
    /// A stock document (an outbound bill and its codes) in the XML of the drug-code platform.
    /// </summary>
    public class Stock_CITIC
    {
        public Stock_CITIC()
        {
            Codes = new List<Stock_CITIC_Code>();
        }

        /// <summary>The action of the event, e.g. WareHouseOut.</summary>
        public string StockAction { get; set; }
        /// <summary>The name of the event, e.g. SalesWareHouseOut.</summary>
        public string Name { get; set; }
        public string BillNo { get; set; }
        public List<Stock_CITIC_Code> Codes { get; set; }

        /// <summary>
        /// Writes the document: one Event with its action and data mapping, and a Data element for each code.
        /// </summary>
        public void SaveTo(string path)
        {
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            XElement dataField = new XElement("DataField");
            foreach (Stock_CITIC_Code code in Codes)
            {
                dataField.Add(new XElement("Data", new XAttribute("Code", code.JCode ?? ""), new XAttribute("CorpOrderID", BillNo ?? ""),
                    new XAttribute("Actor", code.Actor ?? ""), new XAttribute("ActDate", code.ScanOn ?? "")));
            }
            string[] fields = { "Code", "CorpOrderID", "Actor", "ActDate" };
            XElement action = new XElement("Action", new XAttribute("Name", StockAction ?? ""));
            XElement dataMaping = new XElement("DataMaping");
            foreach (string field in fields)
            {
                action.Add(new XElement("ActionData", field));
                dataMaping.Add(new XElement("MetaData", new XAttribute("Name", field), new XAttribute("Type", field == "ActDate" ? "Date" : "String")));
            }
            XDocument document = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"),
                new XElement("Document", new XAttribute(XNamespace.Xmlns + "xsi", xsi.NamespaceName), new XAttribute("License", ""),
                    new XElement("Events",
                        new XElement("Event", new XAttribute("Name", Name ?? ""), new XAttribute("MainAction", StockAction ?? ""),
                            new XElement("ActionMaping", action), dataMaping, dataField))));
            document.Save(path);
        }
    }
}
