/*
 * XmlSerializer maps an XML document with a root element named config, in no namespace, onto five
 * settings. There are no element attributes, so each child element takes its property's name, such
 * as dbname or reattach. Each property only reads or writes its backing field, so no value is
 * checked.
 */
using System.Xml.Serialization;

namespace MiracleServiceNotification
{
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class config {
        
        private string dbnameField;
        
        private string dbserverField;
        
        private string sharelocationField;
        
        private string userField;
        
        /// <summary>
        /// If the element is missing on deserialization, the value stays 0. Text that is not a
        /// whole number makes XmlSerializer throw InvalidOperationException.
        /// </summary>
        private int reattachField;

        public string dbname {
            get {
                return this.dbnameField;
            }
            set {
                this.dbnameField = value;
            }
        }
        
        public string dbserver {
            get {
                return this.dbserverField;
            }
            set {
                this.dbserverField = value;
            }
        }
        
        public string sharelocation {
            get {
                return this.sharelocationField;
            }
            set {
                this.sharelocationField = value;
            }
        }
        
        public string user {
            get {
                return this.userField;
            }
            set {
                this.userField = value;
            }
        }
        
        public int reattach {
            get {
                return this.reattachField;
            }
            set {
                this.reattachField = value;
            }
        }
    }
}
