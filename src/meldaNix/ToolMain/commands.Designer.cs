namespace meldaNix.ToolMain {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Nachschlagen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um Änderungen vorzunehmen, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class commands {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal commands() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("meldaNix.ToolMain.commands", typeof(commands).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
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
        
        public static string cmdpxTORRINOR {
            get {
                return ResourceManager.GetString("cmdpxTORRINOR", resourceCulture);
            }
        }
        
        public static string cmdpxTORRINOR_Description {
            get {
                return ResourceManager.GetString("cmdpxTORRINOR_Description", resourceCulture);
            }
        }
        
        public static string cmdpxTORRINORBatch {
            get {
                return ResourceManager.GetString("cmdpxTORRINORBatch", resourceCulture);
            }
        }
        
        public static string cmdpxTORRINORBatch_Description {
            get {
                return ResourceManager.GetString("cmdpxTORRINORBatch_Description", resourceCulture);
            }
        }
        
        public static string cmdpxTORRINORStandardConfig {
            get {
                return ResourceManager.GetString("cmdpxTORRINORStandardConfig", resourceCulture);
            }
        }
        
        public static string cmdpxTORRINORStandardConfig_Description {
            get {
                return ResourceManager.GetString("cmdpxTORRINORStandardConfig_Description", resourceCulture);
            }
        }
        
        public static string cmdpxTORRINORUnregister {
            get {
                return ResourceManager.GetString("cmdpxTORRINORUnregister", resourceCulture);
            }
        }
        
        public static string cmdpxTORRINORUnregister_Description {
            get {
                return ResourceManager.GetString("cmdpxTORRINORUnregister_Description", resourceCulture);
            }
        }
    }
}
