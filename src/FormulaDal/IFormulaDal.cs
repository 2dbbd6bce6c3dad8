/*
 * Contract to save a ModelFormulaItem collection to a named file, load a collection back from a
 * file, and write one out with SaveCs to a separate file name.
 */
using System.Collections.ObjectModel;
using Beldevo.Model;

namespace Beldevo.Year_2020_Rep.Formula.FormulaDal
{
    public interface IFormulaDal
    {
        void SaveFormulas(ObservableCollection<ModelFormulaItem> ModelFormulaItemCollectio, string filename);

        ObservableCollection<ModelFormulaItem> LoadFromFile(string filename);

        void SaveCs(ObservableCollection<ModelFormulaItem> observableCollection,string CsFilename);
    }
}
