/*
 * Holds a set of calibration models of several kinds (PLS, MLR, LOCAL, SVM, ANN, Calc, DA, PCA) in
 * separate observable collections. It works out summary values from those collections each time
 * they are read: a shared master number, a model count and a comma-separated list of constituents.
 * Change notification is manual: callers must invoke NotifyPropertyChanged, because none of the
 * property setters raise the event.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace GarteTix
{
    [Serializable]
    public class ModelSet : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The event's backing field is marked NonSerialized so that binary serialization does not
        /// try to store the subscribed handlers along with the set.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propName)
        {
            // If nothing has subscribed, the call does nothing.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        public int Position { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        [XmlElement("Master_number")]
        public string Mn
        {
            get
            {
                // Set to true as soon as two models carry different non-empty master numbers.
                bool same = false;
                // Holds the first master number found. Empty values are passed over, so the next
                // model can still fill it.
                string mn = "";
                // The collections are scanned in the order PLS, MLR, LOCAL, SVM, ANN, PCA;
                // calcmodels and damodels are not consulted. For example, Mn values "A", "", "A"
                // give "A", while "A", "B" give "different".
                if (models != null)
                {
                    for (int i = 0; i < models.Count; i++)
                        if(mn=="")
                            mn=models[i].Mn;
                        else if(models[i].Mn!="" && mn!="" && models[i].Mn!=mn)
                            same = true;
                }
                if (mlrmodels != null)
                {
                    for (int i = 0; i < mlrmodels.Count; i++)
                        if (mn == "")
                            mn = mlrmodels[i].Mn;
                        else if (mlrmodels[i].Mn != "" && mn != "" && mlrmodels[i].Mn != mn)
                            same = true;
                }
                if (localmodels != null)
                {
                    for (int i = 0; i < localmodels.Count; i++)
                        if (mn == "")
                            mn = localmodels[i].Mn;
                        else if (localmodels[i].Mn != "" && mn != "" && localmodels[i].Mn != mn)
                            same = true;
                }
                if (svmmodels != null)
                {
                    for (int i = 0; i < svmmodels.Count; i++)
                        if (mn == "")
                            mn = svmmodels[i].Mn;
                        else if (svmmodels[i].Mn != "" && mn != "" && svmmodels[i].Mn != mn)
                            same = true;
                }
                if (annmodels != null)
                {
                    for (int i = 0; i < annmodels.Count; i++)
                        if (mn == "")
                            mn = annmodels[i].Mn;
                        else if (annmodels[i].Mn != "" && mn != "" && annmodels[i].Mn != mn)
                            same = true;
                }
                if (pcamodels != null)
                {
                    for (int i = 0; i < pcamodels.Count; i++)
                        if (mn == "")
                            mn = pcamodels[i].Mn;
                        else if (pcamodels[i].Mn != "" && mn != "" && pcamodels[i].Mn != mn)
                            same = true;
                }
                // Any mismatch overrides the first value found. If no model has a master number,
                // the result stays empty.
                if (same) mn = "different";
                return mn;
            }
        }
        [XmlElement("Number_of_models")]
        public int Nc
        {
            // Counts the PLS, MLR, LOCAL, SVM, ANN and Calc models; DA and PCA models are not
            // included. For example, 2 PLS, 1 MLR and 3 PCA models give 3.
            get
            {
                // The PLS count is the starting value of the total.
                int nn = models.Count;
                if (mlrmodels != null) nn += mlrmodels.Count;
                if (localmodels != null) nn += localmodels.Count;
                if (svmmodels != null) nn += svmmodels.Count;
                if (annmodels != null) nn += annmodels.Count;
                if (calcmodels != null) nn += calcmodels.Count;
                return nn;
            }            
        }
        public DateTime Created { get; set; }
        public string Alligator_version { get; set; }
        /// <summary>
        /// Each collection is created with the object, so it is empty rather than null unless it is
        /// replaced later.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<PLSModel> models = new System.Collections.ObjectModel.ObservableCollection<PLSModel>();
        public System.Collections.ObjectModel.ObservableCollection<MLRModel> mlrmodels = new System.Collections.ObjectModel.ObservableCollection<MLRModel>();
        public System.Collections.ObjectModel.ObservableCollection<LOCALModel> localmodels = new System.Collections.ObjectModel.ObservableCollection<LOCALModel>();
        public System.Collections.ObjectModel.ObservableCollection<SVMModel> svmmodels = new System.Collections.ObjectModel.ObservableCollection<SVMModel>();
        public System.Collections.ObjectModel.ObservableCollection<ANNModel> annmodels = new System.Collections.ObjectModel.ObservableCollection<ANNModel>();
        public System.Collections.ObjectModel.ObservableCollection<CalcModel> calcmodels = new System.Collections.ObjectModel.ObservableCollection<CalcModel>();
        public System.Collections.ObjectModel.ObservableCollection<DAModel> damodels = new System.Collections.ObjectModel.ObservableCollection<DAModel>();
        public System.Collections.ObjectModel.ObservableCollection<PCAModel> pcamodels = new System.Collections.ObjectModel.ObservableCollection<PCAModel>();
        public string Constituents
        {
            // Lists model names in the order PLS, LOCAL, MLR, SVM, ANN, Calc, with each name
            // followed by ", ". PCA and DA models are not listed by name; each kind adds a single
            // marker if any such model is present.
            get
            {
                string cons = "";
                if (models != null)
                {
                    for (int i = 0; i < models.Count; i++)
                    {
                        cons += models.ElementAt(i).Name + ", ";
                    }
                }
                if (localmodels != null)
                {
                    for (int i = 0; i < localmodels.Count; i++)
                    {
                        cons += localmodels.ElementAt(i).Name + ", ";
                    }
                }
                if (mlrmodels != null)
                {
                    for (int i = 0; i < mlrmodels.Count; i++)
                    {
                        cons += mlrmodels.ElementAt(i).Name + ", ";
                    }
                }
                if (svmmodels != null)
                {
                    for (int i = 0; i < svmmodels.Count; i++)
                    {
                        cons += svmmodels.ElementAt(i).Name + ", ";
                    }
                }
                if (annmodels != null)
                {
                    for (int i = 0; i < annmodels.Count; i++)
                    {
                        cons += annmodels.ElementAt(i).Name + ", ";
                    }
                }
                if (calcmodels != null)
                {
                    for (int i = 0; i < calcmodels.Count; i++)
                    {
                        cons += calcmodels.ElementAt(i).Name + ", ";
                    }
                }
                // A single marker is added however many PCA models there are.
                if (pcamodels != null && pcamodels.Count > 0)
                {
                    cons += "(PCA model), ";
                }
                if (damodels != null && damodels.Count > 0)
                {
                    cons += "(DA model), ";
                }
                // With no models the string is empty and is returned as-is. This avoids a
                // Substring call with a negative length.
                if (cons.Length < 2) return cons;
                // Removes the trailing ", ". For example, PLS models "Protein" and "Fat" plus one
                // PCA model give "Protein, Fat, (PCA model)".
                return cons.Substring(0, cons.Length - 2);
            }
        }
    }


}
