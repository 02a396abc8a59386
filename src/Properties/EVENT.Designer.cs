namespace TelnoRia.Properties
{
    /// Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal class EVENT {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal EVENT() {
        }
        
        /// Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TelnoRia.Properties.EVENT", typeof(EVENT).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// Переопределяет свойство CurrentUICulture текущего потока для всех
        /// обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ADOP {
            get {
                return ResourceManager.GetString("ADOP", resourceCulture);
            }
        }
        
        internal static string ANUL {
            get {
                return ResourceManager.GetString("ANUL", resourceCulture);
            }
        }
        
        internal static string ARVL {
            get {
                return ResourceManager.GetString("ARVL", resourceCulture);
            }
        }
        
        internal static string BAPM {
            get {
                return ResourceManager.GetString("BAPM", resourceCulture);
            }
        }
        
        internal static string BARM {
            get {
                return ResourceManager.GetString("BARM", resourceCulture);
            }
        }
        
        internal static string BASM {
            get {
                return ResourceManager.GetString("BASM", resourceCulture);
            }
        }
        
        internal static string BIRT {
            get {
                return ResourceManager.GetString("BIRT", resourceCulture);
            }
        }
        
        internal static string BLES {
            get {
                return ResourceManager.GetString("BLES", resourceCulture);
            }
        }
        
        internal static string BURI {
            get {
                return ResourceManager.GetString("BURI", resourceCulture);
            }
        }
        
        internal static string CAST {
            get {
                return ResourceManager.GetString("CAST", resourceCulture);
            }
        }
        
        internal static string CENS {
            get {
                return ResourceManager.GetString("CENS", resourceCulture);
            }
        }
        
        internal static string CHR {
            get {
                return ResourceManager.GetString("CHR", resourceCulture);
            }
        }
        
        internal static string CHRA {
            get {
                return ResourceManager.GetString("CHRA", resourceCulture);
            }
        }
        
        internal static string CONF {
            get {
                return ResourceManager.GetString("CONF", resourceCulture);
            }
        }
        
        internal static string CREM {
            get {
                return ResourceManager.GetString("CREM", resourceCulture);
            }
        }
        
        internal static string DEAT {
            get {
                return ResourceManager.GetString("DEAT", resourceCulture);
            }
        }
        
        internal static string DIV {
            get {
                return ResourceManager.GetString("DIV", resourceCulture);
            }
        }
        
        internal static string DIVF {
            get {
                return ResourceManager.GetString("DIVF", resourceCulture);
            }
        }
        
        internal static string DPRT {
            get {
                return ResourceManager.GetString("DPRT", resourceCulture);
            }
        }
        
        internal static string EDUC {
            get {
                return ResourceManager.GetString("EDUC", resourceCulture);
            }
        }
        
        internal static string EMIG {
            get {
                return ResourceManager.GetString("EMIG", resourceCulture);
            }
        }
        
        internal static string ENGA {
            get {
                return ResourceManager.GetString("ENGA", resourceCulture);
            }
        }
        
        internal static string EVEN {
            get {
                return ResourceManager.GetString("EVEN", resourceCulture);
            }
        }
        
        internal static string FCOM {
            get {
                return ResourceManager.GetString("FCOM", resourceCulture);
            }
        }
        
        internal static string GRAD {
            get {
                return ResourceManager.GetString("GRAD", resourceCulture);
            }
        }
        
        internal static string IMMI {
            get {
                return ResourceManager.GetString("IMMI", resourceCulture);
            }
        }
        
        internal static string MARB {
            get {
                return ResourceManager.GetString("MARB", resourceCulture);
            }
        }
        
        internal static string MARC {
            get {
                return ResourceManager.GetString("MARC", resourceCulture);
            }
        }
        
        internal static string MARL {
            get {
                return ResourceManager.GetString("MARL", resourceCulture);
            }
        }
        
        internal static string MARR {
            get {
                return ResourceManager.GetString("MARR", resourceCulture);
            }
        }
        
        internal static string MARS {
            get {
                return ResourceManager.GetString("MARS", resourceCulture);
            }
        }
        
        internal static string NATI {
            get {
                return ResourceManager.GetString("NATI", resourceCulture);
            }
        }
        
        internal static string NATU {
            get {
                return ResourceManager.GetString("NATU", resourceCulture);
            }
        }
        
        internal static string OCCU {
            get {
                return ResourceManager.GetString("OCCU", resourceCulture);
            }
        }
        
        internal static string ORDN {
            get {
                return ResourceManager.GetString("ORDN", resourceCulture);
            }
        }
        
        internal static string PROB {
            get {
                return ResourceManager.GetString("PROB", resourceCulture);
            }
        }
        
        internal static string PROP {
            get {
                return ResourceManager.GetString("PROP", resourceCulture);
            }
        }
        
        internal static string RELI {
            get {
                return ResourceManager.GetString("RELI", resourceCulture);
            }
        }
        
        internal static string RESI {
            get {
                return ResourceManager.GetString("RESI", resourceCulture);
            }
        }
        
        internal static string RETI {
            get {
                return ResourceManager.GetString("RETI", resourceCulture);
            }
        }
        
        internal static string TITL {
            get {
                return ResourceManager.GetString("TITL", resourceCulture);
            }
        }
        
        internal static string WILL {
            get {
                return ResourceManager.GetString("WILL", resourceCulture);
            }
        }
    }
}
