namespace Report.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DefaultOuputDirectoryPath {
            get {
                return ((string)(this["DefaultOuputDirectoryPath"]));
            }
            set {
                this["DefaultOuputDirectoryPath"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AddVirtualNOO {
            get {
                return ((bool)(this["AddVirtualNOO"]));
            }
            set {
                this["AddVirtualNOO"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IncludeHTML {
            get {
                return ((bool)(this["IncludeHTML"]));
            }
            set {
                this["IncludeHTML"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DefaultDatabasePath {
            get {
                return ((string)(this["DefaultDatabasePath"]));
            }
            set {
                this["DefaultDatabasePath"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool OutputDirectoryDefaultsToDBDirectory {
            get {
                return ((bool)(this["OutputDirectoryDefaultsToDBDirectory"]));
            }
            set {
                this["OutputDirectoryDefaultsToDBDirectory"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("55.0")]
        public string MinimumVirtualNOOLength {
            get {
                return ((string)(this["MinimumVirtualNOOLength"]));
            }
            set {
                this["MinimumVirtualNOOLength"] = value;
            }
        }
    }
}
