/*
 * Stores formula items. SaveFormulas serializes the whole collection to XML with
 * XmlSerializerHelper and writes it to the file, creating the target folder first, and
 * LoadFromFile reads such a file back into a collection. SaveCs writes a C# source file made of
 * FormulaCSTemplate.TemplateStrStart, then the FormulaRun code of each item, then TemplateStrEnd.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.IO;
using Beldevo.Year_2020_Rep.Unity;
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Configuration;
using RulesEngine;

namespace Beldevo.Year_2020_Rep.Formula.FormulaDal
{
    public class FormulaDal : IFormulaDal
    {
        public void SaveFormulas(ObservableCollection<ModelFormulaItem> ModelFormulaItemCollectio, string filename)
        {
            string dir = new FileInfo(filename).DirectoryName;
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            string xml = XmlSerializerHelper.ObjectToXml(ModelFormulaItemCollectio);
            File.WriteAllText(filename, xml);
        }

        public ObservableCollection<ModelFormulaItem> LoadFromFile(string filename)
        {
            string xml = File.ReadAllText(filename);
            ObservableCollection<ModelFormulaItem> re = XmlSerializerHelper.XmlToObject<ObservableCollection<ModelFormulaItem>>(xml, null);
            return re;
        }


        public void SaveCs(ObservableCollection<ModelFormulaItem> modelCollection, string CsFilename)
        {
            if (File.Exists(CsFilename))
            {
                File.Delete(CsFilename);
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(FormulaCSTemplate.TemplateStrStart);
            sb.Append(Environment.NewLine);
            foreach (ModelFormulaItem item in modelCollection)
            {
                // Each item's intermediate results are written first, in list order, then the
                // item's own FormulaRun and a newline. The intermediates are joined with no
                // separator between them.
                foreach (ModelFormulaItem item2 in item.IntermediateResultsList)
                {
                    sb.Append(item2.FormulaRun);
                }
                sb.Append(item.FormulaRun);
                sb.Append(Environment.NewLine);
            }
            sb.Append(FormulaCSTemplate.TemplateStrEnd);
            File.WriteAllText(CsFilename, sb.ToString());
        }
    }
}
