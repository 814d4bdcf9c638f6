namespace Jalmenex.MxProtocolCommon.Properties {
    /// <summary>
    ///   Класс ресурса со строкой типа.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class ErrorCodeResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ErrorCodeResources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, используемый этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MxProtocolCommon.Properties.ErrorCodeResources", typeof(ErrorCodeResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Err {
            get {
                return ResourceManager.GetString("Err", resourceCulture);
            }
        }
        
        public static string Err240 {
            get {
                return ResourceManager.GetString("Err240", resourceCulture);
            }
        }
        
        public static string Err246 {
            get {
                return ResourceManager.GetString("Err246", resourceCulture);
            }
        }
        
        public static string Err247 {
            get {
                return ResourceManager.GetString("Err247", resourceCulture);
            }
        }
        
        public static string Err248 {
            get {
                return ResourceManager.GetString("Err248", resourceCulture);
            }
        }
        
        public static string Err249 {
            get {
                return ResourceManager.GetString("Err249", resourceCulture);
            }
        }
        
        public static string Err250 {
            get {
                return ResourceManager.GetString("Err250", resourceCulture);
            }
        }
        
        public static string Err251 {
            get {
                return ResourceManager.GetString("Err251", resourceCulture);
            }
        }
        
        public static string Err252 {
            get {
                return ResourceManager.GetString("Err252", resourceCulture);
            }
        }
        
        public static string Err253 {
            get {
                return ResourceManager.GetString("Err253", resourceCulture);
            }
        }
        
        public static string Err254 {
            get {
                return ResourceManager.GetString("Err254", resourceCulture);
            }
        }
        
        public static string Err255 {
            get {
                return ResourceManager.GetString("Err255", resourceCulture);
            }
        }
    }
}
