/*
 * Holds everything that belongs to one project, as a serializable object. The constructor creates
 * each of the listed collections empty, so a new project can be filled at once. Reading Owner1
 * decrypts Owner and compares it with MainWindow.clients, a shared static list, so the same Owner
 * can read differently depending on which clients are loaded at the time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GarteTix
{
    /// <summary>
    /// A project: its sample sets, every kind of model, filters, user groups, validations, the
    /// history and the settings. Mode is "DefaultMode", "ISIMode", "ISIOnlyMode", "UCalMode",
    /// "ZeroMode" or "myMode". Owner holds the encrypted "code.machine" of the owner.
    /// </summary>
    [Serializable]
    public class Project
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Mode { get; set; }
        public DateTime Created { get; set; }
        public string Owner { get; set; }

        /// <summary>
        /// The readable owner: the client names whose code matches Owner, "free project" for an
        /// empty owner, otherwise "(unknown)".
        /// </summary>
        public string Owner1
        {
            get
            {
                // The same 32-byte value goes in as both key arguments of SimpleDecrypt; the
                // decrypted text is split at '.', and its first two parts are compared with the
                // first two dot-separated parts of each client Code.
                byte[] salt = Enumerable.Repeat((byte)49, 32).ToArray();
                string[] tst = null;
                // Any exception thrown while decrypting or splitting is swallowed and leaves tst
                // null, so the getter returns "(unknown)" instead of failing.
                try
                {
                    tst = Encryption.SimpleDecrypt(Owner, salt, salt, 0).Split('.');
                }
                catch { }
                if (tst == null) return "(unknown)";
                else
                {
                    // A ';' in the first part marks several owners: the first and second parts are
                    // then ';'-separated lists paired by index, so "a;b.x;y" gives the owner codes
                    // "a.x" and "b.y".
                    if (tst[0].Contains(";"))
                    {
                        bool tstbol = false;
                        string ownerout = "";
                        string[] tstarray = tst[0].Split(';');
                        string[] tstarray1 = tst[1].Split(';');
                        for (int i = 0; i < tstarray.Length; i++)
                        {
                            for (int j = 0; j < MainWindow.clients.Count; j++)
                            {
                                string[] cd = MainWindow.clients.ElementAt(j).Code.Split('.');
                                if (cd.Length > 1)
                                {
                                    if (cd[0] + "." + cd[1] == tstarray[i] + "." + tstarray1[i])
                                    {
                                        tstbol = true;
                                        // Each match adds ", " plus a name, and Substring(2) at
                                        // the return drops the leading separator: matches A then B
                                        // build ", A, B" and return "A, B".
                                        if (MainWindow.clients[j].Name.Length > 0) ownerout = ownerout + ", " + MainWindow.clients[j].Name;
                                        else ownerout = ownerout + ", (unknown)";
                                    }
                                }
                            }
                        }
                        // When no pair matched, control falls to the check below; a first part
                        // containing ';' is never empty, so the result is "(unknown)".
                        if (tstbol) return ownerout.Substring(2);
                    }
                    else
                    {
                        for (int i = 0; i < MainWindow.clients.Count; i++)
                        {
                            string[] cd = MainWindow.clients.ElementAt(i).Code.Split('.');
                            if (cd.Length > 1)
                            {
                                // With a single owner, the first client whose code matches decides
                                // the result: its name, or "(unknown)" when that name is empty.
                                if (cd[0] + "." + cd[1] == tst[0] + "." + tst[1] && MainWindow.clients.ElementAt(i).Name.Length > 0) return MainWindow.clients.ElementAt(i).Name;

                                if (cd[0] + "." + cd[1] == tst[0] + "." + tst[1]) return "(unknown)";
                            }
                        }
                    }
                    // Reached only when no client matched; text whose first two parts are both
                    // empty, such as ".", counts as a free project.
                    if (tst[0] == "" && tst[1] == "") return "free project";
                    else return "(unknown)";
                }
            }
        }

        public string path;
        public string pname;
        public string[] scripts;

        public ObservableCollection<Serie> series;
        public ObservableCollection<PLSModel> plsmodels;
        public ObservableCollection<MLRModel> mlrmodels;
        public ObservableCollection<LOCALModel> localmodels;
        public ObservableCollection<SVMModel> svmmodels;
        public ObservableCollection<ANNModel> annmodels;
        public ObservableCollection<PCAModel> pcamodels;
        public ObservableCollection<DAModel> damodels;
        public ObservableCollection<CalcModel> calcmodels;
        public ObservableCollection<ModelSet> modelsets;
        public ObservableCollection<SCModel> scmodels;
        public ObservableCollection<TModel> tmodels;
        public ObservableCollection<Filter> filters;
        public ObservableCollection<UserGroup> usergroups;
        public ObservableCollection<Validation> validations;
        public List<Message> history;
        public List<Defaults> defaults;

        /// <summary>
        /// The collections start empty rather than null, while path, pname and scripts stay null
        /// until they are set.
        /// </summary>
        public Project()
        {
            series = new ObservableCollection<Serie>();
            plsmodels = new ObservableCollection<PLSModel>();
            mlrmodels = new ObservableCollection<MLRModel>();
            localmodels = new ObservableCollection<LOCALModel>();
            svmmodels = new ObservableCollection<SVMModel>();
            annmodels = new ObservableCollection<ANNModel>();
            pcamodels = new ObservableCollection<PCAModel>();
            damodels = new ObservableCollection<DAModel>();
            calcmodels = new ObservableCollection<CalcModel>();
            modelsets = new ObservableCollection<ModelSet>();
            scmodels = new ObservableCollection<SCModel>();
            tmodels = new ObservableCollection<TModel>();
            filters = new ObservableCollection<Filter>();
            usergroups = new ObservableCollection<UserGroup>();
            validations = new ObservableCollection<Validation>();
            history = new List<Message>();
            defaults = new List<Defaults>();
        }
    }
}
