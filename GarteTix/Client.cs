/*
 * Describes one client by name, code and SN, and derives Code1 from the code. Code1 reads the
 * code's hexadecimal digits as bytes and returns them in Base64 form.
 */
using System;
using System.ComponentModel;

namespace GarteTix
{
    [Serializable]
    public class Client : INotifyPropertyChanged
    {
        public string Name { get; set; }

        public string Code { get; set; }

        /// <summary>
        /// Reads the first 16 hex digits before the first dot as bytes 0-7 and the first 8 after it
        /// as bytes 8-11, so Code needs at least that many digits and a dot. For example,
        /// "0011223344556677.8899AABB" gives 12 bytes, which become 16 Base64 characters. An empty
        /// Code returns an empty string before any parsing.
        /// </summary>
        public string Code1
        {
            get
            {
                if (this.Code.Length == 0)
                    return "";

                string[] temp = Code.Split('.');
                byte[] bytes = new byte[12];
                for (int bb = 0; bb < 8; bb++)
                {
                    bytes[bb] = Convert.ToByte(temp[0].Substring(bb * 2, 2), 16);
                }
                for (int bb = 0; bb < 4; bb++)
                {
                    bytes[bb + 8] = Convert.ToByte(temp[1].Substring(bb * 2, 2), 16);
                }

                return Convert.ToBase64String(bytes);
            }
        }

        public string SN { get; set; }

        public Client()
        {

        }
        public Client(string name, string mcode, string sn)
        {
            this.Name = name;
            this.Code = mcode;
            this.SN = sn;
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
