/*
 * Records one logged action on a model, with its UID, serie, action, operator and creation time.
 * Client resolves the Operat text to client names by comparing it with the first two dot-separated
 * segments of each Code in MainWindow.clients. Codes that match nothing are shown as they are.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace GarteTix
{
    [Serializable]
    public class Message : INotifyPropertyChanged
    {
        public DateTime Date { get; set; }
        public string Model { get; set; }
        public string Serie { get; set; }
        public string ModelUID { get; set; }
        public string Action { get; set; }
        public string Operat { get; set; }
        public string Operator { get; set; }
        public string Client
        {
            get
            {
                string[] temp = null;
                // A null Operat throws inside the try and leaves temp null, so the check below
                // returns "(unknown)". Operat text with no dot returns the same.
                try
                {
                    temp = Operat.Split('.');
                }
                catch { }
                if (temp == null || temp.Length < 2) return "(unknown)";

                // Semicolons mark several codes: the n-th piece before the dot pairs with the n-th
                // piece after it, so "A;B.C;D" is checked as "A.C" and "B.D". Every matching
                // client appends ", Name", and Substring(2) strips the leading separator. The
                // segment after the dot must have at least as many pieces as the one before it.
                if (temp[0].Contains(";"))
                {
                    bool retval = false;
                    string retvalname = "";

                    string[] firstParts = temp[0].Split(';');
                    string[] secondParts = temp[1].Split(';');

                    for (int j = 0; j < firstParts.Length; j++)
                        for (int i = 0; i < MainWindow.clients.Count; i++)
                        {
                            string[] checkcode = MainWindow.clients.ElementAt(i).Code.Split('.');
                            if (checkcode.Length > 1)
                            {
                                if (checkcode[0] + "." + checkcode[1] == firstParts[j] + "." + secondParts[j])
                                {
                                    retval = true;
                                    retvalname = retvalname + ", " + MainWindow.clients[i].Name;
                                }
                            }
                        }
                    if (retval)
                        return retvalname.Substring(2);
                }
                else
                {
                    // With a single code, the first client whose leading two Code segments match
                    // supplies the name.
                    for (int i = 0; i < MainWindow.clients.Count; i++)
                    {
                        string[] checkcode = MainWindow.clients.ElementAt(i).Code.Split('.');
                        if (checkcode.Length > 1)
                        {
                            if (checkcode[0] + "." + checkcode[1] == temp[0] + "." + temp[1]) return MainWindow.clients.ElementAt(i).Name;
                        }
                    }
                }

                // When nothing matches, the two raw segments are returned joined by a dot, or
                // "(unknown)" when both are empty, as with Operat ".".
                if (temp[0] == "" && temp[1] == "") return "(unknown)"; else return temp[0] + "." + temp[1];
            }
        }

        public Message()
        {

        }

        public Message(int ii, string model, string modelUID, string serie, string action, string client)
        {
            Model = model;
            ModelUID = modelUID;
            Serie = serie;
            Action = action;
            Date = DateTime.Now;
            Operat = client;
        }

        /// <summary>
        /// Operat receives the client argument and Operator receives the operat argument. Date is
        /// stamped with the local time at construction.
        /// </summary>
        public Message(string model, string modelUID, string serie, string action, string client, string operat)
        {
            Model = model;
            ModelUID = modelUID;
            Serie = serie;
            Action = action;
            Date = DateTime.Now;
            Operat = client;
            Operator = operat;
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
