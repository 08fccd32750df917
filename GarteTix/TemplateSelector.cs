/*
 * Three WPF DataTemplateSelector subclasses choose a template for each bound item by testing its
 * runtime type in a fixed order and, for most model types, whether its Variables array holds any
 * entries. TemplateSelector covers Serie objects, split by their Type string, as well as the model
 * types; TemplateSelector2 and TemplateSelector3 pick row-details templates and differ only in
 * their last case, SCModel in one and CalcModel in the other. The templates are settable
 * properties, so they must be assigned, typically in XAML, before WPF calls SelectTemplate. Items
 * that match no test fall through to the base selector.
 */
using System;
using System.Windows;
using System.Windows.Controls;



namespace GarteTix
{
    /// <summary>
    /// Maps series and models to their main display templates, with separate template sets for
    /// series, PCA/PLS models and the remaining model types.
    /// </summary>
    public class TemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// A property that is never assigned stays null, and SelectTemplate then returns null for
        /// every item that maps to it.
        /// </summary>
        public DataTemplate SpectraTemplate { get; set; }
        public DataTemplate ArbitraryTemplate { get; set; }
        public DataTemplate ScoresTemplate { get; set; }
        public DataTemplate PModelTemplate { get; set; }
        public DataTemplate PModelSourceTemplate { get; set; }
        public DataTemplate PModelArbitraryTemplate { get; set; }
        public DataTemplate ModelTemplate { get; set; }
        public DataTemplate ModelArbitraryTemplate { get; set; }

        /// <summary>
        /// The type tests run in order and the first match returns; if one tested class derived
        /// from another, the earlier branch would take the item.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is Serie)
            {
                // The Type comparisons are exact and case-sensitive, so "Spectra" does not match
                // and ends up in the final fallback.
                if (((Serie)item).Type == "spectra")
                {
                    return SpectraTemplate;
                }
                else if (((Serie)item).Type == "arbitrary")
                {
                    return ArbitraryTemplate;
                }
                else if (((Serie)item).Type == "PCA scores" || ((Serie)item).Type == "PLS scores" || ((Serie)item).Type == "wavelet coefficients")
                {
                    return ScoresTemplate;
                }
                else return SpectraTemplate;
            }
            if (item is PLSModel)
            {
                // The null test comes first so that a model without a Variables array is not
                // dereferenced. Arbitrary variables take priority over IsSource, so a source PLS
                // model with two variables gets PModelArbitraryTemplate, not PModelSourceTemplate.
                if (((PLSModel)item).Variables != null && ((PLSModel)item).Variables.Length != 0)
                {
                    return PModelArbitraryTemplate;
                }
                else if (((PLSModel)item).IsSource)
                {
                    return PModelSourceTemplate;
                }
                else return PModelTemplate;
            }
            if (item is PCAModel)
            {
                // PCA models share the PModel templates with PLS but have no source variant.
                if(((PCAModel)item).Variables != null && ((PCAModel)item).Variables.Length != 0)
                {
                    return PModelArbitraryTemplate;
                }
                else
                {
                    return PModelTemplate;
                }
            }
            // MLR, LOCAL, SVM, ANN and DA models all resolve to the same pair of templates, chosen
            // only by whether Variables is non-empty.
            if (item is MLRModel)
            {
                if (((MLRModel)item).Variables != null && ((MLRModel)item).Variables.Length != 0)
                {
                    return ModelArbitraryTemplate;
                }
                else return ModelTemplate;
            }
            if (item is LOCALModel)
            {
                if (((LOCALModel)item).Variables != null && ((LOCALModel)item).Variables.Length != 0)
                {
                    return ModelArbitraryTemplate;
                }
                else return ModelTemplate;
            }
            if (item is SVMModel)
            {
                if (((SVMModel)item).Variables != null && ((SVMModel)item).Variables.Length != 0)
                {
                    return ModelArbitraryTemplate;
                }
                else return ModelTemplate;
            }
            if (item is ANNModel)
            {
                if (((ANNModel)item).Variables != null && ((ANNModel)item).Variables.Length != 0)
                {
                    return ModelArbitraryTemplate;
                }
                else return ModelTemplate;
            }
            if (item is DAModel)
            {
                if (((DAModel)item).Variables != null && ((DAModel)item).Variables.Length != 0)
                {
                    return ModelArbitraryTemplate;
                }
                else return ModelTemplate;
            }

            // Reached for any item that is not one of the listed types, including null; the base
            // WPF selector returns null here.
            return base.SelectTemplate(item, container);
        }
    }


    /// <summary>
    /// Chooses the DataGrid row-details template for a model, with one template pair per model
    /// type.
    /// </summary>
    public class TemplateSelector2 : DataTemplateSelector
    {
        /// <summary>
        /// Each model type has a pair: the plain template, and the "2" template used when Variables
        /// is non-null and has at least one entry.
        /// </summary>
        public DataTemplate MLRrowDTemplate { get; set; }
        public DataTemplate MLRrowDTemplate2 { get; set; }
        public DataTemplate PLSrowDTemplate { get; set; }
        public DataTemplate PLSrowDTemplate2 { get; set; }
        public DataTemplate LOCALrowDTemplate { get; set; }
        public DataTemplate LOCALrowDTemplate2 { get; set; }
        public DataTemplate SVMrowDTemplate { get; set; }
        public DataTemplate SVMrowDTemplate2 { get; set; }
        public DataTemplate ANNrowDTemplate { get; set; }
        public DataTemplate ANNrowDTemplate2 { get; set; }
        public DataTemplate DArowDTemplate { get; set; }
        public DataTemplate DArowDTemplate2 { get; set; }
        public DataTemplate PCArowDTemplate { get; set; }
        public DataTemplate PCArowDTemplate2 { get; set; }
        public DataTemplate SCrowDTemplate { get; set; }

        /// <summary>
        /// Same order and Variables rule as TemplateSelector, but every model type gets its own
        /// templates instead of sharing them.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            //THIS IS FOR THE ROWDETAILS TEMPLATE

            if (item is PLSModel)            
            {
                // For example, a PLS model with Variables of length 3 gets PLSrowDTemplate2, while
                // one with a null or zero-length array gets PLSrowDTemplate.
                if (((PLSModel)item).Variables != null && ((PLSModel)item).Variables.Length != 0)
                {
                    return PLSrowDTemplate2;
                }                
                else return PLSrowDTemplate;
            }
            if (item is PCAModel)
            {
                if (((PCAModel)item).Variables != null && ((PCAModel)item).Variables.Length != 0)
                {
                    return PCArowDTemplate2;
                }
                else
                {
                    return PCArowDTemplate;
                }
            }
            if (item is MLRModel)
            {
                if (((MLRModel)item).Variables != null && ((MLRModel)item).Variables.Length != 0)
                {
                    return MLRrowDTemplate2;
                }
                else return MLRrowDTemplate;
            }
            if (item is LOCALModel)
            {
                if (((LOCALModel)item).Variables != null && ((LOCALModel)item).Variables.Length != 0)
                {
                    return LOCALrowDTemplate2;
                }
                else return LOCALrowDTemplate;
            }
            if (item is SVMModel)
            {
                if (((SVMModel)item).Variables != null && ((SVMModel)item).Variables.Length != 0)
                {
                    return SVMrowDTemplate2;
                }
                else return SVMrowDTemplate;
            }
            if (item is ANNModel)
            {
                if (((ANNModel)item).Variables != null && ((ANNModel)item).Variables.Length != 0)
                {
                    return ANNrowDTemplate2;
                }
                else return ANNrowDTemplate;
            }
            if (item is DAModel)
            {
                if (((DAModel)item).Variables != null && ((DAModel)item).Variables.Length != 0)
                {
                    return DArowDTemplate2;
                }
                else return DArowDTemplate;
            }
            // SCModel has a single template and no Variables check.
            if (item is SCModel)
            {
                return SCrowDTemplate;
            }

            // Unmatched items, including Serie objects, fall to the base selector, which returns
            // null.
            return base.SelectTemplate(item, container);
        }
    }

    /// <summary>
    /// Row-details selector with the same model pairs as TemplateSelector2, but it ends with
    /// CalcModel instead of SCModel.
    /// </summary>
    public class TemplateSelector3 : DataTemplateSelector
    {
        public DataTemplate MLRrowDTemplate { get; set; }
        public DataTemplate MLRrowDTemplate2 { get; set; }
        public DataTemplate PLSrowDTemplate { get; set; }
        public DataTemplate PLSrowDTemplate2 { get; set; }
        public DataTemplate LOCALrowDTemplate { get; set; }
        public DataTemplate LOCALrowDTemplate2 { get; set; }
        public DataTemplate SVMrowDTemplate { get; set; }
        public DataTemplate SVMrowDTemplate2 { get; set; }
        public DataTemplate ANNrowDTemplate { get; set; }
        public DataTemplate ANNrowDTemplate2 { get; set; }
        public DataTemplate DArowDTemplate { get; set; }
        public DataTemplate DArowDTemplate2 { get; set; }
        /// <summary>
        /// Used for CalcModel items whatever their contents; CalcModel has no "2" variant.
        /// </summary>
        public DataTemplate CalcrowDTemplate { get; set; }
        public DataTemplate PCArowDTemplate { get; set; }
        public DataTemplate PCArowDTemplate2 { get; set; }

        /// <summary>
        /// Checks the same types in the same order as TemplateSelector2, so a change to shared
        /// model handling must be made in both selectors.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            //THIS IS FOR THE ROWDETAILS TEMPLATE

            if (item is PLSModel)
            {
                if (((PLSModel)item).Variables != null && ((PLSModel)item).Variables.Length != 0)
                {
                    return PLSrowDTemplate2;
                }
                else return PLSrowDTemplate;
            }
            if (item is PCAModel)
            {
                if (((PCAModel)item).Variables != null && ((PCAModel)item).Variables.Length != 0)
                {
                    return PCArowDTemplate2;
                }
                else
                {
                    return PCArowDTemplate;
                }
            }
            if (item is MLRModel)
            {
                if (((MLRModel)item).Variables != null && ((MLRModel)item).Variables.Length != 0)
                {
                    return MLRrowDTemplate2;
                }
                else return MLRrowDTemplate;
            }
            if (item is LOCALModel)
            {
                if (((LOCALModel)item).Variables != null && ((LOCALModel)item).Variables.Length != 0)
                {
                    return LOCALrowDTemplate2;
                }
                else return LOCALrowDTemplate;
            }
            if (item is SVMModel)
            {
                if (((SVMModel)item).Variables != null && ((SVMModel)item).Variables.Length != 0)
                {
                    return SVMrowDTemplate2;
                }
                else return SVMrowDTemplate;
            }
            if (item is ANNModel)
            {
                if (((ANNModel)item).Variables != null && ((ANNModel)item).Variables.Length != 0)
                {
                    return ANNrowDTemplate2;
                }
                else return ANNrowDTemplate;
            }
            if (item is DAModel)
            {
                if (((DAModel)item).Variables != null && ((DAModel)item).Variables.Length != 0)
                {
                    return DArowDTemplate2;
                }
                else return DArowDTemplate;
            }
            // Tested last among the model types, so a CalcModel that also matched an earlier type
            // would never reach this branch.
            if (item is CalcModel)
            {
                return CalcrowDTemplate;
            }            

            // Any other item, including SCModel, gets the base selector's null result.
            return base.SelectTemplate(item, container);
        }
    }
}
